// This screen is built as the phone build was (its branches for other platforms name members that exist nowhere).
#define ANDROID
using System;
using System.Drawing;
using System.Collections.Generic;

using Mono.Data.Sqlite;

using Utility.Graphics;
using Utility.Input;

using Cricket;
using Cricket.Main;
using Cricket.Main.UI;
using Cricket.Main.GameObject;

using Resources;

#if DESKTOP
using Utility.Platform.GameSpark;
#endif

namespace Cricket.Main
{
	[Serializable()]
	public class GameStateGamePlayerBowlingRecords : GameStateGamePlayerBaseRecords
	{
		public GameStateGamePlayerBowlingRecords (bool cumulative) : base()
		{
			this.cumulative = cumulative;
			
			this.shouldAnimate = false;
			this.enterAnimate = false;
			
			this.firstRun = true;
		}
		
		public override void DidScroll (int dir)
		{
			
		}
		
		public override void CreateMenu (bool onlyList = false)
		{
			_pullout = new List<MenuOption>();
			pulloutFromLeft = false;
			
			int vMargin = 0;

			// pullout
			if (Parent.IsCareer) {
				_pullout.Add(new MenuOption (0, vMargin, UICore.BUTTON_WIDTH, vMargin + UICore.BUTTON_HEIGHT, (cumulative ? "SEASON" : "ALL TIME"), 9000));
				vMargin += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			}
			
			_pullout.Add(new MenuOption (0, vMargin, UICore.BUTTON_WIDTH, vMargin + UICore.BUTTON_HEIGHT, "BATTING", 9001));
			vMargin += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_pullout.Add(new MenuOption (0, vMargin, UICore.BUTTON_WIDTH, vMargin + UICore.BUTTON_HEIGHT, "ALL-ROUND", 9003));
			vMargin += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
			
			// for both
			_option = new List<MenuOption>();
			int lvMargin;
			int listStart;

			vMargin = 60;
			AddMultioptionButton (35, 60, OpenGL.INNER_WIDTH - 35, 60 + UICore.BUTTON_HEIGHT, 0, team > 0, 1, (team < GetTeamCount () - 1), cumulative ? "ALL TIME" : "SEASON", team == 0 ? "ALL TEAMS" : GetTeam (team), null, 9999);
			vMargin += UICore.BUTTON_HEIGHT + 5;
			int listHead = vMargin;

			vMargin += 30;
			
			int x = 0;
			foreach (string name in valid) {
				int matches = 0;
				int wickets = 0;
				int concededRuns = 0;
				int balls = 0;
				string bBowl = "-";
				float ave = -1;
				float econ = -1;
				float strike = -1;
				int hw1 = 0;
				int hw2 = 0;

				PlayerDescription pd = PlayerDescriptionManager.Instance.List [name];
				if (cumulative) {
					CareerDescription star = PlayerDescriptionManager.Instance.List[name].GetTotalCareer(Parent.Mode);
					matches = star.matches;
					wickets = star.wickets;
					concededRuns = star.runsConceded;
					balls = star.balls;
					bBowl = star.bWickets > 0 ? star.bWickets.ToString () + "/" + star.bRuns.ToString () : "-";
					ave = star.BowlingAve;
					econ = star.Econ;
					strike = star.BowlingSR;

					hw1 = (Parent.Mode == GameInstance.GameMode.Test) ? star.fwHauls : star.fwHauls2;
					hw2 = (Parent.Mode == GameInstance.GameMode.Test) ? star.twHauls : star.fwHauls;
				} else {
					matches = -1;
					wickets = pd.Wickets;
					concededRuns = pd.RunsConceded;
					balls = pd.Balls;
					bBowl = pd.MostWickets > 0 ? pd.MostWickets.ToString () + "/" + pd.MostRuns.ToString () : "-";
					ave = pd.BowlingAverage;
					econ = pd.BowlingEconomy;
					strike = pd.BowlingStrikeRate;
					
					hw1 = (Parent.Mode == GameInstance.GameMode.Test) ? pd.FiveWicketHauls : pd.FourWicketHauls;
					hw2 = (Parent.Mode == GameInstance.GameMode.Test) ? pd.TenWicketHauls : pd.FiveWicketHauls;
				}
				
				MenuListValueColumns m;
#if ANDROID || IOS || WINDOWS_UAP
				m = new MenuListValueColumns (35, vMargin, OpenGL.INNER_WIDTH - 35, vMargin + UICore.BUTTON_HEIGHT, name, 10 + x, new String[]{"WKT", "S/R", "AVE"}, new object[] {wickets.ToString (), (strike >=0 ? ((int)strike).ToString () : "-"), ave >= 0 ? ave.ToString ("f2") : "-"}, new float[] {150, 150, 150});
#else
				m = new MenuListValueColumns (35, vMargin, OpenGL.INNER_WIDTH - 35, vMargin + UICore.BUTTON_HEIGHT, name, 10 + x, new String[]{"WKT", "S/R", "AVE"}, new object[] {wickets.ToString (), (strike >=0 ? ((int)strike).ToString () : "-"), ave >= 0 ? ave.ToString ("f2") : "-"}, new float[] {RenderWidth / 4, RenderWidth / 4, RenderWidth / 4});
#endif

				_option.Add(m);
		
				vMargin += UICore.BUTTON_HEIGHT + 5;
				
				if (expanded.Contains (name)) {
					lvMargin = 35;
					listStart = vMargin;
#if ANDROID || IOS || WINDOWS_UAP
					int region = 250;
#else	
					int region = RenderWidth / 4;
#endif
					
					_option.Add(new MenuOption(lvMargin, vMargin, lvMargin + region, vMargin + UICore.ROW_HEIGHT, "GAMES||" + (matches > 0 ? matches.ToString () : "-"), -1, true) {forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor=Color.White});
					vMargin += UICore.ROW_HEIGHT + 2;
					_option.Add(new MenuOption(lvMargin, vMargin, lvMargin + region, vMargin + UICore.ROW_HEIGHT, "WICKETS||" + wickets.ToString (), -1, true) {forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor=Color.White});
					vMargin += UICore.ROW_HEIGHT + 2;
					_option.Add(new MenuOption(lvMargin, vMargin, lvMargin + region, vMargin + UICore.ROW_HEIGHT, "RUNS CONCEDED||" + concededRuns.ToString (), -1, true) {forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor=Color.White});
					vMargin += UICore.ROW_HEIGHT + 2;
					_option.Add(new MenuOption(lvMargin, vMargin, lvMargin + region, vMargin + UICore.ROW_HEIGHT, "BALLS||" + balls.ToString (), -1, true) {forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor=Color.White});
					vMargin += UICore.ROW_HEIGHT + 2;
					_option.Add(new MenuOption(lvMargin, vMargin, lvMargin + region, vMargin + UICore.ROW_HEIGHT, "AVE||" + (ave >= 0 ? ave.ToString ("f2") : "-"), -1, true) {forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor=Color.White});
					vMargin += UICore.ROW_HEIGHT + 2;

					vMargin = listStart;
					lvMargin += region + 5;

					_option.Add(new MenuOption(lvMargin, vMargin, lvMargin + region, vMargin + UICore.ROW_HEIGHT, "STRIKE RATE||" + (strike >= 0 ? strike.ToString ("f2") : "-"), -1, true) {forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor=Color.White});
					vMargin += UICore.ROW_HEIGHT + 2;
					_option.Add(new MenuOption(lvMargin, vMargin, lvMargin + region, vMargin + UICore.ROW_HEIGHT, "ECONOMY||" + (econ >= 0 ? econ.ToString ("f2") : "-"), -1, true) {forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor=Color.White});
					vMargin += UICore.ROW_HEIGHT + 2;
					_option.Add(new MenuOption(lvMargin, vMargin, lvMargin + region, vMargin + UICore.ROW_HEIGHT, "BEST||" + bBowl, -1, true) {forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor=Color.White});
					vMargin += UICore.ROW_HEIGHT + 2;

					string hw1Name = Parent.Mode == GameInstance.GameMode.Test ? "FIVE WICKETS" : "FOUR WICKETS";
					string hw2Name = Parent.Mode == GameInstance.GameMode.Test ? "TEN WICKETS" : "FIVE WICKETS";

					_option.Add(new MenuOption(lvMargin, vMargin, lvMargin + region, vMargin + UICore.ROW_HEIGHT, hw1Name + "||" + hw1.ToString (), -1, true) {forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor=Color.White});
					vMargin += UICore.ROW_HEIGHT + 2;
					_option.Add(new MenuOption(lvMargin, vMargin, lvMargin + region, vMargin + UICore.ROW_HEIGHT, hw2Name + "||" + hw2.ToString (), -1, true) {forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor=Color.White});
					vMargin += UICore.ROW_HEIGHT + 2;

					vMargin += 5;
					lvMargin += region + 45;

					int mid = lvMargin + region;
					int graphHeight = vMargin;

					float[] data = pd.BowlingFormHistory.ContainsKey (Parent.Mode) ? pd.BowlingFormHistory[Parent.Mode].ToArray () : new float[1];
					if (data.Length > 1) {
						string[] metaX = new string[data.Length];

						string[] metaY = new string[5];
						float min = float.MaxValue;
						float max = float.MinValue;
						for (int i = 0; i < data.Length; ++i) {
							metaX[i] = ".";
							min = Math.Min (min, data[i]);
							max = Math.Max (max, data[i]);
						}
						max += (max - min) * 0.2f;
						min -= (max - min) * 0.2f;

						for (int i = 0; i < metaY.Length; ++ i) {
							metaY[i] = (max + ((min - max) / 5) * i).ToString ("f3");
						}

						_option.Add (new MenuLineGraph (lvMargin, listStart, mid, graphHeight, "PERFORMANCE INDICATOR", data, min, max, metaX, metaY));
						vMargin += 20;
					}
				}
				++x;
			}
			
			// add a bit of fake header
			if (valid.Count > 0) {
#if ANDROID || IOS || WINDOWS_UAP
				int lh = 150;
				listStart = ((MenuListValueColumns)_option [4]).ColumnStart;
				_option.Insert(4, new MenuOption(listStart, listHead, listStart + lh, listHead + 25, "WKT", -1, true) { overrideColor = Color.DarkSlateGray });
				listStart = ((MenuListValueColumns)_option [5]).GetColumnStart(1);
				_option.Insert(5, new MenuOption(listStart, listHead, listStart + lh, listHead + 25, "S/R", -1, true) { overrideColor = Color.DarkSlateGray });
				listStart = ((MenuListValueColumns)_option [6]).GetColumnStart(2);
				_option.Insert(6, new MenuOption(listStart, listHead, listStart + lh, listHead + 25, "AVE", -1, true) { overrideColor = Color.DarkSlateGray });
#else
				int lh = RenderWidth / 4;
				listStart = ((MenuListValueColumns)_option [4]).ColumnStart;
				_option.Insert(4, new MenuOption(listStart, listHead, listStart + lh, listHead + 25, "WKT", -1, true) { overrideColor = Color.DarkSlateGray });
				listStart = ((MenuListValueColumns)_option [5]).GetColumnStart(1);
				_option.Insert(5, new MenuOption(listStart, listHead, listStart + lh, listHead + 25, "S/R", -1, true) { overrideColor = Color.DarkSlateGray });
				listStart = ((MenuListValueColumns)_option [6]).GetColumnStart(2);
				_option.Insert(6, new MenuOption(listStart, listHead, listStart + lh, listHead + 25, "AVE", -1, true) { overrideColor = Color.DarkSlateGray });
#endif
			}

			base.SetupStats ();
		}
		
