/*
 * Runs the field-setting step before a delivery: it stores the fielder layout for the current
 * bowler and facing batsman, can animate fielders to their new spots, assigns bowling-side players
 * to fielder slots, and then hands over to the run-up. SetField calls UpdateAll and AnimatedField,
 * which set HasSetField and HasAnimatedField. While finalising, ProcessInput waits on these flags
 * before it replaces this state with GameStateRunUp. AnimatingField stops a second animation from
 * starting while one is running.
 */
using System;
using Cricket.Main.UI;
using Cricket.Utility.Maths;
using Cricket.Main.GameObject;
using System.Collections.Generic;
using System.Linq;
using Utility.Graphics;
using System.Collections.Concurrent;
using Utility.Input;

namespace Cricket.Main
{
	public partial class GameStateChooseDelivery:GameState
	{
		/// <summary>
		/// Saves each fielder's current position as FromPosition. It animates only when some
		/// fielder is more than 10 units from OriginalPosition; otherwise the field counts as
		/// animated at once.
		/// </summary>
		public void AnimatedField()
		{
			if (AnimatingField) {
				return;
			}
			bool shouldAnimate = false;
			for (int i = 0; i < Parent.Fielders; ++i) {
				Parent.Fielder [i].FromPosition = Parent.Fielder [i].Position.Copy ();
				if (Parent.Fielder [i].OriginalPosition.Sub (Parent.Fielder [i].Position).Length () > 10.0f) {
					shouldAnimate = true;
				}
			}
			if (!shouldAnimate) {
				HasAnimatedField = true;
				return;
			}
			AnimatingField = true;
			// Pushes a GameStateNewField and registers a modal that steps it with a fixed 10 ms
			// each time it runs until IsDone. Then it clears the flags, pops the state only if it
			// is still on top, and removes itself.
			GameState state = new GameStateNewField ();
					state.Parent = Parent;
					Parent.State.Push (state);
			// Declared before AddModal so the lambda can pass its own handle to RemoveModal.
			Action myModal = null;
			myModal=Game.AddModal (()=>{
				if(state.IsDone)
				{
					HasAnimatedField=true;
					AnimatingField=false;
					if(Parent.State.Peek()==state)
					{
						Parent.State.Pop();
					}
					Game.RemoveModal(myModal);
				}
				else
				{
					OpenGL.Init2D(true, -1, -1);
					state.ProcessInput (10.0f);
					state.ProcessVisual (10.0f, 1.0f);
					OpenGL.Update ();
					SDL.Update ();
					UICore.DoEvents ();
					OpenGL.Stop2D ();
				}
			},false);
		}

