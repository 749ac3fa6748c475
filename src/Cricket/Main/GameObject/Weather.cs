/*
 * Converts angles from degrees to radians.
 */
using System;

namespace Cricket.Main.GameObject
{
	public static class Weather
	{
		public static float deg2rad(float degrees)
		{
			// Scales by pi/180 in float, so 90 gives about 1.5708.
			return degrees * (float)Math.PI / 180f;
		}
	}
}
