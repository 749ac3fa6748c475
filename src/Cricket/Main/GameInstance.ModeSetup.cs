/*
 * Sets up a match's mode-dependent rules (overs, fielders, powerplays, slog windows, field
 * restrictions and ball colour) and writes ball-by-ball commentary as CSV lines. ResetMode folds
 * several modes into a stored form: Pro40, Pro45 and Split become OneDay, and mode values 10 to 12
 * become Test with MaxDays set. GetMode reverses that using oldMaximumOvers, isSplit and MaxDays.
 * The powerplay methods append over windows to the same SlogOver and FieldRestrictions lists that
 * ResetMode builds. All methods index inningStatistics by inningNumber, so that slot must exist
 * before they run.
 */
using System;
using System.Collections.Generic;
using Cricket.Resources.Strings;
using Cricket.Main.GameObject;
using Android.Util;

namespace Cricket.Main
{
	/// <summary>
	/// Each instance of this class represents a single cricket match from start to finish. It maintains all of the relevant statistics and values.
	/// </summary>
	public partial class GameInstance
	{
		/// <summary>
		/// Builds a single line of CSV data that matches commentary text with statistics from the ball
		/// </summary>
		/// <param name="text">The commentary line of text</param>
		/// <param name="stat">The statistics garnered during the ball</param>
		/// <returns>The line, or null when the current inning number is not valid</returns>
		public string GenerateCSVCommentary(string text, BallStatistics stat)
		{
			// Returning early keeps an invalid inningNumber from being used as an index into
			// inningStatistics below.
			if (!this.IsInningValid (this.inningNumber))
				return null;
			//Match ID,Match Type,Inning,Over Count,Valid Balls,Ball Count,Batters,Bowler,Commentary,Runs,No Balls,Wides,Byes,Leg Byes,Speed,Day,Time
			string csvText = "ID,MATCH," + this.inningNumber + "," + this.inningStatistics [this.inningNumber].Over.Count + "," + this.inningStatistics [this.inningNumber].CurrentOver.ValidBalls + "," + this.inningStatistics [this.inningNumber].CurrentOver.Ball.Count + "," + this.inningStatistics [this.inningNumber].Batter1 + "," + this.inningStatistics [this.inningNumber].Batter2 + "," + this.inningStatistics [this.inningNumber].Bowler1 + ",\"" + text + "\",";
			// Hour, minute and second are each padded with '0' to two characters before being
			// joined with colons, giving a fixed-width clock field.
			string clockText = Strings.Pad (TimeManager.Instance.Hour (this), 2, '0') + ":" + Strings.Pad (TimeManager.Instance.Minute (this), 2, '0') + ":" + Strings.Pad (TimeManager.Instance.Second (this), 2, '0');
			if (stat != null) {
				int runs = 0, byes = 0, legByes = 0, noBalls = 0, wides = 0;
				// Each result sends stat.Runs to exactly one column and may add an extra. For
				// example, NoBall with 2 runs gives runs 2 and noBalls 1, and WideLegBye with 1
				// run gives wides 1 and legByes 1. FourNoBalls and FourWides add a fixed 5 and
				// ignore stat.Runs. A result not listed here leaves every column at zero.
				switch (stat.Result) {
				case BallStatistics.BallResult.Bye:
					byes += stat.Runs;
					break;
				case BallStatistics.BallResult.Default:
				case BallStatistics.BallResult.Dot:
					runs += stat.Runs;
					break;
				case BallStatistics.BallResult.FourNoBalls:
					noBalls += 5;
					break;
				case BallStatistics.BallResult.FourWides:
					wides += 5;
					break;
				case BallStatistics.BallResult.LegBye:
					legByes += stat.Runs;
					break;
				case BallStatistics.BallResult.NoBall:
					runs += stat.Runs;
					noBalls++;
					break;
				case BallStatistics.BallResult.NoBallBye:
					byes += stat.Runs;
					noBalls++;
					break;
				case BallStatistics.BallResult.NoBallLegBye:
					legByes += stat.Runs;
					noBalls++;
					break;
				case BallStatistics.BallResult.Wide:
					wides++;
					break;
				case BallStatistics.BallResult.WideBye:
					wides++;
					byes += stat.Runs;
					break;
				case BallStatistics.BallResult.WideLegBye:
					wides++;
					legByes += stat.Runs;
					break;
				case BallStatistics.BallResult.Wicket:
					runs += stat.Runs;
					break;
				}
				// Five run columns, then the active bowler's ActualSpeed. When stat is null, six
				// zeros are written instead, so every line has the same column count.
				csvText += runs + "," + noBalls + "," + wides + "," + byes + "," + legByes + "," + PlayerDescriptionManager.Instance.ActiveBowlerDescription(this).ActualSpeed + ",";
			} else
				csvText += "0,0,0,0,0,0,";
			// Day and clock close the line, matching the last two header columns.
			csvText += this.day + "," + clockText;
			return csvText;
		}

