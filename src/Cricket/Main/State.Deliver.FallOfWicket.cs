/*
 * Runs the scene after a wicket falls, then hands play to the next game state. On its first
 * ProcessInput call it reads the dismissal text in the BallStatistics Aux field. From that text it
 * plays crowd sounds, walks the out batsman off and sends fielders, keeper and bowler to gather
 * and celebrate. Later calls handle the catcher's follow-up, the gathering point in tag and
 * one-time high fives. ProcessVisual steps every object, pushes overlapping fielders apart,
 * records replay frames and draws the dismissal banner. Once the wait ends, the ball is added to
 * the innings, InningBreak advances the Test clock, and the next state is pushed or switched in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Utility.Maths;
using Cricket.Main.GameObject;
using OpenGL = global::Utility.Graphics.OpenGL;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateFallOfWicket : GameState
	{
		/// <summary>
		/// Set to true by ProcessVisual when the dismissal text starts with "b ".
		/// </summary>
		public bool IsBowled;

		private bool first = true;
		private List<Cricket.Main.UI.MenuOption> _option = new List<Cricket.Main.UI.MenuOption>();
		private DateTime start1 = DateTime.Now;
		/// <summary>
		/// Holds the index pairs, in both "i;j" and "j;i" order, of players who have already
		/// high-fived. This stops a pair from repeating it. The indices are positions in the list
		/// built in ProcessInput: fielders first, then the keeper, then the bowler.
		/// </summary>
		private List<String> hi5 = new List<String>();

		public override bool CanInteract()
		{
			return false;
		}

		private bool start;
		private DateTime timer;

		public bool stateSend = true;

		void CorrectPoint(Vector3D o, Vector3D p)
		{
		}

		/// <summary>
		/// Replaces the option list with a new empty list; ProcessInput calls this when the cursor
		/// is in the bottom strip.
		/// </summary>
		public override void CreateMenu(bool onlyList = false)
		{
			_option = new List<Cricket.Main.UI.MenuOption>();
		}

		BallStatistics Stat { get; set; }
		int ofacing { get; set; }
		GameStateDeliver State { get; set; }

		/// <summary>
		/// Index of the fielder whose dive or catch animation was seen at setup, or -1 when there
		/// is none. pfidx keeps the previous value after fidx is cleared, so the later gathering
		/// check can still look at that fielder.
		/// </summary>
		int fidx = -1;
		int pfidx = -1;

		/// <summary>
		/// Because this field is NonSerialized, it goes back to false when the state is
		/// deserialized.
		/// </summary>
		[NonSerialized]
		private bool relationshipAdjusted;

		private int facing1;

		private int frames = 0;
		private float wakeup;

		private static global::Utility.Graphics.Colour disable = new global::Utility.Graphics.Colour(0.5f, 0.5f, 0.5f, 1f);

		/// <summary>
		/// _ofacing is the striker's index (0 or 1) for the wicket ball. _state is the delivery
		/// state whose simAux and battingAux are read later. firstRun is set so that the next
		/// ProcessInput does the one-time scene setup.
		/// </summary>
		public GameStateFallOfWicket(BallStatistics stat, int _ofacing, GameStateDeliver _state)
		{
			State = _state;
			ofacing = _ofacing;
			Stat = stat;
			start = false;
			timer = DateTime.Now;
			firstRun = true;
		}

		/// <summary>
		/// Set on a catch when the striker's Y is greater than the non-striker's. Before the state
		/// is left, it flips the innings' Facing between 0 and 1.
		/// </summary>
		bool crossed = false;

		/// <summary>
		/// The point the other players gather around. When it is taken from a player, it holds that
		/// player's Position object itself rather than a Copy(). ProcessVisual also copies it into
		/// the camera follow point.
		/// </summary>
		Vector3D tag;

		bool wasCatch = false;

		/// <summary>
		/// One flag per fielder, set once the fielder gets within 20 units of its target. A flagged
		/// fielder is no longer sent back toward tag.
		/// </summary>
		public bool[] done = new bool[9];

		/// <summary>
		/// Only acts in Test mode. It looks ten minutes (600 time units) past the current game
		/// time. If that passes the next break, it moves InningBreak one step, in the order 0, 1,
		/// 2, 3, at most one step per call. Lunch is the starting time plus 7200. Tea is lunch plus
		/// 1800 plus 7200, and close of play is tea plus 900 plus 7200. For example, a start of
		/// 36000 gives lunch 43200, tea 52200 and close 60300.
		/// </summary>
		public void InningBreak()
		{
			if (this.Parent.Mode != GameInstance.GameMode.Test)
				return;

			// The break counter is saved before the checks so the code can tell whether a new
			// break was reached.
			int inn = this.Parent.InningBreak;

			float time = Cricket.Main.GameObject.TimeManager.Instance.Time(this.Parent);
			float end = Cricket.Main.GameObject.TimeManager.Instance.Time(this.Parent) 
				+ 600;

			int lunch = (int)Cricket.Main.GameObject.TimeManager.Instance.StartingTime("") + 7200;

			int tea = (int)(lunch + (3600f / 2) + 7200);

			int end_day = (int)(tea + (3600f / 4) + 7200);

			if (this.Parent.InningBreak < 1 && end >= lunch)
			{
				this.Parent.InningBreak = 1;
			}
			else if (this.Parent.InningBreak == 1 && end >= tea)
			{
				this.Parent.InningBreak = 2;
			}
			else if (this.Parent.InningBreak == 2 && end >= end_day)
			{
				this.Parent.InningBreak = 3;
			}

			// If no step was taken, no break screen is shown.
			if (this.Parent.InningBreak == inn)
				return;

			switch (this.Parent.inningBreak)
			{
				// Lunch and tea build a GameStateInningBreak screen. Any other value only copies
				// the break into lastInningBreak.
				case 1:
					GameState newState = new GameStateInningBreak("LUNCH BREAK", 30);
					newState.Parent = this.Parent;

					// In a quick sim no modal is added, so the break is counted but never shown.
					if (!this.Parent.QuickSim)
					{
						// modal1 is declared as null first so that the lambda can refer to itself
						// and remove its own modal once the break screen reports IsDone. Until
						// then, each modal tick draws the break state in 2D and pumps the OpenGL,
						// SDL and UI events.
						System.Action modal1 = null;
						modal1 = Game.AddModal(() =>
						{
							if (((GameStateInningBreak)newState).IsDone)
							{
								Game.RemoveModal(modal1);

								// When the Interval option is 0, the current inning number and
								// over count are recorded as the new starting point once the break
								// ends.
								if (Cricket.Main.GameObject.OptionsManager.Instance.Interval == 0)
								{
									this.Parent.inningNumberStart = this.Parent.InningNumber;
									this.Parent.overStart = this.Parent.InningStatistics
									[this.Parent.InningNumber].Over.Count;
								}
							}
							else
							{
								global::Utility.Graphics.OpenGL.Init2D(true);

								newState.ProcessInput(1f);
								newState.ProcessVisual(1f, 1f);

								global::Utility.Graphics.OpenGL.Update();
								global::Utility.Input.SDL.Update();
								UI.UICore.DoEvents();

								global::Utility.Graphics.OpenGL.Stop2D();
							}
						}, false);
					}
					break;
				case 2:
					newState = new GameStateInningBreak("TEA BREAK", 15);
					newState.Parent = this.Parent;

					if (!this.Parent.QuickSim)
					{
						System.Action modal1 = null;
						modal1 = Game.AddModal(() =>
						{
							if (((GameStateInningBreak)newState).IsDone)
							{
								Game.RemoveModal(modal1);

								if (Cricket.Main.GameObject.OptionsManager.Instance.Interval == 0)
								{
									this.Parent.inningNumberStart = this.Parent.InningNumber;
									this.Parent.overStart = this.Parent.InningStatistics
									[this.Parent.InningNumber].Over.Count;
								}
							}
							else
							{
								global::Utility.Graphics.OpenGL.Init2D(true);

								newState.ProcessInput(1f);
								newState.ProcessVisual(1f, 1f);

								global::Utility.Graphics.OpenGL.Update();
								global::Utility.Input.SDL.Update();
								global::Utility.Graphics.OpenGL.Stop2D();

								UI.UICore.DoEvents();
							}
						}, false);
					}
					break;
				default:
					this.Parent.lastInningBreak = this.Parent.inningBreak;
					break;
			}
		}

		/// <summary>
		/// Used for bowled and lbw dismissals. It picks batsman 0 if its name matches Stat.Batsman,
		/// and batsman 1 otherwise. That player is sent running toward Y = -PITCH_LENGTH/2 + 20 -
		/// height. For example, with a pitch length of 400 and a height of 30, the target Y is -200
		/// + 20 - 30 = -210.
		/// </summary>
		private void RunBack(float ms)
		{
			int i = this.Parent.Batsman[0].Name == this.Stat.Batsman ? 0 : 1;

			this.Parent.Batsman[i].SubState = Player.PlayerSubState.DirectionSouth;
			this.Parent.Batsman[i].State = Player.PlayerState.Running;
			this.Parent.Batsman[i].RepeatAnimation = true;

			var target = this.Parent.Batsman[i].Position.Copy();
			target.Y = 0 - PitchDescription.PITCH_LENGTH / 2 + 20
				- PlayerDescriptionManager.Instance.List[this.Parent.Batsman[i].Name].Height;

			var target2 = this.Parent.Batsman[1].Position.Copy();
			target2.Y = PitchDescription.PITCH_LENGTH / 2 - 24;

			this.Parent.Batsman[i].MoveTo(ms, target, 1f, GameInstance.GameMode.None, this.Parent);

			// The direction and run_up animation are applied again after MoveTo, so they are what
			// the player shows when this method returns.
			this.Parent.Batsman[i].SubState = Player.PlayerSubState.DirectionSouth;
			this.Parent.Batsman[i].Animation = "run_up";
			this.Parent.Batsman[i].RepeatAnimation = true;
		}

		/// <summary>
		/// The gathering point used when the wicket is not a run out. After the first run, the
		/// bowler and keeper are sent to a point near it once their current animations finish.
		/// </summary>
		public Vector3D end;

		/// <summary>
		/// These make the follow-up move toward end happen only once each for the bowler and the
		/// keeper.
		/// </summary>
		public bool checkedBowler;
		public bool checkedKeeper;

		public override void ProcessInput(float ms)
		{
			// Returns unless this state is the current one. Passing ms at or below -999 skips that
			// check and forces processing anyway.
			if (this.Parent.PeekIntoState != this && ms > -999f)
				return;

			// The bottom 35 pixels act as a menu strip. It is built only while wakeup is positive,
			// which happens after mouse movement, and it is cleared when the cursor leaves the
			// strip or wakeup runs out.
			if (global::Utility.Input.SDL.MouseY > global::Utility.Graphics.OpenGL.INNER_HEIGHT - 35 && wakeup > 0f)
			{
				if (_option == null || _option.Count < 3)
				{
					this.CreateMenu();
				}
			}
			if (global::Utility.Input.SDL.MouseY < global::Utility.Graphics.OpenGL.INNER_HEIGHT - 35 || wakeup <= 0f)
			{
				_option.Clear();
			}

			if (this.firstRun)
			{
				// The cheer and the boo are weighted in opposite ways. If the bowling team is at
				// home, the cheer plays at full option volume and the boo at 0 to 0.25 of it. If
				// the bowling team is away, the weights swap. At a neutral ground both play at 0.5
				// to 1.0.
				if (!this.Parent.QuickSim && Cricket.Main.GameObject.OptionsManager.Instance.SoundVolume > 0.01)
				{
					var r = Cricket.Resources.Maths.Random.Rand;

					GameEngine.Resources.Sound.SoundManager.Instance.PlaySound("sounds"
						+ Game.PATH_SEPARATOR + "cheer" + (r.Next() % GameInstance.CHEER_SOUNDS) + ".ogg"
						, Cricket.Main.GameObject.OptionsManager.Instance.SoundVolume
						* (Cricket.Main.GameObject.TeamManager.Instance.IsNeutral(this.Parent) ? 0.5f + (float)r.NextDouble() * 0.5f :
						Cricket.Main.GameObject.TeamManager.Instance.IsHomeTeam(this.Parent.BowlingTeam, this.Parent) ? 1f : (float)r.NextDouble() * 0.25f
						), false);
					GameEngine.Resources.Sound.SoundManager.Instance.PlaySound("sounds" 
						+ Game.PATH_SEPARATOR + "boo" + (r.Next() % GameInstance.BOO_SOUNDS) + ".ogg"
						, Cricket.Main.GameObject.OptionsManager.Instance.SoundVolume
						* (Cricket.Main.GameObject.TeamManager.Instance.IsNeutral(this.Parent) ? 0.5f + (float)r.NextDouble() * 0.5f :
						Cricket.Main.GameObject.TeamManager.Instance.IsHomeTeam(this.Parent.BowlingTeam, this.Parent) ? (float)r.NextDouble() * 0.25f : 1f
						), false);
				}

				// The crowd loop volume follows the same rule as the cheer above.
				float volume = 1f * (Cricket.Main.GameObject.TeamManager.Instance.IsNeutral(this.Parent) ? 0.5f + (float)Cricket.Resources.Maths.Random.Rand.NextDouble() * 0.5f
					: Cricket.Main.GameObject.TeamManager.Instance.IsHomeTeam(this.Parent.BowlingTeam, this.Parent) ? 1f : (float)Cricket.Resources.Maths.Random.Rand.NextDouble() * 0.25f);

				if (!this.Parent.QuickSim)
				{
					// The suffix is 1 + Next() % count, which runs from 1 to count. With 3
					// resources this gives "crowd_cheer_01" to "crowd_cheer_03".
					if (Cricket.Main.GameObject.TeamManager.Instance.IsHomeTeam(this.Parent.BowlingTeam, this.Parent))
						global::Utility.Input.SDL.PlaySound("crowd_cheer_0" + (1 + Cricket.Resources.Maths.Random.Rand.Next()
							% global::Utility.Input.SDL.GetCountOfResources("crowd_cheer_0")), volume, 0, -1, 1f);
					else
						global::Utility.Input.SDL.PlaySound("crowd_boo_0" + (1 + Cricket.Resources.Maths.Random.Rand.Next()
							% global::Utility.Input.SDL.GetCountOfResources("crowd_boo_0")), volume, 0, -1, 1f);
				}

				GameInstance.throwup = true;

				if (this.Stat != null)
				{
					// Clamps the inning index to the last valid slot. With ExpectedInnings 2, an
					// array of length 4 and InningNumber 3, i is 2 and j is 1.
					int i = Math.Min(this.Parent.ExpectedInnings, this.Parent.InningStatistics.Length);

					int j = this.Parent.InningNumber < i
						? this.Parent.InningNumber : i - 1;

					var stat = this.Stat;

					String batsman = stat.ID;
					String Runs = ((this.Parent.InningStatistics[j].Batsman[batsman].Runs) + "");

					// The dismissal text uses "|" as a separator. Replacing it with spaces lets
					// the prefix tests below, such as "c ", "b " and "lbw ", match in either form.
					String comm = stat.Aux.Replace("|", " ");

					if (comm.StartsWith("c ") || comm.StartsWith("c|"))
					{
						if (this.Parent.Batsman[this.ofacing].Position.Y > this.Parent.Batsman[(this.ofacing + 1) % 2].Position.Y)
						{
							this.crossed = true;
						}

						// If the keeper's name appears in a catch text, the keeper took the catch.
						// The ball is then tossed up from the keeper: it is placed at height 15
						// with an upward speed between 0.3 and 1.3.
						if (comm.IndexOf(this.Parent.WicketKeeper.Name) != -1)
						{
							this.Parent.WicketKeeper.ForceStop();
							this.Parent.WicketKeeper.IgnoreSwitch = true;
							this.Parent.WicketKeeper.State = Player.PlayerState.Waiting;
							this.Parent.WicketKeeper.SubState = Player.PlayerSubState.DirectionSouth;

							this.Parent.WicketKeeper.Animation = "throwball_up";
							this.Parent.WicketKeeper.RepeatAnimation = false;
							this.Parent.WicketKeeper.IgnoreSwitch = false;

							var r = Cricket.Resources.Maths.Random.Rand;
							Ball.Instance(this.Parent).Velocity = new Vector3D(0f, 0f, 0.3f + (float)r.NextDouble() * 1f);

							Ball.Instance(this.Parent).State = Ball.BallState.None;
							Ball.Instance(this.Parent).Position = this.Parent.WicketKeeper.Position.Copy();
							Ball.Instance(this.Parent).Position.Z = 15f;

							this.pfidx = this.fidx;
							this.fidx = -1;
						}
					}

					if (comm.StartsWith("b ") || comm.StartsWith("lbw "))
					{
						this.RunBack(ms);
					}

					// In every mode except Beach and HongKongSixes, the batsman whose name equals
					// the stat ID walks toward the boundary. The walk uses the Y of the stumps
					// chosen from the other batsman's side of the pitch.
					if (this.Parent.Mode != GameInstance.GameMode.Beach 
						&& this.Parent.Mode != GameInstance.GameMode.HongKongSixes)
					{
						int outIndex = -1;

						if (this.Parent.Batsman[0].Name == batsman)
						{
							outIndex = 0;
						}
						else
						{
							outIndex = 1;
						}

						this.Parent.Batsman[outIndex].ForceStop();
						this.Parent.Batsman[outIndex].WalkInto(1f, new Vector3D(Cricket.Main.GameObject.Field.Instance(this.Parent).BoundaryRadiusW
							, this.Parent.Batsman[(outIndex + 1) % 2].Position.Y < 0f ? this.Parent.Stumps[1].Position.Y : this.Parent.Stumps[0].Position.Y, 0f), 0.75f, this.Parent.Mode);
						this.Parent.Batsman[outIndex].State = Player.PlayerState.Waiting;

						this.Parent.wicketIdx = outIndex;

						var r = Cricket.Resources.Maths.Random.Rand;

						if (!this.Parent.QuickSim)
						{
							// For any dismissal except a run out, the last fielder in index order
							// with a dive or catch animation becomes fidx. Every other non-diving
							// fielder heads near the keeper if Stumps[0] is broken, or near the
							// bowler otherwise. Each axis gets an offset of -32 to -1, because
							// Next() % 32 runs from 0 to 31. For example, a keeper at X 10 gives a
							// target X between -22 and 9.
							if (stat.Aux.IndexOf("run out") == -1)
							{
								for (int k = 0; k < this.Parent.Fielders; k++)
								{
									if (this.Parent.Fielder[k].Animation.IndexOf("dive") != -1
									|| this.Parent.Fielder[k].Animation.IndexOf("catch") != -1)
									{
										this.fidx = k;
									}

									if (this.Parent.Fielder[k].Animation.IndexOf("dive") == -1 && this.fidx != k)
									{
										this.end = (this.Parent.Stumps[0].Animation == "broken"
											? this.Parent.WicketKeeper.Position.Copy() : this.Parent.Bowler.Position.Copy());

										this.end.X += -32 + r.Next() % 32;
										this.end.Y += -32 + r.Next() % 32;

										this.CorrectPoint(this.end, this.Parent.Fielder[k].Position);

										this.Parent.Fielder[k].MoveTo(ms, this.end, 1.2f, this.Parent.Mode, this.Parent);
									}
								}

								// The keeper also moves to the gathering point unless it is
								// diving.
								if (this.Parent.WicketKeeper.Animation.IndexOf("dive") == -1)
								{
									this.end = (this.Parent.Stumps[0].Animation == "broken"
												? this.Parent.WicketKeeper.Position.Copy() : this.Parent.Bowler.Position.Copy());

									this.end.X += -32 + r.Next() % 32;
									this.end.Y += -32 + r.Next() % 32;

									this.CorrectPoint(this.end, this.Parent.WicketKeeper.Position);

									this.Parent.WicketKeeper.MoveTo(ms, this.end, 1.2f, this.Parent.Mode, this.Parent);
								}
							}
							else
							{
								// For a run out, the second "|" field of Aux names the thrower. A
								// name wrapped in parentheses loses its first and last characters,
								// so "(name)" becomes "name".
								int throwerIndex = -1;

								Vector3D p = null;
								
								string input = stat.Aux.Split('|')[1];

								if (input.StartsWith("("))
									input = input.Substring(1, input.Length - 2);

								// Fielders are matched by index, while the bowler and keeper get 9
								// and 10 so they can be told apart from fielder indices. A later
								// match overrides an earlier one. The thrower's position becomes
								// both tag and the gathering point p.
								for (int k = 0; k < this.Parent.Fielders; k++)
								{
									if (Cricket.Resources.Strings.Strings.Strip(this.Parent.Fielder[k].Name) == input)
									{
										throwerIndex = k;
										this.tag = this.Parent.Fielder[k].Position;
										p = this.Parent.Fielder[k].Position.Copy();
									}
								}

								if (Cricket.Resources.Strings.Strings.Strip(this.Parent.Bowler.Name) == input)
								{
									throwerIndex = 9;
									this.tag = this.Parent.Bowler.Position;
									p = this.Parent.Bowler.Position.Copy();
								}

								if (Cricket.Resources.Strings.Strings.Strip(this.Parent.WicketKeeper.Name) == input)
								{
									throwerIndex = 10;
									this.tag = this.Parent.WicketKeeper.Position;
									p = this.Parent.WicketKeeper.Position.Copy();
								}

								// Every fielder that is not the thrower and is not in a throw
								// animation heads near p. The bowler and keeper follow unless one
								// of them is the thrower.
								for (int k = 0; k < this.Parent.Fielders; k++)
								{
									if (k != throwerIndex && this.Parent.Fielder[k].Animation.IndexOf("throw") == -1)
									{
										Vector3D end = p.Copy();

										end.X += -32 + r.Next() % 32;
										end.Y += -32 + r.Next() % 32;

										this.CorrectPoint(end, this.Parent.Fielder[k].Position);

										this.Parent.Fielder[k].MoveTo(ms, end, 1.2f, this.Parent.Mode, this.Parent);
									}
								}

								if (throwerIndex != 9)
								{
									Vector3D end = p.Copy();

									end.X += -32 + r.Next() % 32;
									end.Y += -32 + r.Next() % 32;

									this.CorrectPoint(end, this.Parent.Bowler.Position);

									this.Parent.Bowler.MoveTo(ms, end, 1.2f, this.Parent.Mode, this.Parent);
								}

								if (throwerIndex != 10)
								{
									Vector3D end = p.Copy();

									end.X += -32 + r.Next() % 32;
									end.Y += -32 + r.Next() % 32;

									this.CorrectPoint(end, this.Parent.WicketKeeper.Position);

									this.Parent.WicketKeeper.MoveTo(ms, end, 1.2f, this.Parent.Mode, this.Parent);
								}
							}
						}
					}

					// Skipped while the bowler plays a stumping animation. If Stat.Fielder is the
					// bowler, the bowler celebrates; otherwise the keeper does. Each has an even
					// chance of Taunt or Jog.
					if (!this.Parent.QuickSim && this.Parent.Bowler.Animation.IndexOf("stump") == -1)
					{
						if (this.Stat.Fielder == this.Parent.Bowler.Name)
						{
							this.Parent.Bowler.ForceStop();
							this.Parent.Bowler.IgnoreSwitch = true;
							this.Parent.Bowler.SubState = Player.PlayerSubState.Celebrate;
							this.Parent.Bowler.State = Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.5
								? Player.PlayerState.Taunt : Player.PlayerState.Jog;
							this.Parent.Bowler.IgnoreSwitch = false;
						}
						else
						{
							this.Parent.WicketKeeper.ForceStop();
							this.Parent.WicketKeeper.IgnoreSwitch = true;
							this.Parent.WicketKeeper.SubState = Player.PlayerSubState.Celebrate;
							this.Parent.WicketKeeper.State = Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.5
								? Player.PlayerState.Taunt : Player.PlayerState.Jog;
							this.Parent.WicketKeeper.IgnoreSwitch = false;
						}
					}
				}

				// Cleared here so that the whole setup above runs once per state.
				this.firstRun = false;
			}

			// end is only set on the non-run-out path, so this second move happens only there.
			if (this.end != null)
			{
				if (this.Parent.Bowler.AnimationDone && !this.checkedBowler)
				{
					this.checkedBowler = true;

					var r = Cricket.Resources.Maths.Random.Rand;

					var target1 = this.end.Copy();

					target1.X += -32 + r.Next() % 32;
					target1.Y += -32 + r.Next() % 32;

					this.CorrectPoint(target1, this.Parent.Bowler.Position);

					this.Parent.Bowler.MoveTo(ms, target1, 1.2f, this.Parent.Mode, this.Parent);
				}

				if (this.Parent.WicketKeeper.AnimationDone && !this.checkedKeeper)
				{
					this.checkedKeeper = true;

					var r = Cricket.Resources.Maths.Random.Rand;

					var target2 = this.end.Copy();

					target2.X += -32 + r.Next() % 32;
					target2.Y += -32 + r.Next() % 32;

					this.CorrectPoint(target2, this.Parent.WicketKeeper.Position);

					this.Parent.WicketKeeper.MoveTo(ms, target2, 1.2f, this.Parent.Mode, this.Parent);
				}
			}

			// Runs once the catching fielder's dive or catch animation has ended. There is an even
			// chance of tossing the ball up, as the keeper does. Otherwise the fielder picks Taunt
			// (1/2), Jog (1/4) or Shuffle (1/4). Clearing fidx afterwards makes this happen once
			// per catch.
			if (this.fidx != -1
			&& this.Parent.Fielder[this.fidx].Animation.IndexOf("dive") == -1
			&& this.Parent.Fielder[this.fidx].Animation.IndexOf("catch") == -1)
			{
				this.Parent.Fielder[this.fidx].ForceStop();
				this.Parent.Fielder[this.fidx].IgnoreSwitch = true;
				this.Parent.Fielder[this.fidx].State = Player.PlayerState.Waiting;
				this.Parent.Fielder[this.fidx].SubState = Player.PlayerSubState.DirectionSouth;
				if (Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.5)
				{
					this.Parent.Fielder[this.fidx].Animation = "throwball_up";
					this.Parent.Fielder[this.fidx].RepeatAnimation = false;
					this.Parent.Fielder[this.fidx].IgnoreSwitch = false;

					var r = Cricket.Resources.Maths.Random.Rand;
					Ball.Instance(this.Parent).Velocity = new Vector3D(0f, 0f, 0.3f + (float)r.NextDouble() * 1f);

					Ball.Instance(this.Parent).State = Ball.BallState.None;
					Ball.Instance(this.Parent).Position = this.Parent.Fielder[this.fidx].Position.Copy();
					Ball.Instance(this.Parent).Position.Z = 15f;
				}
				else
				{
					this.Parent.Fielder[this.fidx].State = Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.5
						? Player.PlayerState.Taunt : Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.5 ? Player.PlayerState.Jog
						: Player.PlayerState.Shuffle;
				}

				this.pfidx = this.fidx;
				this.fidx = -1;
			}

			// Once the catcher is known and not throwing, and no gathering point exists yet, tag
			// becomes the keeper's position if Stumps[0] is broken, or the bowler's otherwise.
			// ProcessVisual then sends idle fielders toward it.
			if (this.fidx == -1 && this.pfidx != -1 && tag == null
				&& this.Parent.Fielder[this.pfidx].Animation.IndexOf("throw") == -1)
			{
				if (this.Parent.Stumps[0].Animation == "broken")
					tag = this.Parent.WicketKeeper.Position;
				else 
					tag = this.Parent.Bowler.Position;

				GameInstance.throwup = false;
			}

			// The order of fielders, then keeper, then bowler fixes the indices stored in hi5.
			List<Player> list = new List<Player>();
			for (int i = 0; i < this.Parent.Fielders; i++)
				list.Add(this.Parent.Fielder[i]);
			list.Add(this.Parent.WicketKeeper);
			list.Add(this.Parent.Bowler);

			// Checks each unordered pair once. Two players high-five when both are standing still,
			// neither is already in a "high" animation, the pair is not yet recorded and they are
			// under 32 units apart. diveVector is set to point at the partner.
			for (int i = 0; i < list.Count; i++)
			{
				for (int j = i + 1; j < list.Count; j++)
				{
					if (!list[i].Moving && !list[j].Moving)
					{
						String pair = i.ToString() + ";" + j.ToString();
						String pair2 = j.ToString() + ";" + i.ToString();

						if (!this.hi5.Contains(pair) && !this.hi5.Contains(pair2)
						&& list[i].Animation.IndexOf("high") == -1 && list[j].Animation.IndexOf("high") == -1
						&& list[i].Position.Sub(list[j].Position).Length() < 32f)
						{
							this.hi5.Add(pair);
							this.hi5.Add(pair2);

							list[i].IgnoreSwitch = true;
							list[i].State = Player.PlayerState.Waiting;
							list[i].SubState = Player.PlayerSubState.DirectionSouth;
							list[i].Animation = "high5";
							list[i].RepeatAnimation = false;
							list[i].IgnoreSwitch = false;

							list[i].diveVector = new Vector3D(list[j].Position.X - list[i].Position.X
								, list[j].Position.Y - list[i].Position.Y, 0f);

							list[j].IgnoreSwitch = true;
							list[j].State = Player.PlayerState.Waiting;
							list[j].SubState = Player.PlayerSubState.DirectionSouth;
							list[j].Animation = "high5";
							list[j].RepeatAnimation = false;
							list[j].IgnoreSwitch = false;

							list[j].diveVector = new Vector3D(list[i].Position.X - list[j].Position.X
								, list[i].Position.Y - list[j].Position.Y, 0f);
						}
					}
				}
			}

			this.Parent.LastHand = PlayerDescription.HandType.None;

			int inningNumber = this.Parent.InningNumber;

			// Done once per state. After a lofted shot with batting aggressiveness under 200, the
			// striker's relationship with the non-striker drops by 1.
			if (State != null && State.simAux != null && State.battingAux != null
				&& State.simAux.lofted && !this.relationshipAdjusted)
			{
				this.relationshipAdjusted = true;
				string batsman = this.Parent.Batsman[this.ofacing].Name;
				string nonstriker = this.Parent.Batsman[(this.ofacing + 1) % 2].Name;

				if (State.battingAux.aggressiveness < 200f)
					PlayerDescriptionManager.Instance.List[batsman].AdjustRelationship(nonstriker, -1, true);
			}

			// A quick sim or a missing stat leaves at once, with no waiting for input.
			if (this.Parent.QuickSim || this.Stat == null)
			{
				if (this.Stat != null)
				{
					// The ball is added with 0.975 in Test mode and 0.5 otherwise.
					this.Parent.InningStatistics[this.Parent.InningNumber].AddBall(this.Stat, ofacing
						, this.Parent.Mode == GameInstance.GameMode.Test ? 0.975f : 0.5f, this.Parent, State);
				}

				if (this.Parent.QuickSim && this.Parent.QuickSimEnd == 10101f)
				{
					this.Parent.QuickSim = false;
					this.Parent.QuickSimEnd = -1f;
				}

				// In Test mode a wicket advances the game clock and the innings time by 60 each.
				if (this.Parent.Mode == GameInstance.GameMode.Test)
				{
					Cricket.Main.GameObject.TimeManager.Instance.Time(this.Parent, Cricket.Main.GameObject.TimeManager.Instance.Time(this.Parent) + 60);
					this.Parent.InningStatistics[this.Parent.InningNumber].UpdateTime(60);
				}

				this.Parent.RemoveState();

				this.Parent.follow = null;
				this.Parent.wicketIdx = -1;
				GameInstance.throwup = false;

				// The out batsman's name is cleared. This is the non-striker when their name
				// equals Stat.ID, and the striker otherwise. LastFacing stores ofacing as 1 or 2.
				if (this.Parent.Mode != GameInstance.GameMode.Beach)
				{
					int outIdx = this.Stat != null && this.Parent.Batsman[(ofacing + 1) % 2].Name == this.Stat.ID
						? (ofacing + 1) % 2 : ofacing;
					this.Parent.Batsman[outIdx].Name = "";
					this.Parent.InningStatistics[this.Parent.InningNumber].LastFacing = ofacing == 0 ? 1 : 2;
				}

				// By default a new batsman is chosen next. Beach mode goes straight to choosing
				// the delivery.
				GameState newState = this.Parent.Mode != GameInstance.GameMode.Beach ? new GameStateChooseBatsman(false) : (GameState)new GameStateChooseDelivery();

				if (this.Parent.InningStatistics[this.Parent.InningNumber].Wickets < this.Parent.Wickets
					&& this.Parent.Mode != GameInstance.GameMode.Beach)
				{
					// The CPU picks the new batsman at once, and play goes to the next bowler when
					// this ball ended the over, otherwise straight to choosing the delivery.
					if (Cricket.Main.GameObject.TeamManager.Instance.IsCPUBatting(this.Parent) || this.Parent.QuickSim)
					{
						newState = this.Parent.InningStatistics[this.Parent.InningNumber].OverEnd ? new GameStateChooseBowler { Parent = this.Parent } : new GameStateChooseDelivery
						{
							Parent = this.Parent
						};

						// newState2 is never pushed. It is built only so that ChooseAI picks the
						// incoming batsman.
						var newState2 = new GameStateChooseBatsman(false)
						{
							Parent = this.Parent
						};

						newState2.ChooseAI();
					}
				}

				// In limited-overs modes the innings ends after MaximumOvers * 6 valid balls, with
				// the cast truncating, or when all wickets are down. For example, 20 overs is 120
				// balls and 2.5 overs is 15.
				if (this.Parent.Mode != GameInstance.GameMode.Test)
				{
					if(GameInstance.VERBOSE)
						GameInstance.NOPLn((this.Parent.InningStatistics[inningNumber].CountValidBalls
							+ " >= " + ((int)(this.Parent.MaximumOvers * 6))));

					if ((this.Parent.InningStatistics[inningNumber].CountValidBalls
						>= (int)(this.Parent.MaximumOvers * 6))
						|| this.Parent.InningStatistics[inningNumber].Wickets == this.Parent.Wickets)
					{
						// Ends the match when InningNumber is non-zero and in range, and either
						// this is a later inning outside a super over or the inning has balls.
						// Otherwise all states are cleared and the innings break is shown.
						if ((this.Parent.InningNumber != 0 && this.Parent.InningNumber < this.Parent.InningStatistics.Length)
							&& ((this.Parent.InningNumber > 0 && !this.Parent.IsSuperOver) 
								|| this.Parent.InningStatistics[this.Parent.InningNumber].Balls > 0))
						{
							newState = new GameStateEndOfMatch();
						}
						else
						{
							this.Parent.RemoveAllStates();
							newState = new GameStateMatchState("INNINGS BREAK", true, false);
						}

						// (Facing + 1) % 2 swaps 0 and 1.
						if (crossed)
							this.Parent.InningStatistics[this.Parent.InningNumber].Facing =
							(this.Parent.InningStatistics[this.Parent.InningNumber].Facing + 1) % 2;

						this.SwitchState(true, newState);

						return;
					}
				}
				else
				{
					if (this.Parent.InningStatistics[this.Parent.InningNumber].Wickets
						== this.Parent.Wickets)
					{
						this.Parent.RemoveAllStates();
						newState = new GameStateMatchState("INNINGS BREAK", true, false);
					}
				}

				// Being all out switches state and returns, so the clock-based break check below
				// is skipped.
				if(this.Parent.InningStatistics[this.Parent.InningNumber].Wickets
					== this.Parent.Wickets)
				{
					this.SwitchState(true, newState);

					return;
				}

				// The clock-based breaks are checked only when play carries on with a new batsman
				// or delivery.
				if (newState.GetType() == typeof(GameStateChooseDelivery)
				|| newState.GetType() == typeof(GameStateChooseBatsman))
					this.InningBreak();

				if (crossed)
					this.Parent.InningStatistics[this.Parent.InningNumber].Facing =
						(this.Parent.InningStatistics[this.Parent.InningNumber].Facing + 1) % 2;

				// This path pushes the next state onto the stack instead of calling SwitchState.
				newState.Parent = this.Parent;
				this.Parent.State.Push(newState);

				return;
			}
			else
			{
				// Waits until a key is pressed, the mouse is clicked or 30000 ms have passed since
				// the state was built. Escape returns before anything is recorded.
				if (!global::Utility.Input.SDL.KeyPressed && !global::Utility.Input.SDL.MouseClicked)
				{
					TimeSpan time = DateTime.Now - start1;
					if (time.TotalMilliseconds <= 30000)
					{
						return;
					}
				}

				if (global::Utility.Input.SDL.Key(global::Utility.Input.SDL.SDLK_ESCAPE))
				{
					return;
				}

				// The ball is only added to the innings here, when the state is left. Until then,
				// the banner in ProcessVisual adds the current ball itself.
				if (this.Stat != null)
				{
					this.Parent.InningStatistics[this.Parent.InningNumber].AddBall(this.Stat, ofacing
						, this.Parent.Mode == GameInstance.GameMode.Test ? 0.975f : 0.5f, this.Parent, State);
				}

				// Any queued commentary is dropped when the commentary volume is above 0.1.
				if (Cricket.Main.GameObject.OptionsManager.Instance.CommentaryVolume > 0.1 && GameEngine.Resources.Sound.SoundManager.Instance.AnyQueued)
				{
					GameEngine.Resources.Sound.SoundManager.Instance.ClearQueue();
				}

				this.Parent.follow = null;
				this.Parent.wicketIdx = -1;
				GameInstance.throwup = false;

				GameState newState = this.Parent.Mode != GameInstance.GameMode.Beach ? new GameStateChooseBatsman(false) : (GameState)new GameStateChooseDelivery();

				if (this.Parent.Mode != GameInstance.GameMode.Beach)
				{
					// When the CPU is batting, in a quick sim or in career mode, ChooseAI picks
					// the batsman. The next state is ChooseBowler when ValidBalls is 0 or 6 or the
					// over has ended and wickets are below Expected - 1, and ChooseDelivery
					// otherwise. For example, ValidBalls 6, 3 wickets and Expected 11 lead to the
					// bowler.
					if (Cricket.Main.GameObject.TeamManager.Instance.IsCPUBatting(this.Parent) || this.Parent.QuickSim
						|| this.Parent.IsCareer)
					{
						if (!((this.Parent.InningStatistics[this.Parent.InningNumber].ValidBalls == 0
						|| this.Parent.InningStatistics[this.Parent.InningNumber].ValidBalls == 6
							|| this.Parent.InningStatistics[this.Parent.InningNumber].OverEnd)
						&& (this.Parent.InningStatistics[this.Parent.InningNumber].Wickets < (this.Parent.Expected - 1))))
						{
							newState = new GameStateChooseDelivery
							{
								Parent = this.Parent
							};
						}
						else
						{
							newState = new GameStateChooseBowler
							{
								Parent = this.Parent
							};
						}

						var newState2 = new GameStateChooseBatsman(false)
						{
							Parent = this.Parent
						};

						newState2.ChooseAI();
					}
				}

				if (this.Parent.Mode != GameInstance.GameMode.Test)
				{
					if (GameInstance.VERBOSE)
						GameInstance.NOPLn((this.Parent.InningStatistics[inningNumber].CountValidBalls
							+ " >= " + ((int)(this.Parent.MaximumOvers * 6))));

					if ((this.Parent.InningStatistics[inningNumber].CountValidBalls
						>= (int)(this.Parent.MaximumOvers * 6))
						|| this.Parent.InningStatistics[inningNumber].Wickets == this.Parent.Wickets)
					{
						// The end of match is added with AddState. Otherwise all states are
						// cleared and the innings break is switched in.
						if ((this.Parent.InningNumber != 0 && this.Parent.InningNumber < this.Parent.InningStatistics.Length)
							&& this.Parent.InningStatistics[this.Parent.InningNumber] != null
							&& this.Parent.InningStatistics[this.Parent.InningNumber].Balls > 0)
						{
							newState = new GameStateEndOfMatch();
							this.Parent.AddState(newState, false);
						}
						else
						{
							this.Parent.RemoveAllStates();

							newState = new GameStateMatchState("INNINGS BREAK", true, false);
							this.SwitchState(true, newState);
						}

						// The replay is pushed last, after the next state has been placed.
						if (Cricket.Main.GameObject.OptionsManager.Instance.AutoReplay && !this.Parent.QuickSim && !this.Parent.SimulateFromStart)
						{
							GameState replay = new GameStateReplay(this.Stat, this.State);
							replay.Parent = this.Parent;
							this.Parent.State.Push(replay);
						}

						if(GameInstance.VERBOSE)
							GameInstance.NOPLn(newState.GetType());
						
						return;
					}
				}
				else
				{
					// In Test mode, being all out replaces the next state with the innings break.
					// Play then falls through to the shared switch below.
					if (this.Parent.InningStatistics[inningNumber].Wickets
						>= this.Parent.Wickets)
					{
						this.Parent.RemoveAllStates();
						newState = new GameStateMatchState("INNINGS BREAK", true, false);
					}
				}

				if (newState.GetType() == typeof(GameStateChooseDelivery)
				|| newState.GetType() ==  typeof(GameStateChooseBatsman))
					this.InningBreak();

				if(crossed)
					this.Parent.InningStatistics[this.Parent.InningNumber].Facing =
						(this.Parent.InningStatistics[this.Parent.InningNumber].Facing + 1) % 2;

				this.SwitchState(true, newState);

				// This replay push uses the same rule as in the limited-overs end case.
				if (Cricket.Main.GameObject.OptionsManager.Instance.AutoReplay && !this.Parent.QuickSim && !this.Parent.SimulateFromStart)
				{
					GameState replay = new GameStateReplay(this.Stat, this.State);
					replay.Parent = this.Parent;
					this.Parent.State.Push(replay);
				}
			}
		}

		/// <summary>
		/// Appends one replay frame for the ball, both stumps, bowler, keeper, batsmen, umpires and
		/// each fielder. The wait time is recorded only when replay updates are on.
		/// </summary>
		public void UpdateReplays()
		{
			if (GameObjectReplay.DoUpdate)
			{
				this.Parent.WaitTimes.Add(this.Parent.waitTime);
			}

			Ball.Instance(this.Parent).AddReplay();
			this.Parent.Stumps[0].AddReplay();
			this.Parent.Stumps[1].AddReplay();
			this.Parent.Bowler.AddReplay();
			this.Parent.WicketKeeper.AddReplay();
			this.Parent.Batsman[0].AddReplay();
			this.Parent.Batsman[1].AddReplay();
			this.Parent.Umpires[0].AddReplay();
			this.Parent.Umpires[1].AddReplay();
			for (int i = 0; i < this.Parent.Fielders; i++)
				this.Parent.Fielder[i].AddReplay();
		}

		public override void ProcessVisual(float ms, float ms2)
		{
			// Draws nothing while another state type is on top.
			if (this.Parent.State != null && this.Parent.State.Count > 0
				&& this.Parent.PeekIntoState.GetType() != this.GetType())
				return;

			// Child, indexed and simulated games draw the simulation view instead of the scene.
			if (this.Parent.Child.Count > 0 || this.Parent.Index != -1 || this.Parent.QuickSim
				|| this.Parent.SimulateFromStart || this.Parent.SimulateUntilGame || this.Parent.SimulateUntilNextFormat)
			{
				global::Utility.Graphics.OpenGL.PushState(this.Parent.simulation);
				this.Parent.simulation.Render(ms);
				global::Utility.Graphics.OpenGL.PopState();

				return;
			}

			if (this.Parent.QuickSim)
			{
				global::Utility.Graphics.OpenGL.PushState(this.Parent.simulation);
				this.Parent.simulation.Render(ms);
				global::Utility.Graphics.OpenGL.PopState();

				return;
			}

			// Uses the same inning clamp as ProcessInput.
			int i = Math.Min(this.Parent.ExpectedInnings, this.Parent.InningStatistics.Length);

			if (this.Parent.InningNumber >= i
				|| this.Parent.InningStatistics[this.Parent.InningNumber] != null)
			{
				int j = this.Parent.InningNumber < i
					? this.Parent.InningNumber : i - 1;

				var stat = this.Stat;

				// Without a stat only a progress message is shown.
				if (stat == null)
				{
					if(!this.Parent.QuickSim)
						Cricket.Main.UI.UICore.ShowProgress(0, 1, "Doing some plumbing", (this.Parent.Index == -1
							|| this.Parent.Child.Count > 0) && !this.Parent.QuickSim, false, false, true);

					return;
				}

				if (this.Parent.InningNumber < i)
				{
					for (int j2 = 0; j2 < this.Parent.Fielders; j2++)
					{
						this.Parent.Fielder[j2].Update(ms, false);

						// A fielder within 20 units of its target is marked done and stopped.
						// Another fielder that is idle, has finished its animation and is not done
						// gets a new target near tag. This applies when it has no target or is
						// more than 32 units from it, and is not throwing.
						if(this.Parent.Fielder[j2].Moving && this.Parent.Fielder[j2].Target != null
							&& this.Parent.Fielder[j2].Position.Sub(this.Parent.Fielder[j2].Target).Length() < 20f)
						{
							done[j2] = true;
							this.Parent.Fielder[j2].ForceStop();
						}
						else if (!done[j2] && !this.Parent.Fielder[j2].Moving && this.Parent.Fielder[j2].AnimationDone)
						{
							if (this.Parent.Fielder[j2].Target == null
								|| this.Parent.Fielder[j2].Position.Sub(this.Parent.Fielder[j2].Target).Length() > 32f)
							{
								if (this.Parent.Fielder[j2].Animation.IndexOf("throw") == -1)
								{
									if (this.tag != null)
									{
										var r = Cricket.Resources.Maths.Random.Rand;
										Vector3D end = this.tag.Copy();

										end.X += -32 + r.Next() % 32;
										end.Y += -32 + r.Next() % 32;

										this.CorrectPoint(end, this.Parent.Fielder[j2].Position);

										this.Parent.Fielder[j2].MoveTo(ms, end, 1.2f, this.Parent.Mode, this.Parent);
									}
								}
							}
						}
					}

					// The keeper and bowler stop once within 32 units of their targets.
					if(this.Parent.WicketKeeper.Target != null && this.Parent.WicketKeeper.Moving
						&& this.Parent.WicketKeeper.Position.Sub(this.Parent.WicketKeeper.Target).Length() < 32f)
					{
						this.Parent.WicketKeeper.ForceStop();
					}

					if (this.Parent.Bowler.Target != null && this.Parent.Bowler.Moving
						&& this.Parent.Bowler.Position.Sub(this.Parent.Bowler.Target).Length() < 32f)
					{
						this.Parent.Bowler.ForceStop();
					}

					Ball.Instance(this.Parent).Update(false, ms, 0f, PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this.Parent).BattingHand
						, this.Parent.Stumps[0].Position, true, this.Parent.IsFlipped, 0f, GameInstance.GameMode.None, this.Parent);
					this.Parent.WicketKeeper.Update(ms, false);
					this.Parent.Bowler.Update(ms, false);
					this.Parent.Stumps[0].Update(ms, false);
					this.Parent.Stumps[1].Update(ms, false);
					this.Parent.Umpires[0].Update(ms, false);
					this.Parent.Umpires[1].Update(ms, false);
					this.Parent.Batsman[0].Update(ms, false);
					this.Parent.Batsman[1].Update(ms, false);

					// The camera follows a copy of tag, lifted to height 7.
					if (this.tag != null)
					{
						this.Parent.follow = this.tag.Copy();
						this.Parent.follow.Z = 7f;
					}

					// Overlap separation runs only outside practice. Bounding boxes are refreshed
					// first, so the intersection tests use this frame's positions.
					if (this.Parent.IsPracticing == GameInstance.PracticeMode.None)
					{
						List<GameObject.GameObject> list = new List<GameObject.GameObject>();
						list.Add(this.Parent.Batsman[0]);
						list.Add(this.Parent.Batsman[1]);
						list.Add(this.Parent.Bowler);
						list.Add(this.Parent.Umpires[0]);
						list.Add(this.Parent.Umpires[1]);
						list.Add(this.Parent.WicketKeeper);
						list.Add(this.Parent.Stumps[0]);
						list.Add(this.Parent.Stumps[1]);

						for (int j2 = 0; j2 < this.Parent.Fielders; j2++)
						{
							list.Add(this.Parent.Fielder[j2]);
						}

						for (int x = 0; x < list.Count; x++)
						{
							if (list[x].GetType() == typeof(Player))
							{
								if (list[x] is Player player)
									player.UpdateBoundingBox();
							}
						}

						for (int q = 0; q < 1; q ++)
						{
							for (int x = 0; x < list.Count; x++)
							{
								for (int y = 0; y < list.Count; y++)
								{
									// Only objects whose exact type is Player and whose role is
									// not Batsman get moved. Pairs where either player is diving
									// are skipped.
									if (x != y && list[x].GetType() == typeof(Player))
									{
										Player player = (Player)list[x];

										if (player.Role != Player.PlayerRole.Batsman)
										{
											if (list[y].GetType() == typeof(Player))
											{
												if (((Player)list[y]).Animation.IndexOf("dive") == -1
												&& ((Player)list[x]).Animation.IndexOf("dive") == -1)
												{
													var intersect = IsoModel.Intersects(((Player)list[x]).GetBoundingBox(),
														((Player)list[y]).GetBoundingBox());

													if (intersect) 
													{
														Player one = (Player)list[x];
														Player two = (Player)list[y];

														Vector3D[] o = one.GetBoundingBox();
														Vector3D[] p = two.GetBoundingBox();

														// Each box centre is the midpoint of its first two
														// corners. The moving player is nudged 0.5 on each
														// axis away from the other's centre. For example,
														// centres (10, 5) and (12, 5) give X -0.5 and Y
														// +0.5.
														Vector3D a1 = o[0].Add(o[1]).Multiply(0.5f);
														Vector3D a2 = p[0].Add(p[1]).Multiply(0.5f);

														// The speed is read before the nudge, so the
														// velocity can be re-aimed at the target with the
														// same magnitude.
														float l = one.Velocity.Length();

														if (a1.X < a2.X)
														{
															one.Position.X -= 0.5f;
														}
														else
														{
															one.Position.X += 0.5f;
														}

														if (a1.Y < a2.Y)
														{
															one.Position.Y -= 0.5f;
														}
														else
														{
															one.Position.Y += 0.5f;
														}

														if (one.Target != null)
														{
															CorrectPoint(one.Position, one.Target);

															one.Velocity = one.Target.Sub(one.Position).Normalize().Multiply(l);
														}
													}
												}
											}
											else
											{
												// Against stumps, the same push away from the box
												// centre uses a step of 1 instead of 0.5.
												var intersect = IsoModel.Intersects(((Player)list[x]).GetBoundingBox(),
														((Stumps)list[y]).GetBoundingBox());

												if (intersect)
												{
													Player one = (Player)list[x];
													Stumps two = (Stumps)list[y];

													Vector3D[] o = one.GetBoundingBox();
													Vector3D[] p = two.GetBoundingBox();

													Vector3D a1 = o[0].Add(o[1]).Multiply(0.5f);
													Vector3D a2 = p[0].Add(p[1]).Multiply(0.5f);

													float l = one.Velocity.Length();

													if (a1.X < a2.X)
													{
														one.Position.X -= 1f;
													}
													else
													{
														one.Position.X += 1f;
													}

													if (a1.Y < a2.Y)
													{
														one.Position.Y -= 1f;
													}
													else
													{
														one.Position.Y += 1f;
													}

													if (one.Target != null)
													{
														CorrectPoint(one.Position, one.Target);

														one.Velocity = one.Target.Sub(one.Position).Normalize().Multiply(l);
													}
												}
											}
										}
									}
								}
							}
						}
					}

					// A replay frame is recorded for each visual update of the scene.
					this.UpdateReplays();

					this.frames++;
				}

				var FontSmall = UI.Theme.DefaultFont;

				if (this.Parent.Mode != GameInstance.GameMode.Beach)
				{
					// The banner shows the out batsman's stat ID, runs with balls faced, the
					// dismissal text and minutes batted. It sits in the strip from INNER_HEIGHT -
					// 22 to INNER_HEIGHT, with a name box above it.
					Team t = TeamManager.Instance.TeamList[this.Parent.BowlingTeam];

					global::Utility.Graphics.Colour c = new global::Utility.Graphics.Colour(0.05f, 0.31f, 0.38f, 0.6f);

					string batsman = stat.ID;
					string Runs = ((this.Parent.InningStatistics[j].Batsman[batsman].Runs) + "");

					string comm = stat.Aux.Replace("|", " ");

					// The wicket ball is not yet in the stats while this state shows, so one ball
					// is added when the out batsman's name is the one at ofacing.
					string ball_number = ((this.Parent.InningStatistics[j].Batsman[batsman].Balls 
						+ (this.Parent.Batsman[ofacing].Name == batsman ? 1 : 0)) + "");

					string time_passed = TimeManager.Instance.GetMinutes(this.Parent.InningStatistics[j].Batsman[batsman].TimeIn) + " min";

					if (comm.StartsWith("b "))
						this.IsBowled = true;

					int start_x = 320;

					global::Utility.Graphics.OpenGL.SetColour(Color.White, false);
					global::Utility.Graphics.OpenGL.RenderLines(2, new float[,]
					{
						{ 0, OpenGL.INNER_HEIGHT - 22 },
						{ OpenGL.INNER_WIDTH, (OpenGL.INNER_HEIGHT - 22) }
					});

					global::Utility.Graphics.OpenGL.Color3(3f / 256f, 14f / 256f, 34f / 256f);
					global::Utility.Graphics.OpenGL.RenderPolygon(new float[,]
					{
						{ 0, OpenGL.INNER_HEIGHT - 22 },
						{ OpenGL.INNER_WIDTH, (OpenGL.INNER_HEIGHT - 22) },
						{ OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT },
						{ 0, OpenGL.INNER_HEIGHT },
					});

					// The name box is 50 pixels wider than the measured name, gap and score text.
					this.Parent.DrawPolygon(20, OpenGL.INNER_HEIGHT - 22,
						20 + FontSmall.Measure(batsman
						+ "          " + Runs + " (" + ball_number + ")").Width + 50, OpenGL.INNER_HEIGHT - 47,
						15, global::Utility.Graphics.Colour.White, new global::Utility.Graphics.Colour(27f / 256, 29f / 256, 67f / 256));

					global::Utility.Graphics.OpenGL.SetColour(Color.White, false);
					FontSmall.Render(40, OpenGL.INNER_HEIGHT - 35 + FontSmall.Measure("P").Height / 2, batsman, false);

					FontSmall.Render(40 + FontSmall.Measure(batsman + "         ").Width, OpenGL.INNER_HEIGHT - 35 + FontSmall.Measure("P").Height / 2
							, Runs + " (" + ball_number + ")", false);

					FontSmall.Render(30, OpenGL.INNER_HEIGHT - 8 - 3 + FontSmall.Measure("P").Height / 2, comm, false);

					FontSmall.Render(OpenGL.INNER_WIDTH - 20 - 10 - FontSmall.Measure(time_passed).Width
						, OpenGL.INNER_HEIGHT - 8 - 3 + FontSmall.Measure("P").Height / 2, time_passed, false);
				}
				else
				{
					// Beach mode shows a centred "-5 RUNS" window 240 pixels wide instead of the
					// banner.
					string slash = "-5 RUNS";

					var iii = FontSmall.Measure(slash);

					UI.UICore.DrawWindow(OpenGL.INNER_WIDTH / 2 - 120, OpenGL.INNER_HEIGHT / 2 - iii.Height / 2 - 10
						, OpenGL.INNER_WIDTH / 2 + 120, OpenGL.INNER_HEIGHT / 2 + iii.Height / 2 + 10, null);

					global::Utility.Graphics.OpenGL.SetColour(Color.White, false);
					FontSmall.Render(OpenGL.INNER_WIDTH / 2 - iii.Width / 2, OpenGL.INNER_HEIGHT / 2 + iii.Height / 2, slash, false);
				}
			}

			// Any mouse movement sets wakeup to 3, which lets ProcessInput build the bottom menu.
			if (global::Utility.Input.SDL.DeltaX != 0 || global::Utility.Input.SDL.DeltaY != 0)
				wakeup = 3f;

			// The cursor and back control are drawn after everything else, including when no
			// banner is shown.
			RenderCursor();

			RenderBack(ms);
		}
	}
}
