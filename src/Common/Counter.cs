/*
 * Hands out consecutive ints from a start value. Get returns the current value and then increments
 * it, so Create(5) yields 5, 6, 7 on successive calls.
 */
namespace ValteMex.Orion.Topology.Framework.Common
{
    public sealed class Counter
    {
        private int next;

        public static Counter Create(int start)
        {
            return new Counter(start);
        }

        private Counter(int start)
        {
            next = start;
        }

        public int Get()
        {
            return next++;
        }
    }
}
