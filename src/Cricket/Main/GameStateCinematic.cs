/*
 * Shows a modal cinematic overlay for a game state and a subclass that plays a player celebration.
 * Show registers a modal callback that, each frame, draws the visuals, processes input and updates
 * SDL and OpenGL. It removes itself once IsDone is set, 60 seconds pass since start, or stage
 * reaches 6. ProcessVisual steps a stage machine: letterbox bars slide in (1), text slides in from
 * the left (2), it pauses (3), it slides out to the right (4), then the bars retract (5).
 * GameStateCelebrate uses the BeforeShow, BeforeInput, UpdateInput and GetText hooks to animate a
 * batsman or the bowler and to add the player's shortened name to the caption.
 */
using Cricket.Resources;
using Utility.Graphics;
using Utility.Input;
using System;
using System.Drawing;

namespace Cricket.Main
{
    using Utility = global::Utility;
    [Serializable]
    public class GameStateCinematic : GameState
    {
        /// <summary>
        /// Set at construction and again in the constructor, but not in Show, so the 15 and 60
        /// second limits count from when the object was created.
        /// </summary>
        public DateTime start = DateTime.Now;
        public bool AllowEarlyExit = true;

        public GameStateCinematic()
        {
            start = DateTime.Now;
            firstRun = true;
        }

        public Action callback;
        public string text = null;
        public UI.UIHeader header;

        public virtual void BeforeShow() { }

        public virtual void AfterShow() { }

        public void Show()
        {
            if (Parent.QuickSim) return;
            BeforeShow();
            firstRun = true;
            Utility.Input.SDL.Clear();

            // modal is declared before it is assigned so that the delegate can pass its own
            // reference to RemoveModal.
            Action modal = null; modal = Game.AddModal(delegate
            {
                Utility.Graphics.OpenGL.Init2D();
                // A fixed 2 ms step is passed every frame, whatever the real frame time, so stage
                // timings count frames rather than wall time.
                ProcessVisual(2f, 2f);
                ProcessInput(2f);
                Utility.Input.SDL.Update();
                Utility.Graphics.OpenGL.Update();
                Utility.Graphics.OpenGL.Stop2D();

                if (IsDone || DateTime.Now.Subtract(start).TotalMilliseconds >= 60000 || stage == 6)
                {
                    Game.RemoveModal(modal);
                    AfterShow();
                }
            }, true);
        }

        public virtual void BeforeInput() { }
        public virtual void UpdateInput(float ms) { }

