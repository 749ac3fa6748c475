using System;

namespace Cricket.Resources.Maths
{
	/// <summary>
	/// The MT19937 generator: 624 words of state, refilled every 624 draws. The same seed gives the
	/// same sequence. One instance is shared across the game's threads, so each draw is made under
	/// a lock.
	/// </summary>
	[Serializable]
	public class MersenneTwister
	{
		private const int N = 624;
		private const int M = 397;
		private const uint MATRIX_A = 0x9908b0dfU;
		private const uint UPPER_MASK = 0x80000000U;
		private const uint LOWER_MASK = 0x7fffffffU;

		private readonly uint[] mt = new uint[N];
		private int mti;

		public MersenneTwister(int seed)
		{
			mt[0] = (uint)seed;
			for (mti = 1; mti < N; mti++)
				mt[mti] = 1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
		}

		private uint NextUInt()
		{
			lock (mt)
			{
				if (mti >= N)
				{
					int k;
					uint y;
					for (k = 0; k < N - M; k++)
					{
						y = (mt[k] & UPPER_MASK) | (mt[k + 1] & LOWER_MASK);
						mt[k] = mt[k + M] ^ (y >> 1) ^ ((y & 1) * MATRIX_A);
					}
					for (; k < N - 1; k++)
					{
						y = (mt[k] & UPPER_MASK) | (mt[k + 1] & LOWER_MASK);
						mt[k] = mt[k + (M - N)] ^ (y >> 1) ^ ((y & 1) * MATRIX_A);
					}
					y = (mt[N - 1] & UPPER_MASK) | (mt[0] & LOWER_MASK);
					mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1) * MATRIX_A);
					mti = 0;
				}

				uint r = mt[mti++];
				r ^= r >> 11;
				r ^= (r << 7) & 0x9d2c5680U;
				r ^= (r << 15) & 0xefc60000U;
				r ^= r >> 18;
				return r;
			}
		}

		/// <summary>
		/// From 0 to int.MaxValue, never negative, so Next() % n is a valid index for n items.
		/// </summary>
		public int Next()
		{
			return (int)(NextUInt() >> 1);
		}

		/// <summary>
		/// From 0 up to but not including max.
		/// </summary>
		public int Next(int max)
		{
			return (int)(NextDouble() * max);
		}

		/// <summary>
		/// From 0 up to but not including 1, in steps of 2^-32.
		/// </summary>
		public double NextDouble()
		{
			return NextUInt() * (1.0 / 4294967296.0);
		}
	}
}
