/*
 * A feature that can render itself for a property grid and as log lines.
 */
using System.Collections.Generic;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface IFeatureFormatter : IFeature
    {
        object FormatForPropertyGrid();

        IEnumerable<string> FormatForLog();
    }
}
