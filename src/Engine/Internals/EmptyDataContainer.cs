/*
 * An IDataContainer that accepts reads and registrations as usual while keeping nothing. Every
 * GetValue returns None of the requested type, whatever was registered before.
 */
using ValteMex.Orion.Topology.Framework.Common;

namespace ValteMex.Orion.Topology.Framework.Engine.Internals
{
    // holds nothing: what is registered is dropped
    public sealed class EmptyDataContainer : IDataContainer
    {
        public Maybe<T> GetValue<T>(string key)
        {
            return Maybe.None<T>();
        }

        public void Register(string key, object value)
        {
        }
    }
}