		/// <summary>
		/// Uses up one batting powerplay and opens a window from the current over count to
		/// ppDuration overs later. For example, with Over.Count 20 and ppDuration 5 the window is
		/// {20, 25}. It is added to the inning's Slog, to SlogOver with a third element 0 (the
		/// bowling version uses 1), to origSlogOver, and to both restriction lists with value 3.
		/// </summary>
		public void NextBattingPowerplay()
		{
			inningStatistics [inningNumber].BattingPowerplays--;
			inningStatistics [inningNumber].Slog.Add (new int[]{ this.inningStatistics [this.inningNumber].Over.Count, this.inningStatistics [this.inningNumber].Over.Count + ppDuration });
			SlogOver.Add (new int[]{ this.inningStatistics [this.inningNumber].Over.Count, this.inningStatistics [this.inningNumber].Over.Count + ppDuration, 0 });
			origSlogOver.Add (new int[]{ this.inningStatistics [this.inningNumber].Over.Count, this.inningStatistics [this.inningNumber].Over.Count + ppDuration });
			this.FieldRestrictions.Add (new int[]{ this.inningStatistics [this.inningNumber].Over.Count, this.inningStatistics [this.inningNumber].Over.Count + ppDuration, 3 });
			origFieldRestrictions.Add (new int[]{ this.inningStatistics [this.inningNumber].Over.Count, this.inningStatistics [this.inningNumber].Over.Count + ppDuration, 3 });
			// The info dialog is shown only when the CPU is bowling and that bowling is not
			// managed.
			if (TeamManager.Instance.IsCPUBowling (this) && !TeamManager.Instance.IsManagedBowling (this))
				new GameStateModalDialog ("INFO", this.BattingTeam + " has taken the batting powerplay.", false, true){ Parent = this }.Show (false, null);
		}
		/// <summary>
		/// Mirrors NextBattingPowerplay for the bowling side. It decrements BowlingPowerplays and
		/// tags the SlogOver entry with 1 instead of 0.
		/// </summary>
		public void NextBowlingPowerplay()
		{
			inningStatistics [inningNumber].BowlingPowerplays--;
			inningStatistics [inningNumber].Slog.Add (new int[]{ this.inningStatistics [this.inningNumber].Over.Count, this.inningStatistics [this.inningNumber].Over.Count + ppDuration });
			SlogOver.Add (new int[]{ this.inningStatistics [this.inningNumber].Over.Count, this.inningStatistics [this.inningNumber].Over.Count + ppDuration, 1 });
			origSlogOver.Add (new int[]{ this.inningStatistics [this.inningNumber].Over.Count, this.inningStatistics [this.inningNumber].Over.Count + ppDuration });
			this.FieldRestrictions.Add (new int[]{ this.inningStatistics [this.inningNumber].Over.Count, this.inningStatistics [this.inningNumber].Over.Count + ppDuration, 3 });
			origFieldRestrictions.Add (new int[]{ this.inningStatistics [this.inningNumber].Over.Count, this.inningStatistics [this.inningNumber].Over.Count + ppDuration, 3 });
			if (TeamManager.Instance.IsCPUBowling (this) && !TeamManager.Instance.IsManagedBowling (this))
				new GameStateModalDialog ("INFO", this.BowlingTeam + " has taken the bowling epowerplay.", false, true){ Parent = this }.Show (false, null);
		}
		/// <summary>
		/// Holds the over limit that ResetMode fixed for the mode. GetMode reads it to tell Pro40
		/// from Pro45 and Split once all three are stored as OneDay.
		/// </summary>
		public int OldMaximumOvers{
			get{return oldMaximumOvers;}
		}
		/// <summary>
		/// ResetMode sets this for mode values 10 to 12, and GetMode reads it to recover which of
		/// those variants is in play.
		/// </summary>
		public int MaxDays {
			get {
				return this.maxDays;
			}
			set {
				this.maxDays = value;
			}
		}