        public DateTime lastDir = DateTime.Now;
        public int dir = 0;
        /// <summary>
        /// Each multiplier grows by 1.1 every frame it is used, so the steps compound: with ms of
        /// 2, time advances by 2.2, then 2.42, then about 2.66.
        /// </summary>
        public float accel1 = 1.1f, accel2 = 1.1f, accel4 = 1.1f;

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                BeforeInput();
                firstRun = false;
                Utility.Input.SDL.Clear();
            }
            UpdateInput(ms);
			// When early exit is allowed, a left click, either simulation flag, or 15 seconds
			// since start ends the cinematic.
			if (AllowEarlyExit && (Parent.QuickSim || Parent.SimulateFromStart || SDL.LeftButton || (DateTime.Now - start).TotalMilliseconds >= 15000))
			{
				Utility.Input.SDL.Clear();
				// With no modal active, the state pops itself and calls AfterShow here. Otherwise
				// only IsDone is set, and the modal callback removes itself and calls AfterShow.
				if (Game.Modal.Count == 0)
				{
					if (Parent.PeekIntoState == this) Parent.RemoveState();
					AfterShow();
				}
				IsDone = true;
			}
        }

        public int stage = 1;
        public float time1 = 0, time2 = 0, time3 = 0, time4 = 0;
        public int x = 0;

        public virtual int GetPause() { return 200; }
        public virtual string GetText() { return text; }

        public virtual void RenderHUD(float ms) { }

        public override void ProcessVisual(float ms, float ms2)
        {
            // While a simulation or child state is active, only the simulation is rendered and the
            // stages do not advance.
            if (Parent.Child.Count > 0 || Parent.Index != -1 || Parent.SimulateUntilNextFormat || Parent.SimulateUntilGame || Parent.SimulateFromStart || Parent.QuickSim)
            {
                OpenGL.PushState(Parent.simulation);
                Parent.simulation.Render(ms);
                OpenGL.PopState();
                return;
            }
            Parent.Display(ms);

            OpenGL.Init2D();
            if (stage == 1 || stage == 5)
            {
                time1 += ms * accel1;
                accel1 *= 1.1f; //Speedup over time
                if (time1 > 40)
                {
                    time1 = 40;
                    stage++;
                }
            }
            int h = 80;
            // Bar height runs from 0 to 80 as time1 goes from 0 to 40; for example, time1 of 20
            // gives 40. In stages 2 to 4, time1 stays at 40, so the bars stay full. In stage 5 the
            // same 0 to 40 run shrinks them.
            float h1 = stage < 5 ? time1 / 40 * h : (1 - time1 / 40) * h;
            OpenGL.SetColour(Color.Black);
            OpenGL.RenderPolygon(new float[,] { { 0, 0 }, { OpenGL.INNER_WIDTH, 0 }, { OpenGL.INNER_WIDTH, h1 }, { 0, h1 } });
            OpenGL.RenderPolygon(new float[,] { { 0, OpenGL.INNER_HEIGHT - h1 }, { OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT - h1 }, { OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT }, { 0, OpenGL.INNER_HEIGHT } });
            OpenGL.SetColour(Color.White);
            
            var s = GetText() != null ? UI.Theme.HeaderFont.Measure(GetText()) : UI.Theme.ZeroSize;
            if (stage == 2)
            {
                time2 += ms * accel2;
                accel2 *= 1.1f; //Speedup over time
                if (time2 > 50)
                {
                    time2 = 50;
                    stage++;
                }
                // Moves x from -s.Width at time2 = 0 to INNER_WIDTH/2 - s.Width/2 at time2 = 50,
                // which centres text of width s.Width.
                x = (int)(-s.Width + (OpenGL.INNER_WIDTH / 2 - s.Width / 2 + s.Width) * time2 / 50);
            }
            if (stage == 3)
            {
                time3 += ms;
                if (time3 > GetPause())
                {
                    time3 = GetPause();
                    stage++;
                }
            }
            if (stage == 4)
            {
                time4 += ms * accel4;
                accel4 *= 1.1f; //Speedup over time
                if (time4 > 40)
                {
                    time4 = 40;
                    stage++;
                    // time1 and accel1 are reset so stage 5 replays the bar animation in reverse,
                    // starting slower at 1.01.
                    time1 = 0;
                    accel1 = 1.01f;
                }
                // Starts at the centred position and, at time4 = 40, reaches INNER_WIDTH +
                // s.Width/2 + 10, beyond the right edge.
                x = (int)(OpenGL.INNER_WIDTH / 2 - s.Width / 2 + (OpenGL.INNER_WIDTH / 2 + s.Width + 10) * time4 / 40);
            }
            RenderHUD(ms);
            OpenGL.Stop2D();
        }
    }
    [Serializable]
    public class GameStateCelebrate : GameStateCinematic
    {
        /// <summary>
        /// Values 0 and 1 select Batsman[index]; any other value selects the bowler.
        /// </summary>
        public int index = -1;
        public GameStateCelebrate(int index, string text)
        {
            this.text = text;
            this.index = index;
            firstRun = true;
        }

        public override void BeforeShow()
        {
            GameInstance.celebrate = index;
        }

        public override void BeforeInput()
        {
            Parent.Bowler.Role = GameObject.Player.PlayerRole.Bowler;
            if (index < 2)
            {
                Parent.ResetBatsman();
                Parent.Batsman[index].IgnoreSwitch = true;
                Parent.Batsman[index].State = GameObject.Player.PlayerState.Waiting;
                Parent.Batsman[index].SubState = GameObject.Player.PlayerSubState.DirectionSouth;
                Parent.Batsman[index].Animation = Resources.Maths.Random.Rand.NextDouble() > 0.5 ? "celebrate" : Resources.Maths.Random.Rand.NextDouble() > 0.5 ? "celebrate2" : "celebrate3";
                Parent.Batsman[index].RepeatAnimation = false;
                Parent.Batsman[index].IgnoreSwitch = false;
                Parent.Bowler.ForceStop();
            }
            else
            {
                Parent.Bowler.IgnoreSwitch = true;
                Parent.Bowler.SubState = GameObject.Player.PlayerSubState.Celebrate;
                Parent.Bowler.State = Resources.Maths.Random.Rand.NextDouble() > 0.5 ? GameObject.Player.PlayerState.Run : Resources.Maths.Random.Rand.NextDouble() > 0.5 ? GameObject.Player.PlayerState.RunBattingPace : GameObject.Player.PlayerState.Waiting2; 
                Parent.Bowler.IgnoreSwitch = false;
            }
            Parent.WicketKeeper.ForceStop();
            // All fielders and the wicket keeper are stopped so that only the celebrating player
            // moves.
            for (int k = 0; k < Parent.Fielders; k++) Parent.Fielder[k].ForceStop();
        }

        public override void UpdateInput(float ms)
        {
            if (index < 2) Parent.Batsman[index].Update(ms, false);
            else Parent.Bowler.Update(ms, false);
            for (int k = 0; k < Parent.Fielders; k++)
                Parent.Fielder[k].Update(ms, false);
        }

        public override string GetText()
        {
            var n = index < 2 ? Parent.Batsman[index].Name : Parent.Bowler.Name;
            string name = n;
            // A multi-word name keeps only its first letter from the first word, so "Ann Lee Ray"
            // becomes "A Lee Ray"; a single-word name is unchanged.
            string[] names = name.Split(' ');
            if (names.Length > 1)
            {
                name = names[0][0] + "";
                for (int k = 1; k < names.Length; k++)
                    name += " " + names[k];
            }
            return text + " - " + name;
        }
    }
}