		public void ToggleMenu ()
		{
			if (showPullout) {
				AnimateOutPullout (null);
			} else {
				AnimateInPullout (null);
			}
		}
		
		public override void ProcessInput (float ms)
		{
			if (firstRun) {
				firstRun = false;
				SetupStats ();
				CreateMenu ();
				return;
			}
			
			UpdateOptionIndex ();
			UpdateListIndex ();
			
			ProcessESC (true);
						
			if (SDL.LeftButton && _index != -1) {
				SDL.Clear (false);
				
				switch (_index) {
				case 0: // prev
					team--;
					SetupStats ();
					CreateMenu ();
					break;
				case 1: // next
					team++;
					SetupStats ();
					CreateMenu ();
					break;
				case 9000:
					AnimateOutPullout (delegate {
						cumulative = !cumulative;
						SetupStats ();
						CreateMenu ();			
					});
					break;
				case 9001:
					AnimateOutPullout (delegate {
						Parent.RemoveState ();
						Parent.AddState (new GameStateGamePlayerBattingRecords (false), false); 
					});
					break;
				case 9002:
					AnimateOutPullout (delegate {
						Parent.RemoveState ();
						Parent.AddState (new GameStateGamePlayerBowlingRecords (false), false); 
					});
					break;
				case 9003:
					AnimateOutPullout (delegate {
						Parent.RemoveState ();
						Parent.AddState (new GameStateGamePlayerAllroundRecords(false), false); 
					});
					break;
				default:
					HandleTap (_index);
					break;
				}
			}
		}

