/*
 * Produces repeatable 2D noise from one integer seed. The constructor shuffles the bytes 0 to 255
 * with a seeded System.Random and stores the result twice over in a 512-entry table. GetNoise then
 * follows the mode chosen with SetNoiseType: it either hashes the floored coordinates with the
 * seed, or blends three octaves of simplex noise whose corner gradients come from that table.
 */
using System;

namespace Cricket.Main.GameObject
{
	/// <summary>
	/// Seeded 2D noise for the cloud maps. WhiteNoise gives an independent value per whole
	/// coordinate; SimplexFractal sums simplex noise over octaves (each at twice the frequency and
	/// half the weight of the last). GetNoise returns roughly -1 to 1.
	/// </summary>
	[Serializable]
	public class FastNoise
	{
		public enum NoiseType { WhiteNoise, SimplexFractal }

		private const float FREQUENCY = 0.01f;
		private const int OCTAVES = 3;
		private static readonly float F2 = 0.5f * ((float)Math.Sqrt(3) - 1f);
		private static readonly float G2 = (3f - (float)Math.Sqrt(3)) / 6f;

		private readonly int seed;
		/// <summary>
		/// Holding the shuffle twice lets Simplex index perm[ii + 1 + perm[jj + 1]], which is at
		/// most 256 + 255 = 511, without masking again.
		/// </summary>
		private readonly byte[] perm = new byte[512];
		private NoiseType noiseType = NoiseType.SimplexFractal;

		public FastNoise(int seed)
		{
			this.seed = seed;
			byte[] p = new byte[256];
			for (int i = 0; i < 256; i++) p[i] = (byte)i;
			System.Random r = new System.Random(seed);
			for (int i = 255; i > 0; i--)
			{
				int j = r.Next(i + 1);
				byte t = p[i]; p[i] = p[j]; p[j] = t;
			}
			for (int i = 0; i < 512; i++) perm[i] = p[i & 255];
		}

		public void SetNoiseType(NoiseType type)
		{
			noiseType = type;
		}

		public float GetNoise(float x, float y)
		{
			if (noiseType == NoiseType.WhiteNoise)
				return White((int)Math.Floor(x), (int)Math.Floor(y));
			// Octave frequencies are 0.01, 0.02 and 0.04 with weights 1, 0.5 and 0.25; dividing
			// the sum by 1.75 keeps the blend in the range of a single octave.
			float sum = 0f, weight = 0f, amplitude = 1f, frequency = FREQUENCY;
			for (int o = 0; o < OCTAVES; o++)
			{
				sum += amplitude * Simplex(x * frequency, y * frequency);
				weight += amplitude;
				amplitude *= 0.5f;
				frequency *= 2f;
			}
			return sum / weight;
		}

		private float White(int x, int y)
		{
			unchecked
			{
				uint h = (uint)seed;
				h ^= (uint)x * 0x27d4eb2dU;
				h = (h ^ (h >> 15)) * 0x85ebca6bU;
				h ^= (uint)y * 0x165667b1U;
				h = (h ^ (h >> 13)) * 0xc2b2ae35U;
				h ^= h >> 16;
				// Scales the 32-bit hash to -1 when h is 0 and to 1 when h is uint.MaxValue.
				return h / (float)uint.MaxValue * 2f - 1f;
			}
		}

		private float Simplex(float x, float y)
		{
			// Skewing by F2 finds the simplex cell, and unskewing with G2 gives the point's offset
			// from that cell's first corner.
			float s = (x + y) * F2;
			int i = (int)Math.Floor(x + s);
			int j = (int)Math.Floor(y + s);
			float t = (i + j) * G2;
			float x0 = x - (i - t);
			float y0 = y - (j - t);
			// The middle corner is (1, 0) below the diagonal, where x0 > y0, and (0, 1) otherwise.
			int i1 = x0 > y0 ? 1 : 0;
			int j1 = x0 > y0 ? 0 : 1;
			float x1 = x0 - i1 + G2, y1 = y0 - j1 + G2;
			float x2 = x0 - 1f + 2f * G2, y2 = y0 - 1f + 2f * G2;
			int ii = i & 255, jj = j & 255;
			float n = Corner(perm[ii + perm[jj]], x0, y0)
				+ Corner(perm[ii + i1 + perm[jj + j1]], x1, y1)
				+ Corner(perm[ii + 1 + perm[jj + 1]], x2, y2);
			// The factor 70 scales the summed corner contributions to about -1 to 1.
			return 70f * n;
		}

		// One corner's share: a falloff of radius 0.5 times the dot with one of eight gradients.
		private static float Corner(int hash, float x, float y)
		{
			float t = 0.5f - x * x - y * y;
			if (t < 0) return 0f;
			float gx, gy;
			switch (hash & 7)
			{
				case 0: gx = 1; gy = 1; break;
				case 1: gx = -1; gy = 1; break;
				case 2: gx = 1; gy = -1; break;
				case 3: gx = -1; gy = -1; break;
				case 4: gx = 1; gy = 0; break;
				case 5: gx = -1; gy = 0; break;
				case 6: gx = 0; gy = 1; break;
				default: gx = 0; gy = -1; break;
			}
			t *= t;
			return t * t * (gx * x + gy * y);
		}
	}
}
