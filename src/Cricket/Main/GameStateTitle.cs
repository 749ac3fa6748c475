/*
 * Runs the startup sequence: two centred splash images, then the logo growing along an easing
 * curve with a blinking prompt. count tracks the stage. During the splashes a key press, click or
 * 5-second timeout advances it. On the logo screen a key or click sets the parent's time, fades
 * out and replaces this state with the profile screen. Drawing happens only while this state is
 * the one the parent peeks at.
 */
using System;
using System.Drawing;

using Resources.Sprites;
using Resources.Models;
using Utility.Input;
using Utility.Graphics;

using Cricket.Main.GameObject;
using Cricket.Main.UI;

using CricketHeroesAndroid.Resources2.Maths;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateTitle : GameStateMenu
	{
		float total;
		/// <summary>
		/// Stage index: 0 and 1 are the splash images, 2 the logo screen; it stops at 2.
		/// </summary>
		int count;
		
		/// <summary>
		/// Not serialized and built lazily on the first logo frame, so it is recreated after
		/// deserialization.
		/// </summary>
		[NonSerialized] private EaseWatcher watcher1;
		
		AnimatedModel coin;
		
		[NonSerialized] private AnimatedModel test;
		float a;
		/// <summary>
		/// Start of the current splash's 5-second timer; reset on the first input frame and at each
		/// stage change.
		/// </summary>
		private DateTime countTime = DateTime.Now;
		
		public GameStateTitle()
		{
	
		}

		public override void ProcessInput(float ms)
		{
			if (firstRun) 
			{
				SDL.WaitForNoInput();
				firstRun = false;
				// Restarting the timer here means time spent before the first frame does not count
				// toward the first splash.
				countTime = DateTime.Now;
			}

			if ((SDL.KeyPressed 
			    || SDL.MouseClicked
			    || (count < 2 && DateTime.Now.Subtract(countTime).TotalMilliseconds > 5000))) 
			{
				SDL.Clear();
                
				if (count < 2) 
				{
			        count++;
				    countTime = DateTime.Now;
				}
				else 
				{
					TimeManager.Instance.SetTime(Parent, 14, 0, 0);
					ModalRenderFadeOut(()=>
					{
						// This state is removed before the profile state is added, so the profile
						// becomes the current state.
						BlankScreen();
						Parent.RemoveState();
						Parent.AddState(new GameStateProfile(true)); 
					});
			    }
			}
		}
		
		public override void ProcessVisual(float ms, float ms2)
		{
			// Drawing stops once another state type is the one peeked at, such as during the
			// switch to the profile screen.
			if (Parent.PeekIntoState.GetType() != typeof(GameStateTitle))
			{
				return;
			}

			if (count == 0)
			{
				float x = SpritesheetManager.Instance.GetSpriteSheet("powered-by-gamesparks").Sprites["powered-by-gamesparks"].Animations["base"].Frames[0].Width;
				float y = SpritesheetManager.Instance.GetSpriteSheet("powered-by-gamesparks").Sprites["powered-by-gamesparks"].Animations["base"].Frames[0].Height;
				SpritesheetManager.Instance.GetSpriteSheet("powered-by-gamesparks").BlitSprite2DAlpha3("powered-by-gamesparks", "base", 0, OpenGL.INNER_WIDTH / 2 - (x)/2, OpenGL.INNER_HEIGHT / 2 - (y)/2);
				return;
			}
			
			if (count == 1) 
			{
				float x = SpritesheetManager.Instance.GetSpriteSheet("powered-by").Sprites["powered-by"].Animations["base"].Frames[0].Width;
				float y = SpritesheetManager.Instance.GetSpriteSheet("powered-by").Sprites["powered-by"].Animations["base"].Frames[0].Height;
				SpritesheetManager.Instance.GetSpriteSheet("powered-by").BlitSprite2DAlpha3("powered-by", "base", 0, OpenGL.INNER_WIDTH / 2 - (x)/2, OpenGL.INNER_HEIGHT / 2 - (y)/2);
				return;
			} 

			if (watcher1 == null)
			{
				watcher1 = new EaseWatcher(5f, 120f, 1.5f, 20f, 100f, 1f, 5f); 
			}

			watcher1.Update(ms);

			BackgroundManager.Instance.Draw(this);			
			OpenGL.SetColour(Color.White);

			float lWidth = SpritesheetManager.Instance.GetSpriteSheet("logo").Sprites["logo"].Animations["base"].Frames[0].Width;
			float lHeight = SpritesheetManager.Instance.GetSpriteSheet("logo").Sprites["logo"].Animations["base"].Frames[0].Height;
			// Value is treated as a percentage of the sprite size: 100 draws the logo at full
			// size, 50 at half, always centred.
			var ratio = watcher1.Value / 100;
			lWidth *= ratio;
			lHeight *= ratio;

			SpritesheetManager.Instance.GetSpriteSheet("logo").BlitSprite2DAlphaScale2("logo", "base", 0, OpenGL.INNER_WIDTH / 2 - lWidth/2, OpenGL.INNER_HEIGHT / 2 - lHeight/2, 255, lWidth, lHeight, true);
			
			UICore.Blink("TAP TO PLAY");


		}
	}
}
