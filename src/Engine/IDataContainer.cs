/*
 * A keyed store contract: register an object under a string, then read it back as a Maybe of the
 * requested type.
 */
using ValteMex.Orion.Topology.Framework.Common;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface IDataContainer
    {
        Maybe<T> GetValue<T>(string key);

        void Register(string key, object value);
    }
}
