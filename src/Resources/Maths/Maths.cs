using System;

namespace Cricket.Resources.Maths
{
	public static class Maths
	{
		/// <summary>
		/// True when (px, py) lies inside or on the ellipse centred at (ex, ey) with half-widths w
		/// and h, the same test the game states carry locally.
		/// </summary>
		public static bool IsPointInsideEllipse(float px, float py, float w, float h, float ex, float ey)
		{
			float dx = px - ex;
			float dy = py - ey;
			return dx * dx / (w * w) + dy * dy / (h * h) <= 1;
		}

		/// <summary>
		/// The smaller angle between two directions, from 0 to pi, whatever turn either is given
		/// in. For example, 0.1 and 2 pi - 0.1 are 0.2 apart.
		/// </summary>
		public static float DifferenceBetweenRadians(float a, float b)
		{
			double d = Math.Abs(a - b) % (2 * Math.PI);
			return (float)(d > Math.PI ? 2 * Math.PI - d : d);
		}

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}
	}
}
