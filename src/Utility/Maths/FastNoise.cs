using System;

namespace Cricket.Utility.Maths
{
	/// <summary>
	/// Seeded 2D noise for the cloud maps. GetNoise returns values in about -1..1: WhiteNoise gives
	/// an unrelated value for every distinct point, and SimplexFractal sums three octaves of
	/// simplex noise (frequency 0.01, each octave at twice the frequency and half the weight of
	/// the one before), so nearby points give nearby values. The same seed gives the same noise.
	/// </summary>
	[Serializable]
	public class FastNoise
	{
		public enum NoiseType
		{
			WhiteNoise,
			SimplexFractal
		}

		private const float FREQUENCY = 0.01f;
		private const int OCTAVES = 3;
		private const float LACUNARITY = 2f;
		private const float GAIN = 0.5f;

		private static readonly float SKEW = (float)((Math.Sqrt(3) - 1) / 2);
		private static readonly float UNSKEW = (float)((3 - Math.Sqrt(3)) / 6);

		// 12 gradient directions, evenly spaced around the circle.
		private static readonly float[] GRAD_X = new float[12];
		private static readonly float[] GRAD_Y = new float[12];

		private readonly int seed;
		private readonly int[] perm = new int[512];
		private NoiseType type = NoiseType.SimplexFractal;

		static FastNoise()
		{
			for (int i = 0; i < 12; i++)
			{
				GRAD_X[i] = (float)Math.Cos(i * Math.PI / 6);
				GRAD_Y[i] = (float)Math.Sin(i * Math.PI / 6);
			}
		}

		public FastNoise(int seed)
		{
			this.seed = seed;
			// The permutation is a seeded shuffle of 0..255, stored twice so that an index plus an
			// offset below 256 needs no wrapping.
			int[] p = new int[256];
			for (int i = 0; i < 256; i++)
				p[i] = i;
			uint state = (uint)seed;
			for (int i = 255; i > 0; i--)
			{
				state = Hash(state + (uint)i);
				int j = (int)(state % (uint)(i + 1));
				int t = p[i];
				p[i] = p[j];
				p[j] = t;
			}
			for (int i = 0; i < 512; i++)
				perm[i] = p[i & 255];
		}

		public void SetNoiseType(NoiseType noiseType)
		{
			type = noiseType;
		}

		public float GetNoise(float x, float y)
		{
			x *= FREQUENCY;
			y *= FREQUENCY;

			if (type == NoiseType.WhiteNoise)
			{
				uint h = Hash((uint)seed ^ Hash((uint)BitConverter.SingleToInt32Bits(x) ^ Hash((uint)BitConverter.SingleToInt32Bits(y))));
				return h / (float)uint.MaxValue * 2f - 1f;
			}

			float sum = 0;
			float amplitude = 1;
			float bound = 0;
			for (int i = 0; i < OCTAVES; i++)
			{
				sum += Simplex(x, y) * amplitude;
				bound += amplitude;
				x *= LACUNARITY;
				y *= LACUNARITY;
				amplitude *= GAIN;
			}
			return sum / bound;
		}

		/// <summary>
		/// 2D simplex noise: the point is skewed onto a grid of triangles, and the gradients of the
		/// three corners of its triangle are blended with a falloff of (0.5 - d²)⁴. The factor 70
		/// brings the result to about -1..1.
		/// </summary>
		private float Simplex(float x, float y)
		{
			float s = (x + y) * SKEW;
			int i = (int)Math.Floor(x + s);
			int j = (int)Math.Floor(y + s);
			float t = (i + j) * UNSKEW;
			float x0 = x - (i - t);
			float y0 = y - (j - t);

			int i1 = x0 > y0 ? 1 : 0;
			int j1 = 1 - i1;

			float x1 = x0 - i1 + UNSKEW;
			float y1 = y0 - j1 + UNSKEW;
			float x2 = x0 - 1 + 2 * UNSKEW;
			float y2 = y0 - 1 + 2 * UNSKEW;

			int ii = i & 255;
			int jj = j & 255;

			return 70f * (Corner(x0, y0, perm[ii + perm[jj]]) + Corner(x1, y1, perm[ii + i1 + perm[jj + j1]]) + Corner(x2, y2, perm[ii + 1 + perm[jj + 1]]));
		}

		private static float Corner(float x, float y, int g)
		{
			float t = 0.5f - x * x - y * y;
			if (t < 0)
				return 0;
			t *= t;
			g %= 12;
			return t * t * (GRAD_X[g] * x + GRAD_Y[g] * y);
		}

		private static uint Hash(uint h)
		{
			h ^= h >> 16;
			h *= 0x7feb352d;
			h ^= h >> 15;
			h *= 0x846ca68b;
			h ^= h >> 16;
			return h;
		}
	}
}