		public override void SetupStats ()
		{
			valid = new List<string>();
			foreach (string name in PlayerDescriptionManager.Instance.List.Keys) {
				if (PlayerDescriptionManager.Instance.List[name].GetTotalCareer(Parent.Mode) != null) {
					if ((!cumulative && PlayerDescriptionManager.Instance.List[name].Balls > 0) || (cumulative && PlayerDescriptionManager.Instance.List[name].GetTotalCareer(Parent.Mode).balls > 0)) {
						if (team == 0 || FindTeam (name).CompareTo (GetTeam (team)) == 0) {
							valid.Add(name);
						}
					}
				}
			}
			
			// sort on wickets
			for (int x = 0; x < valid.Count; ++x) {
				for (int y = x + 1; y < valid.Count; ++y) {
					if ((!cumulative && PlayerDescriptionManager.Instance.List[valid[y]].Wickets > PlayerDescriptionManager.Instance.List[valid[x]].Wickets) ||
						(cumulative && PlayerDescriptionManager.Instance.List[valid[y]].GetTotalCareer(Parent.Mode).wickets > PlayerDescriptionManager.Instance.List[valid[x]].GetTotalCareer(Parent.Mode).wickets)) {
						string temp = valid[y];
						valid[y] = valid[x];
						valid[x] = temp;
					} else if ((!cumulative && PlayerDescriptionManager.Instance.List[valid[y]].Wickets == PlayerDescriptionManager.Instance.List[valid[x]].Wickets && PlayerDescriptionManager.Instance.List[valid[y]].BowlingAverage < PlayerDescriptionManager.Instance.List[valid[x]].BowlingAverage) ||
								(cumulative && PlayerDescriptionManager.Instance.List[valid[y]].GetTotalCareer(Parent.Mode).wickets == PlayerDescriptionManager.Instance.List[valid[x]].GetTotalCareer(Parent.Mode).wickets && PlayerDescriptionManager.Instance.List[valid[y]].GetTotalCareer(Parent.Mode).BowlingAve < PlayerDescriptionManager.Instance.List[valid[x]].GetTotalCareer(Parent.Mode).BowlingAve)) {
						string temp = valid[y];
						valid[y] = valid[x];
						valid[x] = temp;
					}
				}
			}			
		}
		
