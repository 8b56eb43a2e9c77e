/*
 * Mersenne Twister pseudo-random generator with a 624-word state, giving a repeatable stream from
 * an integer seed. Seed fills the state table, UpdateStateTable regenerates it every 624 outputs,
 * and Random tempers one word per call; NextInt, Next and Consume all draw from that one stream.
 */
using System;
using System.Runtime.CompilerServices;

namespace calnera.eve.meshing
{
    internal class RNG
    {
        private const int N = 624;
        private const int M = 397;
        private const uint UMASK = 0x80000000;
        private const uint LMASK = 0x7FFFFFFF;

        private static readonly uint[] MAG01 = { 0x00000000, 0x9908B0DF };

        private int index;
        private uint[] state;

        public RNG() { Seed(0x000272EA); }

        public RNG(int seed) { Seed(seed); }

        public void Seed(int seed)
        {
            // Starting past N makes the first Random call regenerate the table before any word is
            // read.
            index = N + 1;
            state = new uint[N];
            state[0] = (uint)(seed & -1);

            for (int i = 1; i < N; i++)
            {
                state[i] = (1812433253U * (state[i - 1] ^ (state[i - 1] >> 30)) + (uint)i);
                state[i] &= uint.MaxValue;
            }
        }

        public int NextInt()
        {
            // Clearing the top bit keeps the result in 0..int.MaxValue.
            return (int)Random() & 0x7FFFFFFF;
        }

        public float Next()
        {
            // Uses the low 24 bits, which a float holds exactly, scaled into [0, 1); the largest
            // possible value is 16777215/16777216.
            return (float)(Random() & 0xFFFFFF) / (1 << 24);
        }

        /// <summary>
        /// Discards n outputs, advancing the stream exactly as n draws would.
        /// </summary>
        public void Consume(int n = 1000)
        {
            for (int i = 0; i < n; i++)
                Random();
        }

        private uint Random()
        {
            if (index >= N)
                UpdateStateTable();

            uint y = state[index++];
            y = y ^ (y >> 11);
            y = y ^ ((y << 7) & 0x9D2C5680);
            y = y ^ ((y << 15) & 0xEFC60000);
            return y ^ (y >> 18);
        }

        private void UpdateStateTable()
        {
            uint y;

            for (int i = 0; i < N - M; i++)
            {
                var x = (state[i] & UMASK) | (state[i + 1] & LMASK);
                state[i] = state[i + M] ^ (x >> 1) ^ MAG01[x & 1];
            }

            for (int i = N - M; i < N - 1; i++)
            {
                var x = (state[i] & UMASK) | (state[i + 1] & LMASK);
                state[i] = state[i + (M - N)] ^ (x >> 1) ^ MAG01[x & 0x1];
            }

            y = (state[N - 1] & UMASK) | (state[0] & LMASK);
            state[N - 1] = state[M - 1] ^ (y >> 1) ^ MAG01[y & 0x1];

            index = 0;
        }
    }
}
