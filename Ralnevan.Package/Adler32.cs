/*
 * Computes Adler-32 checksums of byte arrays, or of strings encoded as ASCII first. Two running
 * sums are kept modulo BASE and packed with s2 in the high 16 bits and s1 in the low 16 bits.
 */
namespace Ralnevan.Package
{
    public static class Adler32
    {
        public static uint Calc(string str)
        {
            return Calc(System.Text.Encoding.ASCII.GetBytes(str));
        }

        const uint BASE = 65521; // largest prime smaller than 65536
        const uint NMAX = 5550;

        public static uint Calc(byte[] buffer)
        {
            uint len = (uint)buffer.Length;
            uint bufPos = 0;
            uint s1 = 1;
            uint s2 = 0;

            while (len > 0)
            {
                // Each pass adds at most NMAX bytes before reducing, so the unreduced sums stay
                // within a uint. An empty buffer skips the loop and returns 1.
                uint k = len < NMAX ? len : NMAX;

                len -= k;
                do
                {
                    s1 += buffer[bufPos++];
                    s2 += s1;
                } while (--k > 0);

                s1 %= BASE;
                s2 %= BASE;
            }
            return (s2 << 16) | s1;
        }
    }
}
