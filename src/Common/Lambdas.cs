/*
 * Small function helpers: Identity returns its argument, and Fixed builds a function that ignores
 * its input and always returns the captured value.
 */
using System;

namespace ValteMex.Orion.Topology.Framework.Common
{
    public static class Lambdas
    {
        public static T Identity<T>(T item)
        {
            return item;
        }

        public static Func<TIn, TOut> Fixed<TIn, TOut>(TOut value)
        {
            return dummy => value;
        }
    }
}