		/// <summary>
		/// Updates the mode variable and resets the related overs, powerplays, fielding restrictions and ball colour.
		/// The mode is already set up in the Options Manager: this is to ensure
		/// that the fields and other values are all properly set.
		/// </summary>
		public void ResetMode()
		{
			#region Inning & Mode Setup Code
			// Creates a four-slot innings array on first use. Only the current inning's slot is
			// filled below.
			if (this.inningStatistics == null)
				this.inningStatistics = new InningStatistics[4];
			this.isPracticing = PracticeMode.None;
			// inningNumber is clamped to 0 while the mode is set up so that it can be used as an
			// index. The saved value is put back at the end of the method.
			int savedInning = this.inningNumber;
			if (this.inningNumber < 0)
				this.inningNumber = 0;
			if (this.inningStatistics [this.inningNumber] == null)
				this.inningStatistics [this.inningNumber] = new InningStatistics (this);
			// An over limit of 40 or 45 overrides the stored mode. At 45, IsSplit chooses between
			// Split and Pro45. Any other limit leaves the mode unchanged.
			if (this.MaximumOvers == 40)
				this.mode = GameMode.Pro40;
			else
			if (this.MaximumOvers == 45) {
				if (this.IsSplit == false) {
					this.mode = GameMode.Pro45;
				} else {
					this.mode = GameMode.Split;
				}
			}
			// isSplit is cleared on every call. Only the Split case below sets it again, so
			// afterwards it is true only when this call resolved to Split.
			this.isSplit = false;
			// Every player description gets the mode before the switch runs. So they receive
			// Pro40, Pro45, Split or a raw value from 10 to 12, not the OneDay or Test the switch
			// later stores.
			foreach (String s in PlayerDescriptionManager.Instance.List.Keys) {
				PlayerDescriptionManager.Instance.List [s].Mode = this.mode;
				PlayerDescriptionManager.Instance.List [s].Instance = this;
			}
			// After the first inning, the match's existing slog windows are copied into the new
			// inning's Slog. The mode cases below rebuild these windows only when the inning is 0.
			if (this.inningNumber > 0) {
				for (int i = 0; i < this.SlogOver.Count; i++) {
					this.inningStatistics [this.inningNumber].Slog.Add (this.SlogOver [i]);
				}
			}
			#endregion
			#region Mode Code
			// Each restriction entry is {first over, last over, value}. The limited-overs cases
			// replace the over limits, windows and restrictions only at inning 0, so later innings
			// keep the first inning's setup. MaxFielders, powerplay counts, ppDuration and ball
			// colour are reset on every call.
			switch (mode) {
			case GameMode.T20:
				MaxFielders = 9;
				maxBattingPP = 0;
				maxBowlingPP = 0;
				ppDuration = 0;
				if (this.InningNumber == 0) {
					MaximumOvers = 20;
					oldMaximumOvers = MaximumOvers;
					AbandonOvers = 10;
					SlogOver = new List<int[]> ();
					SlogOver.Add (new int[]{ 0, 20 });
					this.inningStatistics [this.inningNumber].Slog.Add (new int[]{ 0, 20 });
					this.origSlogOver = new List<int[]> ();
					origSlogOver.Add (new int[]{ 0, 20 });
					this.maxLegField = 5;
					FieldRestrictions = new List<int[]> ();
					// T20 uses two restriction bands: overs 0 to 6 with value 2, then overs 6 to
					// 20 with value 5.
					FieldRestrictions.Add (new int[]{ 0, 6, 2 });
					FieldRestrictions.Add (new int[]{ 6, 20, 5 });
					origFieldRestrictions = new List<int[]> ();
					origFieldRestrictions.Add (new int[]{ 0, 6, 2 });
					origFieldRestrictions.Add (new int[]{ 6, 20, 5 });
				}
				OptionsManager.Instance.BallColour = BallStatistics.Colour.Pink;
				break;
			case GameMode.Slog:
				MaxFielders = 9;
				maxBattingPP = 0;
				maxBowlingPP = 0;
				ppDuration = 0;
				if (this.InningNumber == 0) {
					MaximumOvers = 5;
					oldMaximumOvers = MaximumOvers;
					AbandonOvers = 1;
					SlogOver = new List<int[]> ();
					SlogOver.Add (new int[]{ 0, 6 });
					this.inningStatistics [this.inningNumber].Slog.Add (new int[]{ 0, 6 });
					this.origSlogOver = new List<int[]> ();
					this.origSlogOver.Add (new int[]{ 0, 6 });
					FieldRestrictions = new List<int[]> ();
					FieldRestrictions.Add (new int[]{ 0, 6, 5 });
					this.maxLegField = 5;
					this.origFieldRestrictions = new List<int[]> ();
					this.origFieldRestrictions.Add (new int[]{ 0, 6, 5 });
				}
				OptionsManager.Instance.BallColour = BallStatistics.Colour.CherryRed;
				break;
			case GameMode.Beach:
				MaxFielders = 4;
				maxBattingPP = 0;
				maxBowlingPP = 0;
				ppDuration = 0;
				// The Beach and HongKongSixes cases allow only four fielders and have no
				// powerplays.
				if (this.inningStatistics == null) {
					this.inningStatistics = new InningStatistics[2];
					for (int i = 0; i < 2; i++)
						this.inningStatistics [i] = new InningStatistics (this);
				}
				if (this.inningNumber == 0) {
					MaximumOvers = 8;
					oldMaximumOvers = MaximumOvers;
					AbandonOvers = 1;
					SlogOver = new List<int[]> ();
					SlogOver.Add (new int[]{ 0, 9 });
					this.inningStatistics [this.inningNumber].Slog.Add (new int[]{ 0, 9 });
					this.origSlogOver = new List<int[]> ();
					this.origSlogOver.Add (new int[]{ 0, 9 });
					FieldRestrictions = new List<int[]> ();
					FieldRestrictions.Add (new int[]{ 0, 9, 2 });
					this.maxLegField = 5;
					this.origFieldRestrictions = new List<int[]> ();
					this.origFieldRestrictions.Add (new int[]{ 0, 9, 2 });
				}
				OptionsManager.Instance.BallColour = BallStatistics.Colour.CherryRed;
				break;
			case GameMode.HongKongSixes:
				MaxFielders = 4;
				maxBattingPP = 0;
				maxBowlingPP = 0;
				ppDuration = 0;
				if (this.inningStatistics == null) {
					this.inningStatistics = new InningStatistics[2];
					for (int i = 0; i < 2; i++)
						this.inningStatistics [i] = new InningStatistics (this);
				}
				if (this.inningNumber == 0) {
					MaximumOvers = 5;
					oldMaximumOvers = MaximumOvers;
					AbandonOvers = 1;
					SlogOver = new List<int[]> ();
					SlogOver.Add (new int[]{ 0, 9 });
					this.inningStatistics [this.inningNumber].Slog.Add (new int[]{ 0, 9 });
					this.origSlogOver = new List<int[]> ();
					this.origSlogOver.Add (new int[]{ 0, 9 });
					FieldRestrictions = new List<int[]> ();
					FieldRestrictions.Add (new int[]{ 0, 9, 6 });
					this.maxLegField = 5;
					this.origFieldRestrictions = new List<int[]> ();
					this.origFieldRestrictions.Add (new int[]{ 0, 9, 6 });
				}
				OptionsManager.Instance.BallColour = BallStatistics.Colour.CherryRed;
				break;
			case GameMode.OneDay:
				MaxFielders = 9;
				maxBattingPP = 0;
				maxBowlingPP = 0;
				ppDuration = 5;
				// ppDuration 5 is the window length that the powerplay methods use. maxBattingPP
				// and maxBowlingPP are still set to 0 here.
				if (this.inningNumber == 0) {
					MaximumOvers = 50;
					oldMaximumOvers = MaximumOvers;
					AbandonOvers = 25;
					SlogOver = new List<int[]> ();
					SlogOver.Add (new int[]{ 0, 10 });
					// This guard skips the Slog entry if the current inning's slot is null, while
					// the match-level lists are still rebuilt.
					if (inningStatistics [inningNumber] != null)
						inningStatistics [inningNumber].Slog.Add (new int[]{ 0, 10 });
					this.origSlogOver = new List<int[]> ();
					origSlogOver.Add (new int[]{ 0, 10 });
					// The FieldRestrictions list is replaced, as in the other limited-overs
					// cases.
					FieldRestrictions = new List<int[]> ();
					FieldRestrictions.Add (new int[]{ 0, 9, 2 });
					FieldRestrictions.Add (new int[]{ 10, 39, 4 });
					FieldRestrictions.Add (new int[]{ 40, 50, 5 });
					this.maxLegField = 5;
					origFieldRestrictions = new List<int[]> ();
					origFieldRestrictions.Add (new int[]{ 0, 9, 2 });
					origFieldRestrictions.Add (new int[]{ 10, 39, 4 });
					origFieldRestrictions.Add (new int[]{ 40, 50, 5 });
				}
				OptionsManager.Instance.BallColour = BallStatistics.Colour.Pink;
				break;
			case GameMode.Pro40:
				MaxFielders = 9;
				maxBattingPP = 0;
				maxBowlingPP = 0;
				ppDuration = 5;
				if (this.inningNumber == 0) {
					MaximumOvers = 40;
					oldMaximumOvers = MaximumOvers;
					AbandonOvers = 20;
					SlogOver = new List<int[]> ();
					SlogOver.Add (new int[]{ 0, 10 });
					if (inningStatistics [inningNumber] != null)
						inningStatistics [inningNumber].Slog.Add (new int[]{ 0, 10 });
					this.origSlogOver = new List<int[]> ();
					origSlogOver.Add (new int[]{ 0, 10 });
					FieldRestrictions = new List<int[]> ();
					FieldRestrictions.Add (new int[]{ 0, 9, 2 });
					this.maxLegField = 5;
					origFieldRestrictions = new List<int[]> ();
					origFieldRestrictions.Add (new int[]{ 0, 9, 2 });
				}
				OptionsManager.Instance.BallColour = BallStatistics.Colour.Pink;
				// Pro40 is stored as OneDay. GetMode recovers Pro40 because oldMaximumOvers is 40.
				mode = GameMode.OneDay;
				break;
			case GameMode.Split:
				MaxFielders = 9;
				maxBattingPP = 0;
				maxBowlingPP = 0;
				ppDuration = 5;
				if (this.inningNumber == 0) {
					MaximumOvers = 45;
					oldMaximumOvers = MaximumOvers;
					AbandonOvers = 20;
					SlogOver = new List<int[]> ();
					SlogOver.Add (new int[]{ 0, 10 });
					if (inningStatistics [inningNumber] != null)
						inningStatistics [inningNumber].Slog.Add (new int[]{ 0, 10 });
					this.origSlogOver = new List<int[]> ();
					origSlogOver.Add (new int[]{ 0, 10 });
					FieldRestrictions = new List<int[]> ();
					FieldRestrictions.Add (new int[]{ 0, 9, 2 });
					this.maxLegField = 5;
					origFieldRestrictions = new List<int[]> ();
					origFieldRestrictions.Add (new int[]{ 0, 9, 2 });
				}
				OptionsManager.Instance.BallColour = BallStatistics.Colour.Pink;
				mode = GameMode.OneDay;
				// Split and Pro45 both store 45 overs and OneDay, so this flag is the only thing
				// that lets GetMode tell them apart.
				this.isSplit = true;
				break;
			case GameMode.Pro45:
				MaxFielders = 9;
				maxBattingPP = 0;
				maxBowlingPP = 0;
				ppDuration = 5;
				if (this.inningNumber == 0) {
					MaximumOvers = 45;
					oldMaximumOvers = MaximumOvers;
					AbandonOvers = 20;
					SlogOver = new List<int[]> ();
					SlogOver.Add (new int[]{ 0, 10 });
					if (inningStatistics [inningNumber] != null)
						inningStatistics [inningNumber].Slog.Add (new int[]{ 0, 10 });
					this.origSlogOver = new List<int[]> ();
					origSlogOver.Add (new int[]{ 0, 10 });
					FieldRestrictions = new List<int[]> ();
					FieldRestrictions.Add (new int[]{ 0, 9, 2 });
					this.maxLegField = 5;
					origFieldRestrictions = new List<int[]> ();
					origFieldRestrictions.Add (new int[]{ 0, 9, 2 });
				}
				OptionsManager.Instance.BallColour = BallStatistics.Colour.Pink;
				mode = GameMode.OneDay;
				break;
			// Test has no slog windows or field restrictions and allows 9 fielders on the leg
			// side. Unlike the limited-overs cases, it resets the over limits on every inning.
			case GameMode.Test:
				MaxFielders = 9;
				MaximumOvers = 90;
				oldMaximumOvers = MaximumOvers;
				AbandonOvers = 1000;
				maxBattingPP = 0;
				maxBowlingPP = 0;
				ppDuration = 0;
				SlogOver = new List<int[]> ();
				this.origSlogOver = new List<int[]> ();
				FieldRestrictions = new List<int[]> ();
				this.origFieldRestrictions = new List<int[]> ();
				maxLegField = 9;
				// Start times above 1400 get a yellow ball, and earlier starts a white one.
				if (this.StartTime > 1400)
					OptionsManager.Instance.BallColour = BallStatistics.Colour.Yellow;
				else
					OptionsManager.Instance.BallColour = BallStatistics.Colour.White;
				break;
			}
			// Mode values 10 to 12 are multi-day variants set up like Test. MaxDays is the value
			// minus 8, so 10 gives 2 days and 12 gives 4 days. The stored mode then becomes Test.
			if ((int)mode > 9 && (int)mode < 13) {
				MaxFielders = 9;
				MaximumOvers = 90;
				oldMaximumOvers = MaximumOvers;
				AbandonOvers = 1000;
				maxBattingPP = 0;
				maxBowlingPP = 0;
				ppDuration = 0;
				SlogOver = new List<int[]> ();
				this.origSlogOver = new List<int[]> ();
				FieldRestrictions = new List<int[]> ();
				this.origFieldRestrictions = new List<int[]> ();
				maxLegField = 9;
				if (this.StartTime > 1400)
					OptionsManager.Instance.BallColour = BallStatistics.Colour.Yellow;
				else
					OptionsManager.Instance.BallColour = BallStatistics.Colour.White;
				MaxDays = (int)mode - 8;
				mode = GameMode.Test;
			}
			#endregion
			// The caller's inningNumber is restored, including a negative value that was clamped
			// above.
			this.inningNumber = savedInning;
		}
		/// <summary>
		/// Reverses the folding done by ResetMode. OneDay with 45 overs gives Split or Pro45
		/// depending on isSplit, and OneDay with 40 overs gives Pro40. Test with MaxDays 4, 3 or 2
		/// gives Tag12, Tag11 or Tag10. Any other combination returns the stored mode as it is.
		/// </summary>
		public GameMode GetMode()
		{
			if (this.mode == GameMode.OneDay) {
				if (this.oldMaximumOvers == 45)
					return this.isSplit ? GameMode.Split : GameMode.Pro45;
				else
				if (this.oldMaximumOvers == 40)
					return GameMode.Pro40;
			} else
			if (this.mode == GameMode.Test) {
				if (this.MaxDays == 4)
					return GameMode.Tag12;
				else
				if (this.MaxDays == 3)
					return GameMode.Tag11;
				else
				if (this.MaxDays == 2)
					return GameMode.Tag10;
			}
			return this.mode;}
		/// <summary>
		/// Stores the mode without applying any of its settings. Overs, restrictions and ball
		/// colour change only when ResetMode runs afterwards.
		/// </summary>
		public void SetMode(GameMode mode)
		{ this.mode = mode;}
	}
}
