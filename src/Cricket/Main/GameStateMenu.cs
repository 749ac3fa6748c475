/*
 * Base class for menu screens: it derives from GameState and overrides both per-frame methods with
 * empty bodies for subclasses to fill.
 */
using System;
using Cricket.Main.UI;
using Utility;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateMenu : GameState
	{
		public GameStateMenu ()
		{
		}


		public override void ProcessInput (float ms)
		{
		}


		public override void ProcessVisual (float ms, float ms2)
		{
		}
	}
}
