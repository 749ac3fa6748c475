using System;

namespace Cricket.Resources.Maths
{
	public static class Random
	{
		/// <summary>
		/// The game's shared generator, seeded from the clock at start-up.
		/// </summary>
		public static MersenneTwister Rand = new MersenneTwister((int)DateTime.Now.Ticks);
	}
}
