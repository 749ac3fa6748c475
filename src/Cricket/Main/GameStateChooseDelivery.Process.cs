/*
 * Runs one frame of the bowler's delivery choice for a cricket match, with three paths. Quick
 * simulation plays a whole ball statistically inside an ad callback. A CPU, managed or simulated
 * bowling side picks the full delivery in a single frame. A human bowler steps through seam angle,
 * movement, speed and landing sub-states. The one-shot flags firstRun, firstRun2 and firstRun3
 * order the per-ball setup: reset the scene and ball, build the labelled delivery list, then
 * settle powerplays, approach and field. The CPU path ranks candidates by the bowler's innings
 * statistics, lowest score winning, and both the CPU and human paths write the result onto the
 * active bowler's description and the shared Ball, then set finalising.
 */
using System;

using System.Collections.Generic;

using Utility.Input;

using Utility.Graphics;

using Cricket.Utility.Maths;

using Cricket.Main.GameObject;

using Cricket.Main.Auxiliary;

using Resources.Textures;

using Object = Cricket.Main.GameObject;

namespace Cricket.Main
{
	public partial class GameStateChooseDelivery : GameState
	{
		/// <summary>
		/// Called every frame with the elapsed time in ms, which scales the clock advances and the
		/// key-driven adjustments below. The work is split by one-shot flags, so the reset and
		/// setup steps run once per ball before the per-frame choice logic.
		/// </summary>
		public override void Process (float ms, int overrideIdx)
		{
			// While the UI is paused the state returns, except when a modal dialog is on screen or
			// quick simulation is running; in those cases processing goes on as usual.
			if (Cricket.Main.UI.UICore.Paused && Game.Modal.Count == 0 && !Parent.QuickSim) {
				return;
			}
			// A manager-mode parent does no delivery choosing in this state at all.
			if (Parent != null && Parent.isManager) {
				return;
			}
			// firstRun is cleared only by the non-simulated reset branch. In the quick-sim branch
			// it stays true, so every frame re-enters this block and returns early.
			if (firstRun) {
				// Both batsmen at the crease, indices 0 and 1, get FinalReset before each ball.
				for (int i = 0; i < 2; i++) {
					Parent.Batsman [i].FinalReset ();
				}
				// Only T20, OneDay and Test put quick simulation behind the ad call; any other
				// mode falls into the normal reset branch even when QuickSim is set.
				bool checkAd = Parent.Mode == GameInstance.GameMode.T20 || Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Test;
				if (Parent.QuickSim && checkAd) {
					// If the state returned by PeekIntoState is the match summary or end-of-match
					// screen, nothing is simulated this frame.
					GameState prevState = Parent.PeekIntoState;
					if (prevState != null && (prevState.GetType () == typeof(GameStateMatchState) || prevState.GetType () == typeof(GameStateEndOfMatch))) {
						return;
					}
					// showedAd limits the ad request, and with it the simulated ball in its
					// callback, to one per instance of this state; every later frame only reaches
					// the return below.
					if (!this.showedAd) {
						this.showedAd = true;
						CricketHeroesAndroid.MainActivity.Instance.ShowAds (() => {
								// The callback plays one ball without the interactive delivery. It
								// looks up or builds the innings target totals, advances the match
								// clock, turns player, pitch and innings figures into hit, defend
								// and wicket chances, draws an outcome, and passes it to
								// GameAux.NextBall.
								Dictionary<string, int> target = null;
								Parent.InningStatistics [Parent.InningNumber].Simulated = true;
								// Target totals are computed once per innings and cached on
								// InningStatistics.Scores; later balls reuse them, and Test uses
								// its own calculator. The dictionary is read below under runs,
								// balls, wickets, extras, wides, noballs, legbyes and byes.
								if (Parent.Mode != GameInstance.GameMode.Test) {
									if (Parent.InningStatistics [Parent.InningNumber].Scores != null) {
										target = Parent.InningStatistics [Parent.InningNumber].Scores;
									} else {
										target = Parent.CalculateODIScores (Parent.InningNumber, Parent.BattingTeam, Parent.BowlingTeam);
										Parent.InningStatistics [Parent.InningNumber].Scores = target;
									}
								} else {
									if (Parent.InningStatistics [Parent.InningNumber].Scores != null) {
										target = Parent.InningStatistics [Parent.InningNumber].Scores;
									} else {
										target = Parent.CalculateTestScores (Parent.InningNumber, Parent.BattingTeam, Parent.BowlingTeam);
										Parent.InningStatistics [Parent.InningNumber].Scores = target;
									}
								}
								// In Test, a batting side already past the target runs declares
								// with 90% probability when CanDeclare and ShouldDeclare both
								// agree; no ball is played in that case.
								if (Parent.InningStatistics [Parent.InningNumber].Runs > target ["runs"] && Parent.CanDeclare () && Parent.ShouldDeclare () && Parent.Mode == GameInstance.GameMode.Test && r.NextDouble () < 0.9f) {
									Parent.Declare ();
									return;
								}
								// Both branches advance the clock and the innings time by
								// TIME_UPDATE × TIME_UPDATE2 × (TimeDiff/1000) ÷ (ms/ODiff), so a
								// shorter frame adds more time per call.
								if (Parent.Mode != GameInstance.GameMode.Test) {
									Object.TimeManager.Instance.Time (Parent, Object.TimeManager.Instance.Time (Parent) + GameInstance.TIME_UPDATE * GameInstance.TIME_UPDATE2 * (Parent.TimeDiff / 1000f) / (ms / Parent.ODiff));
									Parent.InningStatistics [Parent.InningNumber].UpdateTime (GameInstance.TIME_UPDATE * GameInstance.TIME_UPDATE2 * (Parent.TimeDiff / 1000f) / (ms / Parent.ODiff));
								} else {
									float diff = Object.TimeManager.Instance.Time (Parent);
									Object.TimeManager.Instance.Time (Parent, Object.TimeManager.Instance.Time (Parent) + GameInstance.TIME_UPDATE * GameInstance.TIME_UPDATE2 * (Parent.TimeDiff / 1000f) / (ms / Parent.ODiff));
									Parent.InningStatistics [Parent.InningNumber].UpdateTime (GameInstance.TIME_UPDATE * GameInstance.TIME_UPDATE2 * (Parent.TimeDiff / 1000f) / (ms / Parent.ODiff));
									// Test sessions end two hours after the starting time, then
									// after a further 30 minutes plus two hours, then a further 15
									// minutes plus two hours. Example: a start of 36000 gives
									// 43200, 52200 and 60300. InningBreak moves at most one step
									// per ball, so a clock that jumps past two thresholds reaches
									// the next value on a later ball.
									float clockNow = Object.TimeManager.Instance.Time (Parent);
									int firstBreak = (int)Object.TimeManager.Instance.StartingTime ("") + 2 * 60 * 60;
									int secondBreak = firstBreak + 30 * 60 + 2 * 60 * 60;
									int thirdBreak = secondBreak + 15 * 60 + 2 * 60 * 60;
									if (Parent.InningBreak < 1 && clockNow >= firstBreak) {
										Parent.InningBreak = 1;
									} else if (Parent.InningBreak == 1 && clockNow >= secondBreak) {
										Parent.InningBreak = 2;
									} else if (Parent.InningBreak == 2 && clockNow >= thirdBreak) {
										Parent.InningBreak = 3;
									}
								}
								// A spinner is recognised by its bowler type's text containing
								// "spin"; the same test recurs throughout this method.
								PlayerDescription description = PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent);
								PlayerDescription batterDescription = PlayerDescriptionManager.Instance.List [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name];
								// Per-ball time: a spinner adds about 33.3 to the clock and 35 to
								// the innings, while a pace bowler's cost grows with MaxSpeed.
								// Example: MaxSpeed 150 gives 39.17 × 1.0 ≈ 39.2 on the clock and
								// 60 × 4 / 6 = 40 in the innings.
								if (description.Type.ToString ().ToLower ().IndexOf ("spin") != -1) {
									Object.TimeManager.Instance.Time (Parent, Object.TimeManager.Instance.Time (Parent) + 33.333332f);
									Parent.InningStatistics [Parent.InningNumber].UpdateTime (35f);
								} else {
									Object.TimeManager.Instance.Time (Parent, Object.TimeManager.Instance.Time (Parent) + 39.166668f * (0.9f + 0.1f * Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSpeed / 150f));
									Parent.InningStatistics [Parent.InningNumber].UpdateTime (60f * (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSpeed / 150f * 2f + 2f) / 6f);
								}
								// These are progress ratios against the cached target, and each +1
								// keeps its denominator positive. Example: 100 runs of a 249
								// target and 120 balls of 299 give 0.4 and 0.4; the extras rate is
								// 249/300 ≈ 0.83; the final rate is 0.4 / 1.4 / 1.83 ≈ 0.156.
								float requiredRunRate = Parent.InningStatistics [Parent.InningNumber].Runs / (target ["runs"] + 1f);
								float requiredBallRate = Parent.InningStatistics [Parent.InningNumber].Balls / (target ["balls"] + 1f);
								float requiredExtrasRate = target ["runs"] / (target ["balls"] + 1f);
								float finalRequiredRate = requiredRunRate / (requiredBallRate + 1f) / (requiredExtrasRate + 1f);
								float wicketRate = Parent.InningStatistics [Parent.InningNumber].Wickets / (target ["wickets"] + 1f);
								int facing = Parent.InningStatistics [Parent.InningNumber].Facing;
								int notFacing = (facing + 1) % 2;
								BatsmanStatistics statistics = Parent.InningStatistics [Parent.InningNumber].Batsman [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name];
								BowlerStatistics bowlerStatistics = Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.InningStatistics [Parent.InningNumber].Bowler1];
								// timing falls to half of the batter's rating at zero stamina.
								// Example: Timing 80 with Stamina 5 gives 0.8 × 0.75 = 0.6.
								float timing = batterDescription.Timing / 100f * (0.5f + 0.5f * Parent.Batsman [facing].Stamina / 10f);
								// skill adds 40% of the batter's timing shortfall to the bowler's
								// skill, capped at 1, then scales by bowler stamina between 0.75
								// and 1. Example: Skill 70 against timing 0.6 gives min(1, 0.7 +
								// 0.16) = 0.86 at full stamina.
								float skill = Math.Min (1f, description.Skill / 100f + (1f - timing) * 0.4f) * (0.75f + 0.25f * Parent.Bowler.Stamina / 10f);
								// Pitch movement times an option value gives acceptableSpin, built
								// from skill for spin and from timing for pace. Above 1 it is
								// divided by the batter's VersusSpin or VersusPace times an
								// option, and timing is divided by that ratio and capped at 0.99.
								// Skill then scales by pitch Spin, or by the larger of Seam and
								// Swing.
								if (description.Type.ToString ().ToLower ().IndexOf ("spin") != -1) {
									float acceptableSpin = Object.Pitch.Instance (Parent).Description.Spin * Object.OptionsManager.Instance.GetSpecial ("SPIN_AMOUNT_" + Parent.Mode.ToString ()) * skill;
									float spinRatio = acceptableSpin > 1f ? acceptableSpin / (Object.PlayerDescriptionManager.Instance.ActiveBatsmanDescription (Parent).VersusSpin * Object.OptionsManager.Instance.GetSpecial ("VERSUS_SPIN")) : 1f;
									timing = Math.Min (0.99f, timing / spinRatio);
									skill *= Object.Pitch.Instance (Parent).Description.Spin;
								} else {
									float acceptableSpin = Math.Max (Object.Pitch.Instance (Parent).Description.Seam, Object.Pitch.Instance (Parent).Description.Swing) * Object.OptionsManager.Instance.GetSpecial ("SEAM_AMOUNT_" + Parent.Mode.ToString ()) * timing;
									float spinRatio = acceptableSpin > 1f ? acceptableSpin / (Object.PlayerDescriptionManager.Instance.ActiveBatsmanDescription (Parent).VersusPace * Object.OptionsManager.Instance.GetSpecial ("VERSUS_PACE")) : 1f;
									timing = Math.Min (0.99f, timing / spinRatio);
									skill *= Math.Max (Object.Pitch.Instance (Parent).Description.Seam, Object.Pitch.Instance (Parent).Description.Swing);
								}
								// A fresh GameAux serves each simulated ball; ofacing holds the
								// striker index before the aux is handed to NextBall.
								Cricket.Main.Auxiliary.GameAux aux = new Cricket.Main.Auxiliary.GameAux (Parent);
								aux.ofacing = facing;
								float strikeRate = 0f;
								// Test strike rate is 80% of the ODI default, OneDay uses the ODI
								// default, and every other mode the T20 default; GetPitchEase then
								// lowers it proportionally.
								if (Parent.Mode == GameInstance.GameMode.Test) {
									strikeRate = Object.PlayerDescriptionManager.Instance.List [Parent.Batsman [facing].Name].DefaultStrikeRateODI * 0.8f;
								} else if (Parent.Mode == GameInstance.GameMode.OneDay) {
									strikeRate = Object.PlayerDescriptionManager.Instance.List [Parent.Batsman [facing].Name].DefaultStrikeRateODI;
								} else {
									strikeRate = Object.PlayerDescriptionManager.Instance.List [Parent.Batsman [facing].Name].DefaultStrikeRateT20;
								}
								strikeRate *= 1f - aux.GetPitchEase ();
								// totalRunRate is the larger of the recent window rate and the
								// runs still needed per remaining share of the maximum overs.
								// Example: 150 short with 0.4 of the balls used and 50 overs gives
								// 150 / 30 = 5.
								float totalRunRate = Math.Max (Parent.InningStatistics [Parent.InningNumber].WindowRunRate, (target ["runs"] - Parent.InningStatistics [Parent.InningNumber].Runs) / ((1f - requiredBallRate) * Parent.MaximumOvers));
								// hitChance rises with progress past the target and with the
								// skill/timing ratio, and falls with the batter's strike rate;
								// defendChance moves the other way; wicketChance grows with balls
								// used and shrinks with wickets already lost.
								float hitChance = Math.Max (finalRequiredRate - 1f, 0.1f) * (skill / timing) / (strikeRate / 100f);
								float defendChance = (1f - finalRequiredRate + requiredRunRate) * timing / skill * (strikeRate / 100f);
								float wicketChance = (1f - wicketRate) * requiredBallRate * (skill / timing);
								// Format weights: Test multiplies hit by 3 (capped at 1), defend
								// by 0.4 and wicket by 0.125; OneDay uses 2, 0.5 and 0.2; other
								// modes keep the raw values.
								if (Parent.Mode == GameInstance.GameMode.Test) {
									hitChance *= 3f;
									hitChance = Math.Min (hitChance, 1f);
									defendChance *= 0.40f;
									wicketChance *= 0.125f;
								} else if (Parent.Mode == GameInstance.GameMode.OneDay) {
									hitChance *= 2f;
									defendChance *= 0.5f;
									wicketChance *= 0.2f;
								}
								// A sum above 1 is scaled to exactly 1, while smaller sums are
								// left alone. Example: 0.9, 0.6 and 0.3 sum to 1.8 and become 0.5,
								// 0.333 and 0.167.
								float sum = hitChance + defendChance + wicketChance;
								if (sum > 1f) {
									hitChance /= sum;
									defendChance /= sum;
									wicketChance /= sum;
								}
								// extrasRatio is the target's share of runs from extras and
								// currentExtrasRatio the innings' share so far; extras are drawn
								// below only while the innings lags the target share.
								float extrasRatio = target ["extras"] / (target ["runs"] + 1f);
								float currentExtrasRatio = Parent.InningStatistics [Parent.InningNumber].Extras / (Parent.InningStatistics [Parent.InningNumber].Runs + 1f);
								// Each simulated ball gives both batsmen a tiny stamina gain and
								// lets every bowling-side player except the bowler recover 0.002 ×
								// their stamina, capped at 10. The bowler is charged 0.75 ×
								// temperature factor ÷ Fitness × 0.2; Temperature 30 and Fitness 1
								// cost 0.18.
								Parent.Batsman [0].Stamina += 0.0001f;
								Parent.Batsman [1].Stamina += 0.0001f;
								foreach (string player in Object.TeamManager.Instance.TeamList[Parent.BowlingTeam].Players) {
									if (player.CompareTo (Parent.Bowler.Name) != 0) {
										Object.PlayerDescriptionManager.Instance.List [player].Stamina = Math.Min (Object.PlayerDescriptionManager.Instance.List [player].Stamina + 0.02f * (Object.PlayerDescriptionManager.Instance.List [player].Stamina / 10f), 10f);
									}
								}
								float staminaTaken = 0.75f * Math.Max (1f, Parent.PitchDescription.Temperature / 25f) / Object.PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].Fitness * 0.2f;
								staminaTaken *= (description.Type.ToString ().ToLower ().IndexOf ("spin") != -1 ? 1 : 1);
								Parent.Bowler.Stamina -= staminaTaken;
								// sstate goes to every NextBall call below and must carry the
								// current Parent.
								sstate.Parent = Parent;
								// With probability 1 − wicketChance the batter survives; among
								// survivors a further draw under hitChance plays a front-foot
								// defensive shot, otherwise a scoring shot is built. The remaining
								// wicketChance share falls through to the dismissal code after
								// this block.
								if (r.NextDouble () < (1f - wicketChance)) {
									if (r.NextDouble () < hitChance) {
										// On the defensive ball, contact is drawn with the
										// batter's Timing as its probability. Against pace the
										// back foot is used 70% of the time; against spin it is
										// always the front foot.
										Object.Ball.Instance (Parent).Timing = batterDescription.Timing / 100f;
										BattingAux batting = new BattingAux (Parent, aux) { playedShot = true, sshot = "defense_front", backFoot = (description.Type.ToString ().ToLower ().IndexOf ("spin") == -1 ? ((r.NextDouble () < 0.7f) ? 1 : 0) : 0) != 0, offBat = 1f + (float)r.NextDouble () * 2f, didHit = (r.NextDouble () < batterDescription.Timing / 100f) ? true : false };
										BowlingAux bowling = new BowlingAux (Parent, aux) { bounced = true, spin = !(description.Type.ToString ().ToLower ().IndexOf ("spin") == -1) };
										FieldingAux fielding = new FieldingAux (Parent, aux) { dived = new List<string> () };
										aux.NextBall (batting, bowling, fielding, sstate);
										return;
									}
									Object.Ball.Instance (Parent).Timing = batterDescription.Timing / 100f;
									// Run value: 6, 4, 2 and 3 are tried in turn, each against its
									// own probability, and anything that fails all four scores 1.
									// Every chance divides by this over's runs plus one. Example:
									// T20, rate 8, an empty over, timing equal to skill and strike
									// rate 130 give a six 0.00052, a four 0.002 and a two 0.8.
									int nextOverRuns = Parent.InningStatistics [Parent.InningNumber].CurrentOver.Runs + 1;
									float idx = -1;
									while (idx == -1) {
										if (r.NextDouble () < ((totalRunRate / nextOverRuns) * 0.0005f * (strikeRate / 100f) * ((Parent.Mode == GameInstance.GameMode.Test) ? 0.000005f : ((Parent.Mode == GameInstance.GameMode.OneDay) ? 0.000025f : 0.1f)) * timing / skill)) {
											idx = 6;
										} else if (r.NextDouble () < ((totalRunRate / nextOverRuns) * 0.0025f * (((Parent.Mode == GameInstance.GameMode.Test) ? 0.001f : ((Parent.Mode == GameInstance.GameMode.OneDay) ? 0.01f : 0.1f))) * timing / skill)) {
											idx = 4;
										} else if (r.NextDouble () < ((totalRunRate / nextOverRuns) * 0.1f * timing / skill)) {
											idx = 2;
										} else if (r.NextDouble () < ((totalRunRate / nextOverRuns) * 0.001f * timing / skill)) {
											idx = 3;
										} else {
											idx = 1;
										}
									}
									// The fitness divisor is clamped to [0.1, 2] and the
									// temperature factor is at least 1, so the raw figure is never
									// below 1.75 / 2 = 0.875. The 0.05 cap therefore always
									// applies, and the striker loses 0.025 per ball.
									float batsmanStaminaTaken = Math.Min(0.05f, 1.75f * Math.Max(1f, Parent.PitchDescription.Temperature / 20f) / Math.Min(2f, Math.Max(0.1f, Object.PlayerDescriptionManager.Instance.List [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name].Fitness)));
									Parent.Batsman [facing].Stamina -= batsmanStaminaTaken * 0.5f;
									bool wide = false;
									bool noBall = false;
									bool legBye = false;
									bool hit = true;
									// Only would-be singles can become extras, and only when a
									// draw under extrasRatio succeeds while the innings is below
									// it. The kind is the first of wide, no-ball or leg bye still
									// under its target count; once all are met, hit is still false
									// but no extra is flagged.
									if (idx == 1 && r.NextDouble() < extrasRatio && currentExtrasRatio < extrasRatio) {
										hit = false;
										if (Parent.InningStatistics[Parent.InningNumber].Wides < target["wides"]) {
											wide = true;
										} else if (Parent.InningStatistics[Parent.InningNumber].NoBalls < target["noballs"]) {
											noBall = true;
										} else if (Parent.InningStatistics[Parent.InningNumber].LegByes < target["legbyes"]) {
											legBye = true;
										} else if (Parent.InningStatistics[Parent.InningNumber].Byes < target["byes"]) {
										}
									}
									// The shot name is drawn at random from one list for pace and
									// another for spin, with backFoot following the same 70% pace
									// rule. offBat grows with runs: a four gives 2 + 4/2 = 4.
									string[] onstrikeResult = new string[] { "late_cut", "drive_off", "drive_straight", "pull", "cut" };
									string[] offstrikeResult = new string[] { "late_cut", "sweep", "drive_off", "drive_straight", "drive_leg", "reverse_sweep" };
									BattingAux runBatting = new BattingAux (Parent, aux) { playedShot = true, sshot = (description.Type.ToString ().ToLower ().IndexOf ("spin") == -1 ? onstrikeResult [r.Next () % onstrikeResult.Length] : offstrikeResult [r.Next () % offstrikeResult.Length]), backFoot = (description.Type.ToString ().ToLower ().IndexOf ("spin") == -1 ? ((r.NextDouble () < 0.7f) ? 1 : 0) : 0) != 0, offBat = 2f + idx / 2f, didHit = hit, hit = hit, hitPad = legBye, runs = (int)idx };
									// Each run adds 7.5 time units to the clock and the innings,
									// so a four adds 30.
									Object.TimeManager.Instance.Time (Parent, Object.TimeManager.Instance.Time (Parent) + 30 * runBatting.runs / 4f);
									Parent.InningStatistics [Parent.InningNumber].UpdateTime (30 * runBatting.runs / 4f);
									// A wide or no-ball reaches NextBall as a bowling flag; a leg
									// bye reaches it as hitPad on the batting side.
									BowlingAux runBowling = new BowlingAux (Parent, aux) { bounced = true, spin = !(description.Type.ToString ().ToLower ().IndexOf ("spin") == -1), isWide = wide, isNoBall = noBall };
									FieldingAux runFielding = new FieldingAux (Parent, aux) { dived = new List<string> () };
									aux.NextBall (runBatting, runBowling, runFielding, sstate);
									return;
								}
								// Dismissals: 80% caught, nine in ten by a random player other
								// than Bowler1 and otherwise by the keeper with a "+" suffix; 10%
								// lbw; 10% bowled, where spinners turn some into stumped. howOut
								// is "|"-separated, such as "c|Fielder|b|Bowler".
								string output = null;
								float dismissalRoll = (float)r.NextDouble ();
								if (dismissalRoll < 0.8f) {
									if (r.NextDouble () < 0.9f) {
										string firstFielder = null;
										do {
											firstFielder = Object.TeamManager.Instance.TeamList [Parent.BowlingTeam].Players [r.Next () % Object.TeamManager.Instance.TeamList [Parent.BowlingTeam].Players.Count];
										} while (firstFielder == Parent.InningStatistics [Parent.InningNumber].Bowler1);
										output = "c|" + firstFielder + "|b|" + Parent.InningStatistics [Parent.InningNumber].Bowler1;
									} else {
										output = "c|" + Object.TeamManager.Instance.TeamList [Parent.bowlingTeam].Keeper + "+|b|" + Parent.InningStatistics [Parent.InningNumber].Bowler1;
									}
								} else if (dismissalRoll < 0.9f) {
									output = "lbw|" + Parent.InningStatistics [Parent.InningNumber].Bowler1;
								} else {
									if (description.Type == PlayerDescription.BowlerType.LegSpin || description.Type == PlayerDescription.BowlerType.OffSpin) {
										// A spinner's stumping chance is a tenth of its skill
										// fraction, so Skill 80 gives 8%; the rest are bowled.
										if (r.NextDouble () < (description.Skill / 100f) * 0.1f) {
											output = "st|" + Object.TeamManager.Instance.TeamList [Parent.BowlingTeam].Keeper + "|b|" + Parent.InningStatistics [Parent.InningNumber].Bowler1;
										} else {
											output = "b|" + Parent.InningStatistics [Parent.InningNumber].Bowler1;
										}
									} else {
										output = "b|" + Parent.InningStatistics [Parent.InningNumber].Bowler1;
									}
								}
								// The wicket reaches NextBall as isWicket with howOut, alongside a
								// default batting record.
								aux.NextBall (new BattingAux (Parent, aux), new BowlingAux (Parent, aux) { isWicket = true, howOut = output }, new FieldingAux (Parent, aux) { dived = new List<string> () }, sstate);
							}, 60f, true);
					}
					// Returns after the ad request and on every later quick-sim frame, so none of
					// the interactive code below runs in that mode.
					return;
				} else {
					// The normal first-frame setup starts here. The seam angle saved in rotation
					// for this bowler type, when a human last finished a delivery, becomes the
					// starting angle, and prevSeamPosition starts equal to it.
					Parent.ResetSkip ();
					if (rotation.ContainsKey (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type)) {
						seamPosition = rotation [Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type];
					}
					prevSeamPosition = seamPosition;
					Parent.hudY = 0f;
					Parent.hudSpeed = 0.5f;
					// Transformed vertices on both ball models are cleared before the ball is
					// reset.
					Object.Ball.Instance (Parent)._Model.Base.First.ClearTransformedVertices ();
					Object.Ball.Instance (Parent)._Model2.Base.First.ClearTransformedVertices ();
					tutorialAux = new TutorialAux (Parent);
					// On the first pass only (first4), while not faded in, a CPU-bowled ball after
					// the over's first returns with triggerSwipein cleared unless the skip-swipe
					// setting is on. firstRun stays set and first4 is now false, so the next frame
					// runs the full reset.
					if (!Parent.QuickSim && !fadedIn && first4) {
						first4 = false;
						if (!Object.Config.SettingsManager.Instance.SettingIs ("skip-swipe", "true") && Parent.InningStatistics [Parent.InningNumber].CurrentOver.Ball.Count > 0 && Object.TeamManager.Instance.IsCPUBowling (Parent)) {
							triggerSwipein = false;
							return;
						}
					}
					firstRun = false;
					PlayerDescription.ClearTraitCache ();
					// A queued message containing "kph" at the head of the queue is dropped before
					// the new ball.
					if (Parent.messageQueue.Count > 0 && Parent.messageQueue.Peek ().ToString ().IndexOf ("kph") != -1) {
						Parent.messageQueue.Dequeue ();
					}
					Parent.InWideFrame = false;
					Parent.WideFrames = 0;
					// The description field caches the active bowler and is read by the firstRun2
					// block. The per-ball outputs reset to special 0 and 10 for the four movement
					// values, the value that later code tests for.
					description = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent);
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualSpecial = 0f;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam = 10f;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing = 10f;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam = 10f;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCut = 10f;
					// Limited-overs formats alternate two ball models by over parity: even counts
					// use _Model and odd counts _Model2, while other modes always use _Model.
					// ChooseBall repeats this choice after a shine.
					if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Pro40 || Parent.Mode == GameInstance.GameMode.Pro45 || Parent.Mode == GameInstance.GameMode.Split) {
						this._model = ((Parent.InningStatistics [Parent.InningNumber].Over.Count % 2 == 0) ? Object.Ball.Instance (Parent)._Model : Object.Ball.Instance (Parent)._Model2);
					} else {
						this._model = Object.Ball.Instance (Parent)._Model;
					}
					Object.Ball.Instance (Parent).rotation.X = 0f;
					Object.Ball.Instance (Parent).rotation.Y = 0f;
					Object.Ball.Instance (Parent).rotation.Z = 0f;
					// Three modes share one ball texture, Test has its own, and every other mode
					// uses the ODI texture.
					if (Parent.Mode == GameInstance.GameMode.Beach || Parent.Mode == GameInstance.GameMode.HongKongSixes || Parent.Mode == GameInstance.GameMode.Slog) {
						this._model.Texture = TextureManager.Instance.GetTexture ("textures" + Game.PATH_SEPARATOR + "slog_ball_texture.bmp", true);
					} else if (Parent.Mode == GameInstance.GameMode.Test) {
						this._model.Texture = TextureManager.Instance.GetTexture ("textures" + Game.PATH_SEPARATOR + "test_ball_texture.bmp", true);
					} else {
						this._model.Texture = TextureManager.Instance.GetTexture ("textures" + Game.PATH_SEPARATOR + "odi_ball_texture.bmp", true);
					}
					// powerStatus, revTime, wicketIdx and follow are cleared, then every scene
					// object is reset; the batsman is left alone in bowling practice.
					SDL.powerStatus = -1;
					GameInstance.revTime = 0;
					Parent.wicketIdx = -1;
					Parent.follow = null;
					Parent.ResetStumps ();
					Parent.ResetField ();
					Parent.ResetBowler ();
					Parent.ResetBall (true);
					Parent.ResetKeeper ();
					Parent.ResetFielder (false);
					Parent.ResetUmpires ();
					Parent.ResetCamera ();
					if (Parent.isPracticing != GameInstance.PracticeMode.Bowling) {
						Parent.ResetBatsman ();
					}
				}
			}
			// The last bowler's name is the text before " to " in the Intro of the first ball of
			// the latest over. A non-empty Intro must contain " to ", because Remove throws
			// ArgumentOutOfRangeException for a start of −1.
			string lastBowler = "";
			if (Parent.InningStatistics [Parent.InningNumber].Over.Count > 0) {
				int index = Parent.InningStatistics [Parent.InningNumber].Over.Count - 1;
				if (Parent.InningStatistics [Parent.InningNumber].Over [index].Ball [0].Intro.Length > 0) {
					lastBowler = Parent.InningStatistics [Parent.InningNumber].Over [index].Ball [0].Intro.Remove (Parent.InningStatistics [Parent.InningNumber].Over [index].Ball [0].Intro.IndexOf (" to ")).Trim ();
				}
			}
			// The option bar shows while the pointer is in the bottom 35 pixels and wakeup is
			// positive, and hides otherwise.
			if (SDL.MouseY > OpenGL.Height - 35 && wakeup > 0) {
				hideOption = false;
			} else if (SDL.MouseY < OpenGL.Height - 35 || wakeup <= 0) {
				hideOption = true;
			}
			// The ball is held in BallState.None on every frame of this state.
			Object.Ball.Instance (Parent).State = Object.Ball.BallState.None;
			if (firstRun2) {
				// In bowling practice a pace bowler's entry in the description list is overwritten
				// with fixed values: Fast, speed 120 to 150, swing 10 and seam 20 each way.
				if (Parent.IsPracticing == GameInstance.PracticeMode.Bowling) {
					PlayerDescription.BowlerType bowlingType = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type;
					if (bowlingType.ToString ().ToLower ().IndexOf ("spin") == -1) {
						Object.PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].Type = PlayerDescription.BowlerType.Fast;
						Object.PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].MaxSpeed = 150;
						Object.PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].MinSpeed = 120;
						Object.PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].MaxSwingLeg = 10;
						Object.PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].MaxSwingOff = 10;
						Object.PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].MaxSeamLeg = 20;
						Object.PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].MaxSeamOff = 20;
					}
				}
				Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).OldActual = null;
				Parent.InningStatistics [Parent.InningNumber].BatDescr = null;
				Parent.InningStatistics [Parent.InningNumber].BallDescr1 = null;
				Parent.InningStatistics [Parent.InningNumber].BallDescr2 = null;
				Parent.InningStatistics [Parent.InningNumber].FieldDescr = null;
				GameEngine.Resources.Sound.SoundManager.Instance.ClearQueue ();
				// validBalls maps each display label to a delivery key, and ballList keeps the
				// labels in offer order. Dictionary.Add throws on a duplicate label, so each label
				// can be added only once per bowler.
				this.validBalls = new Dictionary<string, string> ();
				this.ballList = new List<string> ();
				if (description.Type == PlayerDescription.BowlerType.Fast || description.Type == PlayerDescription.BowlerType.FastMedium || description.Type == PlayerDescription.BowlerType.MediumFast || description.Type == PlayerDescription.BowlerType.Medium) {
					this.validBalls.Add ("normal", "fast_straight");
					this.ballList.Add ("normal");
					// Pace labels follow the batting hand: leg-side swing is an In-swinger to a
					// right-hander and an Out-swinger to a left-hander, and the cutters swap the
					// same way. A direction is offered only when its maximum is positive. Example:
					// a right-hander against a bowler with only MaxSeamOff above 0 gets Normal and
					// Leg-cutter.
					bool isRight = Object.PlayerDescriptionManager.Instance.List [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name].BattingHand == PlayerDescription.HandType.Right;
					if (description.MaxSwingLeg > 0f) {
						if (isRight) {
							this.validBalls.Add ("In-swinger", "fast_swing_leg");
							this.ballList.Add ("In-swinger");
						} else {
							this.validBalls.Add ("Out-swinger", "fast_swing_leg");
							this.ballList.Add ("Out-swinger");
						}
					}
					if (description.MaxSwingOff > 0f) {
						if (isRight) {
							this.validBalls.Add ("Out-swinger", "fast_swing_off");
							this.ballList.Add ("Out-swinger");
						} else {
							this.validBalls.Add ("In-swinger", "fast_swing_off");
							this.ballList.Add ("In-swinger");
						}
					}
					if (description.MaxSeamLeg > 0f) {
						if (!isRight) {
							this.validBalls.Add ("Leg-cutter", "fast_seam_off");
							this.ballList.Add ("Leg-cutter");
						} else {
							this.validBalls.Add ("Off-cutter", "fast_seam_off");
							this.ballList.Add ("Off-cutter");
						}
					}
					if (description.MaxSeamOff > 0f) {
						if (!isRight) {
							this.validBalls.Add ("Off-cutter", "fast_seam_leg");
							this.ballList.Add ("Off-cutter");
						} else {
							this.validBalls.Add ("Leg-cutter", "fast_seam_leg");
							this.ballList.Add ("Leg-cutter");
						}
					}
				} else if (description.Type == PlayerDescription.BowlerType.OffSpin) {
					if (description.BowlingHand == PlayerDescription.HandType.Right) {
						this.validBalls.Add ("Off-spinner", "spin_leg");
						this.ballList.Add ("Off-spinner");
					} else {
						this.validBalls.Add ("Off-spinner", "spin_off");
						this.ballList.Add ("Off-spinner");
					}
					this.validBalls.Add ("Arm ball", "spin_arm");
					this.ballList.Add ("Arm ball");
					this.validBalls.Add ("Top-spinner", "spin_top");
					this.ballList.Add ("Top-spinner");
					if (description.MaxSpinLeg > 0) {
						if (description.BowlingHand == PlayerDescription.HandType.Right) {
							this.validBalls.Add ("Doosra", "spin_off");
							this.ballList.Add ("Doosra");
						} else {
							this.validBalls.Add ("Doosra", "spin_leg");
							this.ballList.Add ("Doosra");
						}
					}
				} else {
					if (description.BowlingHand == PlayerDescription.HandType.Right) {
						this.validBalls.Add ("Leg-spinner", "spin_off");
						this.ballList.Add ("Leg-spinner");
					} else {
						this.validBalls.Add ("Leg-spinner", "spin_leg");
						this.ballList.Add ("Leg-spinner");
					}
					if (description.BowlingHand == PlayerDescription.HandType.Right) {
						this.validBalls.Add ("Googly", "spin_leg");
						this.ballList.Add ("Googly");
					} else {
						this.validBalls.Add ("Googly", "spin_off");
						this.ballList.Add ("Googly");
					}
					this.validBalls.Add ("Top-spinner", "spin_top");
					this.ballList.Add ("Top-spinner");
					this.validBalls.Add ("Flipper", "fast_straight");
					this.ballList.Add ("Flipper");
				}
				// Face is called on each fielder before the bowler's aim position is cleared.
				for (int i = 0; i < Parent.Fielders; i++) {
					Parent.Fielder [i].Face ();
				}
				Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualPosition = null;
				firstRun2 = false;
			}
			// While paused, nothing after the one-time setup runs.
			if (paused)
				return;
			// _index becomes the Index of the first option under the pointer, or −1 if none.
			if (_option != null) {
				_index = -1;
				for (int i = 0; i < _option.Count; i++) {
					if (_option [i].MouseOver (SDL.MouseX, SDL.MouseY)) {
						_index = _option [i].Index;
						break;
					}
				}
			}
			if (SDL.LeftButton && _index != -1) {
				int facing = Parent.InningStatistics [Parent.InningNumber].Facing;
				int notFacing = (facing + 1) % 2;
				SDL.Clear (false, 300);
			}
			// One-time per-ball setup: powerplays, aggression, approach clamp, scene reset and
			// field. firstRun3 is cleared part way through, before the first early return, so a
			// return still ends this setup for the ball.
			if (firstRun3) {
				bool powerplayStarted = false;
				// powerplayStarted lets at most one powerplay start per ball. Mandatory powerplays are
				// checked both before and after the CPU's optional ones.
				if (!powerplayStarted && Parent.CanTakeBattingPowerplay () && Parent.MustTakeBattingPowerplay ()) {
					Parent.NextBattingPowerplay ();
					powerplayStarted = true;
				}
				if (!powerplayStarted && Parent.CanTakeBowlingPowerplay () && Parent.MustTakeBowlingPowerplay ()) {
					Parent.NextBowlingPowerplay ();
					powerplayStarted = true;
				}
				// aggression is a sum of terms. Timing is read out of 80 here, so a rating of 80
				// already counts as 1 and higher ratings go above it.
				float aggression = 0;
				int playerIndex = Parent.InningStatistics [Parent.InningNumber].Facing;
				float timing = Object.PlayerDescriptionManager.Instance.ActiveBatsmanDescription (Parent).Timing / 80.0f;
				float skill = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Skill / 100.0f;
				if (Parent.Mode != GameInstance.GameMode.Test) {
					// SlogOver holds [first, last] over pairs, and slog is the progress through
					// the window holding the current over, ×1.25 in the first window and ×2 in the
					// last. Example: window [40, 50] at over 45 gives 0.5, which becomes 1.0 as
					// the last window and adds 60 × 2 = 120. Outside every window the term is a
					// flat 25.
					if (Parent.InningNumber == 0) {
						// 1st innings
						bool inSlogOver = false;
						float slog = -1f;
						for (int i = 0; i < Parent.SlogOver.Count; i++) {
							if (Parent.InningStatistics [Parent.InningNumber].Over.Count >= Parent.SlogOver [i] [0] && Parent.InningStatistics [Parent.InningNumber].Over.Count <= Parent.SlogOver [i] [1]) {
								slog = (Parent.InningStatistics [Parent.InningNumber].Over.Count - Parent.SlogOver [i] [0]) / (float) (Parent.SlogOver [i] [1] - Parent.SlogOver [i] [0]);
								if (i == 0) {
									slog *= 1.25f;
								} else if (i == Parent.SlogOver.Count - 1) {
									slog *= 2f;
								}
								inSlogOver = true;
								break;
							}
						}
						if (inSlogOver) {
							aggression += 60 * (1 + slog);
						} else {
							aggression += 25;
						}
						// After a wicket, except in Slog and T20, each run per wicket under 30
						// costs ten points. Example: 60 for 3 averages 20 and costs 100. With no
						// wicket lost the term adds 20.
						if (Parent.InningStatistics [Parent.InningNumber].Wickets > 0) {
							if (Parent.Mode != GameInstance.GameMode.Slog && Parent.Mode != GameInstance.GameMode.T20) {
								aggression -= Math.Max (0, 30 - Parent.InningStatistics [Parent.InningNumber].Runs / Parent.InningStatistics [Parent.InningNumber].Wickets) * 10;
							}
						} else {
							aggression += 20;
						}
						// A run rate at or under 6 adds 8 per run below 6, a striker with more
						// balls faced than runs adds the difference, and over progress adds up to
						// 25.
						if (Parent.InningStatistics [Parent.InningNumber].RunRate <= 6) {
							aggression += (6 - Parent.InningStatistics [Parent.InningNumber].RunRate) * 8;
						}
						if (Parent.InningStatistics [Parent.InningNumber].Batsman.ContainsKey (Parent.Batsman [playerIndex].Name)) {
							if (Parent.InningStatistics [Parent.InningNumber].Batsman [Parent.Batsman [playerIndex].Name].Balls > 0) {
								float balls = Parent.InningStatistics [Parent.InningNumber].Batsman [Parent.Batsman [playerIndex].Name].Balls;
								float runs = Parent.InningStatistics [Parent.InningNumber].Batsman [Parent.Batsman [playerIndex].Name].Runs;
								if (balls > runs) {
									aggression += balls - runs;
								}
							}
						}
						if (Parent.Mode != GameInstance.GameMode.Test) {
							aggression += ((float) Parent.InningStatistics [Parent.InningNumber].Over.Count / (float) Parent.MaximumOvers) * 25;
						}
					} else {
						// 2nd innings
						bool inSlogOver = false;
						// The second innings uses the same windows without the first and last
						// boosts, but weighs them at 100. Example: over 45 in [40, 50] adds 100 ×
						// 1.5 = 150.
						float slog = -1f;
						for (int i = 0; i < Parent.SlogOver.Count; i++) {
							if (Parent.InningStatistics [Parent.InningNumber].Over.Count >= Parent.SlogOver [i] [0] && Parent.InningStatistics [Parent.InningNumber].Over.Count <= Parent.SlogOver [i] [1]) {
								slog = (Parent.InningStatistics [Parent.InningNumber].Over.Count - Parent.SlogOver [i] [0]) / (float) (Parent.SlogOver [i] [1] - Parent.SlogOver [i] [0]);
								inSlogOver = true;
								break;
							}
						}
						if (inSlogOver) {
							aggression += 100 * (1 + slog);
						} else {
							aggression += 25;
						}
						// Runs per wicket are now compared with 40 / (1 + slog) at weight 2, so
						// the bar drops later in a window; slog 0.5 gives about 26.7.
						if (Parent.InningStatistics [Parent.InningNumber].Wickets > 0) {
							if (Parent.Mode != GameInstance.GameMode.Slog && Parent.Mode != GameInstance.GameMode.T20) {
								aggression -= Math.Max (0, 40 / (1 + slog) - Parent.InningStatistics [Parent.InningNumber].Runs / Parent.InningStatistics [Parent.InningNumber].Wickets) * 2;
							}
						} else {
							aggression += 20;
						}
						// When RequiredRunRate against the first-innings total exceeds 4, the
						// current run rate adds 10 per run above 4, a negative term when that rate
						// is under 4.
						float rrr = InningStatistics.RequiredRunRate (Parent.InningStatistics [Parent.InningNumber].Runs, Parent.InningStatistics [0].Runs, Parent.InningStatistics [Parent.InningNumber].Over.Count * 6, Parent.MaximumOvers * 6);
						if (rrr > 4) {
							aggression += (Parent.InningStatistics [Parent.InningNumber].RunRate - 4) * 10;
						}
						// The balls-over-runs term applies here only when slog is below 0.1, that
						// is, near the start of a window or outside one.
						if (Parent.InningStatistics [Parent.InningNumber].Batsman.ContainsKey (Parent.Batsman [playerIndex].Name)) {
							if (Parent.InningStatistics [Parent.InningNumber].Batsman [Parent.Batsman [playerIndex].Name].Balls > 0 && slog < 0.1f) {
								float balls = Parent.InningStatistics [Parent.InningNumber].Batsman [Parent.Batsman [playerIndex].Name].Balls;
								float runs = Parent.InningStatistics [Parent.InningNumber].Batsman [Parent.Batsman [playerIndex].Name].Runs;
								if (balls > runs) {
									aggression += balls - runs;
								}
							}
						}
					}
				} else {
					// Test aggression: run rates under 3.5 add 50 per run short; runs per wicket
					// add half their gap from 30, clamped to ±40 before halving; no wickets adds
					// 30; the timing and skill gap adds 25 or 12.5 per unit; the total has a floor
					// of 20.
					aggression += Math.Max (0f, 3.5f - Parent.InningStatistics [Parent.InningNumber].RunRate) * 50f;
					if (Parent.InningStatistics [Parent.InningNumber].Wickets > 0) {
						aggression += Math.Max (-40, Math.Min (40, Parent.InningStatistics [Parent.InningNumber].Runs / Parent.InningStatistics [Parent.InningNumber].Wickets - 30)) * 0.5f;
					} else {
						aggression += 30f;
					}
					if (timing > skill) {
						aggression += (timing - skill) * 25;
					} else {
						aggression += (skill - timing) * 12.5f;
					}
					if (aggression < 20) {
						aggression = 20f;
					}
				}
				// OneDay, Slog and T20 lift aggression to at least 50 and add 5 per dot up to 50;
				// other modes add 2 per dot up to 30. Slog then scales by 1.25 and T20 by 1.125.
				// Example: T20 at 40 with 4 dots gives (50 + 20) × 1.125 = 78.75.
				if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Slog || Parent.Mode == GameInstance.GameMode.T20) {
					if (aggression < 50) {
						aggression = 50f;
					}
					int dots = Parent.InningStatistics [Parent.InningNumber].Dots;
					aggression += Math.Min (50, Math.Max (0, dots) * 5);
				} else {
					int dots = Parent.InningStatistics [Parent.InningNumber].Dots;
					aggression += Math.Min (30, Math.Max (0, dots) * 2);
				}
				if (Parent.Mode == GameInstance.GameMode.Slog) {
					aggression *= 1.25f;
				} else if (Parent.Mode == GameInstance.GameMode.T20) {
					aggression *= 1.125f;
				}
				// percent is the share of maximum overs bowled, 0 in Test. It feeds both CPU
				// powerplay choices, which are considered only on the over's first ball.
				float percent = Parent.Mode == GameInstance.GameMode.Test == true ? 0 : (float)Parent.InningStatistics [Parent.InningNumber].Over.Count / (float)Parent.MaximumOvers;
				if (Parent.InningStatistics [Parent.InningNumber].CurrentOver.Ball.Count == 0) {
					// A CPU or simulated batting side calls its powerplay when the average of over
					// progress, partnership length (60 balls counts as full) and 1 − (wickets/10)²
					// is at least 0.75, and then with that average as the chance. Example: 0.6 of
					// the overs, a 60-ball stand and 2 down give (0.6 + 1 + 0.96)/3 ≈ 0.85.
					if (Object.TeamManager.Instance.IsCPUBatting (Parent) || Parent.QuickSim) {
						if (!Object.TeamManager.Instance.IsManagedBatting (Parent) && Parent.CanTakeBattingPowerplay ()) {
							float c_percent = percent;
							float c_balls = (float)Math.Min (1f, Parent.InningStatistics [Parent.InningNumber].CurrentPartnership.Balls / 60f);
							float c_wicket = (float)(1 - Math.Pow (Parent.InningStatistics [Parent.InningNumber].Wickets / 10f, 2));
							float c_result = (c_percent + c_balls + c_wicket) / 3;
							if (r.NextDouble () < c_result && c_result >= 0.75f) {
								Parent.NextBattingPowerplay ();
								powerplayStarted = true;
							}
						}
					}
				}
				if (Parent.InningStatistics [Parent.InningNumber].CurrentOver.Ball.Count == 0 && !powerplayStarted) {
					// The bowling side's score favours early overs, wickets taken and a low run
					// rate, needs at least 0.2, and is skipped when a batting powerplay has just
					// started. Example: 0.2 of the overs, 1 wicket and a rate of 4.5 give (0.8 +
					// 0.1 + 0.25)/3 ≈ 0.38.
					if (Object.TeamManager.Instance.IsCPUBowling (Parent) || Parent.QuickSim) {
						if (!Object.TeamManager.Instance.IsManagedBowling (Parent) && Parent.CanTakeBowlingPowerplay ()) {
							float c_percent = 1 - percent;
							float c_balls = Parent.InningStatistics [Parent.InningNumber].Wickets / 10f;
							float c_wicket = 1 - Math.Min (1f, Parent.InningStatistics [Parent.InningNumber].RunRate / 6f);
							float c_result = (c_percent + c_balls + c_wicket) / 3;
							if (r.NextDouble () < c_result && c_result >= 0.2f) {
								Parent.NextBowlingPowerplay ();
								powerplayStarted = true;
							}
						}
					}
				}
				if (!powerplayStarted && Parent.CanTakeBattingPowerplay () && Parent.MustTakeBattingPowerplay ()) {
					Parent.NextBattingPowerplay ();
					powerplayStarted = true;
				}
				if (!powerplayStarted && Parent.CanTakeBowlingPowerplay () && Parent.MustTakeBowlingPowerplay ()) {
					Parent.NextBowlingPowerplay ();
					powerplayStarted = true;
				}
				SDL.DX = 0;
				SDL.DY = 0;
				SDL.Dir = -1;
				SDL.powerStatus = 4;
				Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Power = 0;
				Parent.Fade = 0;
				Parent.Message = null;
				Parent.UmpireMessage = null;
				firstRun3 = false;
				// The approach starts from the bowler's last one, clamped 10 inside the pitch
				// edges (16 more on the right). It is then pushed out of the band from 18 left to
				// 16 right of stumps[0], toward the nearer side. Example with stumps at 100: 105
				// becomes 82 and 110 becomes 116.
				ax = Parent.Bowler.LastApproach;
				if (ax < Object.Pitch.Instance (Parent).Position.X + 10) {
					ax = Object.Pitch.Instance (Parent).Position.X + 10;
				}
				if (ax > Object.Pitch.Instance (Parent).Position.X + PitchDescription.PITCH_WIDTH - 10 - 16) {
					ax = Object.Pitch.Instance (Parent).Position.X + PitchDescription.PITCH_WIDTH - 10 - 16;
				}
				if (ax > Parent.Stumps [0].Position.X - 18 && ax < Parent.Stumps [0].Position.X + 16) {
					if (ax < Parent.Stumps [0].Position.X + 8) {
						ax = Parent.Stumps [0].Position.X - 18;
					} else {
						ax = Parent.Stumps [0].Position.X + 16;
					}
				}
				Parent.ResetStumps ();
				Parent.ResetField ();
				Parent.ResetBowler ();
				Parent.ResetBall (true);
				Parent.ResetKeeper ();
				Parent.ResetUmpires ();
				Parent.ResetBatsman ();
				Parent.ResetCamera ();
				Parent.ResetFielder (false);
				// The striker's slot takes the name recorded for that end: Batter1 for index 0 and
				// Batter2 for index 1.
				if (Parent.InningStatistics [Parent.InningNumber].Facing == 0) {
					Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name = Parent.InningStatistics [Parent.InningNumber].Batter1;
				} else {
					Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name = Parent.InningStatistics [Parent.InningNumber].Batter2;
				}
				// When the first fielder still carries the literal name "Player", a field is set
				// and the fielders are reset with true.
				if (Parent.Fielder [0].Name == "Player") {
					SetField (false);
					Parent.ResetFielder (true);
				}
				// Without a statistics entry for this bowler, setup stops here. firstRun3 is
				// already false, so later frames go straight to the delivery code, which sends a
				// CPU side to choose a bowler.
				if (!Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (Parent.Bowler.Name)) {
					return;
				}
				// Each bowler keeps a stored field per batsman, and an empty list is created the
				// first time this pair meets.
				if (!Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field.ContainsKey (Parent.Batsman [playerIndex].Name)) {
					Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field.Add (Parent.Batsman [playerIndex].Name, new List<Vector3D> ());
				}
				// The outer test admits an unmanaged CPU or simulated side, one with auto-fielding
				// outside a career player's own bowling, or a stored field of fewer than 9
				// positions. A change of batting hand from LastHand sets LineCount to 4, so the
				// later line-memory check, which resets above 3, starts over.
				if ((Object.TeamManager.Instance.IsCPUBowling (Parent) || Parent.QuickSim) && (!Object.TeamManager.Instance.IsManagedBowling (Parent) || Parent.InningStatistics [Parent.InningNumber].AutoFielding && (!Parent.isCareer || !Parent.ShouldBowl)) || (!Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field.ContainsKey (Parent.Batsman [playerIndex].Name) || (Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field.ContainsKey (Parent.Batsman [playerIndex].Name) && Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field [Parent.Batsman [playerIndex].Name].Count < 9))) {
					if ((Object.TeamManager.Instance.IsCPUBowling (Parent) || Parent.QuickSim) && (!Parent.IsCareer || !Parent.ShouldBowl)) {
						SetField (false);
					} else if (Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field [Parent.Batsman [playerIndex].Name].Count < 9) {
						SetField (false);
					}
					if (Parent.LastHand != Object.PlayerDescriptionManager.Instance.List [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name].BattingHand) {
						Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].LineCount [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name] = 4;
					}
				}
				// If the striker has no completed FieldSet entry, a human side without autoSet
				// gets a field here.
				if (!Parent.FieldSet.ContainsKey (Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name) || !Parent.FieldSet [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name]) {
					if (!autoSet && !(Object.TeamManager.Instance.IsCPUBowling (Parent) || Parent.QuickSim || Object.TeamManager.Instance.IsManagedBowling (Parent))) {
						SetField (false);
					}
				}
				// For a non-CPU bowling side, CloneField picks which remembered field to reuse: 1
				// a single innings field, 2 one per bowler, 0 one per bowler and batsman. FixField
				// runs for a left-handed striker and autoSet is cleared; a missing memory falls
				// back to SetField.
				if (!Object.TeamManager.Instance.IsCPUBowling (Parent)) {
					if (Object.OptionsManager.Instance.CloneField > 0) {
						if (Object.OptionsManager.Instance.CloneField == 1 && Parent.InningStatistics [Parent.InningNumber].SimpleField.Count > 0) {
							if (GameInstance.VERBOSE) {
								GameInstance.NOPLn ("REMEMBERED: SIMPLE FIELD");
							}
							bool isSpinner = false;
							PlayerDescription.BowlerType type = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type;
							switch (type) {
							case PlayerDescription.BowlerType.OffSpin:
							case PlayerDescription.BowlerType.LegSpin:
								isSpinner = true;
								break;
							}
							// SimpleField holds one block of Fielders entries for pace and a
							// second block for spin, and a spinner reads from offset Fielders.
							// Example: with 9 fielders a spinner uses entries 9 to 17.
							int round = isSpinner ? Parent.Fielders : 0;
							for (int i = 0; i < Parent.Fielders; i++) {
								Parent.Fielder [i].Position = Parent.InningStatistics [Parent.InningNumber].SimpleField [round + i].Copy ();
								Parent.Fielder [i].OriginalPosition = Parent.InningStatistics [Parent.InningNumber].SimpleField [round + i].Copy ();
							}
							bool batRight = Object.PlayerDescriptionManager.Instance.List [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name].BattingHand == PlayerDescription.HandType.Right;
							if (!batRight) {
								FixField ();
							}
							autoSet = false;
						} else if (Object.OptionsManager.Instance.CloneField == 2 && Parent.InningStatistics [Parent.InningNumber].IntermField.ContainsKey (Parent.Bowler.Name) && Parent.InningStatistics [Parent.InningNumber].IntermField [Parent.Bowler.Name].Count > 0) {
							if (GameInstance.VERBOSE) {
								GameInstance.NOPLn ("REMEMBERED: INTERM FIELD: " + Parent.Bowler.Name);
							}
							for (int i = 0; i < Parent.Fielders; i++) {
								Parent.Fielder [i].Position = Parent.InningStatistics [Parent.InningNumber].IntermField [Parent.Bowler.Name] [i].Copy ();
								Parent.Fielder [i].OriginalPosition = Parent.InningStatistics [Parent.InningNumber].IntermField [Parent.Bowler.Name] [i].Copy ();
							}
							bool batRight = Object.PlayerDescriptionManager.Instance.List [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name].BattingHand == PlayerDescription.HandType.Right;
							if (!batRight) {
								FixField ();
							}
							autoSet = false;
						} else {
							SetField (false);
						}
					} else if (Object.OptionsManager.Instance.CloneField == 0) {
						if (Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field != null && Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field.Count > 0 && Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field.ContainsKey (Parent.Batsman [playerIndex].Name)) {
							if (Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field [Parent.Batsman [playerIndex].Name].Count > 0) {
								if (GameInstance.VERBOSE) {
									GameInstance.NOPLn ("REMEMBERED: " + Parent.Batsman [playerIndex].Name);
								}
								for (int i = 0; i < Parent.Fielders; i++) {
									Parent.Fielder [i].Position = Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field [Parent.Batsman [playerIndex].Name] [i];
									Parent.Fielder [i].OriginalPosition = Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field [Parent.Batsman [playerIndex].Name] [i];
								}
								bool batRight = Object.PlayerDescriptionManager.Instance.List [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name].BattingHand == PlayerDescription.HandType.Right;
								if (!batRight) {
									FixField ();
								}
								autoSet = false;
							}
						}
					} else {
						SetField (false);
					}
				}
				if (!autoSet || !calledSet) {
					SetField (false);
				}
				Parent.WicketKeeper.State = Player.PlayerState.Waiting;
				// With autoSet on, the keeper's current position becomes its OriginalPosition.
				if (autoSet) {
					Parent.WicketKeeper.OriginalPosition = Parent.WicketKeeper.Position.Copy ();
				}
			}
			// Once a choice is made and ready, timer drops by a tenth of the elapsed ms and stops
			// at 0; 16 ms frames take 1.6 off each.
			if (chosen && ready) {
				timer -= ms * 0.1f;
				if (timer < 0) {
					timer = 0;
				}
			}
			// CPU, managed and simulated bowlers choose the whole delivery in this one frame; a
			// human bowler goes through the sub-state switch in the final else.
			if (Object.TeamManager.Instance.IsCPUBowling (Parent) || Object.TeamManager.Instance.IsManagedBowling (Parent) || Parent.QuickSim) {
				// In 10% of frames the ball's shine is re-randomised. Each of the 9 × 9 × 9 = 729
				// rotations in 10° steps polishes the vertex nearest (0, −1000, 0) with a 1%
				// chance, about 7 per pass. Z is centred on 125°, so angular −4 gives 85° and +4
				// gives 165°.
				if (r.NextDouble () < 0.1f) {
					Object.Ball.Instance (Parent).rotation.X = 0;
					Object.Ball.Instance (Parent).rotation.Y = 0;
					for (float angular = -4; angular <= 4; angular += 1) {
						for (float x = -4; x <= 4; x += 1) {
							for (float y = -4; y <= 4; y += 1) {
								if (r.NextDouble () < 0.01f) {
									Object.Ball.Instance (Parent).rotation.Z = (125 + angular * 10) / 360 * 3.1415926535897931f * 2;
									Object.Ball.Instance (Parent).rotation.X = x * 10 / 360 * 3.1415926535897931f * 2;
									Object.Ball.Instance (Parent).rotation.Y = y * 10 / 360 * 3.1415926535897931f * 2;
									Object.Ball.Instance (Parent).Render (ms);
									Vector3D _vector3D = new Vector3D (0, -1000, 0);
									int idx = Object.Ball.Instance (Parent).FindClosestVertex (_vector3D, Parent.InningStatistics [Parent.InningNumber].Over.Count, Parent.Mode);
									if (idx != -1) {
										Object.Ball.Instance (Parent).Shine (idx, 1f, Parent.InningStatistics [Parent.InningNumber].Over.Count, Parent.Mode, Parent, 0.6f);
									}
								}
							}
						}
					}
					Object.Ball.Instance (Parent).CalculateShine (-1, Parent.InningStatistics [Parent.InningNumber].Over.Count, Parent.Mode);
				}
				// Rotation goes back to zero after shining, before the delivery is chosen.
				Object.Ball.Instance (Parent).rotation.X = 0;
				Object.Ball.Instance (Parent).rotation.Y = 0;
				Object.Ball.Instance (Parent).rotation.Z = 0;
				PlayerDescription description = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent);
				BallDef ball = new BallDef ();
				ball.length = Object.Ball.LengthState.Good;
				ball.line = Object.Ball.LineState.Off;
				ball.type = Object.Ball.BallType.Seam;
				BallDef def = new BallDef ();
				float bestAverage = 1f;
				float difficulty = (100f - description.Skill) / 100f;
				float difficulty2 = 100f - description.Skill;
				// Ranking uses the BowlerStatistics under Bowler1: its StatType, StatLength,
				// StatLand, StatLine and StatSpecial tables hold a score per choice, and the
				// lowest score counts as best.
				if (Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (Parent.Bowler.Name)) {
					BowlerStatistics statistics = Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.InningStatistics [Parent.InningNumber].Bowler1];
					Parent.InningStatistics [Parent.InningNumber].ManagePlayer = Parent.InningStatistics [Parent.InningNumber].Bowler1;
					Parent.InningStatistics [Parent.InningNumber].GenericManage = false;
					// percentAggression is BowlingAggression/300 for a managed side or a captain,
					// and 0 otherwise; it lowers the thresholds for adding variations. Example:
					// aggression 150 gives 0.5, so a 0.25 threshold becomes 0.25 × 0.75 = 0.1875.
					float percentAggression = Object.TeamManager.Instance.IsManagedBowling (Parent) || Parent.IsCaptainOf (Parent.BowlingTeam) ? Parent.InningStatistics [Parent.InningNumber].BowlingAggression / 300f : 0;
					List<PlayerDescription.BallType> types = new List<PlayerDescription.BallType> ();
					switch (description.Type) {
					case PlayerDescription.BowlerType.Fast:
					case PlayerDescription.BowlerType.MediumFast:
					case PlayerDescription.BowlerType.FastMedium:
					case PlayerDescription.BowlerType.Medium:
						// Each balance is the bowler's best seam or swing times the ball's current
						// factor, truncated to an integer, so a product under 1 removes that
						// option.
						int seamBalance = (int)(Math.Max (description.MaxSeamLeg, description.MaxSeamOff) * Object.Ball.Instance (Parent).GetSeam (Parent));
						int swingBalance = (int)(Math.Max (description.MaxSwingLeg, description.MaxSwingOff) * Object.Ball.Instance (Parent).GetSwing (Parent));
						if (Parent.Mode != GameInstance.GameMode.Test) {
							double value = r.NextDouble ();
							double threshold = Parent.InningStatistics [Parent.InningNumber].Over.Count / 50f;
						}
						// A manager's aggression can blank both balances with probability 1 −
						// aggression/100, which leaves only Normal. Example: aggression 30 does so
						// 70% of the time.
						if (Object.TeamManager.Instance.IsManagedBowling (Parent) || (Parent.IsCareer && Parent.IsCaptainOf (Parent.BowlingTeam))) {
							Parent.InningStatistics [Parent.InningNumber].ManagePlayer = Parent.Bowler.Name;
							if (Parent.InningStatistics [Parent.InningNumber].BowlingAggression > 0 && r.NextDouble () < (1f - Parent.InningStatistics [Parent.InningNumber].BowlingAggression / 100f)) {
								seamBalance = 0;
								swingBalance = 0;
							}
						}
						float reverseFactor = (float)r.NextDouble ();
						// When seam outweighs swing, seam leads with probability seam/(seam +
						// swing). The dominant direction comes first, and the other direction and
						// then swing each follow about 75% of the time at zero aggression.
						// Otherwise swing leads, and both seam directions may follow together.
						// Example: seam 12 and swing 4 give a seam-led list 75% of the time.
						if (seamBalance > 0 || swingBalance > 0) {
							if (seamBalance > swingBalance && r.NextDouble () < ((float)(seamBalance) / (float)(seamBalance + swingBalance))) {
								if (description.MaxSeamLeg > description.MaxSeamOff) {
									types.Add (PlayerDescription.BallType.SeamLeg);
									if (r.NextDouble () > 0.25f * (1f - percentAggression / 2f) && description.MaxSeamOff > 0) {
										types.Add (PlayerDescription.BallType.SeamOff);
									}
								} else {
									types.Add (PlayerDescription.BallType.SeamOff);
									if (r.NextDouble () > 0.25f * (1f - percentAggression / 2f) && description.MaxSeamLeg > 0) {
										types.Add (PlayerDescription.BallType.SeamLeg);
									}
								}
								if (r.NextDouble () > 0.25f * (1f - percentAggression / 2f)) {
									if (description.MaxSwingLeg > description.MaxSwingOff) {
										types.Add (PlayerDescription.BallType.SwingLeg);
										if (r.NextDouble () > 0.25f * (1f - percentAggression / 2f) && description.MaxSwingOff > 0) {
											types.Add (PlayerDescription.BallType.SwingOff);
										}
									} else {
										types.Add (PlayerDescription.BallType.SwingOff);
										if (r.NextDouble () > 0.25f * (1f - percentAggression / 2f) && description.MaxSwingLeg > 0) {
											types.Add (PlayerDescription.BallType.SwingLeg);
										}
									}
								}
							} else {
								if (description.MaxSwingLeg > description.MaxSwingOff) {
									types.Add (PlayerDescription.BallType.SwingLeg);
									if (r.NextDouble () > 0.25f * (1f - percentAggression / 2f) && description.MaxSwingOff > 0) {
										types.Add (PlayerDescription.BallType.SwingOff);
									}
								} else {
									types.Add (PlayerDescription.BallType.SwingOff);
									if (r.NextDouble () > 0.25f * (1f - percentAggression / 2f) && description.MaxSwingLeg > 0) {
										types.Add (PlayerDescription.BallType.SwingLeg);
									}
								}
								if (r.NextDouble () > 0.25f * (1f - percentAggression / 2f)) {
									if (description.MaxSeamLeg > 0) {
										types.Add (PlayerDescription.BallType.SeamLeg);
									}
									if (description.MaxSeamOff > 0) {
										types.Add (PlayerDescription.BallType.SeamOff);
									}
								}
							}
						}
						// Normal joins the list when it is empty, and otherwise with probability
						// overs/25 capped at 1. Example: over 10 gives 40%, and from over 25 it
						// always joins.
						if (types.Count == 0 || r.NextDouble () > 1 - Math.Min (1f, Parent.InningStatistics [Parent.InningNumber].Over.Count / 25f)) {
							types.Add (PlayerDescription.BallType.Normal);
						}
						// Test discards that list and rebuilds it. Normal comes from fatigue, (1 −
						// stamina/10)², or a late draw of 0.1 × (over/40)². Seam and swing come
						// while BallAge is under 60, or by chance as it ages, with second
						// directions about 25% of the time. An empty list leaves def.subType at
						// BallDef's default.
						if (Parent.Mode == GameInstance.GameMode.Test) {
							types.Clear ();
							if (r.NextDouble () < Math.Pow (1f - Parent.Bowler.Stamina / 10f, 2f) || r.NextDouble () < 0.1f * (Parent.over / 40f) * (Parent.over / 40f)) {
								types.Add (PlayerDescription.BallType.Normal);
							}
							if (Parent.BallAge < 60 || r.NextDouble () > Parent.BallAge / 180f * (1f - percentAggression / 2f)) {
								if (seamBalance > swingBalance && r.NextDouble () < ((float)(swingBalance) / (float)(seamBalance + swingBalance))) {
									if (description.MaxSeamLeg > description.MaxSeamOff) {
										types.Add (PlayerDescription.BallType.SeamLeg);
										if (r.NextDouble () > 0.75f * (1f - percentAggression / 2f) && description.MaxSeamOff > 0) {
											types.Add (PlayerDescription.BallType.SeamOff);
										}
									} else {
										types.Add (PlayerDescription.BallType.SeamOff);
										if (r.NextDouble () > 0.75f * (1f - percentAggression / 2f) && description.MaxSeamLeg > 0) {
											types.Add (PlayerDescription.BallType.SeamLeg);
										}
									}
									if (r.NextDouble () > 0.25) {
										if (description.MaxSwingLeg > description.MaxSwingOff) {
											types.Add (PlayerDescription.BallType.SwingLeg);
											if (r.NextDouble () > 0.75f * (1f - percentAggression / 2f) && description.MaxSwingOff > 0) {
												types.Add (PlayerDescription.BallType.SwingOff);
											}
										} else {
											types.Add (PlayerDescription.BallType.SwingOff);
											if (r.NextDouble () > 0.75f * (1f - percentAggression / 2f) && description.MaxSwingLeg > 0) {
												types.Add (PlayerDescription.BallType.SwingLeg);
											}
										}
									}
								} else {
									if (description.MaxSwingLeg > description.MaxSwingOff) {
										types.Add (PlayerDescription.BallType.SwingLeg);
										if (r.NextDouble () > 0.75f * (1f - percentAggression / 2f) && description.MaxSwingOff > 0) {
											types.Add (PlayerDescription.BallType.SwingOff);
										}
									} else {
										types.Add (PlayerDescription.BallType.SwingOff);
										if (r.NextDouble () > 0.75f * (1f - percentAggression / 2f) && description.MaxSwingLeg > 0) {
											types.Add (PlayerDescription.BallType.SwingLeg);
										}
									}
									if (r.NextDouble () > 0.25) {
										if (description.MaxSeamLeg > 0) {
											types.Add (PlayerDescription.BallType.SeamLeg);
										}
										if (description.MaxSeamOff > 0) {
											types.Add (PlayerDescription.BallType.SeamOff);
										}
									}
								}
							}
						}
						break;
					// Off-spinners can be forced into the arm ball by a manager's aggression.
					// Otherwise the stock ball always comes, and half the time the arm ball,
					// top-spinner and, when MaxSpinLeg is positive, the leg break join it.
					case PlayerDescription.BowlerType.OffSpin:
						if (Object.TeamManager.Instance.IsManagedBowling (Parent) || (Parent.IsCareer && Parent.IsCaptainOf (Parent.BowlingTeam))) {
							Parent.InningStatistics [Parent.InningNumber].ManagePlayer = Parent.Bowler.Name;
							if (Parent.InningStatistics [Parent.InningNumber].BowlingAggression > 0 && r.NextDouble () < (1f - Parent.InningStatistics [Parent.InningNumber].BowlingAggression / 100f)) {
								types.Add (PlayerDescription.BallType.ArmBall);
							}
						}
						if (types.Count == 0) {
							types.Add (PlayerDescription.BallType.OffSpin);
							if (r.NextDouble () > 0.5f) {
								types.Add (PlayerDescription.BallType.ArmBall);
								types.Add (PlayerDescription.BallType.TopSpin);
								if (description.MaxSpinLeg > 0) {
									types.Add (PlayerDescription.BallType.LegSpin);
								}
							}
						}
						break;
					// Leg-spinners follow the same pattern, and half the time add the off break
					// (when MaxSpinOff is positive), arm ball, top-spinner and flipper.
					case PlayerDescription.BowlerType.LegSpin:
						if (Object.TeamManager.Instance.IsManagedBowling (Parent) || (Parent.IsCareer && Parent.IsCaptainOf (Parent.BowlingTeam))) {
							Parent.InningStatistics [Parent.InningNumber].ManagePlayer = Parent.Bowler.Name;
							if (Parent.InningStatistics [Parent.InningNumber].BowlingAggression > 0 && r.NextDouble () < (1f - Parent.InningStatistics [Parent.InningNumber].BowlingAggression / 100f)) {
								types.Add (PlayerDescription.BallType.ArmBall);
							}
						}
						if (types.Count == 0) {
							types.Add (PlayerDescription.BallType.LegSpin);
							if (r.NextDouble () > 0.5f) {
								if (description.MaxSpinOff > 0) {
									types.Add (PlayerDescription.BallType.OffSpin);
								}
								types.Add (PlayerDescription.BallType.ArmBall);
								types.Add (PlayerDescription.BallType.TopSpin);
								types.Add (PlayerDescription.BallType.Flipper);
							}
						}
						break;
					}
					// The lowest and highest known scores among the candidates are found first.
					// With none known both are 0, and equal values widen to a spread of 1, so the
					// random terms below always have room.
					bestAverage = float.MaxValue;
					float bestBallChoice = float.MaxValue;
					float worstBallChoice = float.MinValue;
					bool foundStatType = false;
					for (int i = 0; i < types.Count; i++) {
						if (statistics.StatType.ContainsKey (types [i])) {
							float val = statistics.StatType [types [i]];
							if (val < bestBallChoice) {
								bestBallChoice = val;
							}
							if (val > worstBallChoice) {
								worstBallChoice = val;
							}
							foundStatType = true;
						}
					}
					if (!foundStatType) {
						bestBallChoice = 0;
						worstBallChoice = 0;
					}
					if (bestBallChoice == worstBallChoice) {
						worstBallChoice = bestBallChoice + 1;
					}
					// A known type scores its statistic plus up to a quarter of the spread; an
					// unknown one scores about best to best + spread, plus up to 10%. Example:
					// SeamLeg 3 and SwingOff 5 score 3–3.5 and 5–5.5, and an unknown Normal scores
					// 2.7–5.5, so it can still win.
					for (int i = 0; i < types.Count; i++) {
						float average = float.MaxValue;
						if (statistics.StatType.ContainsKey (types [i])) {
							average = statistics.StatType [types [i]] + (worstBallChoice - bestBallChoice) * (0.25f * (float)r.NextDouble ());
						} else {
							average = (bestBallChoice * (0.9f + 0.1f * (float)r.NextDouble ()) + (float)r.NextDouble () * (worstBallChoice - bestBallChoice)) * (1f + (float)r.NextDouble () * 0.1f);
						}
						if (GameInstance.VERBOSE) {
							GameInstance.NOPLn ("TYPE: " + types [i].ToString () + " : " + average.ToString ());
						}
						if (average < bestAverage) {
							def.subType = types [i];
							bestAverage = average;
						}
					}
					// maxSpecial is the movement ceiling for the chosen type, truncated and capped
					// at 20; types without a matching maximum get 0.
					int maxSpecial = 0;
					switch (def.subType) {
					case PlayerDescription.BallType.Normal:
					case PlayerDescription.BallType.TopSpin:
					case PlayerDescription.BallType.ArmBall:
					case PlayerDescription.BallType.Flipper:
						maxSpecial = 0;
						break;
					case PlayerDescription.BallType.LegSpin:
						maxSpecial = (int)Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSpinLeg;
						break;
					case PlayerDescription.BallType.OffSpin:
						maxSpecial = (int)Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSpinOff;
						break;
					case PlayerDescription.BallType.SeamLeg:
						maxSpecial = (int)Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSeamLeg;
						break;
					case PlayerDescription.BallType.SeamOff:
						maxSpecial = (int)Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSeamOff;
						break;
					case PlayerDescription.BallType.SwingOff:
						maxSpecial = (int)Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSwingOff;
						break;
					case PlayerDescription.BallType.SwingLeg:
						maxSpecial = (int)Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSwingLeg;
						break;
					}
					maxSpecial = Math.Min (20, maxSpecial);
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualMaxSpecial = maxSpecial;
					// Normal, seam and swing deliveries are of Seam type for pace bowlers and Spin
					// type when a spinner bowls them; spin variations map to Spin, Flipper or
					// TopSpin.
					switch (def.subType) {
					case PlayerDescription.BallType.Normal:
					case PlayerDescription.BallType.SeamLeg:
					case PlayerDescription.BallType.SeamOff:
					case PlayerDescription.BallType.SwingLeg:
					case PlayerDescription.BallType.SwingOff:
						if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.LegSpin || Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.OffSpin) {
							def.type = Object.Ball.BallType.Spin;
						} else {
							def.type = Object.Ball.BallType.Seam;
						}
						break;
					case PlayerDescription.BallType.OffSpin:
					case PlayerDescription.BallType.LegSpin:
					case PlayerDescription.BallType.ArmBall:
						def.type = Object.Ball.BallType.Spin;
						break;
					case PlayerDescription.BallType.Flipper:
						def.type = Object.Ball.BallType.Flipper;
						break;
					case PlayerDescription.BallType.TopSpin:
						def.type = Object.Ball.BallType.TopSpin;
						break;
					}
					// Normal length candidates are Full with the striker's Rash as its chance,
					// Good always, and Short for bowlers reaching 135. The first entry is then
					// dropped with probability NoBalls/4. Example: 2 no-balls give 50%, which
					// removes Full, or Good if Full was not drawn.
					List<Object.Ball.LengthState> landings = new List<Object.Ball.LengthState> ();
					switch (def.subType) {
					case PlayerDescription.BallType.Normal:
						int facing = Parent.InningStatistics [Parent.InningNumber].Facing;
						float rash = Object.PlayerDescriptionManager.Instance.List [Parent.Batsman [facing].Name].Rash;
						if (r.NextDouble () < rash) {
							landings.Add (Object.Ball.LengthState.Full);
						}
						landings.Add (Object.Ball.LengthState.Good);
						if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSpeed >= 135) {
							landings.Add (Object.Ball.LengthState.Short);
						}
						if (r.NextDouble () >= (1 - (Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].NoBalls / 4f))) {
							landings.RemoveAt (0);
						}
						break;
					case PlayerDescription.BallType.SwingLeg:
					case PlayerDescription.BallType.SwingOff:
						landings.Add (Object.Ball.LengthState.Good);
						landings.Add (Object.Ball.LengthState.Full);
						break;
					// Seam balls add Full only when two draws pass: one above 0.85 scaled by
					// aggression, and one under 1 − NoBalls/4, so four no-balls rule it out.
					case PlayerDescription.BallType.SeamLeg:
					case PlayerDescription.BallType.SeamOff:
						landings.Add (Object.Ball.LengthState.Good);
						if (r.NextDouble () > 0.85f * (1f - percentAggression / 2f) && r.NextDouble () < (1f - (Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].NoBalls / 4f))) {
							landings.Add (Object.Ball.LengthState.Full);
						}
						break;
					case PlayerDescription.BallType.OffSpin:
					case PlayerDescription.BallType.LegSpin:
					case PlayerDescription.BallType.TopSpin:
					case PlayerDescription.BallType.ArmBall:
					case PlayerDescription.BallType.Flipper:
						landings.Add (Object.Ball.LengthState.Good);
						break;
					}
					bool isSpinner = false;
					PlayerDescription.BowlerType activeBowlerType = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type;
					switch (activeBowlerType) {
					case PlayerDescription.BowlerType.OffSpin:
					case PlayerDescription.BowlerType.LegSpin:
						isSpinner = true;
						break;
					}
					// removeFull drops Full for a pace bowler with probability FullBalls/3, and it
					// also bars Full in the ranking loop if a forced length puts it back.
					bool removeFull = false;
					if (!isSpinner) {
						removeFull = r.NextDouble () < (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).FullBalls / 3f);
					}
					if (!isSpinner && landings.Contains (Object.Ball.LengthState.Full) && removeFull) {
						while (landings.Contains (Object.Ball.LengthState.Full)) {
							landings.Remove (Object.Ball.LengthState.Full);
						}
					}
					bestAverage = float.MaxValue;
					bestBallChoice = float.MaxValue;
					worstBallChoice = float.MinValue;
					foundStatType = false;
					for (int i = 0; i < landings.Count; i++) {
						if (statistics.StatLength.ContainsKey (landings [i])) {
							float val = statistics.StatLength [landings [i]];
							if (val < bestBallChoice) {
								bestBallChoice = val;
							}
							if (val > worstBallChoice) {
								worstBallChoice = val;
							}
							foundStatType = true;
						}
					}
					if (!foundStatType) {
						bestBallChoice = 0;
						worstBallChoice = 0;
					}
					if (bestBallChoice == worstBallChoice) {
						worstBallChoice = bestBallChoice + 1;
					}
					// A pace bowler keeps Full only with a chance built from its Stamina and
					// Skill, and an emptied list falls back to Good.
					if ((description.Type != PlayerDescription.BowlerType.LegSpin && description.Type != PlayerDescription.BowlerType.OffSpin) && landings.Contains (Object.Ball.LengthState.Full) && r.NextDouble () > (description.Stamina / 10 * description.Skill / 100f)) {
						landings.Remove (Object.Ball.LengthState.Full);
					}
					if (landings.Count == 0) {
						landings.Add (Object.Ball.LengthState.Good);
					}
					def.length = landings [0];
					// A manager's BowlingLength (−1 for none) replaces the candidates, and its
					// score is halved in the ranking below.
					if (Object.TeamManager.Instance.IsManagedBowling (Parent) || Parent.IsCaptainOf (Parent.BowlingTeam)) {
						if (Parent.InningStatistics [Parent.InningNumber].BowlingLength != -1) {
							Parent.InningStatistics [Parent.InningNumber].ManagePlayer = Parent.Bowler.Name;
							int value = Parent.InningStatistics [Parent.InningNumber].BowlingLength;
							if (value != -1) {
								landings.Clear ();
								landings.Add ((Object.Ball.LengthState)Parent.InningStatistics [Parent.InningNumber].BowlingLength);
							}
						}
					}
					// Short is dropped when OneForOver is 2 or more, or with probability Wides/4.
					if (Object.Ball.Instance (Parent).OneForOver >= 2 || r.NextDouble () < (statistics.Wides / 4.0f)) {
						if (landings.Contains (Object.Ball.LengthState.Short)) {
							landings.Remove (Object.Ball.LengthState.Short);
						}
					}
					// A length forced through Parent.length overrides all of the above.
					if (Parent.length != Object.Ball.LengthState.Any) {
						landings.Clear ();
						landings.Add (Parent.length);
					}
					for (int i = 0; i < landings.Count; i++) {
						float average = float.MaxValue;
						if (statistics.StatLength.ContainsKey (landings [i])) {
							average = statistics.StatLength [landings [i]] + (worstBallChoice - bestBallChoice) * (0.25f * (float)r.NextDouble ());
						} else {
							average = (bestBallChoice * (0.9f + 0.1f * (float)r.NextDouble ()) + (float)r.NextDouble () * (worstBallChoice - bestBallChoice)) * (1f + (float)r.NextDouble () * 0.1f);
						}
						if (Object.TeamManager.Instance.IsManagedBowling (Parent) || Parent.IsCaptainOf (Parent.BowlingTeam)) {
							if (Parent.InningStatistics [Parent.InningNumber].BowlingLength != -1 && Parent.InningStatistics [Parent.InningNumber].BowlingLength == (int)landings [i]) {
								average /= 2;
							}
						}
						if (average < bestAverage) {
							if (landings [i] != Object.Ball.LengthState.Full || !removeFull) {
								def.length = landings [i];
								bestAverage = average;
							}
						}
					}
					// Every pace and Normal delivery aims at Off. A spin break can add Middle only
					// when percentAggression is above 0, because the draw must beat 1 − pa/2. An
					// off break also needs the bowling hand opposite the batting hand and
					// MaxSpinOff above 20; a leg break needs matching hands. Example: pa 0.5 gives
					// 25%.
					bool isRightBatsman = Object.PlayerDescriptionManager.Instance.List [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name].BattingHand == PlayerDescription.HandType.Right;
					List<Object.Ball.LineState> lines = new List<Object.Ball.LineState> ();
					switch (def.subType) {
					case PlayerDescription.BallType.Normal:
						lines.Add (Object.Ball.LineState.Off);
						break;
					case PlayerDescription.BallType.SwingLeg:
						lines.Add (Object.Ball.LineState.Off);
						break;
					case PlayerDescription.BallType.SeamLeg:
						lines.Add (Object.Ball.LineState.Off);
						break;
					case PlayerDescription.BallType.SwingOff:
						lines.Add (Object.Ball.LineState.Off);
						break;
					case PlayerDescription.BallType.SeamOff:
						lines.Add (Object.Ball.LineState.Off);
						break;
					case PlayerDescription.BallType.OffSpin:
						if (isRightBatsman) {
							lines.Add (Object.Ball.LineState.Off);
							float aggro3 = (float)r.NextDouble ();
							if (aggro3 > 1f * (1f - percentAggression / 2f) && Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Left && Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSpinOff > 20) {
								lines.Add (Object.Ball.LineState.Middle);
							}
						} else {
							lines.Add (Object.Ball.LineState.Off);
							float aggro3 = (float)r.NextDouble ();
							if (aggro3 > 1f * (1f - percentAggression / 2f) && Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Right && Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSpinOff > 20) {
								lines.Add (Object.Ball.LineState.Middle);
							}
						}
						break;
					case PlayerDescription.BallType.LegSpin:
						if (isRightBatsman) {
							lines.Add (Object.Ball.LineState.Off);
							float aggro3 = (float)r.NextDouble ();
							if (aggro3 > 1f * (1f - percentAggression / 2f) && Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand != PlayerDescription.HandType.Left && Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Right) {
								lines.Add (Object.Ball.LineState.Middle);
							}
						} else {
							lines.Add (Object.Ball.LineState.Off);
							float aggro3 = (float)r.NextDouble ();
							if (aggro3 > 1f * (1f - percentAggression / 2f) && Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand != PlayerDescription.HandType.Right && Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Left) {
								lines.Add (Object.Ball.LineState.Middle);
							}
						}
						break;
					case PlayerDescription.BallType.TopSpin:
					case PlayerDescription.BallType.ArmBall:
					case PlayerDescription.BallType.Flipper:
						lines.Add (Object.Ball.LineState.Off);
						break;
					}
					// A managing player's BowlingLine (−1 for none) replaces the line list.
					if (!Parent.SimulateFromStart && Object.TeamManager.Instance.IsManagedBowling (Parent) || (Parent.IsCareer && Parent.IsCaptainOf (Parent.BowlingTeam))) {
						Parent.InningStatistics [Parent.InningNumber].ManagePlayer = Parent.Bowler.Name;
						int value = Parent.InningStatistics [Parent.InningNumber].BowlingLine;
						if (value != -1) {
							lines.Clear ();
							Object.Ball.LineState key = (Object.Ball.LineState)value;
							if (!lines.Contains (key)) {
								lines.Add (key);
							}
						}
					}
					// Land statistics are scanned for X from the pitch edge + 10 to + 53. Scores
					// with i + 16 below stumps − 2 sum into unders and the rest into overs, and
					// each candidate's side total is added later, so the costlier side loses. With
					// no entries best stays at float.MaxValue, which the UInt16 test turns into a
					// 0–16 spread.
					bestAverage = float.MaxValue;
					bestBallChoice = float.MaxValue;
					worstBallChoice = float.MinValue;
					float unders = 0;
					float overs = 0;
					for (int i = (int)Object.Pitch.Instance (Parent).Position.X + 10; i < (int)Object.Pitch.Instance (Parent).Position.X + 54; i++) {
						if (statistics.StatLand.ContainsKey (i)) {
							if (statistics.StatLand [i] < bestBallChoice)
								bestBallChoice = statistics.StatLand [i];
							if (statistics.StatLand [i] > worstBallChoice)
								worstBallChoice = statistics.StatLand [i];
							if (i + 16 < (Parent.Stumps [0].Position.X - 2)) {
								unders += statistics.StatLand [i];
							} else {
								overs += statistics.StatLand [i];
							}
						}
					}
					if (bestBallChoice > UInt16.MaxValue || worstBallChoice < 0) {
						worstBallChoice = 16;
						bestBallChoice = 0;
					}
					if (bestBallChoice == worstBallChoice)
						worstBallChoice = bestBallChoice + 1;
					// allowLeft allows the left side of the stumps and allowRight the right. The defaults
					// depend on the pairing of bowling hand and batting hand.
					bool allowLeft = false;
					bool allowRight = false;
					// Defaults: a right-arm bowler to a right-hander starts 19 left of the stumps,
					// with left allowed and right added half the time. Left-arm to a right-hander
					// starts 13 right, with right allowed and left half the time. To a left-hander
					// the start is 13 right: right-arm allows left, and right a quarter of the
					// time; left-arm allows right only.
					if (isRightBatsman) {
						if (description.BowlingHand == PlayerDescription.HandType.Right) {
							def.approach = (int)(Parent.Stumps [0].Position.X - 19);
							allowLeft = true;
							if (r.NextDouble () > 0.5f) {
								allowRight = true;
							}
						} else {
							def.approach = (int)(Parent.Stumps [0].Position.X + 13);
							if (r.NextDouble () > 0.5f) {
								allowLeft = true;
							}
							allowRight = true;
						}
					} else {
						if (description.BowlingHand == PlayerDescription.HandType.Right) {
							def.approach = (int)(Parent.Stumps [0].Position.X + 13);
							allowLeft = true;
							if (r.NextDouble () > 0.75f) {
								allowRight = true;
							}
						} else {
							def.approach = (int)(Parent.Stumps [0].Position.X + 13);
							allowRight = true;
						}
					}
					// For a managed side the side comes from BowlingCrease. CurrentOver is
					// appended to Over for the look-up and removed after, and the scan walks back
					// to the latest ball with a " to " intro. If this bowler bowled it and that
					// batter's hand differs from the striker's, BowlingCrease toggles between 0
					// and 1. ManagePlayer is saved and restored around this.
					if (!Parent.SimulateFromStart && Object.TeamManager.Instance.IsManagedBowling (Parent)) {
						string playerName = Parent.InningStatistics [Parent.InningNumber].ManagePlayer;
						Parent.InningStatistics [Parent.InningNumber].ManagePlayer = Parent.Bowler.Name;
						bool getsTurn = false;
						Parent.InningStatistics [Parent.InningNumber].Over.Add (Parent.InningStatistics [Parent.InningNumber].CurrentOver);
						if (Parent.InningStatistics [Parent.InningNumber].Over.Count > 0) {
							int idx = Parent.InningStatistics [Parent.InningNumber].Over.Count - 1;
							for (int i = Parent.InningStatistics [Parent.InningNumber].Over [idx].Ball.Count - 1; i >= 0; i--) {
								if (Parent.InningStatistics [Parent.InningNumber].Over [idx].Ball [i].Intro.Length > 0 && Parent.InningStatistics [Parent.InningNumber].Over [idx].Ball [i].Intro.IndexOf (" to ") != -1) {
									string bowler2 = Parent.InningStatistics [Parent.InningNumber].Over [idx].Ball [i].Intro.Remove (Parent.InningStatistics [Parent.InningNumber].Over [idx].Ball [i].Intro.IndexOf (" to "));
									if (bowler2 != Parent.Bowler.Name) {
										break;
									}
									getsTurn = Object.PlayerDescriptionManager.Instance.List [Parent.InningStatistics [Parent.InningNumber].Over [idx].Ball [i].Batsman].BattingHand == PlayerDescription.HandType.Right;
									break;
								}
							}
							if (getsTurn != isRightBatsman) {
								if (Parent.InningStatistics [Parent.InningNumber].BowlingCrease == 0) {
									Parent.InningStatistics [Parent.InningNumber].BowlingCrease = 1;
								} else if (Parent.InningStatistics [Parent.InningNumber].BowlingCrease == 1) {
									Parent.InningStatistics [Parent.InningNumber].BowlingCrease = 0;
								}
							}
						}
						Parent.InningStatistics [Parent.InningNumber].Over.Remove (Parent.InningStatistics [Parent.InningNumber].CurrentOver);
						// Crease 0 puts the bowler on the left for a right-hander and on the right
						// for a left-hander, crease 1 does the reverse, and −1 allows both.
						if (Parent.InningStatistics [Parent.InningNumber].BowlingCrease == 0) {
							if (isRightBatsman) {
								allowLeft = true;
								allowRight = false;
							} else {
								allowLeft = false;
								allowRight = true;
							}
						} else if (Parent.InningStatistics [Parent.InningNumber].BowlingCrease == 1) {
							if (!isRightBatsman) {
								allowLeft = true;
								allowRight = false;
							} else {
								allowLeft = false;
								allowRight = true;
							}
						} else if (Parent.InningStatistics [Parent.InningNumber].BowlingCrease == -1) {
							allowLeft = true;
							allowRight = true;
						}
						Parent.InningStatistics [Parent.InningNumber].ManagePlayer = playerName;
					}
					// LastLine, LineCount and Approach are memory per batsman on the bowler's
					// statistics, seeded at first meeting; Approach starts at the default marker.
					if (!Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].LastLine.ContainsKey (Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name)) {
						Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].LastLine.Add (Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name, false);
					}
					if (!Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].LineCount.ContainsKey (Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name)) {
						Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].LineCount.Add (Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name, 0);
					}
					if (!Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Approach.ContainsKey (Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name)) {
						Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Approach.Add (Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name, def.approach);
					}
					// For an unmanaged side after the over's first ball, the bowler repeats the
					// side of its last approach to this batsman. If LineCount has passed 3 or the
					// last ball was a wide, the count resets to 0 and LastLine stores isLeft.
					if ((!Object.TeamManager.Instance.IsManagedBowling (Parent) || Parent.SimulateFromStart) && Parent.InningStatistics [Parent.InningNumber].CurrentOver.Ball.Count > 0) {
						bool? lastLeft = null;
						if (Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Approach.ContainsKey (Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name)) {
							lastLeft = Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Approach [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name] < (Parent.Stumps [0].Position.X - 2);
						}
						if (Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].LineCount [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name] > 3 || (Parent.InningStatistics [Parent.InningNumber].CurrentOver.Ball.Count > 0 && (Parent.InningStatistics [Parent.InningNumber].CurrentOver.Ball [Parent.InningStatistics [Parent.InningNumber].CurrentOver.Ball.Count - 1].Result == BallStatistics.BallResult.FourWides || Parent.InningStatistics [Parent.InningNumber].CurrentOver.Ball [Parent.InningStatistics [Parent.InningNumber].CurrentOver.Ball.Count - 1].Result == BallStatistics.BallResult.Wide))) {
							Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].LineCount [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name] = 0;
							Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].LastLine [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name] = isLeft;
						} else if (lastLeft != null) {
							if ((bool)lastLeft) {
								allowLeft = true;
								allowRight = false;
							} else {
								allowLeft = false;
								allowRight = true;
							}
						}

						// A pace bowler whose arm matches the batter's hand is pushed to the left
						// (both right) or right (both left) 75% of the time, overriding the repeat
						// rule.
						if (!isSpinner) {
							bool isRightArm = description.BowlingHand == PlayerDescription.HandType.Right;
							if (isRightBatsman && isRightArm && r.NextDouble () < 0.75f) {
								allowRight = false;
								allowLeft = true;
							} else if (!isRightBatsman && !isRightArm && r.NextDouble () < 0.75f) {
								allowLeft = false;
								allowRight = true;
							}
						}
					}
					// A right-arm bowler scans X from 19 right of stumps[0] down to 19 left. Only
					// X with i + 16 below stumps − 2 (left side) or above stumps + 7 (right side)
					// are tried. Example with stumps at 100: the left side offers only 81, and the
					// right offers 108 upward.
					if (description.BowlingHand == PlayerDescription.HandType.Right) {
						for (int i = (int)Parent.Stumps [0].Position.X + 12 + 7; i >= (int)Parent.Stumps [0].Position.X - 12 - 7; i--) {
							if ((i + 16 < Parent.Stumps [0].Position.X - 2f && allowLeft) || (i > Parent.Stumps [0].Position.X + 7f && allowRight)) {
								// The score is the land statistic, or a random value from best to
								// worst + 1 if missing, plus that side's total plus 1. A
								// right-hander's left side and a left-hander's right side cost 10%
								// more. Ties win with 75% chance, so later positions in the scan
								// tend to take them.
								float average = float.MaxValue;
								if (statistics.StatLand.ContainsKey (i)) {
									average = statistics.StatLand [i];
								} else {
									average = bestBallChoice + r.Next () % (worstBallChoice - bestBallChoice + 1);
								}
								if (i + 16 < Parent.Stumps [0].Position.X - 2) {
									average += unders;
								} else {
									average += overs;
								}
								average = average + 1;
								bool origLeft = false;
								if (i < Parent.Stumps [0].Position.X - 2) {
									origLeft = true;
								} else {
									origLeft = false;
								}
								int facing = Parent.InningStatistics [Parent.InningNumber].Facing;
								bool checkRight = Object.PlayerDescriptionManager.Instance.List [Parent.Batsman [facing].Name].BattingHand == PlayerDescription.HandType.Right;
								if (origLeft && isRightBatsman && checkRight || (origLeft && isRightBatsman && !checkRight)) {
									average *= 1.1f;
								} else if (!origLeft && (isRightBatsman && !checkRight || (!isRightBatsman && checkRight || (!isRightBatsman && !checkRight)))) {
									average *= 1.1f;
								}
								if (average < bestAverage || (average <= bestAverage && r.NextDouble () > 0.25f)) {
									isLeft = origLeft;
									Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Approach [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name] = i;
									def.approach = i;
									bestAverage = average;
									if (GameInstance.VERBOSE) {
										GameInstance.NOPLn ("\tBEST LAND: " + i.ToString ());
									}
								}
							}
						}
					} else {
						// A left-arm bowler scans upward and takes a left-side position only when
						// facing a right-hander.
						for (int i = (int)Parent.Stumps [0].Position.X - 12 - 7; i < (int)Parent.Stumps [0].Position.X + 12 + 7; i++) {
							if ((i + 16 < Parent.Stumps [0].Position.X - 2f && allowLeft) || (i > Parent.Stumps [0].Position.X + 7f && allowRight)) {
								float average = float.MaxValue;
								if (statistics.StatLand.ContainsKey (i)) {
									average = statistics.StatLand [i];
								} else {
									average = bestBallChoice + r.Next () % (worstBallChoice - bestBallChoice + 1);
								}
								if (i + 16 < Parent.Stumps [0].Position.X - 2) {
									average += unders;
								} else {
									average += overs;
								}
								average = average + 1;
								if (average < bestAverage || (average <= bestAverage && r.NextDouble () > 0.25f)) {
									if (i < Parent.Stumps [0].Position.X - 2) {
										isLeft = true;
									} else {
										isLeft = false;
									}
									if (!isLeft || isRightBatsman) {
										Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Approach [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name] = i;
										def.approach = i;
										bestAverage = average;
										if (GameInstance.VERBOSE) {
											GameInstance.NOPLn ("\tBEST LAND: " + i.ToString ());
										}
									}
								}
							}
						}
					}
					// LineCount grows by one per ball to this batsman, isLeft is recomputed from
					// the final marker, and the marker is stored as this batsman's Approach.
					Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].LineCount [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name]++;
					isLeft = def.approach <= Parent.Stumps [0].Position.X - 2;
					Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Approach [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name] = def.approach;
					bestAverage = float.MaxValue;
					bestBallChoice = float.MaxValue;
					worstBallChoice = float.MinValue;
					foundStatType = false;
					// A forced Parent.line replaces the list. best and worst come from known line
					// scores, and are both 0 when none is known.
					if (Parent.line != Object.Ball.LineState.Any) {
						lines.Clear ();
						lines.Add (Parent.line);
					}
					for (int i = 0; i < lines.Count; i++) {
						if (statistics.StatLine.ContainsKey (lines [i])) {
							float val = statistics.StatLine [lines [i]];
							if (val < bestBallChoice) {
								bestBallChoice = val;
							}
							if (val > worstBallChoice) {
								worstBallChoice = val;
							}
							foundStatType = true;
						}
					}
					if (!foundStatType) {
						bestBallChoice = 0;
						worstBallChoice = 0;
					}
					def.line = lines [0];
					if (Object.TeamManager.Instance.IsManagedBowling (Parent) && !Parent.SimulateFromStart || Parent.IsCaptainOf (Parent.BowlingTeam)) {
						if (Parent.InningStatistics [Parent.InningNumber].BowlingLine != -1) {
							bool lineListed = false;
							for (int i = 0; i < lines.Count; i++) {
								if ((int)lines [i] == Parent.InningStatistics [Parent.InningNumber].BowlingLine) {
									lineListed = true;
									break;
								}
							}
							if (!lineListed) {
								lines.Add ((Object.Ball.LineState)Parent.InningStatistics [Parent.InningNumber].BowlingLine);
							}
						}
					}
					// An unknown line scores best/2 plus a random share of the spread, minus up to
					// (spread + 1) × (5 − Level), so lower Level values push unknown lines lower.
					// Example: a zero spread at Level 2 scores 0 to −3, under any known score that
					// is not negative.
					for (int i = 0; i < lines.Count; i++) {
						float average = float.MaxValue;
						if (statistics.StatLine.ContainsKey (lines [i])) {
							average = statistics.StatLine [lines [i]];
						} else {
							float factor = bestBallChoice + ((description.Skill / 100f * (float)r.NextDouble ()) + (1f - description.Skill / 100f)) * (worstBallChoice - bestBallChoice);
							average = (bestBallChoice / 2 + r.Next () % (worstBallChoice - bestBallChoice + 1) - (float)r.NextDouble () * (worstBallChoice - bestBallChoice + 1) * (5 - ((int)Object.OptionsManager.Instance.Level))) * (1f + (float)r.NextDouble () * 0.1f);
						}
						if (!Parent.SimulateFromStart && Object.TeamManager.Instance.IsManagedBowling (Parent) || Parent.IsCaptainOf (Parent.BowlingTeam)) {
							if (Parent.InningStatistics [Parent.InningNumber].BowlingLine != -1 && Parent.InningStatistics [Parent.InningNumber].BowlingLine == (int)lines [i]) {
								average /= 2f;
							}
						}
						if (average < bestAverage) {
							def.line = lines [i];
							bestAverage = average;
						}
					}
					// Outside Test, a left-arm bowler on the right side cannot bowl SwingOff or
					// SeamOff; the ball becomes Normal on off.
					if (Parent.Mode != GameInstance.GameMode.Test) {
						if (!isLeft && description.BowlingHand == PlayerDescription.HandType.Left) {
							if (def.subType == PlayerDescription.BallType.SwingOff || def.subType == PlayerDescription.BallType.SeamOff) {
								def.subType = PlayerDescription.BallType.Normal;
								def.line = Object.Ball.LineState.Off;
							}
						}
					}
					// Amounts are tried from maxSpecial down to three quarters of it by integer
					// division, and the lowest score wins. Known values add up to a quarter of the
					// range; unknown ones score 0 to maxSpecial × 1.1. Example: maxSpecial 20
					// tries 20 to 15, and 0 tries only 0.
					bestAverage = float.MaxValue;
					bestBallChoice = 0;
					worstBallChoice = maxSpecial;
					special = 0f;
					for (int i = maxSpecial; i >= maxSpecial * 3 / 4; i--) {
						float averageSpecial = float.MaxValue;
						if (statistics.StatSpecial.ContainsKey (def.subType) && statistics.StatSpecial [def.subType].ContainsKey (i)) {
							averageSpecial = statistics.StatSpecial [def.subType] [i] + (worstBallChoice - bestBallChoice) * (0.25f * (float)r.NextDouble ());
						} else {
							averageSpecial = (bestBallChoice * (0.9f + 0.1f * (float)r.NextDouble ()) + (float)r.NextDouble () * (worstBallChoice - bestBallChoice)) * (1f + (float)r.NextDouble () * 0.1f);
						}
						if (averageSpecial < bestAverage) {
							special = i;
							bestAverage = averageSpecial;
						}
					}
					Vector3D v = new Vector3D ();
					float randomSeam = 1;
					// An over with more than one extra or any full toss shortens the length one
					// step: Full to Good, Good to Short.
					if (Parent.InningStatistics [Parent.InningNumber].CurrentOver.Extras > 1 || Parent.InningStatistics [Parent.InningNumber].CurrentOver.FullTosses > 0) {
						if (def.length == Object.Ball.LengthState.Full) {
							def.length = Object.Ball.LengthState.Good;
						} else if (def.length == Object.Ball.LengthState.Good) {
							def.length = Object.Ball.LengthState.Short;
						}
					}
					switch (description.Type) {
					case PlayerDescription.BowlerType.Fast:
					case PlayerDescription.BowlerType.MediumFast:
					case PlayerDescription.BowlerType.FastMedium:
					case PlayerDescription.BowlerType.Medium: {
							// Pace landing depth, in fractions of pitch length: Full 0.125–0.375,
							// Good 0.2–0.4, Short 0.3–0.5. It is then offset 24 past stumps[0] and
							// by 3 per FullBalls point.
							switch (def.length) {
							case Object.Ball.LengthState.Full:
								v.Y = 0.125f * PitchDescription.PITCH_LENGTH + (float)r.NextDouble () * 0.25f * PitchDescription.PITCH_LENGTH;
								break;
							case Object.Ball.LengthState.Good:
								v.Y = 0.2f * PitchDescription.PITCH_LENGTH + (float)r.NextDouble () * 0.2f * PitchDescription.PITCH_LENGTH;
								break;
							case Object.Ball.LengthState.Short:
								v.Y = 0.3f * PitchDescription.PITCH_LENGTH + (float)r.NextDouble () * 0.2f * PitchDescription.PITCH_LENGTH;
								break;
							}
							v.Y += (Parent.Stumps [0].Position.Y + 24);
							v.Y += description.FullBalls * 3f;
							PlayerDescription player = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent);
							float dMinSpeed = GameStatePlayerRecords.GetMinSpeed (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent), Parent);
							float dMaxSpeed = GameStatePlayerRecords.GetMaxSpeed (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent), Parent);
							float speedDiff = dMaxSpeed - dMinSpeed;
							// Speed bands: a draw above randomLimit (0.95, OneDay 0.85, T20 0.75)
							// takes the top quarter of the range, a draw under 0.1 the top 5%, and
							// anything else the top 6.5%. Example: range 120–140 gives 135–140,
							// 139–140 or 138.7–140. The profile's MinSpeed is the floor.
							float randomVal = (float)r.NextDouble ();
							float randomLimit = 0.95f;
							if (Parent.Mode == GameInstance.GameMode.T20) {
								randomLimit = 0.75f;
							} else if (Parent.Mode == GameInstance.GameMode.OneDay) {
								randomLimit = 0.85f;
							}
							if (randomVal > randomLimit) {
								speed = dMinSpeed + ((float)r.NextDouble () * 0.25f + 0.75f) * speedDiff;
							} else if (randomVal < 0.1f) {
								speed = dMinSpeed + ((float)r.NextDouble () * 0.05f + 0.95f) * speedDiff;
							} else {
								speed = dMinSpeed + ((float)r.NextDouble () * 0.065f + 0.935f) * speedDiff;
							}
							speed = Math.Max (speed, player.MinSpeed);
						}
						break;
					case PlayerDescription.BowlerType.OffSpin:
					case PlayerDescription.BowlerType.LegSpin:
						// Spinners land in bands below 0.27, 0.3 or 0.33 of pitch length, scaled
						// down 10% per Bounce point. Speed sits in the lower half of the range 95%
						// of the time, and otherwise at 66–99%.
						switch (def.length) {
						case Object.Ball.LengthState.Full:
							v.Y = 0.27f * PitchDescription.PITCH_LENGTH - (float)r.NextDouble () * 0.1f * PitchDescription.PITCH_LENGTH;
							break;
						case Object.Ball.LengthState.Good:
							v.Y = 0.3f * PitchDescription.PITCH_LENGTH - (float)r.NextDouble () * 0.15f * PitchDescription.PITCH_LENGTH;
							break;
						case Object.Ball.LengthState.Short:
							v.Y = 0.33f * PitchDescription.PITCH_LENGTH - (float)r.NextDouble () * 0.15f * PitchDescription.PITCH_LENGTH;
							break;
						}
						v.Y *= (1 - 0.1f * Parent.PitchDescription.Bounce);
						v.Y += (Parent.Stumps [0].Position.Y + 24);
						float maxSpeedSpinner = description.MaxSpeed;
						float minSpeedSpinner = description.MinSpeed;
						float diffSpeedSpinner = maxSpeedSpinner - minSpeedSpinner;
						if (r.NextDouble () > 0.95f) {
							speed = minSpeedSpinner + ((float)r.NextDouble () * 0.33f + 0.66f) * diffSpeedSpinner;
						} else {
							speed = minSpeedSpinner + (float)r.NextDouble () * diffSpeedSpinner * 0.5f;
						}
						speed = Math.Max (speed, description.MinSpeed);
						break;
					}
					float temp = Math.Min (0.5f, Math.Abs (v.Y - (-PitchDescription.PITCH_LENGTH / 2 + 24)) / 100f);
					if (def.type != Object.Ball.BallType.Seam) {
						temp *= 0.5f;
					}
					// side is the Off-line X: −7 for a right-hander and +7 for a left-hander. Leg
					// is X 0, and Middle moves 2 from side toward 0.
					float side = -7;
					float sideP = 0;
					if (!isRightBatsman) {
						side = 7;
						sideP = 0;
					}
					float skill = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Skill / 100.0f;
					switch (def.line) {
					case Object.Ball.LineState.Leg:
						v.X = sideP;
						// In a Test, once BallAge reaches 60, a pace Normal ball from a bowler
						// with ReverseSwing of 50 or more shifts by 6 × skill × min(0.5, (age −
						// 60)/60)². The shift is subtracted for right-arm and added for left-arm.
						// Example: age 90 with Skill 80 gives 1.2.
						if (Parent.Mode == GameInstance.GameMode.Test && Parent.BallAge >= 60) {
							PlayerDescription.BowlerType bowlerType = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type;
							if (bowlerType.ToString ().ToLower ().IndexOf ("spin") == -1 && def.subType == PlayerDescription.BallType.Normal) {
								if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ReverseSwing >= 50f) {
									if (description.BowlingHand == PlayerDescription.HandType.Right) {
										v.X -= 6 * Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Skill / 100f * (float)Math.Pow (Math.Min (0.5f, (Parent.BallAge - 60) / 60f), 2f);
									} else {
										v.X += 6 * Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Skill / 100f * (float)Math.Pow (Math.Min (0.5f, (Parent.BallAge - 60) / 60f), 2f);
									}
								}
							}
						}
						break;
					case Object.Ball.LineState.Middle:
						v.X = side + (isRightBatsman ? 2 : -2);
						break;
					case Object.Ball.LineState.Off:
						v.X = side;
						if (Parent.Mode == GameInstance.GameMode.Test && Parent.BallAge >= 60) {
							PlayerDescription.BowlerType bowlerType = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type;
							if (bowlerType.ToString ().ToLower ().IndexOf ("spin") == -1 && def.subType == PlayerDescription.BallType.Normal) {
								if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ReverseSwing >= 50f) {
									if (description.BowlingHand == PlayerDescription.HandType.Right) {
										v.X -= 6 * Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Skill / 100f * (float)Math.Pow (Math.Min (0.5f, (Parent.BallAge - 60) / 60f), 2f);
									} else {
										v.X += 6 * Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Skill / 100f * (float)Math.Pow (Math.Min (0.5f, (Parent.BallAge - 60) / 60f), 2f);
									}
								}
							}
						}
						break;
					}
					if (GameInstance.VERBOSE) {
						GameInstance.NOPLn ("RATIO: " + temp.ToString ());
					}
					// Both rightArmed and rightArmBowler are true for a right-arm bowler, whatever the
					// bowling type.
					bool rightArmed = description.BowlingHand == PlayerDescription.HandType.Right;
					temp = 0;
					bool rightArmBowler = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Right;
					float batsmanDepth = Math.Abs (Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Position.Y - PitchDescription.PITCH_LENGTH / 2);
					float landingDepth = Math.Abs (v.Y - PitchDescription.PITCH_LENGTH / 2);
					// adjust grows with length (2 Full, 6 Good, 10 Short) and moves the aim across
					// by side, hand and arm; one right-side left-arm case takes half.
					float adjust = def.length == Object.Ball.LengthState.Full ? 2f : def.length == Object.Ball.LengthState.Good ? 6 : 10;
					if (isLeft && isRightBatsman && !rightArmBowler || (!isLeft && !isRightBatsman && rightArmBowler)) {
						v.X += adjust * (isRightBatsman ? -1 : 1) * 1f;
					} else if (!isLeft && isRightBatsman && rightArmBowler || ((isLeft && isRightBatsman && !rightArmBowler) || (isLeft && !isRightBatsman && rightArmBowler))) {
						v.X += adjust * (isRightBatsman ? 1 : -1) * 1f;
					} else if (!isLeft && isRightBatsman && !rightArmBowler) {
						v.X += adjust * (isRightBatsman ? 1 : -1) * 0.5f;
					}
					// pitf is true when the bowler's side matches the batter's hand: left with a
					// left-hander, or right with a right-hander.
					bool pitf = isLeft && !isRightBatsman || (!isLeft && isRightBatsman);
					// Spinners: wind X is subtracted, sign-flipped on a flipped ground, then a
					// wind term scaled by special/40 is applied. The turn shift uses speedFactor =
					// 1 − min(1, (speed − 70)/20): 1 at 70, 0.5 at 80, 0 from 90, above 1 below
					// 70. Example: 80, special 20, sign 1, pitf: 0.25 × 0.5 × 8 = 1.0.
					if (description.Type == PlayerDescription.BowlerType.OffSpin || description.Type == PlayerDescription.BowlerType.LegSpin) {
						float controller = 1f;
						if (Object.Pitch.Instance (Parent).Description.Wind != null) {
							v.X -= Object.Pitch.Instance (Parent).Description.Wind.X * (Parent.IsFlipped ? -1 : 1) * controller;
						}
						if (Object.Pitch.Instance (Parent).Description.Wind != null) {
							if (Parent.IsFlipped) {
								v.X += (Object.Pitch.Instance (Parent).Description.Wind.X) * special / 40;
							} else {
								v.X -= (Object.Pitch.Instance (Parent).Description.Wind.X) * special / 40;
							}
						}
						float seperator = 0;
						if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Right) {
							if (def.subType == PlayerDescription.BallType.LegSpin) {
								seperator = -1;
							} else if (def.subType == PlayerDescription.BallType.OffSpin) {
								seperator = 1;
							}
						} else {
							if (def.subType == PlayerDescription.BallType.LegSpin) {
								seperator = 1;
							} else if (def.subType == PlayerDescription.BallType.OffSpin) {
								seperator = -1;
							}
						}
						float speedDiff = 70;
						float speedInsert = 20;
						float speedFactor = 1f - Math.Min (1f, (speed - speedDiff) / speedInsert);
						v.X += speedFactor * speedFactor * seperator * special / 40 * (pitf ? 1 : -0.5f) * 8 * controller;
					}
					// randomBounce falls by 30 per unit of ball damage and scales the swing shifts
					// below.
					float randomBounce = 1f - Object.Ball.Instance (Parent).GetDamage (Parent.InningStatistics [Parent.InningNumber].Over.Count, Parent.Mode, Parent) * 30f;
					switch (def.subType) {
					case PlayerDescription.BallType.Normal:
						// In a Test after 50 overs, pace Normal balls shift: right-arm by −6 from
						// the right and −3 from the left, left-arm by +3 from the right and +6
						// from the left.
						if (Parent.Mode == GameInstance.GameMode.Test && Parent.InningStatistics [Parent.InningNumber].Over.Count > 50) {
							PlayerDescription.BowlerType bowlerType = Object.PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].Type;
							if (bowlerType.ToString ().ToLower ().IndexOf ("spin") == -1) {
								if (rightArmed && !isLeft) {
									v.X -= (6f);
								} else if (rightArmed && isLeft) {
									v.X -= (3f);
								} else if (!rightArmed && !isLeft) {
									v.X += (3f);
								} else if (!rightArmed && isLeft) {
									v.X += (6f);
								}
							}
						}
						break;
					case PlayerDescription.BallType.SeamOff:
						float seamOffPrior = 1 - Math.Min (0.25f, Math.Min (1, Parent.InningStatistics [Parent.InningNumber].Over.Count / 60f) * 0.1f);
						seamOffPrior *= Object.Pitch.Instance (Parent).Description.Seam;
						seamOffPrior = Math.Min (1f, seamOffPrior);
						break;
					case PlayerDescription.BallType.SeamLeg:
						float seamLegPrior = 1 - Math.Min (0.25f, Math.Min (1, Parent.InningStatistics [Parent.InningNumber].Over.Count / 60f) * 0.1f);
						seamLegPrior *= Object.Pitch.Instance (Parent).Description.Seam;
						seamLegPrior = Math.Min (1f, seamLegPrior);
						break;
					// SwingOff moves the aim only when pitf is false, by −6 + 6 × (Swing −
					// 0.8)/0.4 × randomBounce. SwingLeg moves it only when pitf is true, by −(6 +
					// the same term). Example: Swing 1.2 with randomBounce 1 gives 0 and −12.
					case PlayerDescription.BallType.SwingOff:
						float swingOffPrior = Math.Max (0.25f, (20 - Parent.InningStatistics [Parent.InningNumber].Over.Count) / 20f) / (Object.Pitch.Instance (Parent).Description.Temperature / 25f);
						swingOffPrior = (float)Math.Pow (swingOffPrior, 1 - (Parent.Cloud != null ? Parent.Cloud.CloudCover : 0));
						swingOffPrior *= Object.Pitch.Instance (Parent).Description.Swing;
						if (swingOffPrior > 1)
							swingOffPrior = 1f;
						if (GameInstance.VERBOSE) {
							GameInstance.NOPLn ("MAGNUS: " + swingOffPrior.ToString ());
						}
						float obm = 1;
						obm = (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Right ? 1 : 1);
						if (!pitf) {
							v.X += (-6 + obm * ((Object.Pitch.Instance (Parent).Description.Swing - 0.8f) / 0.4f) * 6 * randomBounce);
						}
						break;
					case PlayerDescription.BallType.SwingLeg:
						float swingLegPrior = Math.Max (0.25f, (20 - Parent.InningStatistics [Parent.InningNumber].Over.Count) / 20f) / (Object.Pitch.Instance (Parent).Description.Temperature / 25f);
						swingLegPrior = (float)Math.Pow (swingLegPrior, 1 - (Parent.Cloud != null ? Parent.Cloud.CloudCover : 0));
						swingLegPrior *= Object.Pitch.Instance (Parent).Description.Swing;
						if (swingLegPrior > 1)
							swingLegPrior = 1f;
						if (GameInstance.VERBOSE) {
							GameInstance.NOPLn ("MAGNUS: " + swingLegPrior.ToString ());
						}
						float obmLeg = 1;
						obmLeg = (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Right ? 1 : 1);
						if (pitf) {
							v.X -= (6 + obmLeg * ((Object.Pitch.Instance (Parent).Description.Swing - 0.8f) / 0.4f) * 6 * randomBounce);
						}
						break;
					case PlayerDescription.BallType.OffSpin:
						float mult = Parent.Mode != GameInstance.GameMode.Test ? 1 : Parent.Day / 2.5f;
						break;
					case PlayerDescription.BallType.LegSpin:
						float multLeg = Parent.Mode != GameInstance.GameMode.Test ? 1 : Parent.Day / 2.5f;
						break;
					}
					// DeliveryType records the chosen subtype; ChooseMovement reads it to bound
					// the movement amount.
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType = def.subType;
					// Without a set field, FindPosition names each fielder's place from its angle
					// around the pitch origin, 0–360°, and its distance as a fraction of the
					// boundary radius. Example: an offset of (0, −50) gives atan2 −90°, wrapped to
					// 270°.
					if (!fieldSet) {
						for (int i = 0; i < Parent.Fielders; i++) {
							float x = Parent.Fielder [i].Position.X - Object.Pitch.Instance (Parent).Position.X;
							float y = Parent.Fielder [i].Position.Y - Object.Pitch.Instance (Parent).Position.Y;
							float orient = (float)Math.Atan2 (y, x);
							while (orient < 0)
								orient += 3.1415926535897931f * 2f;
							orient = orient / (3.1415926535897931f * 2f) * 360;
							float mod = (float)Math.Sqrt (x * x + y * y);
							float r = mod / Object.Field.Instance (Parent).BoundaryRadius;
							bool wasSpinner = false;
							if (Parent.InningStatistics [Parent.InningNumber].prevBowler != null && Object.PlayerDescriptionManager.Instance.List.ContainsKey (Parent.InningStatistics [Parent.InningNumber].prevBowler)) {
								PlayerDescription.BowlerType prevBowlerType = Object.PlayerDescriptionManager.Instance.List [Parent.InningStatistics [Parent.InningNumber].prevBowler].Type;
								wasSpinner = prevBowlerType.ToString ().ToLower ().IndexOf ("spin") != -1;
							}
							Parent.Fielder [i].FieldPosition = Parent.InningStatistics [Parent.InningNumber].FindPosition (orient, r, Parent, wasSpinner);
						}
					}
					PlayerDescription description2 = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent);
					float minSpeed = GameStatePlayerRecords.GetMinSpeed (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent), Parent);
					float maxSpeed = GameStatePlayerRecords.GetMaxSpeed (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent), Parent);
					// Adjust maps the speed into the record minimum and maximum, and a result at
					// or below the minimum is lifted by up to 10% of the range.
					speed = Adjust (speed, minSpeed, maxSpeed);
					if (speed <= minSpeed) {
						speed = minSpeed + (float)r.NextDouble () * (maxSpeed - minSpeed) * 0.1f;
					}
					// The choice is published on the active description: speed, special, landing
					// position and elevation, with movement values reset to 10 before they are
					// filled below.
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualSpeed = speed;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam = 10;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing = 10;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam = 10f;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCut = 10f;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualSpecial = special;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualPosition = v;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualElevation = elevation;
					Parent.Bowler.LastApproach = def.approach;
					Object.Ball.Instance (Parent).Approach = def.approach;
					// Spinners: off and leg breaks set swing to ±special/40 ÷ pitch Spin (sign by
					// hand), with a cross-seam that fades as special grows; other spin balls take
					// a random cross-seam, and cut is 1 − crossSeam. Example: special 20 gives
					// swing 0.5 ÷ Spin and a cross-seam up to 0.125 × 0.25.
					if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.OffSpin || Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.LegSpin) {
						if (def.subType == PlayerDescription.BallType.OffSpin) {
							if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Right) {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing = special / 40f / Object.Pitch.Instance(Parent).Description.Spin;
							} else {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing = -special / 40f / Object.Pitch.Instance(Parent).Description.Spin;
							}
							Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam = (float)r.NextDouble () * 0.125f * (1f - special / 40f) * (1 - special / 40f);
						} else if (def.subType == PlayerDescription.BallType.LegSpin) {
							if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Right) {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing = -special / 40f / Object.Pitch.Instance(Parent).Description.Spin;
							} else {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing = special / 40f / Object.Pitch.Instance(Parent).Description.Spin;
							}
							Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam = (float)r.NextDouble () * 0.125f * (1f - special / 40f) * (1 - special / 40f);
						} else {
							Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam = (float)r.NextDouble ();
						}
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCut = 1 - Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam;
					} else {
						// Pace: seam balls set seam to ±special/20, and below the speed midpoint
						// cut equals its size. Swing balls set swing to ±special/20 ÷ pitch Swing,
						// and Normal takes a random cross-seam. A cross-seam still above 1 is
						// replaced by a small random value scaled by (special/20)².
						if (def.subType == PlayerDescription.BallType.SeamLeg) {
							if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Right) {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam = special / 20f;
							} else {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam = -special / 20f;
							}
							if (speed < minSpeed + (maxSpeed - minSpeed) * 0.5f) {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCut = Math.Abs (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam);
							}
						} else if (def.subType == PlayerDescription.BallType.SeamOff) {
							if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Right) {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam = -special / 20f;
							} else {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam = special / 20f;
							}
							if (speed < minSpeed + (maxSpeed - minSpeed) * 0.5f) {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCut = Math.Abs (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam);
							}
						} else if (def.subType == PlayerDescription.BallType.SwingLeg) {
							if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Right) {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing = special / 20f / Object.Pitch.Instance(Parent).Description.Swing;
							} else {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing = -special / 20f / Object.Pitch.Instance(Parent).Description.Swing;
							}
						} else if (def.subType == PlayerDescription.BallType.SwingOff) {
							if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingHand == PlayerDescription.HandType.Right) {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing = -special / 20f / Object.Pitch.Instance(Parent).Description.Swing;
							} else {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing = special / 20f / Object.Pitch.Instance(Parent).Description.Swing;
							}
						} else {
							Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam = (float)r.NextDouble ();
						}
						if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam > 1f) {
							Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam = (float)r.NextDouble () * 0.25f * special / 20f * special / 20f;
						}
					}
					PlayerDescription testD = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent);
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition = 0f;
					// The tests against 10 here rely on 10 still meaning "not set" (see 270-274
					// and 1779-1782). They must run before the clamp at 1892-1893, which turns a
					// pace bowler's unset 10 into 0 and a spinner's into 1. Math.Asin gives NaN
					// outside [-1, 1], so these branches need 0.6 × swing (spin) or 0.35 × swing
					// (pace) inside that range.
					// Example for spin: swing 0.5 gives asin(0.3) ≈ 0.305 rad.
					if (Math.Abs (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing) > 0f && Math.Abs (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing) < 10f) {
						if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.LegSpin || Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.OffSpin) {
							Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition = (float)Math.Asin (0.6f * Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing);
						} else {
							Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition = (float)Math.Asin (0.35f * Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing);
						}
					} else if (Math.Abs (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam) > 0f && Math.Abs (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam) < 10f) {
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition = (float)Math.Asin (0.1f * Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam);
					}
					// Cross-seam adds half a turn per unit, and the total is converted from
					// radians to degrees. Example: 0.305 + π × 0.1 ≈ 0.619 rad ≈ 35.5°.
					if (PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam > 0.0f && PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam < 10.0f) {
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition += (float)(Math.PI) * PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam;
					}
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition = (float)((Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition / Math.PI / 2.0f) * 360.0f);
					// In a Test, a pace Normal ball with BallAge over 50 loses cross-seam, cut and
					// seam angle with probability min(89, age)/90, which is 2/3 at age 60.
					if (testD.Type != PlayerDescription.BowlerType.LegSpin && testD.Type != PlayerDescription.BowlerType.OffSpin) {
						if (def.subType == PlayerDescription.BallType.Normal) {
							if (Parent.Mode == GameInstance.GameMode.Test && Parent.BallAge > 50) {
								if (r.NextDouble () < Math.Min (89, Parent.BallAge) / 90f) {
									Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam = 0f;
									Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCut = 0f;
									Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition = 0f;
								}
							}
						}
					}
					// A pace Normal ball's seam angle points at the shinier half: 270 when the
					// left shines more, and 0 otherwise.
					if (!isSpinner && def.subType == PlayerDescription.BallType.Normal) {
						float shineLeft = Object.Ball.Instance (Parent).CalculateShine (-1, Parent.InningStatistics [Parent.InningNumber].Over.Count, Parent.Mode);
						float shineRight = Object.Ball.Instance (Parent).CalculateShine (1, Parent.InningStatistics [Parent.InningNumber].Over.Count, Parent.Mode);
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition = shineLeft > shineRight ? 270 : 0;
						if (!rightArmed) {
							if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition > 0) {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition = 270;
							} else {
								Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition = 0;
							}
						}
					}
					// Example: Skill 80, BowlingControl 90, GetControl 0 and draws of 0.5 give
					// 0.06 − 0.02 + 0.0475 = 0.0875, which the CPU scaling turns into about 0.011.
					float bowlerSkill = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Skill / 100.0f;
					float nerf = 0.06f - bowlerSkill * 0.05f * (float)r.NextDouble () + 0.25f * (100f - Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingControl * 0.9f) / 100f + 0.25f * Math.Min (1f, Parent.GetControl () / 10f) * (float)r.NextDouble ();
					if (nerf > 0.25f) {
						nerf = 0.25f;
					}
					if (nerf < -0.25f) {
						nerf = -0.25f;
					}
					nerf *= 0.125f;
					// The CPU nerf is scaled by 0.125 before use, but the human path at 1981 uses
					// it unscaled. With nerf 0.25, CPU movement keeps 93.75–100% of its size,
					// while a human's keeps 50–100%.
					// A pace bowler's seam or swing left unset (10) becomes 0, none.
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam = isSpinner || Math.Abs (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam) < 10f ? Math.Min (1f, Math.Max (-1f, Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam * (1 - nerf * 2 + (float)r.NextDouble () * nerf * 2))) : 0f;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing = isSpinner || Math.Abs (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing) < 10f ? Math.Min (1f, Math.Max (-1f, Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing * (1 - nerf * 2 + (float)r.NextDouble () * nerf * 2))) : 0f;
					// Positive and negative movement build up as separate positive totals per
					// bowler. A spinner's totals shift the ball's AngleInc3 by a tenth each, and
					// AngleInc grows by any cut below 10.
					BowlerStatistics bowlerStatistics = Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name];
					if (isSpinner) {
						bowlerStatistics.spinOff += Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam > 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam : 0f;
						bowlerStatistics.spinLeg -= (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam < 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam : 0f);
						Object.Ball.Instance (Parent).AngleInc3 -= (bowlerStatistics.spinOff / 10f);
						Object.Ball.Instance (Parent).AngleInc3 += (bowlerStatistics.spinLeg / 10f);
					} else {
						bowlerStatistics.swingOff += Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing > 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing : 0f;
						bowlerStatistics.swingLeg -= (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing < 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing : 0f);
						bowlerStatistics.seamOff += (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam > 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam : 0f);
						bowlerStatistics.seamLeg -= (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam < 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam : 0f);
					}
					if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCut < 10f) {
						Object.Ball.Instance (Parent).AngleInc += Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCut;
					}
					Parent.NeedsUpdate = true;
					finalising = true;
				} else {
					// A CPU side whose current bowler has no statistics this innings is sent to
					// choose a bowler, with the new state added with false.
					GameState chooseBowler = new GameStateChooseBowler ();
					chooseBowler.Parent = Parent;
					Parent.AddState (chooseBowler, false);
				}
			} else {
				// Human sub-states: ChooseBall turns the seam and, through the tutorial callback,
				// goes to ChooseApproach; ChooseMovement leads to ChooseSpeed, ChooseSpeed to
				// ChooseApproach, and ChooseApproach to Done.
				GameStateChooseDelivery.ChooseDeliveryState loadedState = subState;
				switch (loadedState) {
				case GameStateChooseDelivery.ChooseDeliveryState.ChooseBall:
					SDL.powerStatus = 4;
					// A and D turn the seam by 1.25 × ms/32 × power degrees, three times faster on
					// touchscreens. Example: 16 ms at power 1 turns 0.625°.
					if (SDL.Key (OptionsManager.Instance.KeyA)) {
						prevSeamPosition = seamPosition;
						seamPosition += (1.25f * ms) / 32 * SDL.power * (SDL.UseTouchscreen ? 3 : 1);
					}
					if (SDL.Key (OptionsManager.Instance.KeyD)) {
						prevSeamPosition = seamPosition;
						seamPosition -= (1.25f * ms) / 32 * SDL.power * (SDL.UseTouchscreen ? 3 : 1);
					}
					// B2, on a fresh press only, polishes the ball vertex nearest (0, −1000, 0)
					// and reselects the model by format and over parity, as at reset.
					if (SDL.Key (OptionsManager.Instance.KeyB2) && !SDL.OldKey (OptionsManager.Instance.KeyB2)) {
						Vector3D _vector3D = new Vector3D (0, -1000, 0);
						int idx = Object.Ball.Instance (Parent).FindClosestVertex (_vector3D, Parent.InningStatistics [Parent.InningNumber].Over.Count, Parent.Mode);
						Object.Ball.Instance (Parent).Shine (idx, 1f, Parent.InningStatistics [Parent.InningNumber].Over.Count, Parent.Mode, Parent, 0.6f);
						if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Pro40 || Parent.Mode == GameInstance.GameMode.Pro45 || Parent.Mode == GameInstance.GameMode.Split) {
							this._model = ((Parent.InningStatistics [Parent.InningNumber].Over.Count % 2 == 0) ? Object.Ball.Instance (Parent)._Model : Object.Ball.Instance (Parent)._Model2);
						} else {
							this._model = Object.Ball.Instance (Parent)._Model;
						}
					}
					// Nothing more happens until next is set. Then input is cleared, next and wait
					// reset, and the tutorial handler decides when the callback runs.
					if (!next) {
						break;
					}
					SDL.Clear (false, 300);
					next = false;
					wait = 0;
					tutorialAux.HandleChooseTutorials (this, () => {
							SDL.Clear (false, 300);
							subState = GameStateChooseDelivery.ChooseDeliveryState.ChooseApproach;
							Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).SeamPosition = seamPosition;
							// seamDir is the sine of the seam angle. Swing peaks at |seamDir| 0.5
							// for spin or 0.35 for pace, seam at 0.75, cross-seam at 1. Swing and
							// seam take the opposite sign, and whichever is lower (signed) is
							// damped by the other's size. Example: 30° gives swing −0.7225 and
							// seam −0.5625, swing becomes −0.316, and cross-seam 0.0625.
							float seamDir = 0.01f + (handPosition + 0.85f) / 1.75f;
							seamDir = (float)Math.Sin (seamPosition / 360f * 3.1415926535897931 * 2f);
							if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.LegSpin || Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.OffSpin) {
								swing = (float)Math.Pow (1 - Math.Abs (0.5f - Math.Abs (seamDir)), 2) * -Math.Sign (seamDir);
							} else {
								swing = (float)Math.Pow (1 - Math.Abs (0.35f - Math.Abs (seamDir)), 2) * -Math.Sign (seamDir);
							}
							if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.LegSpin || Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.OffSpin) {
								// Spinners set seam to 10, which the clamp below always turns into
								// 1, because the nerf factor never drops under 0.5.
								seam = 10;
							} else {
								seam = (float)Math.Pow (1 - Math.Abs (0.75f - Math.Abs (seamDir)), 2) * -Math.Sign (seamDir);
								if (seam > swing) {
									swing *= 1 - Math.Abs (seam);
								} else {
									seam *= 1 - Math.Abs (swing);
								}
							}
							crossSeam = (float)Math.Pow (1 - Math.Abs (1 - Math.Abs (seamDir)), 4);
							if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.LegSpin || Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.OffSpin) {
								// A spinner with handPosition above 0.725 gets a quarter more
								// cross-seam per unit over it, capped at 1. Example: 0.925
								// multiplies it by 1.05.
								float unders = Math.Max (0, handPosition - 0.725f);
								crossSeam *= 1 + unders * 0.25f;
								if (crossSeam > 1f)
									crossSeam = 1f;
							}
							float bowlerSkill = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Skill / 100.0f;
							float nerf = 0.06f - bowlerSkill * 0.05f * (float)r.NextDouble () + 0.25f * (100f - Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).BowlingControl * 0.90f) / 100f + 0.25f * Math.Min (1f, Parent.GetControl () / 10f) * (float)r.NextDouble ();
							if (nerf > 0.25f) {
								nerf = 0.25f;
							}
							if (nerf < -0.25f) {
								nerf = -0.25f;
							}
							Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam = Math.Min (1f, Math.Max (-1f, seam * (1 - nerf * 2 + (float)r.NextDouble () * nerf * 2)));
							Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing = Math.Min (1f, Math.Max (-1f, swing * (1 - nerf * 2 + (float)r.NextDouble () * nerf * 2)));
							Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCrossSeam = crossSeam;
							Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualSpeed = speed;
							BowlerStatistics statistics = Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name];
							bool isSpinner = false;
							PlayerDescription.BowlerType type = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type;
							switch (type) {
							case PlayerDescription.BowlerType.OffSpin:
							case PlayerDescription.BowlerType.LegSpin:
								isSpinner = true;
								break;
							}
							// Pace totals build up as in the CPU path. When neither positive swing
							// nor positive seam reaches 0.01, reverse grows by 1 minus the mean
							// size of both, so a ball with almost no movement adds close to 1.
							if (!isSpinner) {
								statistics.swingOff += Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing > 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing : 0f;
								statistics.swingLeg -= (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing < 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing : 0f);
								statistics.seamOff += (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam > 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam : 0f);
								statistics.seamLeg -= (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam < 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam : 0f);
								if (Math.Abs (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing > 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing : 0f) < 0.01f) {
									if (Math.Abs (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam > 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam : 0f) < 0.01f) {
										statistics.reverse += 1f - Math.Min (1f, (Math.Abs (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam) + Math.Abs (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSwing)) / 2f);
									}
								}
							} else {
								// A spinner's seam adds to spinOff or spinLeg, and AngleInc3 moves
								// by a tenth of those totals.
								statistics.spinOff += Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam > 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam : 0f;
								statistics.spinLeg -= (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam < 0f ? Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualSeam : 0f);
								Object.Ball.Instance (Parent).AngleInc3 += (statistics.spinOff / 10f);
								Object.Ball.Instance (Parent).AngleInc3 -= (statistics.spinLeg / 10f);
							}
							if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCut < 10f) {
								Object.Ball.Instance (Parent).AngleInc += Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).actualCut;
							}
							dir = -1;
						});
					break;
				case GameStateChooseDelivery.ChooseDeliveryState.ChooseMovement:
					// ChooseMovement: held keys move special between 0 and the delivery type's
					// maximum; Normal, arm ball, top-spinner and flipper stay at 0.
					wait += ms;
					float minBounds = 0;
					float maxBounds = 0;
					if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType == PlayerDescription.BallType.Normal) {
						minBounds = 0;
						maxBounds = 0;
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType = PlayerDescription.BallType.Normal;
					} else if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType == PlayerDescription.BallType.SwingLeg) {
						minBounds = 0;
						maxBounds = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSwingLeg;
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType = PlayerDescription.BallType.SwingLeg;
					} else if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType == PlayerDescription.BallType.SwingOff) {
						minBounds = 0;
						maxBounds = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSwingOff;
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType = PlayerDescription.BallType.SwingOff;
					} else if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType == PlayerDescription.BallType.SeamLeg) {
						minBounds = 0;
						maxBounds = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSeamLeg;
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType = PlayerDescription.BallType.SeamLeg;
					} else if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType == PlayerDescription.BallType.SeamOff) {
						minBounds = 0;
						maxBounds = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSeamOff;
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType = PlayerDescription.BallType.SeamOff;
					} else if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType == PlayerDescription.BallType.LegSpin) {
						minBounds = 0;
						maxBounds = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSpinLeg;
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType = PlayerDescription.BallType.LegSpin;
					} else if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType == PlayerDescription.BallType.OffSpin) {
						minBounds = 0;
						maxBounds = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).MaxSpinOff;
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType = PlayerDescription.BallType.OffSpin;
					} else if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType == PlayerDescription.BallType.ArmBall) {
						minBounds = 0;
						maxBounds = 0;
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType = PlayerDescription.BallType.ArmBall;
					} else if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType == PlayerDescription.BallType.TopSpin) {
						minBounds = 0;
						maxBounds = 0;
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType = PlayerDescription.BallType.TopSpin;
					} else if (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType == PlayerDescription.BallType.Flipper) {
						minBounds = 0;
						maxBounds = 0;
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).DeliveryType = PlayerDescription.BallType.Flipper;
					}
					bool isCPUOrMgd = Object.TeamManager.Instance.IsCPUBowling (Parent) && (!Object.TeamManager.Instance.IsManagedBowling (Parent) || Parent.SimulateFromStart);
					// The step size is ms/factor × 0.75, where factor is ceil(4 + ms/1.5) for a
					// human side and ceil(ms/1.5) for an unmanaged or simulated CPU one. Example:
					// 16 ms for a human gives factor 15 and a step of 0.8.
					int factor = (int)Math.Ceiling ((isCPUOrMgd ? 0 : 4) + (ms / 1.5f));
					if (SDL.Key (OptionsManager.Instance.KeyD) || SDL.Key (OptionsManager.Instance.KeyW)) {
						special += ms / factor * 0.75f;
					} else if (SDL.Key (OptionsManager.Instance.KeyA) || SDL.Key (OptionsManager.Instance.KeyX)) {
						special -= ms / factor * 0.75f;
					}
					if (special < minBounds) {
						special = minBounds;
					}
					if (special > maxBounds) {
						special = maxBounds;
					}
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualSpecial = special;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualMaxSpecial = maxBounds;
					// After 50 ms in this state, B1 or a right swipe moves on. The loop then polls
					// SDL.Update until the key and swipe are released, blocking the frame
					// meanwhile.
					if (wait > 50f && (SDL.Key (OptionsManager.Instance.KeyB1) || SDL.SwipeRight)) {
						subState = GameStateChooseDelivery.ChooseDeliveryState.ChooseSpeed;
						wait = 0;
						while (SDL.Key (OptionsManager.Instance.KeyB1) || SDL.SwipeRight) {
							SDL.Update ();
						}
					}
					break;
				// ChooseSpeed works the same way between the bowler's record minimum and maximum;
				// on commit Adjust maps the speed into ActualSpeed.
				case GameStateChooseDelivery.ChooseDeliveryState.ChooseSpeed:
					wait += ms;
					float minSpeed = GameStatePlayerRecords.GetMinSpeed (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent), Parent);
					float maxSpeed = GameStatePlayerRecords.GetMaxSpeed (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent), Parent);
					bool isUnmanagedCPU = Object.TeamManager.Instance.IsCPUBowling (Parent) && !Object.TeamManager.Instance.IsManagedBowling (Parent);
					int speedFactor = (int)Math.Ceiling ((isUnmanagedCPU ? 0 : 4) + (ms / 1.5f));
					if (SDL.Key (OptionsManager.Instance.KeyD) || SDL.Key (OptionsManager.Instance.KeyW)) {
						speed += ms / speedFactor * 0.75f;
					} else if (SDL.Key (OptionsManager.Instance.KeyA) || SDL.Key (OptionsManager.Instance.KeyX)) {
						speed -= ms / speedFactor * 0.75f;
					}
					if (speed < minSpeed) {
						speed = minSpeed;
					}
					if (speed > maxSpeed) {
						speed = maxSpeed;
					}
					if (wait > 50f && (SDL.Key (OptionsManager.Instance.KeyB1) || SDL.SwipeRight)) {
						subState = GameStateChooseDelivery.ChooseDeliveryState.ChooseApproach;
						wait = 0;
						speed = Adjust (speed, minSpeed, maxSpeed);
						Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualSpeed = speed;
						while (SDL.Key (OptionsManager.Instance.KeyB1) || SDL.SwipeRight) {
							SDL.Update ();
						}
					}
					break;
				case GameStateChooseDelivery.ChooseDeliveryState.ChooseApproach:
					// A negative speedDir marks the first frame in this state, when speedDir and
					// ySpeed are set.
					if (speedDir < 0) {
						speedDir = 1;
						ySpeed = 0.5f;
					}
					wait += ms;
					// The landing box is 320 wide, centred, and 560 tall from 280 above the
					// middle. A drag that starts and ends inside it sets land: X is the pointer's
					// offset from centre ÷ 320 × PITCH_WIDTH, and Y is the pitch origin plus the
					// share of 560 × PITCH_LENGTH. Example: 80 right of centre gives 0.25 ×
					// PITCH_WIDTH.
					int boxLeft = OpenGL.INNER_WIDTH / 2 - 320 / 2;
					int boxRight = boxLeft + 320;
					int boxTop = OpenGL.INNER_HEIGHT / 2 - 280;
					int boxBottom = boxTop + 280 * 2;
					SDL.powerStatus = 5;
					if (SDL.Delta > 0 && SDL.DragX >= boxLeft && SDL.DragY >= boxTop && SDL.DragX <= boxRight && SDL.DragY <= boxBottom && SDL.MouseX >= boxLeft && SDL.MouseY >= boxTop && SDL.MouseX <= boxRight && SDL.MouseY <= boxBottom) {
						land = new Vector3D ();
						float aggregateLand = (SDL.MouseX - (boxLeft + boxRight) / 2) / (160f * 2f);
						aggregateLand *= PitchDescription.PITCH_WIDTH;
						float ySource = (SDL.MouseY - boxTop) / (280f * 2f);
						ySource *= PitchDescription.PITCH_LENGTH;
						float bowlingBackVertical = (SDL.DragX - (boxLeft + boxRight) / 2) / (160f * 2f);
						bowlingBackVertical *= PitchDescription.PITCH_WIDTH;
						land.X = aggregateLand;
						land.Y = Object.Pitch.Instance (Parent).Position.Y + ySource;
						float verticalDiff = 160f;
						float d = Math.Min (1f, Math.Abs (SDL.DeltaX) / verticalDiff);
						// The drag's start X sets the approach, pushed clear of the stumps: under
						// stumps + 3 it becomes at most 18 left of them, and otherwise at least 10
						// right.
						ax = bowlingBackVertical;
						bool checkYR = false;
						if (ax < Parent.Stumps [0].Position.X + 3) {
							ax = Math.Min (ax, Parent.Stumps [0].Position.X - 2 - 16);
							checkYR = true;
						} else if (ax > Parent.Stumps [0].Position.X - 3) {
							ax = Math.Max (ax, Parent.Stumps [0].Position.X + 10);
						}
						Vector3D v2 = land;
						v2.X += (ax - bowlingBackVertical);
						PlayerDescription player = Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent);
						if (player.Type != PlayerDescription.BowlerType.LegSpin && player.Type != PlayerDescription.BowlerType.OffSpin) {
							v2.Y += (player.Height / 32 * 14);
						}
						Parent.Bowler.LastApproach = ax;
						Object.Ball.Instance (Parent).Approach = (int)ax;
						subState = GameStateChooseDelivery.ChooseDeliveryState.Done;
					} else if (SDL.Delta > 0) {
						SDL.Clear (false, 300);
					}
					break;
				// Done commits the landing position, fielder position names, special and speed.
				// The seam angle is saved per bowler type in rotation as the next ball's start,
				// and this parent's cache entry is dropped.
				case GameStateChooseDelivery.ChooseDeliveryState.Done:
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualPosition = land;
					for (int i = 0; i < Parent.Fielders; i++) {
						float x = Parent.Fielder [i].Position.X - Object.Pitch.Instance (Parent).Position.X;
						float y = Parent.Fielder [i].Position.Y - Object.Pitch.Instance (Parent).Position.Y;
						float orient = (float)Math.Atan2 (y, x);
						while (orient < 0)
							orient += 3.1415926535897931f * 2f;
						orient = orient / (3.1415926535897931f * 2f) * 360;
						float mod = (float)Math.Sqrt (x * x + y * y);
						float r = mod / Object.Field.Instance (Parent).BoundaryRadius;
						bool wasSpinner = false;
						if (Parent.InningStatistics [Parent.InningNumber].prevBowler != null && Object.PlayerDescriptionManager.Instance.List.ContainsKey (Parent.InningStatistics [Parent.InningNumber].prevBowler)) {
							PlayerDescription.BowlerType prevBowlerType = Object.PlayerDescriptionManager.Instance.List [Parent.InningStatistics [Parent.InningNumber].prevBowler].Type;
							wasSpinner = prevBowlerType.ToString ().ToLower ().IndexOf ("spin") != -1;
						}
						Parent.Fielder [i].FieldPosition = Parent.InningStatistics [Parent.InningNumber].FindPosition (orient, r, Parent, wasSpinner);
					}
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualSpecial = special;
					Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).ActualSpeed = speed;
					Parent.NeedsUpdate = true;
					if (!rotation.ContainsKey (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type)) {
						rotation.Add (Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type, seamPosition);
					} else {
						rotation [Object.PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type] = seamPosition;
					}
					if (cache.ContainsKey (Parent)) {
						cache.Remove (Parent);
					}
					finalising = true;
					break;
				case GameStateChooseDelivery.ChooseDeliveryState.ChoosePosition:
					break;
				}
			}
		}
	}
}
