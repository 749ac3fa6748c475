/*
 * Game state for a rain delay: each input tick moves the parent match's clock forward by a random
 * amount, and top-level unsimulated matches show a RAIN DELAY message in a centered box.
 */
using System;
using OpenTK;
using System.Drawing;
using Utility;
using Utility.Graphics;
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using Cricket.Resources.Maths;
using Resources.Fonts;

namespace Cricket.Main
{
	[System.Serializable]
	public class GameStateRainDelay : GameState
	{
		public GameStateRainDelay ()
		{
		}

		public override void ProcessInput(float ms)
		{
			// Step is TIME_UPDATE × random factor in [150, 450) × 40 × elapsed seconds; e.g. ms =
			// 500 and NextDouble 0.5 give TIME_UPDATE × 300 × 40 × 0.5 = 6000 × TIME_UPDATE.
			TimeManager.Instance.Time(Parent, TimeManager.Instance.Time(Parent) + GameInstance.TIME_UPDATE * (150 + (float)GameStateRainDelay.r.NextDouble() * 300) * 40 * ( ms / 1000));
		}

		public override void ProcessVisual(float ms, float ms2)
		{
			// Skips drawing during any simulation mode, in a child match (Index is not -1), or when
			// child matches exist.
			if (Parent.SimulateFromStart || Parent.SimulateUntilNextFormat || Parent.SimulateUntilGame || Parent.Index != -1 || Parent.Child.Count > 0)
				return;

			global::Resources.Fonts.Font font = Theme.DefaultFont;

			// A 240 by 40 box centered on the inner screen area.
			UICore.DrawWindow(
				OpenGL.INNER_WIDTH / 2 - 120,
				OpenGL.INNER_HEIGHT / 2 - 20,
				OpenGL.INNER_WIDTH / 2 + 120,
				OpenGL.INNER_HEIGHT / 2 + 20,
				null
			);
			UICore.ShowMessage("RAIN DELAY", Color.White, false, true, false);
		}

		#region Fields

		static MersenneTwister r = Cricket.Resources.Maths.Random.Rand;

		#endregion


	}
}
