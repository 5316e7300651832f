/*
 * Argument guards that throw ArgumentNullException or ArgumentException, naming the offending
 * parameter.
 */
using System;

namespace ValteMex.Orion.Topology.Framework.Common
{
    public static class ParameterCheck
    {
        public static void IsNotNull<T>(T value, string name)
        {
            IsNotNull(value, name, null);
        }

        public static void IsNotNull<T>(T value, string name, string message)
        {
            // For a non-nullable value type, value is never null, so the check passes.
            if (value == null)
            {
                // A null message picks the constructor that uses the framework's default text.
                throw message == null ? new ArgumentNullException(name) : new ArgumentNullException(name, message);
            }
        }

        public static void IsNonEmptyString(string value, string name)
        {
            IsNotNull(value, name);
            // Whitespace-only input counts as empty. For example, "   " throws ArgumentException,
            // while null throws ArgumentNullException one step earlier.
            if (value.Trim().Length == 0)
            {
                throw new ArgumentException("Value must not be empty.", name);
            }
        }
    }
}
