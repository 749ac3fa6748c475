/*
 * Runs a timed break between innings, such as lunch or tea, during which players recover and
 * batsmen lose settledness. On its first input frame it records the match clock in minutes and
 * applies the recovery once. It then finishes either at once under QuickSim, jumping the clock
 * past the break, or once the match clock has moved timeOut minutes. ProcessVisual shows the
 * running clock and advances it each frame, which is what lets a normal break come to an end.
 */
using System;
using OpenTK;
using Cricket.Resources.Strings;
using Cricket.Main.UI;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject;
using Utility.Graphics;

namespace Cricket.Main
{
	[Serializable()]
    public class GameStateInningBreak : GameStateMenu
    {
		string title = "";
		/// <summary>
		/// Break length in minutes, compared against TimeManager.AsMinutes.
		/// </summary>
		int timeOut = 0;
		int startTime = 0;

		public bool faded = true;

		public GameStateInningBreak(string _title, int _timeOut)
        {
			enterAnimate = false;

			title = _title;
			timeOut = _timeOut;

			firstRun = true;
        }

		public override void ProcessInput (float ms)
		{
			if (firstRun)
			{
				firstRun = false;

				startTime = TimeManager.Instance.AsMinutes(this.Parent);

				// Each batting-team player gains timeOut / 60 stamina, capped at 10: a 20-minute
				// break adds about 0.33, so 9.8 becomes 10.
				for (int i = 0; i < TeamManager.Instance.TeamList[Parent.BattingTeam].Players.Count; i++)
				{
					PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BattingTeam].Players[i]].Stamina = Math.Min (10f, PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BattingTeam].Players[i]].Stamina + 1 * (timeOut / 60f));
				}

				// Only a batsman who already has figures in this innings is changed; the loss is
				// 0.25 * (1 + timeOut / 60), e.g. about 0.33 for 20 minutes, and Rash is reset to
				// 0.
				if (Parent.InningStatistics [Parent.InningNumber].Batsman.ContainsKey (Parent.Batsman [0].Name))
				{
					Parent.InningStatistics [Parent.InningNumber].Batsman [Parent.Batsman [0].Name].ReduceSettledness (0.25f * (1 + timeOut / 60f));

					PlayerDescriptionManager.Instance.List [Parent.Batsman [0].Name].Rash = 0;
				}

				if (Parent.InningStatistics [Parent.InningNumber].Batsman.ContainsKey (Parent.Batsman [1].Name))
				{
					Parent.InningStatistics [Parent.InningNumber].Batsman [Parent.Batsman [1].Name].ReduceSettledness (0.25f * (1 + timeOut / 60f));

					PlayerDescriptionManager.Instance.List [Parent.Batsman [1].Name].Rash = 0;
				}

				// The bowling team recovers at the same rate as the batting team above.
				for (int i = 0; i < TeamManager.Instance.TeamList[Parent.BowlingTeam].Players.Count; i++)
				{
					PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[i]].Stamina = Math.Min (10f, PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[i]].Stamina + 1 * (timeOut / 60f));
				}

			}

			if (this.Parent.QuickSim)
			{
				this.IsDone = true;

				// Skips the wait by adding timeOut * 60 to the clock in one step, e.g. 1200 for a
				// 20-minute break.
				TimeManager.Instance.Time (this.Parent, TimeManager.Instance.Time (this.Parent) + (timeOut * 60));
				return;
			}

			if (TimeManager.Instance.AsMinutes(this.Parent) - startTime >= timeOut)
				this.IsDone = true;
        }

		public override void ProcessVisual (float ms, float ms2)
		{
			// While a child state is open or an option is hovered, only the match simulation is
			// drawn and the clock is not advanced.
			if (Parent.Child.Count > 0 || Parent.Index != -1)
			{
				OpenGL.PushState(Parent.simulation);
				Parent.simulation.Render(ms);
				OpenGL.PopState();

				return;
			}

			if (this.Parent.QuickSim)
			{
				OpenGL.PushState(Parent.simulation);
				Parent.simulation.Render(ms);
				OpenGL.PopState();

				return;
			}

			BackgroundManager.Instance.Draw (this, true);

			// Builds an HH:MM:SS string, padding each part with zeros to two digits.
			string time = Cricket.Resources.Strings.Strings.Pad(TimeManager.Instance.Hour(this.Parent), 2, '0') + ":" + Cricket.Resources.Strings.Strings.Pad(TimeManager.Instance.Minute(this.Parent), 2, '0') + ":" + Cricket.Resources.Strings.Strings.Pad(TimeManager.Instance.Second(this.Parent), 2, '0');

			UICore.ShowMessage (time, Color.White, false, true, false);

			UIHeaderManager.Instance.ShowHeader (title, true, null, false, null, null, false, null, false);

			this.RenderCursor ();

			// Each drawn frame adds 10 to the clock. Compared with the timeOut * 60 jump under
			// QuickSim, a 20-minute break takes 120 such frames before ProcessInput marks it done.
			TimeManager.Instance.Time (this.Parent, TimeManager.Instance.Time (this.Parent) + 10f);

			this.ProcessFadeIn ();
		}
    }

}
