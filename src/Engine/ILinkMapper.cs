/*
 * Turns one link into a sequence of links, which may be empty.
 */
using System.Collections.Generic;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface ILinkMapper
    {
        IEnumerable<ILinkTo> Map(ILinkTo link);
    }
}
