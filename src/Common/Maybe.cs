/*
 * An optional value that has a value only when it was built with hasValue true and a non-null
 * value, so Some(null) behaves like None. Value throws when empty, while GetValueOrDefault and
 * ToSequence read without throwing. The static Maybe class holds the factories plus helpers that
 * take the first item of a sequence or fill an empty Maybe lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Common
{
    /// <summary>
    /// The out modifier makes the interface covariant, so an IMaybe&lt;List&lt;X&gt;&gt; can be
    /// passed where ToSequence expects IMaybe&lt;IEnumerable&lt;X&gt;&gt;.
    /// </summary>
    public interface IMaybe<out T>
    {
        bool HasValue { get; }

        T Value { get; }
    }

    public sealed class Maybe<T> : IMaybe<T>
    {
        private readonly T value;

        /// <summary>
        /// The constructor is internal, so outside code builds instances through None and Some.
        /// </summary>
        internal Maybe(T value, bool hasValue)
        {
            this.value = value;
            // Null is forced to no value. For example, Some<string>(null).HasValue is false.
            HasValue = hasValue && value != null;
        }

        public bool HasValue { get; private set; }

        public bool IsNone
        {
            get { return !HasValue; }
        }

        public T Value
        {
            get
            {
                if (!HasValue)
                {
                    throw new InvalidOperationException("Maybe of " + typeof(T).Name + " has no value.");
                }
                return value;
            }
        }

        /// <summary>
        /// Returns the stored field even when empty, which is default(T) for None.
        /// </summary>
        public T GetValueOrDefault()
        {
            return value;
        }

        public T GetValueOrDefault(T defaultValue)
        {
            return HasValue ? value : defaultValue;
        }

        public override string ToString()
        {
            // An empty Maybe prints "None", so no null is dereferenced here.
            return HasValue ? value.ToString() : "None";
        }
    }

    public static class Maybe
    {
        public static Maybe<T> None<T>()
        {
            return new Maybe<T>(default(T), false);
        }

        public static Maybe<T> Some<T>(T value)
        {
            return new Maybe<T>(value, true);
        }

        public static Maybe<T> ToMaybe<T>(this T value)
        {
            return Some(value);
        }

        /// <summary>
        /// Only the first item is read. A null first item gives None because of the constructor
        /// rule; the method does not move on to the next item.
        /// </summary>
        public static Maybe<T> FirstOrNone<T>(this IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                return Some(item);
            }
            return None<T>();
        }

        public static Maybe<T> MakeIfNone<T>(this Maybe<T> maybe)
            where T : new()
        {
            return maybe.MakeIfNone(() => new T());
        }

        /// <summary>
        /// create runs only when the Maybe is empty. If create returns null, the result still has
        /// no value.
        /// </summary>
        public static Maybe<T> MakeIfNone<T>(this Maybe<T> maybe, Func<T> create)
        {
            return maybe.HasValue ? maybe : Some(create());
        }

        /// <summary>
        /// TItem cannot be inferred from the argument, so callers must supply both type arguments.
        /// </summary>
        public static IEnumerable<TItem> ToSequence<TList, TItem>(this Maybe<TList> maybe)
            where TList : IEnumerable<TItem>
        {
            return maybe.HasValue ? maybe.Value : Enumerable.Empty<TItem>();
        }

        public static IEnumerable<TItem> ToSequence<TItem>(this IMaybe<IEnumerable<TItem>> maybe)
        {
            return maybe.HasValue ? maybe.Value : Enumerable.Empty<TItem>();
        }
    }
}