		public override void ProcessVisual (float ms, float ms2)
		{
			if (IsStateInvalid()) {
				Parent.SkipRender ();
				return;
			}
			
			BackgroundManager.Instance.Draw (this);
			
			UIHeaderManager.Instance.ShowHeader ("BOWLING RECORDS", true, "BACK", true, delegate {
				ForceESC ();
			}, showPullout ? "Hide" : "Menu", true, delegate {
				ToggleMenu ();
			}, GameState.AnimatingOut);
			
			if (valid.Count == 0) {
				string text = "No player records yet.";
				OpenGL.SetColour (Color.White);
				global::Resources.Fonts.Font f = Theme.DefaultFont;
#if WINDOWS_UWP
				f.Render (OpenGL.INNER_WIDTH / 2 - (int)(f.Measure (text).Width / 2), OpenGL.INNER_HEIGHT / 2 + (int)(f.Measure (text).Height / 2), text, false);
#else
				f.Render (OpenGL.INNER_WIDTH / 2 - f.Measure (text).Width / 2, OpenGL.INNER_HEIGHT / 2 + f.Measure (text).Height / 2, text, false);
#endif
			}
			
			RenderBase (ms);
			RenderBack (ms);
			ShowBackButton ();
			RenderCursor ();
			
			ProcessTutorials ();
		}
	}
}
