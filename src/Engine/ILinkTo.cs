/*
 * A directed link between two node ids, tagged with the name of its generator. It is equatable
 * with other links and copyable, and its inverse comes as a Maybe that may be None.
 */
using System;
using ValteMex.Orion.Topology.Framework.Common;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface ILinkTo : IEquatable<ILinkTo>
    {
        NID SourceNodeId { get; }

        NID TargetNodeId { get; }

        string Generator { get; }

        ILinkTo Copy();

        Maybe<ILinkTo> CreateInverted();
    }
}
