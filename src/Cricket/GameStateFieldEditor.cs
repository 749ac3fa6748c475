/*
 * Runs an interactive editor for the fielding layout, drawn as a top-down ellipse map of the
 * ground. ProcessVisual draws the boundary, the inner circle, the pitch, the markers and an
 * optional wagon wheel. It also pushes fielders back inside field-restriction and leg-side limits
 * and records the marker nearest the mouse in hilight. ProcessInput consumes hilight to move that
 * fielder to the dragged point and handles the menu clicks that step through, create, delete,
 * rename or reload presets in FieldSettingManager. Presets are stored as polar values measured
 * from pp, the pitch centre that ProcessInput refreshes every frame. Set writes the layout into
 * the innings statistics and closes the state, and Cancel restores the positions saved before
 * editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Utility.Maths;
using Utility.Graphics;
using Utility.Input;

namespace Cricket
{
	namespace Main
	{
		[Serializable()]
		public class GameStateFieldEditor : GameStateMenu
		{
			/// <summary>
			/// One-based index of the fielder marker picked by ProcessVisual, consumed by the drag
			/// code in ProcessInput; -1 means none, and 0 shows the "keeper" label at the mouse.
			/// </summary>
			int hilight;
			/// <summary>
			/// True while the on-screen keyboard is editing the preset name; ProcessVisual then
			/// appends a "|" cursor to the name.
			/// </summary>
			bool edit;
			/// <summary>
			/// World position of the pitch centre, rebuilt at the start of every ProcessInput call.
			/// Set, Save and the new-preset option measure fielder angles and distances from it, so
			/// it must be current before they run.
			/// </summary>
			Vector3D pp;
			/// <summary>
			/// Screen point captured on the first drag frame and kept afterwards.
			/// </summary>
			Vector2D click;

			/// <summary>
			/// Returns the absolute angular gap between two radians, wrapped into 0..π. Example: a1
			/// = 3 and a2 = -3 give 6, which becomes 6 - 2π ≈ -0.283 and is returned as 0.283.
			/// </summary>
			public float Diff(float a1, float a2)
			{
				float a = Math.Abs(a1 - a2);
				while (a < -Math.PI)
				{
					a += (float)(Math.PI * 2);
				}
				while (a > Math.PI)
				{
					a -= (float)(Math.PI * 2);
				}
				return Math.Abs(a);
			}

			/// <summary>
			/// Makes the first ProcessInput call reset the fielders and reload the preset list from
			/// disk.
			/// </summary>
			bool first = true;
			/// <summary>
			/// Last angle in degrees and boundary-normalised distance computed for a marker in
			/// ProcessVisual.
			/// </summary>
			float angle = -1;
			float dist = -1;
			/// <summary>
			/// Preset name shown in the header box; "CUSTOM" whenever the layout no longer matches
			/// a stored preset.
			/// </summary>
			string n = "";
			string oldN = "";
			int error = -1;
			/// <summary>
			/// Index of the preset currently applied to the fielders, or -1 when the layout is
			/// custom; Set only writes back into a preset when this is not -1.
			/// </summary>
			int fidx = -1;
			Vector2D topLeft = new Vector2D();

			/// <summary>
			/// Toggles the wagon-wheel lines of the facing batsman's scoring shots in
			/// ProcessVisual.
			/// </summary>
			bool showScores = false;

			/// <summary>
			/// Starts with no marker highlighted and a custom layout, and registers a single
			/// tutorial hint with index -1.
			/// </summary>
			public GameStateFieldEditor()
			{
				enterAnimate = false;
				
				hilight = -1;
				firstRun = true;
				n = "CUSTOM";
				oldN = "CUSTOM";
				fidx = -1;
				tutorialIndex = new List<int>() { -1 };
				tutorialText = new List<string>() { "Drag the fielder marker to reposition him." };
			}

			/// <summary>
			/// Mirrors every fielder's X across the pitch's long centre line, x' = 2·centre - x,
			/// which swaps the field between right- and left-handed batsmen. Example: centre 100
			/// and x 130 give midPos -30 and x' 70. Applying it twice restores the layout. Each
			/// call also resets OriginalPosition to the new position.
			/// </summary>
			void FixField()
			{
				for (int i = 0; i < Parent.Fielders; i++)
				{
					var midPos = (Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2)) -
						Parent.Fielder[i].Position.X;

					Parent.Fielder[i].Position.X = (Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2)) + midPos;

					Parent.Fielder[i].OriginalPosition = Parent.Fielder[i].Position.Copy();
				}
			}

			/// <summary>
			/// Rebuilds the option list with the prev/next image buttons either side of the 200-px
			/// name box, each disabled at its end of the preset list.
			/// </summary>
			public override void CreateMenu(bool onlyList = false)
			{
				allowInHeader = true;

				_option = new List<MenuOption>();

				_option.Add(new Main.UI.MenuOptionImage((int)(OpenGL.INNER_WIDTH / 2) - 105 - (UI.UIHeader.HEADER_HEIGHT - 10),
					(int)5,
					(int)(OpenGL.INNER_WIDTH / 2) - 105,
					(int)UI.UIHeader.HEADER_HEIGHT - 5,
					0, FieldSettingManager.Instance.Index == 0, "gui", "gui", "prev"));
				_option.Add(new Main.UI.MenuOptionImage((int)(OpenGL.INNER_WIDTH / 2) + 105,
					(int)5,
					(int)(OpenGL.INNER_WIDTH / 2) + 105 + (UI.UIHeader.HEADER_HEIGHT - 10),
					(int)UI.UIHeader.HEADER_HEIGHT - 5,
					1, FieldSettingManager.Instance.Index == FieldSettingManager.Instance.List.Count - 1, "gui", "gui", "next"));

				// Options from index 2 onward are laid out in one centred row of 70-px buttons, 75
				// px apart. Example: five options give w = 2·75 + 70 = 220 starting at centre -
				// 110. With only the two header buttons the loop does nothing.
				int w = (_option.Count - 3) * 75 + 70;
				int xx = (int)(OpenGL.INNER_WIDTH / 2 - w / 2);

				for (int i = 2; i < _option.Count; i++)
				{
					_option[i].X1 = xx;
					_option[i].X2 = xx + 70;
					xx += 75;
				}
			}

			/// <summary>
			/// Commits the current layout. It syncs a selected preset, stores positions where
			/// OptionsManager.CloneField directs, snapshots OriginalPosition, marks the facing
			/// batsman's field as set and fades out to remove this state. Nothing is stored when a
			/// preset is selected but FieldSettingManager reports it invalid; the bookkeeping after
			/// the block still runs.
			/// </summary>
			public void Set()
			{
				// Drops the cached delivery data so the delivery chooser rebuilds from the new
				// field.
				GameStateChooseDelivery.ClearCache();

				if (FieldSettingManager.Instance.Valid || fidx == -1)
				{
					if (fidx != -1)
					{
						//v1.39 save field changes to field in list
						for (int i = 0; i < Parent.Fielders; i++)
						{
							// Converts each fielder to preset form: the Atan2 angle from pp in
							// degrees (-180..180) and the offset scaled by the boundary sizes.
							// Example: an offset of half BoundarySizeW straight along +X stores
							// (0, 0.5, 0).
							float angle = (float)Math.Atan2(Parent.Fielder[i].Position.Y - pp.Y, Parent.Fielder[i].Position.X - pp.X);
							float angle2 = (float)(angle / (Math.PI * 2)) * 360;

							float xx = (Parent.Fielder[i].Position.X - pp.X) / Pitch.Instance(Parent).Description.BoundarySizeW;
							float yy = (Parent.Fielder[i].Position.Y - pp.Y) / Pitch.Instance(Parent).Description.BoundarySizeH;

							var d1 = (float)Math.Sqrt(yy * yy + xx * xx);

							FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Position[i] = new Vector3D(angle2, d1, 0);
						}
					}

					// SimpleField holds two halves of Fielders entries each: the first for
					// non-spin bowlers, the second, starting at offset Fielders, for leg and off
					// spin.
					if (Parent.InningStatistics[Parent.InningNumber].SimpleField == null)
					{
						Parent.InningStatistics[Parent.InningNumber].SimpleField = new List<Vector3D>();
					}

					while (Parent.InningStatistics[Parent.InningNumber].SimpleField.Count < (Parent.Fielders * 2))
					{
						Parent.InningStatistics[Parent.InningNumber].SimpleField.Add(new Vector3D());
					}

					bool b = false;
					var bowlerType = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type;
					switch (bowlerType)
					{
						case PlayerDescription.BowlerType.LegSpin:
						case PlayerDescription.BowlerType.OffSpin:
							b = true;
							break;
						default:;
							break;
					}
					// Selects the SimpleField half for this bowler type. Example: 10 fielders and
					// an off-spinner write slots 10..19.
					int offset = b ? Parent.Fielders : 0;

					int facing = Parent.InningStatistics[Parent.InningNumber].Facing;

					// CloneField 1 stores into the shared SimpleField, 2 into IntermField keyed by
					// bowler name, and 0 into the per-bowler, per-batsman Field dictionary in the
					// else branch.
					if (OptionsManager.Instance.CloneField > 0)
					{
						if (OptionsManager.Instance.CloneField != 1)
						{
							// For mode 2 the bowler's list is replaced with an empty list so the
							// loop below appends a fresh set rather than adding to old positions.
							if (Parent.InningStatistics[Parent.InningNumber].IntermField.ContainsKey(Parent.Bowler.Name) == false)
							{
								Parent.InningStatistics[Parent.InningNumber].IntermField.Add(Parent.Bowler.Name, null);
							}

							Parent.InningStatistics[Parent.InningNumber].IntermField[Parent.Bowler.Name] = new List<Vector3D>();
						}

						bool hand = PlayerDescriptionManager.Instance.List[Parent.Batsman[facing].Name].BattingHand == PlayerDescription.HandType.Right;

						// Right-handers are stored as displayed. Left-handers are mirrored first
						// so the stored copy is in right-hander orientation, then mirrored back,
						// leaving the fielders where they were with OriginalPosition matching.
						if (hand)
						{
							for (int i = 0; i < Parent.Fielders; i++)
							{
								Parent.Fielder[i].OriginalPosition = Parent.Fielder[i].Position.Copy();

								if (OptionsManager.Instance.CloneField == 1)
								{
									Parent.InningStatistics[Parent.InningNumber].SimpleField[(offset) + i] = Parent.Fielder[i].Position.Copy();
								}
								else
								{
									Parent.InningStatistics[Parent.InningNumber].IntermField[Parent.Bowler.Name].Add(Parent.Fielder[i].Position.Copy());
								}
							}
						}
						else
						{
							FixField();

							for (int i = 0; i < Parent.Fielders; i++)
							{
								if (OptionsManager.Instance.CloneField == 1)
								{
									Parent.InningStatistics[Parent.InningNumber].SimpleField[(offset) + i] = Parent.Fielder[i].Position.Copy();
								}
								else
								{
									Parent.InningStatistics[Parent.InningNumber].IntermField[Parent.Bowler.Name].Add(Parent.Fielder[i].Position.Copy());
								}

								Parent.Fielder[i].OriginalPosition = Parent.Fielder[i].Position.Copy();
							}

							FixField();
						}
					}
					else
					{
						// Mode 0 keeps one list per batsman under the current bowler, replacing
						// any list stored earlier.
						if (Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Field.ContainsKey(Parent.Batsman[facing].Name) == false)
						{
							Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Field.Add(Parent.Batsman[facing].Name, new List<Vector3D>());
						}

						Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Field[Parent.Batsman[facing].Name] = new List<Vector3D>();

						for (int i = 0; i < Parent.Fielders; i++)
						{
							Parent.Fielder[i].OriginalPosition = Parent.Fielder[i].Position.Copy();
							Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Field[Parent.Batsman[facing].Name].Add(Parent.Fielder[i].Position.Copy());
						}
					}
				}

				// Flags this batsman's field as set and records the hand it was set for; Cancel
				// and the reload option compare LastHand to decide whether to mirror.
				if (Parent.FieldSet.ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name) == false)
					Parent.FieldSet.Add(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name, false);

				Parent.FieldSet[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name] = true;

				PlayerDescription.HandType currHand = PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].BattingHand;
				Parent.LastHand = currHand;

				// The state is removed only after the fade-out finishes, through the callback.
				ModalRenderFadeOut(new System.Action(delegate () { Parent.RemoveState(); }), null, false);
			}

			/// <summary>
			/// Persists the layout under the name n. If no preset has that name, a new one is
			/// appended and selected. The selected preset's positions are then overwritten from the
			/// fielders, and the whole list is written to the fields file. Renaming with the
			/// keyboard therefore creates a new preset on save unless a selected preset was renamed
			/// in place.
			/// </summary>
			public void Save()
			{
				bool exists = false;

				for (int i = 0; i < FieldSettingManager.Instance.List.Count; i++)
				{
					if (FieldSettingManager.Instance.List[i].Name.CompareTo(n) == 0)
					{
						exists = true;
						break;
					}
				}

				if (exists == false)
				{
					FieldSetting fs = new FieldSetting();
					fs.Name = n;
					for (int i = 0; i < Parent.Fielders; i++)
					{
						float angle = (float)Math.Atan2(Parent.Fielder[i].Position.Y - pp.Y, Parent.Fielder[i].Position.X - pp.X);
						float angle2 = (float)(angle / (Math.PI * 2)) * 360;

						float xx = (Parent.Fielder[i].Position.X - pp.X) / Pitch.Instance(Parent).Description.BoundarySizeW;
						float yy = (Parent.Fielder[i].Position.Y - pp.Y) / Pitch.Instance(Parent).Description.BoundarySizeH;

						var d1 = (float)Math.Sqrt(yy * yy + xx * xx);

						fs.Position.Add(new Vector3D(angle2, d1, 0));
					}
					FieldSettingManager.Instance.List.Add(fs);
					FieldSettingManager.Instance.Index = FieldSettingManager.Instance.List.Count - 1;
				}

				//v1.39 save field changes to field in list
				for (int i = 0; i < Parent.Fielders; i++)
				{
					float angle = (float)Math.Atan2(Parent.Fielder[i].Position.Y - pp.Y, Parent.Fielder[i].Position.X - pp.X);
					float angle2 = (float)(angle / (Math.PI * 2)) * 360;

					float xx = (Parent.Fielder[i].Position.X - pp.X) / Pitch.Instance(Parent).Description.BoundarySizeW;
					float yy = (Parent.Fielder[i].Position.Y - pp.Y) / Pitch.Instance(Parent).Description.BoundarySizeH;

					var d1 = (float)Math.Sqrt(yy * yy + xx * xx);

					FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Position[i] = new Vector3D(angle2, d1, 0);
				}

				FieldSettingManager.Instance.Save(Game.APPFOLDER + Game.FieldsBDB);
			}

			/// <summary>
			/// Handles one frame of input: refreshes pp and button states, does first-time loading,
			/// then handles a click on the name box or a menu option, then applies any marker drag
			/// picked by ProcessVisual.
			/// </summary>
			public override void ProcessInput(float ms)
			{
				if (firstRun)
				{
					firstRun = false;

					CreateMenu();
				}

				// Pitch.Position is a corner, so half the width and length are added to get the
				// centre that the preset polar values are measured from.
				pp = Pitch.Instance(Parent).Position.Copy();
				pp.X += PitchDescription.PITCH_WIDTH / 2;
				pp.Y += PitchDescription.PITCH_LENGTH / 2;

				_option[0].Disabled = FieldSettingManager.Instance.Index == 0;
				_option[1].Disabled = FieldSettingManager.Instance.Index == (FieldSettingManager.Instance.List.Count - 1);
				for (int i = 2; i < _option.Count; i++)
				{
					_option[i].Disabled = false;
				}

				// Runs once: puts fielders back at their reset positions and reloads presets from
				// disk, clamping an out-of-range index to 0.
				if (first)
				{
					for (int i = 0; i < Parent.Fielders; i++)
					{
						Parent.Fielder[i].ResetPosition();
					}

					first = false;

					FieldSettingManager.Instance.List.Clear();
					FieldSettingManager.Instance.Load(Game.APPFOLDER + Game.FieldsBDB);

					if ((FieldSettingManager.Instance.Index < 0) || (FieldSettingManager.Instance.Index > FieldSettingManager.Instance.List.Count - 1))
					{
						FieldSettingManager.Instance.Index = 0;
					}

					FieldSettingManager.Instance.Index = FieldSettingManager.Instance.Index;
				}

				// _index becomes the Index of the option under the mouse, or -1; with overlapping
				// options the last one in the list wins.
				_index = -1;
				for (int i = 0; i < _option.Count; i++)
				{
					if (_option[i].MouseOver(SDL.MouseX, SDL.MouseY))
					{
						_index = _option[i].Index;
					}
				}

				int f = Parent.InningStatistics[Parent.InningNumber].Facing;

				// Lets Escape leave the state.
				ProcessESC(true, null, null);

				if (SDL.LeftButton)
				{
					// A click in the name box (±100 px of centre, y 5..35) opens the keyboard.
					// Typing updates n, confirming renames the selected preset when one is
					// applied, and closing clears edit. The early return keeps the same click from
					// reaching the option switch.
					if ((SDL.MouseX > (OpenGL.INNER_WIDTH / 2) - 100) && (SDL.MouseX <= (OpenGL.INNER_WIDTH / 2) + 100)
						&& (SDL.MouseY >= 5) && (SDL.MouseY <= 35))
					{
						edit = true;
						ShowKeyboard(new System.Action(delegate ()
						{
							n = Text;
						}), new System.Action(delegate ()
						{
							if (fidx != -1)
							{
								FieldSetting fs = FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index];
								FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Name = n;
							}
						}), new System.Action(delegate ()
						{
							edit = false;
						}), "");
						return;
					}

					if (_index != -1)
					{
						// Consumes the click so later code does not see it again.
						SDL.Clear(false);
					}

					int re = _index;
					switch (re)
					{
						// Restores the default field computed by the delivery chooser and marks
						// the layout as custom.
						case 9:
							{
									GameStateChooseDelivery.ClearCache();

									GameStateChooseDelivery gCD = new GameStateChooseDelivery();
				                    gCD.Parent = Parent;
				                    gCD.SetField(false);

								fidx = -1;
								n = "CUSTOM";

								CreateMenu();
								break;
							}

						// Steps to the previous preset and places the fielders from its stored
						// (degrees, distance) values. No lower bound is checked here; the button
						// is disabled at index 0 instead.
						case 0:
							{
								FieldSettingManager.Instance.Index = FieldSettingManager.Instance.Index - 1;
								fidx = FieldSettingManager.Instance.Index;
								if (FieldSettingManager.Instance.Valid)
								{
									for (int i = 0; i < Parent.Fielders; i++)
									{
										float angle = (FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Position[i].X / 360f) * (float)Math.PI * 2;
										float dist = FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Position[i].Y;

										// The stored angle is normalised to 0..360 before the
										// position lookup. Example: -90 becomes 270. The spin flag
										// comes from the previous bowler's type.
										string pos = Parent.InningStatistics[Parent.InningNumber].FindPosition((FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Position[i].X + 360f) % 360f, dist, Parent, Parent.InningStatistics[Parent.InningNumber].prevBowler != null && PlayerDescriptionManager.Instance.List.ContainsKey(Parent.InningStatistics[Parent.InningNumber].prevBowler) &&
											(PlayerDescriptionManager.Instance.List[Parent.InningStatistics[Parent.InningNumber].prevBowler].Type.ToString().ToLower().IndexOf("spin") != -1));

										// A slip position against an active spin bowler is pulled
										// in to a quarter of its stored distance. Example: 0.4
										// becomes 0.1.
										if (pos.ToLower().IndexOf("slip") != -1)
										{
											if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type.ToString().ToLower().IndexOf("spin") != -1)
											{
												dist /= 4;
											}
										}

										Parent.Fielder[i].Position.X = (float)(Math.Cos(angle) * dist) * Pitch.Instance(Parent).Description.BoundarySizeW;
										Parent.Fielder[i].Position.Y = (float)(Math.Sin(angle) * dist) * Pitch.Instance(Parent).Description.BoundarySizeH;
									}

									// In mode 0, presets are stored in right-hander orientation,
									// so they are mirrored for a left-handed batsman.
									if (OptionsManager.Instance.CloneField == 0)
									{
										if (PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].BattingHand == PlayerDescription.HandType.Left)
										{
											FixField();
										}
									}
								}
								n = FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Name;
								oldN = FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Name;

								if (Parent.FieldSet.ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name) == false)
									Parent.FieldSet.Add(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name, false);

								Parent.FieldSet[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name] = true;

								CreateMenu(false);
								break;
							}

						// From a custom layout, "next" starts at the first preset; otherwise it
						// moves one forward. The button is disabled at the last preset.
						case 1:
							{
								if (fidx != -1)
								{
									FieldSettingManager.Instance.Index = FieldSettingManager.Instance.Index + 1;
								}
								else
								{
									FieldSettingManager.Instance.Index = 0;
								}

								fidx = FieldSettingManager.Instance.Index;
								if (FieldSettingManager.Instance.Valid)
								{
									for (int i = 0; i < Parent.Fielders; i++)
									{
										float angle = (FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Position[i].X / 360f) * (float)Math.PI * 2;
										float dist = FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Position[i].Y;

										string pos = Parent.InningStatistics[Parent.InningNumber].FindPosition((FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Position[i].X + 360f) % 360f, dist, Parent, Parent.InningStatistics[Parent.InningNumber].prevBowler != null && PlayerDescriptionManager.Instance.List.ContainsKey(Parent.InningStatistics[Parent.InningNumber].prevBowler) &&
											(PlayerDescriptionManager.Instance.List[Parent.InningStatistics[Parent.InningNumber].prevBowler].Type.ToString().ToLower().IndexOf("spin") != -1));

										if (pos.ToLower().IndexOf("slip") != -1)
										{
											if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type.ToString().ToLower().IndexOf("spin") != -1)
											{
												dist /= 4;
											}
										}

										Parent.Fielder[i].Position.X = (float)(Math.Cos(angle) * dist) * Pitch.Instance(Parent).Description.BoundarySizeW;
										Parent.Fielder[i].Position.Y = (float)(Math.Sin(angle) * dist) * Pitch.Instance(Parent).Description.BoundarySizeH;
									}

									if (OptionsManager.Instance.CloneField == 0)
									{
										if (PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].BattingHand == PlayerDescription.HandType.Left)
										{
											FixField();
										}
									}
								}
								n = FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Name;
								oldN = FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Name;

								if (Parent.FieldSet.ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name) == false)
									Parent.FieldSet.Add(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name, false);

								Parent.FieldSet[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name] = true;

								CreateMenu();
								break;
							}

						// Commits and then also saves the preset file.
						case 2:
							{
								Set();
								Save();

								break;
							}

						// Commits without saving; the return skips the drag handling because Set
						// has started removing the state.
						case 3:
							{
								Set();

								return;
							}

						// Discards the edits and leaves the state after the fade-out.
						case 6:
							{
								Cancel();

								ModalRenderFadeOut(new System.Action(delegate ()
								{
									Parent.RemoveState();
								}));
								return;
							}

						case 8:
							{
								showScores = !showScores;
								CreateMenu(false);
								break;
							}

						// Flips the innings' StandUp flag and rebuilds the menu.
						case 9000:
							{
								Parent.InningStatistics[Parent.InningNumber].StandUp = !Parent.InningStatistics[Parent.InningNumber].StandUp;
								CreateMenu(false);
								break;
							}

						// Reloads the selected preset from disk by name, discarding unsaved edits
						// to it, and restores fielders to OriginalPosition. Like Cancel, it
						// mirrors them when the batsman's hand differs from LastHand.
						case 7:
							{
									if (FieldSettingManager.Instance.Index != -1)
									{
										FieldSettingManager.Instance.Load(Game.APPFOLDER + Game.FieldsBDB, FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Name);
									}

									for (int i = 0; i < Parent.Fielders; i++)
									{
										Parent.Fielder[i].Position = Parent.Fielder[i].OriginalPosition.Copy();

										if (Parent.LastHand != PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].BattingHand)
										{
											var midPos = (Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2)) -
												Parent.Fielder[i].Position.X;

											Parent.Fielder[i].Position.X = (Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2)) + midPos;
										}
									}

								return;
							}

						// Appends a new preset named "USER-DEFINED" plus the current list count,
						// built from the current positions, and selects it. Example: with 7
						// presets it is named "USER-DEFINED7".
						case 4:
							{
								FieldSetting fs = new FieldSetting();
								fs.Name = "USER-DEFINED" + FieldSettingManager.Instance.List.Count;
								for (int i = 0; i < Parent.Fielders; i++)
								{
									float angle = (float)Math.Atan2(Parent.Fielder[i].Position.Y - pp.Y, Parent.Fielder[i].Position.X - pp.X);
									float angle2 = (float)(angle / (Math.PI * 2)) * 360;

									float xx = (Parent.Fielder[i].Position.X - pp.X) / Pitch.Instance(Parent).Description.BoundarySizeW;
									float yy = (Parent.Fielder[i].Position.Y - pp.Y) / Pitch.Instance(Parent).Description.BoundarySizeH;

									var d1 = (float)Math.Sqrt(yy * yy + xx * xx);

									fs.Position.Add(new Vector3D(angle2, d1, 0));
								}
								FieldSettingManager.Instance.List.Add(fs);
								FieldSettingManager.Instance.Index = FieldSettingManager.Instance.List.Count - 1;

								//v1.39 save field changes to field in list
								if (FieldSettingManager.Instance.Valid)
								{
									for (int i = 0; i < Parent.Fielders; i++)
									{
										float angle = (float)Math.Atan2(Parent.Fielder[i].Position.Y - pp.Y, Parent.Fielder[i].Position.X - pp.X);
										float angle2 = (float)(angle / (Math.PI * 2)) * 360;

										float xx = (Parent.Fielder[i].Position.X - pp.X) / Pitch.Instance(Parent).Description.BoundarySizeW;
										float yy = (Parent.Fielder[i].Position.Y - pp.Y) / Pitch.Instance(Parent).Description.BoundarySizeH;

										var d1 = (float)Math.Sqrt(yy * yy + xx * xx);

										FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Position[i] = new Vector3D(angle2, d1, 0);
									}
								}

								n = FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Name;
								oldN = FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Name;

								if (Parent.FieldSet.ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name) == false)
									Parent.FieldSet.Add(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name, false);

								Parent.FieldSet[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name] = true;

								CreateMenu();
								break;
							}

						// Deletes the selected preset only while more than one remains. The index
						// then steps back one, except at 0, where the next preset slides into
						// place.
						case 5:
							{
								if (FieldSettingManager.Instance.List.Count > 1)
								{
									FieldSettingManager.Instance.List.RemoveAt(FieldSettingManager.Instance.Index);
									if (FieldSettingManager.Instance.Index > 0)
									{
										FieldSettingManager.Instance.Index = FieldSettingManager.Instance.Index - 1;
									}

									n = FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Name;
									oldN = FieldSettingManager.Instance.List[FieldSettingManager.Instance.Index].Name;

									if (Parent.FieldSet.ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name) == false)
										Parent.FieldSet.Add(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name, false);

									Parent.FieldSet[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name] = true;
								}

								CreateMenu();
								break;
							}

						// Cycles CloneField 0 → 1 → 2 → 0, resets the field to the computed
						// default, and stores it in the storage the new mode uses, the same way
						// Set does.
						case 10:
							{
									OptionsManager.Instance.CloneField = (OptionsManager.Instance.CloneField + 1) % 3;

									GameStateChooseDelivery gCD = new GameStateChooseDelivery();
				                    gCD.Parent = Parent;
				                    gCD.SetField(false);

								fidx = -1;
								n = "CUSTOM";

								if (Parent.InningStatistics[Parent.InningNumber].SimpleField == null)
								{
									Parent.InningStatistics[Parent.InningNumber].SimpleField = new List<Vector3D>();
								}

								while (Parent.InningStatistics[Parent.InningNumber].SimpleField.Count < (Parent.Fielders * 2))
								{
									Parent.InningStatistics[Parent.InningNumber].SimpleField.Add(new Vector3D());
								}

								if (OptionsManager.Instance.CloneField != 1)
								{
									if (Parent.InningStatistics[Parent.InningNumber].IntermField.ContainsKey(Parent.Bowler.Name) == false)
									{
										Parent.InningStatistics[Parent.InningNumber].IntermField.Add(Parent.Bowler.Name, null);
									}

									Parent.InningStatistics[Parent.InningNumber].IntermField[Parent.Bowler.Name] = new List<Vector3D>();
								}

								bool hand = PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].BattingHand == PlayerDescription.HandType.Right;

								bool b = false;
								var bowlerType = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type;
								switch (bowlerType)
								{
									case PlayerDescription.BowlerType.LegSpin:
									case PlayerDescription.BowlerType.OffSpin:
										b = true;
										break;
									default:;
										break;
								}
								int offset = b ? Parent.Fielders : 0;

								if (hand)
								{
									for (int i = 0; i < Parent.Fielders; i++)
									{
										Parent.Fielder[i].OriginalPosition = Parent.Fielder[i].Position.Copy();

										if (OptionsManager.Instance.CloneField == 1)
										{
											Parent.InningStatistics[Parent.InningNumber].SimpleField[offset + i] = Parent.Fielder[i].Position.Copy();
										}
										else
										{
											Parent.InningStatistics[Parent.InningNumber].IntermField[Parent.Bowler.Name].Add(Parent.Fielder[i].Position.Copy());
										}
									}
								}
								else
								{
									FixField();

									for (int i = 0; i < Parent.Fielders; i++)
									{
										if (OptionsManager.Instance.CloneField == 1)
										{
											Parent.InningStatistics[Parent.InningNumber].SimpleField[offset + i] = Parent.Fielder[i].Position.Copy();
										}
										else
										{
											Parent.InningStatistics[Parent.InningNumber].IntermField[Parent.Bowler.Name].Add(Parent.Fielder[i].Position.Copy());
										}

										Parent.Fielder[i].OriginalPosition = Parent.Fielder[i].Position.Copy();
									}

									FixField();
								}

								CreateMenu();
								break;
							}
					}
				}

				// Moves the picked fielder to the point under the mouse during a drag, then clears
				// the pick, so ProcessVisual must pick again on each later frame.
				if ((hilight != -1) && SDL.dragging)
				{
					if (hilight != 0)
					{
						if (click == null)
						{
							click = new Vector2D(SDL.MouseX, SDL.MouseY);
						}

						// Uses the same half-axes as ProcessVisual so screen and world agree. When
						// the area is wider than 16:9, w is narrowed. Example: h 300 and w 630
						// give 0.476 < 0.5625, so w = 533.
						int h = (int)(OpenGL.INNER_HEIGHT - UI.UIHeader.HEADER_HEIGHT * 2 - 20) / 2;
						int w = (int)(OpenGL.INNER_WIDTH - 20) / 2;

						if (((float)h / (float)w) < (9f / 16f))
						{
							w = (int)((h * 16) / 9f);
						}

						float xx = SDL.MouseX;
						float yy = SDL.MouseY;

						xx -= OpenGL.INNER_WIDTH / 2;
						yy -= OpenGL.INNER_HEIGHT / 2;

						float d1;
						float d2;

						// Maps the mouse offset from screen centre through the screen ellipse onto
						// the boundary radii, then adds the pitch centre to get world coordinates.
						d1 = ((float)xx / (float)w);
						d2 = ((float)yy / (float)h);

						d1 *= Field.Instance(Parent).BoundaryRadiusW;
						d2 *= Field.Instance(Parent).BoundaryRadiusH;

						float xxx = d1 + Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2);
						float yyy = d2 + Pitch.Instance(Parent).Position.Y + (PitchDescription.PITCH_LENGTH / 2);

						// pp is shifted back to the pitch corner just for the overlap test and
						// restored after it. A drop within 15 units of the pitch rectangle is
						// ignored, so fielders cannot be placed on the pitch.
						pp.X -= (float)(PitchDescription.PITCH_WIDTH / 2);
						pp.Y -= (float)(PitchDescription.PITCH_LENGTH / 2);

						bool onPitch = false;
						if ((xxx >= (pp.X - 15)) &&
							(xxx <= (pp.X + (PitchDescription.PITCH_WIDTH) + 15)) &&
							(yyy >= (pp.Y - 15)) &&
							(yyy <= (pp.Y + (PitchDescription.PITCH_LENGTH) + 15)))
						{
							onPitch = true;
						}

						pp.X += (float)(PitchDescription.PITCH_WIDTH / 2);
						pp.Y += (float)(PitchDescription.PITCH_LENGTH / 2);

						d1 = Parent.Fielder[hilight - 1].Position.X - xxx;
						d2 = Parent.Fielder[hilight - 1].Position.Y - yyy;
						if (onPitch == false)
						{
							Parent.Fielder[hilight - 1].Position = new Vector3D(xxx, yyy, 0);
						}

						// Any successful drag frame turns the layout into a custom one.
						hilight = -1;

						fidx = -1;
						n = "CUSTOM";
					}
				}
				else if ((hilight != -1) && !SDL.dragging && !SDL.LeftButton)
				{
					hilight = -1;
				}
			}

			/// <summary>
			/// Standard ellipse test with centre (ex, ey) and half-axes w and h; points on the edge
			/// count as inside. Example: (3, 0) with w = 3 gives exactly 1 and returns true.
			/// </summary>
			public bool IsPointInsideEllipse(float px, float py, float w, float h, float ex, float ey)
			{
				float a = px - ex;
				float b = py - ey;
				float xx = ((a * a) / (w * w)) + ((b * b) / (h * h));
				return xx <= 1.0f;
			}

			/// <summary>
			/// Puts every fielder back at OriginalPosition, mirroring when the facing batsman's
			/// hand is not the LastHand the field was set for.
			/// </summary>
			public void Cancel()
			{
				for (int i = 0; i < Parent.Fielders; i++)
				{
					Parent.Fielder[i].Position = Parent.Fielder[i].OriginalPosition.Copy();

					if (Parent.LastHand != PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].BattingHand)
					{
						var midPos = (Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2)) -
							Parent.Fielder[i].Position.X;

						Parent.Fielder[i].Position.X = (Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2)) + midPos;
					}
				}
			}

			/// <summary>
			/// Draws the editor each frame. While drawing it also corrects fielder positions that
			/// break the restrictions and picks the marker nearest the mouse for ProcessInput.
			/// </summary>
			public override void ProcessVisual(float ms, float ms2)
			{
				if (IsStateInvalid())
				{
					Parent.SkipRender();
					return;
				}

				// While another state sits on top of this one, only a progress message is shown.
				if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateFieldEditor))
				{
					UI.UICore.ShowProgress(0, 1, "Doing some plumbing", ((Parent.Index == -1) || Parent.Child.Count > 0) && Parent.QuickSim == false, false, false, true);

					return;
				}

				Cricket.Main.GameObject.BackgroundManager.Instance.Draw(this);

				// The header's Back button cancels and escapes; OK commits and saves, like the
				// save option.
				Main.UI.UIHeaderManager.Instance.ShowHeader("", true, "Back", true, new System.Action(delegate ()
				{
					Cancel();

					ForceESC();
				}), "OK", true, new System.Action(delegate ()
				{
					Set();
					Save();
				}), AnimatingOut);

				global::Resources.Fonts.Font font = Main.UI.Theme.DefaultFont;

				// Screen half-axes of the boundary ellipse; the inner circle is drawn at half of
				// each.
				int h = (int)(OpenGL.INNER_HEIGHT - UI.UIHeader.HEADER_HEIGHT * 2 - 20) / 2;
				int w = (int)(OpenGL.INNER_WIDTH - 20) / 2;

				if (((float)h / (float)w) < (9f / 16f))
				{
					w = (int)((h * 16) / 9f);
				}

				global::Utility.Graphics.Colour col = new global::Utility.Graphics.Colour(0, 0.25f, 0, 0.5f);
				global::Utility.Graphics.Colour col2 = new global::Utility.Graphics.Colour(0, 0.25f, 0, 0.7f);

				// FIELD
				OpenGL.DrawFilledEllipse(OpenGL.INNER_WIDTH / 2, OpenGL.INNER_HEIGHT / 2, w, h, col, 32);
				OpenGL.DrawFilledEllipse(OpenGL.INNER_WIDTH / 2, OpenGL.INNER_HEIGHT / 2, w / 2, h / 2, col2, 32);

				OpenTK.Graphics.ES11.GL.LineWidth(2);
				OpenGL.DrawEllipse(OpenGL.INNER_WIDTH / 2, OpenGL.INNER_HEIGHT / 2, w, h, global::Utility.Graphics.Colour.White, 32);
				OpenGL.DrawEllipse(OpenGL.INNER_WIDTH / 2, OpenGL.INNER_HEIGHT / 2, w / 2, h / 2, global::Utility.Graphics.Colour.Grey, 32);
				OpenTK.Graphics.ES11.GL.LineWidth(1);

				col = null;

				// Circle
				float x1 = Pitch.Instance(Parent).Position.X + Field.Instance(Parent).BoundaryRadius;
				float x2 = Pitch.Instance(Parent).Position.X - Field.Instance(Parent).BoundaryRadius;
				float y1 = Pitch.Instance(Parent).Position.Y + Field.Instance(Parent).BoundaryRadius;
				float y2 = Pitch.Instance(Parent).Position.Y - Field.Instance(Parent).BoundaryRadius;

				int gX = 0;
				int gY = 0;

				float angle = 0;
				float dist = 0;

				col = new global::Utility.Graphics.Colour(0.95f, 0.5f, 0.5f, 1);

				// Pitch
				float wx = global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet(Pitch.Instance(Parent).Sheet).Sprites[Pitch.Instance(Parent).Sprite].Animations[Pitch.Instance(Parent).Animation].Frames[0].Width / Field.Instance(Parent).BoundaryRadiusW * w;
				float hx = global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet(Pitch.Instance(Parent).Sheet).Sprites[Pitch.Instance(Parent).Sprite].Animations[Pitch.Instance(Parent).Animation].Frames[0].Height / Field.Instance(Parent).BoundaryRadiusH * h;

				int x1X = (int)(Pitch.Instance(Parent).Position.X / (float)Field.Instance(Parent).BoundaryRadiusW * w);
				int x1Y = (int)(Pitch.Instance(Parent).Position.Y / (float)Field.Instance(Parent).BoundaryRadiusH * h);
				int x2X = (int)(((Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH)) / (float)Field.Instance(Parent).BoundaryRadiusW * w);
				int x2Y = (int)(((Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH)) / (float)Field.Instance(Parent).BoundaryRadiusH * h);

				// The pitch is blitted in a frame moved to screen centre, and the translation is
				// undone right after so later drawing is unaffected.
				OpenTK.Graphics.ES11.GL.Translate(OpenGL.INNER_WIDTH / 2, OpenGL.INNER_HEIGHT / 2, 0);
				global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("pitch").BlitSpriteScale2D("pitch", "base", 0, x1X, x1Y, x2X - x1X + 1, x2Y - x1Y + 1);
				OpenTK.Graphics.ES11.GL.Translate(-OpenGL.INNER_WIDTH / 2, -OpenGL.INNER_HEIGHT / 2, 0);

				int facing = Parent.InningStatistics[Parent.InningNumber].Facing;

				// Wagon Wheel
				string id1 = Parent.Batsman[facing].Name;
				// Wagon wheel data for the facing batsman, or null if he has no statistics this
				// innings.
				BatsmanStatistics bs = Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(id1) ? Parent.InningStatistics[Parent.InningNumber].Batsman[id1] : null;
				float maxx = 0;

				// bs and bs.RunsScored are checked before this loop reads them.
				if ((bs != null) && (bs.RunsScored != null))
				foreach (string key in bs.RunsScored.Keys)
				{
					if (bs.RunsScored[key] > maxx)
					{
						maxx = bs.RunsScored[key];
					}
				}

				if ((bs != null) && (bs.RunsScored != null) && (showScores == true))
				{
					// Each scoring shot with at least two points is drawn as a yellow line from
					// its first to its last point, scaled by the boundary radii and offset to
					// screen centre.
					foreach (int rr in bs.ScoringShots.Keys)
					{
						for (int l = 0; l < bs.ScoringShots[rr].Count; l++)
						{
							if (bs.ScoringShots[rr][l].Count > 1)
							{
								float x5 = bs.ScoringShots[rr][l][0].X - bs.ScoringShots[rr][l][bs.ScoringShots[rr][l].Count - 1].X;
								float y5 = bs.ScoringShots[rr][l][0].Y - bs.ScoringShots[rr][l][bs.ScoringShots[rr][l].Count - 1].Y;

								// angle of one end to the other pos
								var xA = (float)Math.Atan2(y5, x5);

								bool dupe = false;

								for (int k = 0; k < bs.ScoringShots[rr].Count; k++)
								{
									if (l != k)
									{
										if (bs.ScoringShots[rr][k].Count > 1)
										{
											float x6 = bs.ScoringShots[rr][k][0].X - bs.ScoringShots[rr][k][bs.ScoringShots[rr][k].Count - 1].X;
											float y6 = bs.ScoringShots[rr][k][0].Y - bs.ScoringShots[rr][k][bs.ScoringShots[rr][k].Count - 1].Y;

											var xB = (float)Math.Atan2(y6, x6);

											if (Diff(xA, xB) < 0)
											{
												dupe = true;
												break;
											}
										}
									}
								}

								if (dupe == false)
								{
									float xx1 = bs.ScoringShots[rr][l][0].X;
									float yy1 = bs.ScoringShots[rr][l][0].Y;
									float xx2 = bs.ScoringShots[rr][l][bs.ScoringShots[rr][l].Count - 1].X;
									float yy2 = bs.ScoringShots[rr][l][bs.ScoringShots[rr][l].Count - 1].Y;

									xx1 = (xx1 / Field.Instance(Parent).BoundaryRadiusW * w);
									yy1 = (yy1 / Field.Instance(Parent).BoundaryRadiusH * h);
									xx2 = (xx2 / Field.Instance(Parent).BoundaryRadiusW * w);
									yy2 = (yy2 / Field.Instance(Parent).BoundaryRadiusH * h);

									xx1 += (float)OpenGL.INNER_WIDTH / 2;
									yy1 += (float)OpenGL.INNER_HEIGHT / 2;
									xx2 += (float)OpenGL.INNER_WIDTH / 2;
									yy2 += (float)OpenGL.INNER_HEIGHT / 2;

									col = new global::Utility.Graphics.Colour(1f, 1f, 0, 0.75f);
									OpenTK.Graphics.ES11.GL.LineWidth(3);
									OpenGL.DrawLine((int)xx1, (int)yy1, (int)xx2, (int)yy2, col);
									OpenTK.Graphics.ES11.GL.LineWidth(1);
								}
							}
						}
					}
				}

				col = new global::Utility.Graphics.Colour(0.95f, 0.5f, 0.5f, 1);

				// Wicket keeper
				OpenGL.SetColour(System.Drawing.Color.White);
				// The keeper marker is placed relative to pp, which ProcessInput set to the pitch
				// centre. Markers are anchored at their bottom centre.
				float px = Parent.WicketKeeper.Position.X - pp.X;
				float py = Parent.WicketKeeper.Position.Y - pp.Y;
				angle = (float)Math.Atan2(py, px);
				dist = (float)Math.Sqrt(px * px + py * py);
				int gx = OpenGL.INNER_WIDTH / 2 + (int)(Math.Cos(angle) * dist / (float)Field.Instance(Parent).BoundaryRadiusW * w);
				int gy = OpenGL.INNER_HEIGHT / 2 + (int)(Math.Sin(angle) * dist / (float)Field.Instance(Parent).BoundaryRadiusH * h);
				float iX = global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations["marker"].Frames[0].Width;
				float iY = global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations["marker"].Frames[0].Height;
				global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", "marker", 0, gx - iX / 2, gy - iY);

				// Minimum-in-circle rule: at most minR fielders may stand outside the inner
				// circle. The default is 4, capped by the fielder count. A FieldRestrictions entry
				// whose over range [0]..[1] contains the current over count replaces it with entry
				// [2], and a later matching entry wins.
				int minR = System.Math.Min(4, Parent.Fielders);

				// Find restricted setting
				for (int i = 0; i < Parent.FieldRestrictions.Count; i++)
				{
					if (Parent.InningStatistics[Parent.InningNumber].Over.Count >= Parent.FieldRestrictions[i][0] &&
						Parent.InningStatistics[Parent.InningNumber].Over.Count <= Parent.FieldRestrictions[i][1])
					{
						minR = Parent.FieldRestrictions[i][2];
					}
				}

				int ii1 = 0;
				for (int i = 0; i < Parent.Fielders; i++)
				{
					px = Parent.Fielder[i].Position.X - Pitch.Instance(Parent).Position.X - (PitchDescription.PITCH_WIDTH / 2);
					py = Parent.Fielder[i].Position.Y - Pitch.Instance(Parent).Position.Y - (PitchDescription.PITCH_LENGTH / 2);
					angle = (float)Math.Atan2(py, px);

					while (angle < 0)
					{
						angle += (float)Math.PI * 2;
					}

					dist = (float)Math.Sqrt(px * px + py * py);

					gx = OpenGL.INNER_WIDTH / 2 + (int)(Math.Cos(angle) * dist / (float)Field.Instance(Parent).BoundaryRadiusW * w);
					gy = OpenGL.INNER_HEIGHT / 2 + (int)(Math.Sin(angle) * dist / (float)Field.Instance(Parent).BoundaryRadiusH * h);

					iX = global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations["marker"].Frames[0].Width;
					iY = global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations["marker"].Frames[0].Height;

					global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", "marker", 0, gx - iX / 2, gy - iY);
				}

				int cntL = 0;
				int cntR = 0;
				// Leg-side limit. For a right-hander, px > 0 counts as leg side; for a
				// left-hander, px ≤ 0 does. Once maxLegField fielders are counted, each further
				// one is moved across the centre line to 0.45 of the boundary radii (0.5 × 0.9)
				// and counted on the off side.
				for (int i = 0; i < Parent.Fielders; i++)
				{
					px = Parent.Fielder[i].Position.X - Pitch.Instance(Parent).Position.X - (PitchDescription.PITCH_WIDTH / 2);
					py = Parent.Fielder[i].Position.Y - Pitch.Instance(Parent).Position.Y - (PitchDescription.PITCH_LENGTH / 2);

					bool hand = PlayerDescriptionManager.Instance.List[Parent.Batsman[facing].Name].BattingHand == PlayerDescription.HandType.Right;

					angle = (float)Math.Atan2(py, px);
					while (angle < 0)
					{
						angle += (float)Math.PI * 2;
					}

					px = px / Field.Instance(Parent).BoundaryRadiusW;
					py = py / Field.Instance(Parent).BoundaryRadiusH;

					dist = (float)Math.Sqrt(px * px + py * py);

					if (hand == true)
					{
						if (px > 0)
						{
							if (cntL >= Parent.maxLegField)
							{
								Parent.Fielder[i].Position.X = (Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2)) - (((float)Math.Cos(angle)) * 0.5f * 0.90f * Field.Instance(Parent).BoundaryRadiusW);
								Parent.Fielder[i].Position.Y = (Pitch.Instance(Parent).Position.Y + (PitchDescription.PITCH_LENGTH / 2)) + (((float)Math.Sin(angle)) * 0.5f * 0.90f * Field.Instance(Parent).BoundaryRadiusH);
								Parent.Fielder[i].Position.Z = 0;
								cntR++;
							}
							else
							{
								cntL++;
							}
						}
						else
						{
							cntR++;
						}
					}
					else
					{
						if (px > 0)
						{
							cntR++;
						}
						else
						{
							if (cntL >= Parent.maxLegField)
							{
								Parent.Fielder[i].Position.X = (Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2)) - (((float)Math.Cos(angle)) * 0.5f * 0.90f * Field.Instance(Parent).BoundaryRadiusW);
								Parent.Fielder[i].Position.Y = (Pitch.Instance(Parent).Position.Y + (PitchDescription.PITCH_LENGTH / 2)) + (((float)Math.Sin(angle)) * 0.5f * 0.90f * Field.Instance(Parent).BoundaryRadiusH);
								Parent.Fielder[i].Position.Z = 0;
								cntR++;
							}
							else
							{
								cntL++;
							}
						}
					}
				}

				float closest = float.MaxValue;
				int closestIndex = -1;
				for (int i = 0; i < Parent.Fielders; i++)
				{
					px = Parent.Fielder[i].Position.X - Pitch.Instance(Parent).Position.X - (PitchDescription.PITCH_WIDTH / 2);
					py = Parent.Fielder[i].Position.Y - Pitch.Instance(Parent).Position.Y - (PitchDescription.PITCH_LENGTH / 2);
					angle = (float)Math.Atan2(py, px);

					while (angle < 0)
					{
						angle += (float)Math.PI * 2;
					}

					px = px / Field.Instance(Parent).BoundaryRadiusW;
					py = py / Field.Instance(Parent).BoundaryRadiusH;

					dist = (float)Math.Sqrt(px * px + py * py);

					// Counts fielders outside the inner circle (half the boundary radii) in list
					// order. Each beyond minR is pulled in along its own angle to 0.45 of the
					// radii. Example: minR 4 and a fifth fielder outside puts that fifth one
					// inside. Failing that, a fielder beyond the boundary is pulled to 0.9 of the
					// radii.
					bool outsideCircle = false;
					if (!IsPointInsideEllipse(Parent.Fielder[i].Position.X, Parent.Fielder[i].Position.Y, Field.Instance(Parent).BoundaryRadiusW * 0.5f, Field.Instance(Parent).BoundaryRadiusH * 0.5f, Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2), Pitch.Instance(Parent).Position.Y + (PitchDescription.PITCH_LENGTH / 2)))
					{
						ii1++;
						outsideCircle = true;
					}

					bool outsideBoundary = false;

					if (!IsPointInsideEllipse(Parent.Fielder[i].Position.X, Parent.Fielder[i].Position.Y, Field.Instance(Parent).BoundaryRadiusW, Field.Instance(Parent).BoundaryRadiusH, Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2), Pitch.Instance(Parent).Position.Y + (PitchDescription.PITCH_LENGTH / 2)))
					{
						outsideBoundary = true;
					}

					if (outsideCircle && (ii1 > minR))
					{
						Parent.Fielder[i].Position.X = (Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2)) + (((float)Math.Cos(angle)) * 0.5f * 0.90f * Field.Instance(Parent).BoundaryRadiusW);
						Parent.Fielder[i].Position.Y = (Pitch.Instance(Parent).Position.Y + (PitchDescription.PITCH_LENGTH / 2)) + (((float)Math.Sin(angle)) * 0.5f * 0.90f * Field.Instance(Parent).BoundaryRadiusH);
						Parent.Fielder[i].Position.Z = 0;
						if (fidx == -1)
						{
							n = "CUSTOM";
							oldN = "CUSTOM";
						}
					}
					else if (outsideBoundary)
					{
						Parent.Fielder[i].Position.X = (Pitch.Instance(Parent).Position.X + (PitchDescription.PITCH_WIDTH / 2)) + (((float)Math.Cos(angle)) * 0.9f * Field.Instance(Parent).BoundaryRadiusW);
						Parent.Fielder[i].Position.Y = (Pitch.Instance(Parent).Position.Y + (PitchDescription.PITCH_LENGTH / 2)) + (((float)Math.Sin(angle)) * 0.9f * Field.Instance(Parent).BoundaryRadiusH);
						Parent.Fielder[i].Position.Z = 0;
						if (fidx == -1)
						{
							n = "CUSTOM";
							oldN = "CUSTOM";
						}
					}

					// Marker position comes from px and py computed before any correction above,
					// so a moved fielder appears in its new place from the next frame.
					gx = OpenGL.INNER_WIDTH / 2 + (int)(px * w);
					gy = OpenGL.INNER_HEIGHT / 2 + (int)(py * h);

					iX = global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations["marker"].Frames[0].Width;
					iY = global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations["marker"].Frames[0].Height;

					if (hilight == 1 + i)
					{
						OpenGL.SetColour(System.Drawing.Color.Red);
					}
					else
					{
						OpenGL.SetColour(System.Drawing.Color.White);
					}

					global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", "marker", 0, gx - iX / 2, gy - iY);

					// Any marker whose box, widened by 45 px, contains the mouse is a candidate;
					// the nearest by distance to the marker anchor wins.
					int threshold = 45;
					if (SDL.LeftButton || SDL.dragging)
					{
						if (((SDL.MouseX >= gx - iX / 2 - threshold)) && ((SDL.MouseX <= gx + iX / 2 + threshold)) &&
							((SDL.MouseY >= gy - iY - threshold)) && ((SDL.MouseY <= gy + 0 + threshold)))
						{
							float xx = (gx - SDL.MouseX);
							float yy = (gy - SDL.MouseY);
							float dist2 = (float)Math.Sqrt(xx * xx + yy * yy);
							if (dist2 < closest)
							{
								closestIndex = 1 + i;
								closest = dist2;
							}
						}

						angle = (float)(angle / (Math.PI * 2)) * 360;

						this.angle = angle;
						this.dist = dist;
					}
				}

				// A new pick is made only when none is held, so the marker being dragged stays
				// selected.
				if (closestIndex != -1 && (hilight == -1))
				{
					hilight = closestIndex;
					topLeft.X = gx;
					topLeft.Y = gy;
				}

				OpenGL.SetColour(System.Drawing.Color.White);

				// The name is drawn in black at four one-pixel offsets and then in white on top,
				// giving an outlined label.
				string s = n + (edit ? "|" : "");
				System.Drawing.Size q = font.Measure(s);

				UI.UICore.DrawWindow(OpenGL.INNER_WIDTH / 2 - 100, 5, OpenGL.INNER_WIDTH / 2 + 100, UI.UIHeader.HEADER_HEIGHT - 5);

				OpenTK.Graphics.ES11.GL.Color4(0, 0, 0, 1);
				font.Render(OpenGL.INNER_WIDTH / 2 - q.Width / 2 - 1, UI.UIHeader.HEADER_HEIGHT / 2 + q.Height / 2, s);
				font.Render(OpenGL.INNER_WIDTH / 2 - q.Width / 2 + 1, UI.UIHeader.HEADER_HEIGHT / 2 + q.Height / 2, s);
				font.Render(OpenGL.INNER_WIDTH / 2 - q.Width / 2, UI.UIHeader.HEADER_HEIGHT / 2 + q.Height / 2 - 1, s);
				font.Render(OpenGL.INNER_WIDTH / 2 - q.Width / 2, UI.UIHeader.HEADER_HEIGHT / 2 + q.Height / 2 + 1, s);

				OpenGL.SetColour(System.Drawing.Color.White);
				font.Render(OpenGL.INNER_WIDTH / 2 - q.Width / 2, UI.UIHeader.HEADER_HEIGHT / 2 + q.Height / 2, s);

				OpenGL.SetColour(System.Drawing.Color.White);

				RenderCursor();
				// Labels the picked fielder with his name and the position FindPosition gives for
				// his angle in degrees and normalised distance, using the active bowler's spin
				// type. The label is kept inside the right and bottom screen edges.
				if (hilight > 0)
				{
					px = Parent.Fielder[hilight - 1].Position.X - Pitch.Instance(Parent).Position.X - (PitchDescription.PITCH_WIDTH / 2);
					py = Parent.Fielder[hilight - 1].Position.Y - Pitch.Instance(Parent).Position.Y - (PitchDescription.PITCH_LENGTH / 2);
					angle = (float)Math.Atan2(py, px);
					while (angle < 0)
					{
						angle += (float)Math.PI * 2;
					}

					px = px / Field.Instance(Parent).BoundaryRadiusW;
					py = py / Field.Instance(Parent).BoundaryRadiusH;

					dist = (float)Math.Sqrt(px * px + py * py);

					angle = (float)(angle / (Math.PI * 2)) * 360;

					this.angle = angle;
					this.dist = dist;

					string d = Parent.Fielder[hilight - 1].Name + " (" + Parent.InningStatistics[Parent.InningNumber].FindPosition(angle, dist, Parent,
						(PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.LegSpin) ||
						(PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.OffSpin)) + ")";
					gx = OpenGL.INNER_WIDTH / 2 + (int)(px * w);
					gy = OpenGL.INNER_HEIGHT / 2 + (int)(py * h) - 20;

					q = font.Measure(d);

					if (gx + q.Width > OpenGL.INNER_WIDTH - 1)
					{
						gx = OpenGL.INNER_WIDTH - 1 - q.Width;
					}

					if (gy + q.Height > OpenGL.INNER_HEIGHT - 1)
					{
						gy = OpenGL.INNER_HEIGHT - 1 - q.Height;
					}

					OpenGL.SetColour(System.Drawing.Color.White);
					font.Render(gx, gy, d);
				}
				else if (hilight == 0)
				{
					OpenGL.SetColour(System.Drawing.Color.White);
					font.Render(SDL.MouseX, SDL.MouseY, "keeper");
				}

				RenderBase(ms);
				RenderBack(ms);
				ProcessFadeIn();
				ProcessTutorials();
			}
		}
	}
}
