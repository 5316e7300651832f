/*
 * Packs two 32-bit ints into one long and takes them apart again.
 */
namespace ValteMex.Orion.Topology.Framework.Common
{
    public static class ArithmeticHelper
    {
        public static long CreateInt64(int first, int second)
        {
            // The uint cast stops a negative second value from sign-extending into the high half.
            // For example, (1, -1) gives 0x00000001FFFFFFFF.
            var temp = ((ulong)first << 32) | (uint)second;
            return (long)temp;
        }

        public static int ExtractHighInt32(long source)
        {
            return (int)(uint)(source >> 32);
        }

        public static int ExtractLowerInt32(long source)
        {
            // The mask keeps only the low 32 bits, so 0x00000001FFFFFFFF gives back -1.
            return (int)(uint)(source & (0xFFFFFFFF));
        }
    }
}
