/*
 * Holds a shared float constant for one full turn in radians.
 */
using System;

namespace Cricket.Main
{
	public static class MathFunctions
	{
		/// <summary>
		/// Computed in double, then rounded once to float.
		/// </summary>
		public static readonly float TwoPI = (float)(Math.PI * 2.0);
	}
}
