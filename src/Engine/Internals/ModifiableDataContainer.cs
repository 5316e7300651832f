/*
 * String-keyed store of arbitrary objects. Register overwrites any earlier value for a key, and
 * GetValue yields None when the key is absent or the stored value isn't a T.
 */
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common;

namespace ValteMex.Orion.Topology.Framework.Engine.Internals
{
    public sealed class ModifiableDataContainer : IDataContainer
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Maybe<T> GetValue<T>(string key)
        {
            object value;
            // A stored null fails the is-T test, so it also reads back as None.
            return values.TryGetValue(key, out value) && value is T
                ? Maybe.Some((T)value)
                : Maybe.None<T>();
        }

        public void Register(string key, object value)
        {
            values[key] = value;
        }
    }
}
