using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Utility.Input;
using Random = Cricket.Resources.Maths.Random;

#pragma warning disable CS3021 // CLS compliance applies

namespace Cricket.Main
{
	/// <summary>
	/// Game state umpire animation.
	/// </summary>
	[Serializable]
	public class GameStateUmpireAnimation : GameStateCinematic
	{
		/// <summary>
		/// The last anim.
		/// </summary>
		public string lastAnim = "";
		/// <summary>
		/// The animation.
		/// </summary>
		public List<string> animation;
		/// <summary>
		/// The first anim.
		/// </summary>
		public bool firstAnim = true;
		/// <summary>
		/// The state send.
		/// </summary>
		public bool stateSend = true;
		/// <summary>
		/// The _last update.
		/// </summary>
		public DateTime _lastUpdate = DateTime.Now;
		/// <summary>
		/// The _last speed update.
		/// </summary>
		public DateTime _lastSpeedUpdate = DateTime.Now;
		/// <summary>
		/// The updates per second.
		/// </summary>
		public int updatesPerSecond = 5;
		/// <summary>
		/// The speed updates per second.
		/// </summary>
		public int speedUpdatesPerSecond = 20;
		/// <summary>
		/// The send speed.
		/// </summary>
		public bool sendSpeed = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="GameStateUmpireAnimation"/> class.
		/// </summary>
		/// <param name="animation">Animation.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="startStage">Start stage.</param>
		public GameStateUmpireAnimation(List<string> animation, Action callback = null, int startStage = 1) : base()
		{
			this.callback = callback;
			this.animation = animation;

			firstRun = true;

			// Starting at a later stage also preloads time1 to 40, which skips the opening wait of
			// the cinematic.
			if (startStage != 1)
			{
				stage = startStage;
				time1 = 40;
			}
		}

		/// <summary>
		/// Runs one frame of this screen from the caller's modal: input, then drawing.
		/// </summary>
		public void Update(float ms, float ratio)
		{
			ProcessInput(ms);
			ProcessVisual(ms, ratio);
		}

		/// <summary>
		/// Befores the input.
		/// </summary>
		public override void BeforeInput()
		{
			Parent.ResetStumps();
			Parent.ResetBall(false);
			Parent.ResetUmpires();
			Parent.ResetCamera();
		}

		/// <summary>
		/// Afters the show.
		/// </summary>
		public override void AfterShow()
		{
			GameInstance.celebrate = -1;
		}

		/// <summary>
		/// Gets the text.
		/// </summary>
		/// <returns>The text.</returns>
		public override string GetText()
		{
			string t = "";

			// The banner text comes from the most recent signal, checked in the order no-ball,
			// wide, four, six; any other signal gives an empty banner.
			if (lastAnim.IndexOf("noball") != -1)
			{
				t += "NO BALL!";
			}
			else if (lastAnim.IndexOf("wide") != -1)
			{
				t += "WIDE!";
			}
			else if (lastAnim.IndexOf("four") != -1)
			{
				t += "FOUR RUNS!";
			}
			else if (lastAnim.IndexOf("six") != -1)
			{
				t += "SIX RUNS!";
			}

			return t.Trim();
		}

		/// <summary>
		/// Gets the pause.
		/// </summary>
		/// <returns>The pause.</returns>
		public override int GetPause()
		{
			return 90;
		}

		/// <summary>
		/// Updates the input.
		/// </summary>
		/// <param name="ms">Milliseconds as a <see cref="System.Single"/>.</param>
		public override void UpdateInput(float ms)
		{
			if (stage > 1)
			{
				// Umpires advance only after stage 1, so a cinematic started at stage 1 holds them
				// still at first.
				for (int i = 0; i < 2; i++)
				{
					Parent.Umpires[i].Update(ms);
				}
			}

			Parent.Batsman[0].ForceStop();
			// Both batsmen are forced into idle every frame, idle4 for the striker and idle2 for
			// the non-striker, so that none of their play animations continue during the signal.
			Parent.Batsman[0].animation = Parent.IsFacing(Parent.Batsman[0].Name) ? "idle4" : "idle2";
			Parent.Batsman[0].AnimationDone = true;
			Parent.Batsman[0].RepeatAnimation = false;

			Parent.Batsman[1].ForceStop();
			Parent.Batsman[1].animation = Parent.IsFacing(Parent.Batsman[1].Name) ? "idle4" : "idle2";
			Parent.Batsman[1].AnimationDone = true;
			Parent.Batsman[1].RepeatAnimation = false;

			if (firstAnim)
			{
				// Fielders are posed only once, about a quarter of them at random in "pose", so
				// they do not flicker between poses every frame.
				for (int i = 0; i < Parent.Fielders; i++)
				{
					Parent.Fielder[i].animation = Random.Rand.NextDouble() > 0.75 ? "pose" : "base";
					Parent.Fielder[i].AnimationDone = true;
					Parent.Fielder[i].RepeatAnimation = false;
				}

				firstAnim = false;
			}

			// The next queued signal starts only when the umpire is idle in a base animation or
			// has finished the current one; each signal is removed from the queue as it begins.
			if (Parent.Umpires[0].Animation.IndexOf("base") != -1 || Parent.Umpires[0].AnimationDone)
			{
				if (animation.Count > 0)
				{
					// IgnoreSwitch is set around the animation change, so the umpire restarts at
					// frame 0 on the new signal.
					Parent.Umpires[0].IgnoreSwitch = true;
					Parent.Umpires[0].Frame = 0;
					Parent.Umpires[0].Animation = animation[0];
					Parent.Umpires[0].AnimationDone = false;
					Parent.Umpires[0].IgnoreSwitch = false;
					Parent.Umpires[0].RepeatAnimation = false;
					lastAnim = animation[0];
					animation.RemoveAt(0);

					if (lastAnim.IndexOf("four") != -1)
					{
						// A random commentary clip, numbered from 1 up to the resource count, is
						// picked with a random parameter between 50 and 99.
						GameInstance.EnqueueSound("comment_runs_4_0" + (1 + (Random.Rand.Next() % SDL.GetCountOfResources("comment_runs_4_0"))).ToString(), 1f, 50 + (Random.Rand.Next() % 50));
					}
					else if (lastAnim.IndexOf("six") != -1)
					{
						GameInstance.EnqueueSound("comment_runs_6_0" + (1 + (Random.Rand.Next() % SDL.GetCountOfResources("comment_runs_6_0"))).ToString(), 1f, 50 + (Random.Rand.Next() % 50));
					}
				}
			}

			if (Parent.Umpires[0].Animation.IndexOf("base") != -1 || Parent.Umpires[0].AnimationDone)
			{
				// The state finishes only when the queue is empty, the umpire is idle or finished,
				// and the stage has passed 5.
				if (animation.Count == 0 && stage > 5)
				{
					IsDone = true;
				}
			}
		}
	}
}