		public void UpdateAll()
		{
			// If the bowler has no statistics entry for this innings, nothing is recorded or
			// reset.
			if (!Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (Parent.Bowler.Name)) {
				return;
			}
			int batsman = Parent.InningStatistics [Parent.InningNumber].Facing;
			int opponents = (batsman + 1) % 2;
			Parent.ResetFielder (true);
			if (!Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field.ContainsKey (Parent.Batsman [batsman].Name)) {
				Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field.Add (Parent.Batsman [batsman].Name,new List<Vector3D>());
			}
			// Replaces any earlier stored layout for this batsman, so only the current positions
			// are kept.
			Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field[Parent.Batsman [batsman].Name] = new List<Vector3D>();
			// For a right-hander, positions are recorded between two FixField calls. The stored
			// layout is the one after the first call, and the second call runs after recording.
			if(PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).BattingHand==PlayerDescription.HandType.Right)
			{
				FixField();
			}
			for (int i = 0; i < Parent.Fielders; ++i) {
				Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Field[Parent.Batsman [batsman].Name].Add(Parent.Fielder [i].Position.Copy ());
			}
			if(PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).BattingHand==PlayerDescription.HandType.Right)
			{
				FixField();
			}
			Parent.LastHand = PlayerDescriptionManager.Instance.List [Parent.Batsman [Parent.InningStatistics [Parent.InningNumber].Facing].Name].BattingHand;
		}
		public void SetField(bool update=false)
		{
			if (AnimatingField) {
				return;
			}
			// Without autoSet the field is recorded at once; with it, the same work runs as a
			// callback passed to _SetField. QuickSim skips the animation in both cases.
			if (!autoSet) {
				HasSetField = true;
				if (Parent.QuickSim) {
					UpdateAll ();
				} else {
					UpdateAll ();
					AnimatedField ();
				}
			}else{
				if (Parent.QuickSim) {
					_SetField (() => {
							UpdateAll ();
					});
				} else {
					_SetField (() => {
							UpdateAll ();
							AnimatedField ();
					});
				}
			}
		}
		public void UpdatePositions()
		{
			_index = 0;
			// Sorts bowling-side players by Accuracy, highest first, using pairwise swaps.
			List<Int32> playerOrder = new List<int> ();
			for (int i = 0; i < TeamManager.Instance.TeamList [Parent.BowlingTeam].Players.Count; ++i) {
				playerOrder.Add (i);
			}
			for (int i = 0; i < playerOrder.Count; ++i) {
				for (int j = i + 1; j < playerOrder.Count; ++j) {
					string pi = TeamManager.Instance.TeamList [Parent.BowlingTeam].Players [playerOrder [i]];
					string pj = TeamManager.Instance.TeamList [Parent.BowlingTeam].Players [playerOrder [j]];
					if (PlayerDescriptionManager.Instance.List [pj].Accuracy > PlayerDescriptionManager.Instance.List [pi].Accuracy) {
						int tmp = playerOrder [i];
						playerOrder [i] = playerOrder [j];
						playerOrder [j] = tmp;
					}
				}
			}
			List<Int32> fielderOrder = new List<int> ();
			for (int i = 0; i < Parent.Fielders; ++i) {
				fielderOrder.Add (i);
			}
			for (int i = 0; i < fielderOrder.Count; ++i) {
				for (int j = i + 1; j < fielderOrder.Count; ++j) {
					// Distance from the origin scaled by the boundary ellipse. A fielder at X =
					// BoundaryRadiusW/2, Y = 0 gives 0.5, and 1.0 lies on the boundary. Slots are
					// sorted nearest first.
					float rad1 = (float)Math.Sqrt (Parent.Fielder [fielderOrder [i]].Position.X / Field.Instance (Parent).BoundaryRadiusW * Parent.Fielder [fielderOrder [i]].Position.X / Field.Instance (Parent).BoundaryRadiusW +
						Parent.Fielder [fielderOrder [i]].Position.Y / Field.Instance (Parent).BoundaryRadiusH * Parent.Fielder [fielderOrder [i]].Position.Y / Field.Instance (Parent).BoundaryRadiusH);
					float rad2 = (float)Math.Sqrt (Parent.Fielder [fielderOrder [j]].Position.X / Field.Instance (Parent).BoundaryRadiusW * Parent.Fielder [fielderOrder [j]].Position.X / Field.Instance (Parent).BoundaryRadiusW +
						Parent.Fielder [fielderOrder [j]].Position.Y / Field.Instance (Parent).BoundaryRadiusH * Parent.Fielder [fielderOrder [j]].Position.Y / Field.Instance (Parent).BoundaryRadiusH);
					if (rad2 < rad1) {
						int tmp = fielderOrder [i];
						fielderOrder [i] = fielderOrder [j];
						fielderOrder [j] = tmp;
					}
				}
			}
			// Gives the most accurate players the innermost slots, skips the bowler and
			// wicketkeeper, and stops once all Fielders slots are filled.
			for (int i = 0; i < TeamManager.Instance.TeamList [Parent.BowlingTeam].Players.Count; ++i) {
				string pi = TeamManager.Instance.TeamList [Parent.BowlingTeam].Players [playerOrder [i]];
				bool skip = false;
				if (pi.CompareTo (Parent.Bowler.Name) == 0 ||
					pi.CompareTo (Parent.Bowler.Name) == 0 ||
					pi.CompareTo (Parent.WicketKeeper.Name) == 0) {
					skip = true;
				}
				if (skip) {
					continue;
				}
				Parent.Fielder [fielderOrder [_index]].Name = pi;
				// Adds 0.001·(S/10)² to stamina S and caps it at 10. For example, S = 5 gives
				// 5.00025.
				Parent.Fielder [fielderOrder [_index]].Stamina = Math.Min (Parent.Fielder [fielderOrder [_index]].Stamina + 0.001f * (Parent.Fielder [fielderOrder [_index]].Stamina / 10f) * (Parent.Fielder [fielderOrder [_index]].Stamina / 10f), 10.0f);
				_index++;
				if (_index > Parent.Fielders - 1) {
					break;
				}
			}
			_index = 0;
		}

		public override void ProcessInput(float ms)
		{
			bool wasFinalising = finalising;
			bool simmable = Parent.Mode == GameInstance.GameMode.T20 || Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Test;
			// Quick simulation in T20, OneDay or Test modes skips this wait.
			if (finalising && (!Parent.QuickSim || !simmable))
			{
					if (HasSetField)
					{
						if (HasAnimatedField)
						{
							UpdatePositions();
							Parent.ResetFielder(false);
							GameState newState = new GameStateRunUp();
							newState.Parent = Parent;
							Parent.RemoveState();
							Parent.State.Push(newState);

						}
						else
						{
							// Starts the animation only when no other modal is active.
							if (Game.Modal.Count == 0)
							{
								UpdatePositions();
								AnimatedField();

							}
						}
						// Process is not called while field setup is pending.
						return;
					}
			}
			Process(ms, -1);
			// StateVersion rises only on the call where finalising first becomes true.
			if (finalising && !wasFinalising)
			{
				GameInstance.StateVersion++;
				this.Version = GameInstance.StateVersion;
			}
		}
	}
}
