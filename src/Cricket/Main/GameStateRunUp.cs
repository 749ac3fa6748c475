/*
 * Runs the bowler's run-up and release phase of a delivery, ending when it hands over to
 * GameStateDeliver. ProcessInput works through a fixed order of gates across frames: one-time
 * set-up on the first call, then per-delivery set-up, then a wait for a key outside practice, then
 * the swipe modal, then ConfirmBowler. ConfirmBowler sets the run-up target and starts the bowler,
 * fielders and non-striker moving. Each later frame is split into sub-steps that move the actors
 * and record replay frames until the bowler lands from his jump. On landing, Calculate turns
 * skill, stamina, economy, conditions and the pulsing aim-circle size shared with ProcessVisual
 * into the delivery's error vector and concentration, and the state switches. ProcessVisual draws
 * the aim target, the options and the prompts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject.Config;
using static Cricket.Main.GameObject.Player;
using Cricket.Main.UI;
using Cricket.Utility.Maths;
using OpenTK.Graphics.ES11;
using Resources.Models;
using Utility.Graphics;
using Utility.Input;
using Cricket.Resources.Maths;
using Cricket.Main.Auxiliary;
using Cricket.Main.GameObject;

namespace Cricket.Main
{
    /// <summary>
    /// Serializable so the state can be stored with the game; the fields marked NonSerialized
    /// (tutorialAux, bowlerSelected) are left out and come back as null and false after
    /// deserialization.
    /// </summary>
    [Serializable]
    public class GameStateRunUp : GameState
    {

        /// <summary>
        /// Point the bowler runs to, set by ConfirmBowler; its Y lies past tgtY by height, no-ball
        /// and fixed offsets, so the delivery stride is triggered before the bowler reaches it.
        /// </summary>
        private Vector3D target;

        private float speed;
        private float special;

        /// <summary>
        /// Becomes true once the bowler's jump has come back to the ground (Z velocity at or below
        /// zero and Z at most 0.01); until then the bowling animation frame is held and the release
        /// cannot happen.
        /// </summary>
        private bool landed;

        /// <summary>
        /// Swing, seam or spin range for the chosen delivery, picked in the one-time set-up;
        /// deliveries with no variable special get 0..0.
        /// </summary>
        private float minSpecial;
        private float maxSpecial;

        /// <summary>
        /// Run-up target Y before the extra stride offsets; the stride starts once the bowler is
        /// within 6 plus a no-ball allowance of it.
        /// </summary>
        private float tgtY;

        private bool bowling;
        private int dir;
        /// <summary>
        /// Direction of the aim-circle pulse in ProcessVisual: 0 grows cSize, 1 shrinks it.
        /// </summary>
        private float cDir;

        /// <summary>
        /// Passed unchanged to GameStateDeliver on both the simulated and the played path.
        /// </summary>
        public int locked;

        /// <summary>
        /// Set to 3 whenever the mouse moves and lowered by ms/30 each rendered frame; while above
        /// zero the cursor is drawn and the bottom options may show.
        /// </summary>
        private float wakeup;

        private float power = 1;

        /// <summary>
        /// Reset in the constructor; ConfirmBowler fires by itself once more than 500 ms have
        /// passed since then, even without input.
        /// </summary>
        DateTime start = DateTime.Now;

        private float minSpeed = -1;
        private float maxSpeed = -1;

        private float timer = 50;

        /// <summary>
        /// Scale of the aim circle, pulsed each frame by ProcessVisual; for a human bowler
        /// Calculate multiplies concentration by its value at the instant of release, and the drawn
        /// radius uses it too.
        /// </summary>
        private float cSize = 1f;

        /// <summary>
        /// Options built by CreateMenu, which only appends; ProcessInput rebuilds them when the
        /// list is empty, and hover and click handling look them up by their Index.
        /// </summary>
        private List<UI.MenuOption> _option = new List<UI.MenuOption>();

        MenuSlider slider = null;

        /// <summary>
        /// Bowler Y at which the delivery stride began; it stays -1 until then, and while it is
        /// negative the landing spot can still be steered.
        /// </summary>
        float jumpStart = -1;

        /// <summary>
        /// Aimed landing spot, moved by the keys or by a touch swipe during the run-up and drawn as
        /// the target in ProcessVisual.
        /// </summary>
        public Vector3D land1 = new Vector3D();

        /// <summary>
        /// True until the swipe modal has been handled once for this state; it is cleared before
        /// the modal is shown so the modal is not offered again.
        /// </summary>
        public bool swipeOut = true;

        /// <summary>
        /// Resets the tilt-sensor deltas, the speed and special values, the tutorial entry and the
        /// start time, and sets firstRun so ProcessInput does its per-delivery set-up. The ball's
        /// time and pre-state are reset only when a ball instance exists for Parent.
        /// </summary>
        public GameStateRunUp()
        {
            CricketHeroesAndroid.MainActivity.SensorDX = 0;
            CricketHeroesAndroid.MainActivity.SensorDZ = 0;

            speed = 0;
            special = 0;
            this.firstRun = true;
            
            // A single tutorial entry; the index list and the text list are paired by position.
            tutorialIndex = new List<int> {-1};
            tutorialText = new List<string> { "You can go back to the game menu at any point by swiping from the bottom to the top of the screen." };
            start = DateTime.Now;

            // Without a ball instance the constructor stops here, before touching the ball.
            if (Main.GameObject.Ball.Instance(Parent) == null) return;

            Main.GameObject.Ball.Instance(Parent).Time = 0;
            Main.GameObject.Ball.Instance(Parent).ClearPre();
        }

        /// <summary>
        /// Empties WaitTimes and the replay buffer of every tracked actor: the ball, both umpires,
        /// both batsmen, both sets of stumps, the keeper, the bowler and the first Parent.Fielders
        /// fielders. This is the same set UpdateReplays appends to, so the recordings restart
        /// together. Because the method is declared with new, a call made through a GameState
        /// reference reaches the base version, not this one.
        /// </summary>
        new public void ClearReplays()
        {
            Parent.WaitTimes = new List<float> { };
            Main.GameObject.Ball.Instance(Parent).Replay.Clear();
            Parent.Umpires[0].Replay.Clear();
            Parent.Umpires[1].Replay.Clear();
            Parent.Batsman[0].Replay.Clear();
            Parent.Batsman[1].Replay.Clear();
            Parent.Stumps[0].Replay.Clear();
            Parent.Stumps[1].Replay.Clear();
            Parent.WicketKeeper.Replay.Clear();
            Parent.Bowler.Replay.Clear();
            for (int i = 0; i < Parent.Fielders; i++)
            {
                Parent.Fielder[i].Replay.Clear();
            }
        }

        /// <summary>
        /// Works out the error vector and concentration for the ball being released; its only call
        /// here is at the landing, just before the switch to GameStateDeliver. It first decays the
        /// bowler's line, length, type, landing and special statistics. It then builds an error
        /// score from stamina, recent economy, wet ground, skill, control, balls into the over,
        /// ball age and the aim-circle size. It picks a length error from where the bowler is
        /// aiming, reshapes the score with speed, special, rashness, difficulty and traits, and
        /// writes the result to the bowler description's Circle, Parent.Circle and
        /// Parent.Concentration.
        /// </summary>
        public new void Calculate()
        {
            // Skill is floored at 0.4, so a skill rating of 30 counts as 40; the floor also keeps
            // the integer modulo divisor further down at 2 or more.
            float skill = Math.Max(0.4f, PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Skill / 100f);

            BowlerStatistics stats = Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name];
            // The keys are copied into a list first so the values can be rewritten without
            // enumerating the dictionary that is being written to; the same pattern repeats for
            // each statistics table below.
            List<Ball.LineState> lineKeys = new List<Ball.LineState>();
            foreach (Ball.LineState key in stats.StatLine.Keys) {
                lineKeys.Add (key);
            }
            foreach (Ball.LineState key in lineKeys)
            {
                // Decay factor 0.99 - 0.4 × (1 - skill): at skill 1 each weight keeps 99%, at the
                // 0.4 floor it keeps 0.99 - 0.24 = 75%.
                stats.StatLine[key] *= 0.99f - 0.4f * (1f - skill);
            }
            List<Ball.LengthState> lengthKeys = new List<Ball.LengthState>();
            foreach (Ball.LengthState key in stats.StatLength.Keys) {
                lengthKeys.Add (key);
            }
            foreach (Ball.LengthState key in lengthKeys)
            {
                stats.StatLength[key] *= 0.99f - 0.4f * (1f - skill);
            }
            List<PlayerDescription.BallType> ballTypeKeys = new List<PlayerDescription.BallType>();
            foreach (PlayerDescription.BallType key in stats.StatType.Keys) {
                ballTypeKeys.Add (key);
            }
            foreach (PlayerDescription.BallType key in ballTypeKeys)
            {
                stats.StatType[key] *= 0.99f - 0.4f * (1f - skill);
            }
            List<int> landKeys = new List<int>();
            foreach (int key in stats.StatLand.Keys) {
                landKeys.Add (key);
            }
            foreach (int key in landKeys)
            {
                stats.StatLand[key] *= 0.99f - 0.4f * (1f - skill);
            }
            ballTypeKeys = new List<PlayerDescription.BallType>();
            foreach (PlayerDescription.BallType key in stats.StatSpecial.Keys) {
                ballTypeKeys.Add (key);
            }
            foreach (PlayerDescription.BallType typeKey in ballTypeKeys)
            {
                List<int> keysA = new List<int>();
                foreach (int landKey in stats.StatSpecial[typeKey].Keys) {
                    keysA.Add (landKey);
                }
                foreach (int landKey in keysA)
                {
                    stats.StatSpecial[typeKey][landKey] *= 0.99f - 0.4f * (1f - skill);
                }
            }

            // Fast and MediumFast count as pace; every other bowler type takes the slower-bowler
            // numbers below.
            bool isFast = false;
            switch (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type)
            {
                case PlayerDescription.BowlerType.Fast:
                case PlayerDescription.BowlerType.MediumFast:
                    isFast = true;
                    break;
            }

            // Economy window: runs of the last over in this bowler's list plus the current over's
            // runs, over 6 plus the current over's valid balls. For example, 8 runs last over and
            // 4 runs from 3 balls now gives 12 / 9 × 6 = 8 runs per six balls. With no completed
            // over it stays 0.
            float runs = 0;
            int balls = 0;
            if (Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Over.Count > 0)
            {
                runs = Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Over[Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Over.Count - 1].Runs;
                runs += Parent.InningStatistics[Parent.InningNumber].CurrentOver.Runs;
                balls = 6 + Parent.InningStatistics[Parent.InningNumber].CurrentOver.ValidBalls;
            }


            float lastEco = balls > 0 ? runs / (float)balls : 0;
            lastEco *= 6.0f;
                
            // Stamina is read on a 0..10 scale and turned into 0..1 here.
            float stamina = Parent.Bowler.Stamina / 10f;
            int threshold = (isFast) ? 9 : 8;
            // Base error: up to 5 for the gap between stamina and 9 (pace) or 8 (others), scaled
            // by 1 - skill/4; plus economy above 4 runs an over, capped at 4, outside Test mode;
            // plus up to 2.5 for field water. Example: pace, stamina 6, skill 0.8, economy 8,
            // water 0.5 gives 3 × 0.8 + 4 + 1.25 = 7.65.
            float con = Math.Min(5, Math.Abs(threshold - Parent.Bowler.Stamina)) * ((1f - (skill * (0.25f)))) + ((Parent.Mode != GameInstance.GameMode.Test) ? Math.Max(0, Math.Min(lastEco - (4f), 4f)) : 0) + Math.Min(Field.Instance(Parent).AverageWater, 1f) * 2.5f;
                
            // Lower skill adds up to 10; at skill 0.8 this adds 2.
            con += (1f - skill) * 10;
            // Missing control adds up to 25; a control of 90 adds 10.
            con += Math.Min(25f, 100 - Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingControl);
                
            // Error grows through the over: with 3 valid balls bowled and skill 0.8 the factor is
            // 1 + 0.5 × 0.92 = 1.46.
            if (Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent) == false)
            con *= 1 + (((float)Parent.InningStatistics[Parent.InningNumber].CurrentOver.ValidBalls / 6f) * (1.0f - 0.1f * skill));
            else con *= 1 + (((float)Parent.InningStatistics[Parent.InningNumber].CurrentOver.ValidBalls / 6f) * (1.0f - 0.1f * skill));
            // In Test mode a ball older than 30 adds half again for each 30 past it, so an age of
            // 60 gives × 1.5.
            if (Parent.Mode == GameInstance.GameMode.Test)
                con *= 1f + ((float)Math.Max(0, Parent.BallAge - 30)) / 30f * 0.5f;

            // Capped at 10 before the aim-circle scaling.
            if (con > 10) con = 10;

            // cSize pulses between 0.125 and about 2 in ProcessVisual, so a capped 10 becomes
            // anything from 1.25 to about 20 depending on the circle size at release; CPU bowlers
            // skip this.
            if (Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent) == false)
                con *= cSize;
            
            float x = (float) (r.Next() % 360 / 360f * Math.PI * 2);
            float y = 0;
            float z = 0;

            if (Parent.QuickSim)
                z *= 0.25f + (1.0f - skill) * 0.25f + ((float)r.NextDouble()) * 0.25f;

            bool isRight = Main.GameObject.PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].BattingHand == PlayerDescription.HandType.Right;
            bool wide = (Main.GameObject.Ball.Instance(Parent).Approach) > Parent.Stumps[0].Position.X + 5;

            // Y threshold for a fuller aim: 30 (pace) or 45 (others) past the first stumps' Y plus
            // 24.
            float toss = (isFast ? 30 : 45) + Parent.Stumps[0].Position.Y + 24;

            // isShort is true when the aimed Y lies more than 40% of the pitch length past the
            // first stumps' Y plus 24; a short aim keeps the length error at zero in the else
            // branch.
            bool isShort = (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualPosition.Y > (Parent.Stumps[0].Position.Y + 24) + (Main.GameObject.PitchDescription.PITCH_LENGTH * 0.4f));
            bool isFull = false;
            // When the aim falls short of the toss threshold, the ball may be bowled too full.
            if (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualPosition.Y < toss)
            {
                // Slower bowlers count these fuller aims in FullBalls, capped at 3; each count
                // adds a third to the chance below.
                if (isFast == false)
                    Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).FullBalls = Math.Min (3,  Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).FullBalls + 1);

                // aug measures how far the aim lies from the threshold, in units of 22.5% (pace)
                // or 10% (others) of the pitch length. A negative value is turned into its size
                // plus 1, so an aim half a unit inside gives 1.5; a positive value is capped at 1.
                float aug = (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualPosition.Y - toss) / (float) (isFast ? 0.225f * Main.GameObject.PitchDescription.PITCH_LENGTH : 0.1f * Main.GameObject.PitchDescription.PITCH_LENGTH);

                if (aug < 0)
                {
                    aug = -aug + 1f;
                }
                else
                {
                    aug = Math.Min(1f, aug);
                }

                // Chance of a full ball: ((0.125 pace or 0.25 other) + (1 - stamina)) × error / 4
                // + FullBalls / 3. For example, 0.25 + 0.4 with an error of 8 already gives 1.3,
                // so the ball is certain to be full; FullBalls of 3 alone reaches 1.
                if (r.NextDouble() < ((isFast ? 0.125f : 0.25f) + (1f - stamina)) * con / 4f + ((Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).FullBalls) / 3f))
                {
                    isFull = true;
                    // Full-ball length error. A slower bowler with skill 0.8, aug 1.5 and stamina
                    // 0.6 gives -(30 - 8) × 1.75 = -38.5, then × 0.7 = -26.95, then / 8 ≈ -3.37. A
                    // CPU bowler's value is halved again.
                    y = isFast ? -10f * (1f + (aug * 0.125f)) * 0.125f : -(30f - ((10f) * (skill))) * (1f + (aug * 0.5f));
                    y = y * (1f - (stamina * 0.5f));
                    y = y / 8;
                    if (Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent))
                        y *= 0.5f;
                }
                else
                {
                    // Integer remainder of a divisor 5 × skill, truncated to 2..5 by the skill
                    // floor. At skill 0.8 the divisor is 4, so y falls between 0.2 and 0.5; y then
                    // grows by up to double as stamina drops.
                    y = ((5 - r.Next() % (int)(5f * (skill))) / 10f);
                    y *= 1f + (1f - (float)Parent.Bowler.Stamina / 10f);
                }
            }
            else
            {
                // Float remainder here: at skill 0.8 the value r.Next() % 4.0 lies in [0, 4), so y
                // is in (0.1, 0.5]; a short aim leaves y at 0.
                if (!isShort)
                y = ((5f - r.Next() % (5f * (skill))) / 10f);

                // FullBalls fades by a fifth on every ball aimed at or past the threshold.
                Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).FullBalls *= 0.8f;
            }

            // The error is capped by skill: 6 - 5 × skill, which is 2 at skill 0.8 and 4 at the
            // 0.4 floor.
            con = Math.Min(con, 6 - ((skill) * 5));
            // Then it grows again by up to 4 for special (ActualSpecial/20, capped at 1) and up to
            // 4 for speed against maximum speed, all scaled by 1 - skill/4, so bowling flat out
            // with full special adds 6 at skill 1.
            con += (Math.Min(1f, Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpecial / 20f) * 4f + (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpeed / Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSpeed) * 4f) * (1.0f - (skill * 0.25f));
            // Tiredness adds up to 4 more: stamina 0.6 adds 1.6.
            con += (1f - stamina) * 4;
        
            // With probability stamina × 0.5 the error is cut by a quarter, so fresh bowlers get
            // this relief more often.
            if (r.NextDouble() < stamina && r.NextDouble() < 0.5)
                con *= 0.75f;

            // cao is 0 when the aim is 16 or more below the pitch Y plus 22, rises linearly, and
            // reaches 1 at or beyond that point.
            float cao = 1f - Math.Max (0f, Math.Min (1f, ((Main.GameObject.Pitch.Instance(Parent).Position.Y + 22f) - Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualPosition.Y) / 16f));
            // An aim near that point raises the error by up to 25% for pace and up to double for
            // others (cao squared times the bowler-type weight).
            con *= 1f + (cao * cao * (isFast ? 0.25f : 1f));

            float wideness = Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Runs > 0 ? (float)Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Wides / (float)(Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Runs) : 0;

            // Against a human batter the difficulty level scales the error: level 0 keeps it
            // (factor 1), level 2 gives 0.75, level 4 gives 0.5; career games use careerDifficulty
            // instead of the options level.
            if (Main.GameObject.TeamManager.Instance.IsCPUBatting(Parent) == false)
            {
                float dif2 = (4f - (int)(Parent.IsCareer ? Parent.careerDifficulty : (int)OptionsManager.Instance.Level));
                con *= 0.5f + ((0.5f * dif2) / 4f);
            }

            // In a quick simulation with an end set, outside management sims, the error is
            // compressed by the power 0.925, so 8 becomes about 6.84.
            if (!Parent.ManagementSim && Parent.QuickSim && Parent.QuickSimEnd != -1) {
                con = (float)Math.Pow((double)con, 0.9250000119209290f);
            }

            float accuracy = con;

            // The bowler's script is prepared before its calc_accuracy trait is applied, and the
            // previous bowler's script too when one is recorded for the innings.
            PlayerDescription bow = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent);

            bow.PrepareScript();

            if (Parent.InningStatistics[Parent.InningNumber].prevBowler != null)
            {
                Main.GameObject.PlayerDescription.PrepareOthers(new string[] { Parent.InningStatistics[Parent.InningNumber].prevBowler });
            }
            
            // Traits may transform the accuracy value; whatever they return becomes the error from
            // here on.
            accuracy = bow.ApplyTrait(accuracy, "calc_accuracy");

            con = accuracy;

            // Missing control adds a tenth of it as a float: a control of 90 adds 1.
            con += (100f - PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingControl) / 10;

            // Quick simulations keep an eighth of the error.
            if (Parent.QuickSim) {
                con *= 0.125f;
            }

            Vector3D v = new Vector3D();
            v.X += z * Math.Min(10, con) * (1f + Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash * 0.125f * (1f + Parent.wet));
            // Vertical error: y × min(10, error) × the rash factor 1 + Rash × 0.125 × (1 + wet),
            // less FullBalls squared on a full ball. Example: y -3.37, error 6, Rash 1 and dry
            // gives -3.37 × 6 × 1.125 ≈ -22.7, and with FullBalls 2 the result is -26.7.
            v.Y += y * Math.Min(10, con) * (1f + Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash * 0.125f * (1f + Parent.wet)) - ((isFull) ? (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).FullBalls) * (isFull ? Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).FullBalls : 0) : 0);
            // Z takes an eighth of the vertical term with the opposite sign, so the ball of the
            // example above gets about +2.84.
            v.Z -= y * Math.Min(10, con) * (1f + Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash * 0.125f * (1f + Parent.wet)) * 0.125f;

            if (Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent))
            {
                // Tired CPU bowlers stray sideways. With stamina 7, fatigue is 3, and the pull is at
                // most 3 toward the batter's leg side (by hand), offset by up to 2 back.
                float fatigue = (10f - Parent.Bowler.Stamina);

                // Skipped at full stamina (fatigue 0) and when stamina is 10 or more, which also
                // keeps the modulo divisor above zero.
                if (fatigue < 10 && fatigue > 0)
                {
                    if (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).BattingHand == PlayerDescription.HandType.Right)
                        v.X += (float)((-Math.Min(3, r.Next() % fatigue)) + (r.Next() % Math.Min (3, Math.Max (0, Parent.Bowler.Stamina))));
                    else
                        v.X += (float)((Math.Min(3, r.Next() % fatigue)) - (r.Next() % Math.Min (3, Math.Max (0, Parent.Bowler.Stamina))));
                }
            }

            if (GameInstance.VERBOSE) GameInstance.NOPLn(" AFTER: " + v);

            // Quick simulations shrink the sideways error by a factor from 0.25 + (1 - skill)/4 up
            // to a quarter more; at skill 0.8 that is 0.3 to 0.55.
            if (Parent.QuickSim)
                v.X *= 0.25f + (1.0f - skill) * 0.25f + ((float)r.NextDouble()) * 0.25f;

            // circleness is 1 for no error and falls to 0 when the error vector's length reaches
            // 4; a length of 2 scores 0.5.
            float circleness = 1f - Math.Min(1f, (float)Math.Sqrt((double)((v.X * v.X) + (v.Y * v.Y) + (v.Z * v.Z))) / 4);

            // Summed into the bowler's control statistic for the innings, one addition per ball.
            Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].control += (float)circleness;

            // The same vector is stored on the bowler description and on the game, and the final
            // error becomes the concentration GameStateDeliver reads.
            Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Circle = v;
            Parent.Circle = v;
            Parent.Concentration = con;
        }
    
        /// <summary>
        /// Concentration estimate for drawing the aim circle, called on every rendered frame by
        /// ProcessVisual for a human bowler on keyboard. It repeats the base error of Calculate,
        /// but does not floor skill, does not decay statistics, uses no randomness and no cSize,
        /// and caps at 15 before applying the rash factor.
        /// </summary>
        public float CalculateConcentration()
        {
            float skill = Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Skill / 100f;

            bool isFast = false;
            switch (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type)
            {
                case PlayerDescription.BowlerType.Fast:
                case PlayerDescription.BowlerType.MediumFast:
                    isFast = true;
                    break;
            }

            float runs = 0;
            int balls = 0;
            if (Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Over.Count > 0)
            {
                runs = Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Over[Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Over.Count - 1].Runs;
                runs += Parent.InningStatistics[Parent.InningNumber].CurrentOver.Runs;
                balls = 6 + Parent.InningStatistics[Parent.InningNumber].CurrentOver.ValidBalls;
            }

            float lastEco = balls > 0 ? runs / (float)balls : 0;
            lastEco *= 6.0f;

            float stamina = Parent.Bowler.Stamina / 10f;
            int threshold = (isFast) ? 9 : 8;
            float con = Math.Min(5, Math.Abs(threshold - Parent.Bowler.Stamina)) * ((1f - (skill * (0.25f)))) + ((Parent.Mode != GameInstance.GameMode.Test) ? Math.Max(0, Math.Min(lastEco - (4f), 4f)) : 0) + Math.Min(Field.Instance(Parent).AverageWater, 1f) * 2.5f;

            con += (1f - skill) * 10;
            // Control term here is at most 10: min(50, 100 - control) / 5, so a control of 90 adds
            // 2.
            con += Math.Min(50f, 100 - Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingControl) / 5f;

            if (Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent) == false)
                con *= 1 + (((float)Parent.InningStatistics[Parent.InningNumber].CurrentOver.ValidBalls / 6f) * (1.0f - 0.1f * skill));
            else con *= 1 + (((float)Parent.InningStatistics[Parent.InningNumber].CurrentOver.ValidBalls / 6f) * (1.0f - 0.1f * skill));
            if (Parent.Mode == GameInstance.GameMode.Test)
                con *= 1f + ((float)Math.Max(0, Parent.BallAge - 30)) / 30f * 0.5f;

            // Capped at 15 here, against 10 in Calculate.
            if (con > 15) con = 15;

            // Rash factor: Rash 1 on a dry field raises the value by an eighth.
            con = con * (1f + Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash * 0.125f * (1f + Parent.wet));

            return con;
        }

        /// <summary>
        /// Appends options to _option and never clears it. Career games get two bottom-centre
        /// buttons. Practice games get a right-hand column for hand and bowling type and a
        /// left-hand column for length and line. Any other game adds nothing. Each option carries
        /// the Index that ProcessInput's click switch acts on, and its boolean is true where the
        /// option matches the current setting.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {

            // Index 5 toggles between simulating and playing the innings and index 0 opens the
            // game menu; the loop below places both.
            if (Parent.IsCareer) {
                _option.Add (new MenuOptionImageOver (OpenGL.Width / 2 - 15, 0, OpenGL.Width / 2 + 15, 30, 5, true, "gui", "gui", Parent.QuickSim ? "action" : "simulate", Parent.QuickSim ? "Play game" : "Simulate inning"));
                _option.Add (new MenuOptionImageOver (OpenGL.Width / 2 - 15, 5, OpenGL.Width / 2 + 15, 35, 0, true, "gui", "gui", "menu", "Go to menu"));
                int w = 65;
                int x = (OpenGL.Width / 2 - w / 2);
                // The last two options are laid side by side on the bottom row: x starts at
                // width/2 - 32 (65/2 truncated), each button is 30 wide with a 35 step, and the
                // bottom edge is height - 1.
                for (int i = _option.Count - 2; i < _option.Count; i++) {
                    int h = _option [i].Y2 - _option [i].Y1;
                    _option [i].Y1 = OpenGL.Height - 1 - h;
                    _option [i].X1 = x;
                    _option [i].Y2 = _option [i].Y1 + h;
                    _option [i].X2 = x + 30;
                    x += 35;
                }
            } else {
                // Right column: indices 10 to 16, each 25 high on a 30 step; the seven buttons
                // span 205 and are centred vertically.
                if (Parent.IsPracticing != GameInstance.PracticeMode.None) {
                    int howMuch = 30 * 7 - 5;
                    int top = OpenGL.Height / 2 - howMuch / 2;

                    // Right-handed batter
                    _option.Add (new MenuOptionImageOver (OpenGL.Width - 30, top, OpenGL.Width - 5, top + 25, 10, PlayerDescriptionManager.Instance.List [Parent.Batsman [Parent.InningStatistics [0].Facing].Name].BattingHand == PlayerDescription.HandType.Right, "gui", "gui", "batter_right", "Right-handed batsman"));

                    top += 30;

                    // Left-handed batter
                    _option.Add (new MenuOptionImageOver (OpenGL.Width - 30, top, OpenGL.Width - 5, top + 25, 11, PlayerDescriptionManager.Instance.List [Parent.Batsman [Parent.InningStatistics [0].Facing].Name].BattingHand == PlayerDescription.HandType.Left, "gui", "gui", "batter_left", "Left-handed batsman"));

                    top += 30;

                    // Right-handed bowler
                    _option.Add (new MenuOptionImageOver (OpenGL.Width - 30, top, OpenGL.Width - 5, top + 25, 12, PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].BowlingHand == PlayerDescription.HandType.Right, "gui", "gui", "bowler_right", "Right-handed bowler"));

                    top += 30;

                    // Left-handed bowler
                    _option.Add (new MenuOptionImageOver (OpenGL.Width - 30, top, OpenGL.Width - 5, top + 25, 13, PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].BowlingHand == PlayerDescription.HandType.Left, "gui", "gui", "bowler_left", "Left-handed bowler"));

                    top += 30;

                    // Fast
                    _option.Add (new MenuOptionImageOver (OpenGL.Width - 30, top, OpenGL.Width - 5, top + 25, 14, PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].Type != PlayerDescription.BowlerType.OffSpin && PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].Type != PlayerDescription.BowlerType.LegSpin, "gui", "gui", "delivery_fast", "Fast"));

                    top += 30;

                    // Off-Spin
                    _option.Add (new MenuOptionImageOver (OpenGL.Width - 30, top, OpenGL.Width - 5, top + 25, 15, PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].Type == PlayerDescription.BowlerType.OffSpin, "gui", "gui", "delivery_spin_off", "Off-spin"));

                    top += 30;

                    // Leg-Spin
                    _option.Add (new MenuOptionImageOver (OpenGL.Width - 30, top, OpenGL.Width - 5, top + 25, 16, PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].Type == PlayerDescription.BowlerType.LegSpin, "gui", "gui", "delivery_spin_leg", "Leg-spin"));

                    // Length
                    howMuch = 30 * 6 - 5;
                    top = OpenGL.Height / 2 - howMuch / 2;

                    // A bowler is pace here when his type is neither spin; for spinners every
                    // length option is marked on, whatever the chosen length.
                    bool nomSpin = PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].Type != PlayerDescription.BowlerType.OffSpin && PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].Type != PlayerDescription.BowlerType.LegSpin;

                    // Left column runs Short, Good, Full and Any length (indices 17, 18, 19, 24),
                    // then Off, Middle, Leg and Any line (20 to 23), on the same 30 step from a
                    // top of height/2 - 87.
                    _option.Add (new MenuOptionImageOver (5, top, 35, top + 25, 17, nomSpin == false || Parent.length == Main.GameObject.Ball.LengthState.Short, "gui", "gui", "short", "Short"));
                    top += 30;
                    _option.Add (new MenuOptionImageOver (5, top, 35, top + 25, 18, nomSpin == false || Parent.length == Main.GameObject.Ball.LengthState.Good, "gui", "gui", "good", "Good"));
                    top += 30;
                    _option.Add (new MenuOptionImageOver (5, top, 35, top + 25, 19, nomSpin == false || Parent.length == Main.GameObject.Ball.LengthState.Full, "gui", "gui", "full", "Full"));
                    top += 30;
                    _option.Add (new MenuOptionImageOver (5, top, 35, top + 25, 24, nomSpin == false || Parent.length == Main.GameObject.Ball.LengthState.Any, "gui", "gui", "any_length", "Any"));
                    top += 30;

                    _option.Add (new MenuOptionImageOver (5, top, 35, top + 25, 20, Parent.line == Main.GameObject.Ball.LineState.Off, "gui", "gui", "off", "Off"));
                    top += 30;
                    _option.Add (new MenuOptionImageOver (5, top, 35, top + 25, 21, Parent.line == Main.GameObject.Ball.LineState.Middle, "gui", "gui", "middle", "Middle"));
                    top += 30;
                    _option.Add (new MenuOptionImageOver (5, top, 35, top + 25, 22, Parent.line == Main.GameObject.Ball.LineState.Leg, "gui", "gui", "leg", "Leg"));
                    top += 30;
                    _option.Add (new MenuOptionImageOver (5, top, 35, top + 25, 23, Parent.line == Main.GameObject.Ball.LineState.Any, "gui", "gui", "any_line", "Any"));

                }
            }
        }

        /// <summary>
        /// Called when the ball is released and in non-quick simulation; sets the umpire message to
        /// FREE HIT when the ball's FreeHit flag is on.
        /// </summary>
        private void Process(float ms)
        {
            Vector3D lastPos = Parent.Bowler.Position.Copy();
            lastPos.Z = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Height;
            Vector3D prevPos = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualPosition;
            bool isSpin = (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == Main.GameObject.PlayerDescription.BowlerType.LegSpin || Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == Main.GameObject.PlayerDescription.BowlerType.OffSpin);
            float vel = -Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpeed / 40f;
            Vector3D vec = new Vector3D();
            Vector3D vel2 = new Vector3D();
            vel2.X = 0;
            vel2.Y = vel;
            vel2.Z = 0;

            Vector3D land = lastPos.Copy();
            land.Y += 20f;

            if (Main.GameObject.Ball.Instance(Parent).FreeHit == true)
                Parent.UmpireMessage = "FREE HIT";
        }

        /// <summary>
        /// Switches the game to quick simulation of the current innings, with the end value set to
        /// 1000, turns the Simulate option off and rebuilds the simulation menu.
        /// </summary>
        public void ProcessSim()
        {
            Parent.QuickSim = true;
            Parent.QuickSimEnd = 1000;
            Parent.QuickSimInn = Parent.InningNumber;

            OptionsManager.Instance.Simulate = false;
            Parent.Simulation.CreateMenu();
        }

        /// <summary>
        /// Handler that does nothing.
        /// </summary>
        public void ProcessNone()
        {
        }

        /// <summary>
        /// Cleared while the mouse is within 35 pixels of the bottom and wakeup is positive;
        /// ProcessVisual forces it off outside practice.
        /// </summary>
        public bool hideOption = true;

        public bool stateSend = true;
        public DateTime _lastUpdate = DateTime.Now;
        public DateTime _lastSpeedUpdate = DateTime.Now;

        public int updatesPerSecond = 5;
        public int speedUpdatesPerSecond = 20;

        private DateTime lastUpdate = DateTime.Now;
        private int updateLag = 100;
        private DateTime lastSynch = DateTime.Now;

        public bool sendSpeed = true;

        public DateTime cool = DateTime.Now.Subtract(new TimeSpan(0, 0, 60));
        /// <summary>
        /// Starts at -1, goes up once in ConfirmBowler and once per rendered frame, and is passed
        /// to the run-up tutorials.
        /// </summary>
        public int runupCount = -1;

        /// <summary>
        /// Guards the one-time set-up at the top of ProcessInput.
        /// </summary>
        private bool first = true;

        /// <summary>
        /// Shared generator; all random draws in Calculate, the CPU drift and the info-panel choice
        /// come from it.
        /// </summary>
        MersenneTwister r = Cricket.Resources.Maths.Random.Rand;

        /// <summary>
        /// Created in the one-time set-up; after deserialization it stays null, and ProcessVisual
        /// checks for that before use.
        /// </summary>
        [NonSerialized] public TutorialAux tutorialAux = null;

        /// <summary>
        /// True until a key, a click or quick simulation moves on; meanwhile ProcessInput does
        /// nothing more and ProcessVisual shows the prompt.
        /// </summary>
        bool waiting = true;

        /// <summary>
        /// Last frame time, kept for the MoveTo calls made outside the per-frame loop.
        /// </summary>
        float lastMS;

        /// <summary>
        /// Set by ConfirmBowler; before it the run-up is not stepped, after it the sub-step loop
        /// runs every frame.
        /// </summary>
        [NonSerialized]
        public bool bowlerSelected = false;

        /// <summary>
        /// Appends one replay frame for the ball, both sets of stumps, the bowler, the keeper, both
        /// batsmen, both umpires and the first Parent.Fielders fielders. WaitTimes gains an entry
        /// only when GameObjectReplay.DoUpdate is set, while the actors are recorded regardless.
        /// </summary>
        public void UpdateReplays()
        {
            if (GameObjectReplay.DoUpdate)
                Parent.WaitTimes.Add(Parent.waitTime);

            Main.GameObject.Ball.Instance(Parent).AddReplay();
            Parent.Stumps[0].AddReplay();
            Parent.Stumps[1].AddReplay();
            Parent.Bowler.AddReplay();
            Parent.WicketKeeper.AddReplay();
            Parent.Batsman[0].AddReplay();
            Parent.Batsman[1].AddReplay();
            Parent.Umpires[0].AddReplay();
            Parent.Umpires[1].AddReplay();
            for (int i = 0; i < Parent.Fielders; i++)
            {
                Parent.Fielder[i].AddReplay();
            }
        }

        /// <summary>
        /// Tests a point against an axis-aligned ellipse with half-axes w and h centred at (ex,
        /// ey); the boundary counts as inside.
        /// </summary>
        public bool IsPointInsideEllipse(float px, float py, float w, float h, float ex, float ey)
        {
            float x = px - ex;
            float y = py - ey;

            // Example: w 10, h 5, offset (6, 3) gives 0.36 + 0.36 = 0.72, so the point is inside.
            // A zero half-axis makes the float division infinite or NaN, so the result is false.
            return ((x * x) / (w * w)) + ((y * y) / (h * h)) <= 1;
        }

        public int maxRetries = 0;

        public override void ProcessInput(float ms)
        {
            // Nothing runs while the state is invalid.
            if (IsStateInvalid())
                return;

            // While paused with no modal open, the whole state freezes, clock included; quick
            // simulation keeps running.
            if (UICore.Paused && Game.Modal.Count == 0 && Parent.QuickSim == false)
                return;

            // Advances the match clock and the innings time by TIME_UPDATE × TIME_UPDATE2 ×
            // TimeDiff/1000, divided by ms/ODiff, so a longer frame adds less per call.
            Main.GameObject.TimeManager.Instance.Time(Parent, Main.GameObject.TimeManager.Instance.Time(Parent) + GameInstance.TIME_UPDATE * GameInstance.TIME_UPDATE2 * (Parent.TimeDiff / 1000f) / (ms / (Parent.ODiff)));
            Parent.InningStatistics[Parent.InningNumber].UpdateTime(GameInstance.TIME_UPDATE * GameInstance.TIME_UPDATE2 * (Parent.TimeDiff / 1000f) / (ms / (Parent.ODiff)));

            // One-time set-up. The swing, seam or spin range is chosen for the chosen delivery;
            // types with no variable special (Normal) get a 0..0 range.
            if (first == true)
            {
                tutorialAux = new TutorialAux(Parent);
                if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.Normal)
                {
                    minSpecial = 0;
                    maxSpecial = 0;
                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.Normal;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.SwingLeg)
                {
                    minSpecial = 0;
                    maxSpecial = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSwingLeg;
                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.SwingLeg;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.SwingOff)
                {
                    minSpecial = 0;
                    maxSpecial = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSwingOff;
                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.SwingOff;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.SeamLeg)
                {
                    minSpecial = 0;
                    maxSpecial = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSeamLeg;
                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.SeamLeg;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.SeamOff)
                {
                    minSpecial = 0;
                    maxSpecial = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSeamOff;
                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.SeamOff;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.LegSpin)
                {
                    minSpecial = 0;
                    maxSpecial = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSpinLeg;
                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.LegSpin;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.OffSpin)
                {
                    minSpecial = 0;
                    maxSpecial = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSpinOff;
                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.OffSpin;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.ArmBall)
                {
                    minSpecial = 0;
                    maxSpecial = 0;
                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.ArmBall;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.TopSpin)
                {
                    minSpecial = 0;
                    maxSpecial = 0;
                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.TopSpin;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.Flipper)
                {
                    minSpecial = 0;
                    maxSpecial = 0;
                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.Flipper;
                }

                // The keeper is set to wait facing south with a one-shot idle_stumps animation,
                // and the facing batsman to a looping idle. IgnoreSwitch is raised while these are
                // set and dropped afterwards.
                Parent.WicketKeeper.IgnoreSwitch = true;
                Parent.WicketKeeper.State = PlayerState.Waiting;
                Parent.WicketKeeper.SubState = PlayerSubState.DirectionSouth;
                Parent.WicketKeeper.Animation = "idle_stumps";
                Parent.WicketKeeper.RepeatAnimation = false;
                Parent.WicketKeeper.IgnoreSwitch = false;

                // Index of the facing batsman, 0 or 1.
                int s = Parent.InningStatistics[Parent.InningNumber].Facing;

                Parent.Batsman[s].State = PlayerState.Waiting;
                Parent.Batsman[s].IgnoreSwitch = true;
                Parent.Batsman[s].Animation = "idle";
                Parent.Batsman[s].RepeatAnimation = true;
                Parent.Batsman[s].IgnoreSwitch = false;

                // Cleared before the release position is shifted, so the shift happens once per
                // state.
                first = false;

                // Shifts the bowler's release position by the last computed error (none before the first ball), once per state.
                PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualPosition = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualPosition.Add (Parent.Circle ?? new Vector3D());
            }

            // Options show only while the mouse is near the bottom and has moved recently.
            if (SDL.MouseY > OpenGL.Height - 35 && wakeup > 0) {
				hideOption = false;
            } else if (SDL.MouseY < OpenGL.Height - 35 || wakeup <= 0) {
				hideOption = true;
            }

            // The menu is built lazily on the first frame, or whenever the list has become empty.
            if (_option == null || _option.Count == 0)
                CreateMenu();

            lastMS = ms;
            
            // The constructor sets firstRun; this block and the one further down both run on the
            // same first frame, and the later one clears the flag.
            if (firstRun == true)
            {
                // When the field has not been set yet (a static flag on GameStateChooseDelivery),
                // a throwaway chooser sets it, except in quick simulation.
                if (GameStateChooseDelivery.HasSetField == false && Parent.QuickSim == false)
                {
                    GameStateChooseDelivery newGSCD = new GameStateChooseDelivery();
                    newGSCD.Parent = Parent;
                    newGSCD.SetField(false);
                }

                // Per-delivery resets: swipe power status, ball timing, every fielder facing, the
                // comment delay, and the bowler's original position for this run-up.
                SDL.powerStatus = 0;

                Main.GameObject.Ball.Instance(Parent).Timing = 0;

                for (int s = 0; s < Parent.Fielders; s++)
                {
                    Parent.Fielder[s].Face();
                }

                Parent.commentTime = 1000;

                PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).VZ = -1000;
                Parent.Bowler.OriginalPosition = Parent.Bowler.Position.Copy();

                // Rashness drifts with the delivery chosen. A spinner bowling his stock spin
                // lowers it by 0.1 × skill; for off-spin that is scaled by 1 - 0.9 × min(1,
                // special/20), so a full special of 20 keeps a tenth. Variations raise it by
                // 0.0125 × (1 - skill/2), and other choices by twice that, grown by up to double
                // with special.
                float skill = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Skill / 100f;
                if (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == Main.GameObject.PlayerDescription.BowlerType.OffSpin)
                {
                    
                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == Main.GameObject.PlayerDescription.BallType.OffSpin)
                    {
                        Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash -= 0.1f * skill * (1f - Math.Min(1f, Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpecial / 20f) * 0.9f);
                    }
                    else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == Main.GameObject.PlayerDescription.BallType.TopSpin ||
                             PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == Main.GameObject.PlayerDescription.BallType.ArmBall ||
                             PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == Main.GameObject.PlayerDescription.BallType.Flipper ||
                             PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == Main.GameObject.PlayerDescription.BallType.Normal)
                    {
                        // At skill 0.8 a variation adds 0.0125 × 0.6 = 0.0075.
                        Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash += 0.0125f * (1f - skill * 0.5f);
                    }
                    else
                    {
                        Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash += 0.025f * (1f - skill * 0.5f) * (1f + Math.Min(1f, Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpecial / 20f));
                    }
                }
                else if (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == Main.GameObject.PlayerDescription.BowlerType.LegSpin)
                {
                    
                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == Main.GameObject.PlayerDescription.BallType.LegSpin)
                    {
                        Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash -= 0.1f * skill;
                    }
                    else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == Main.GameObject.PlayerDescription.BallType.TopSpin ||
                             PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == Main.GameObject.PlayerDescription.BallType.ArmBall ||
                             PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == Main.GameObject.PlayerDescription.BallType.Flipper ||
                             PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == Main.GameObject.PlayerDescription.BallType.Normal)
                    {
                        Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash += 0.0125f * (1f - skill * 0.5f);
                    }
                    else
                    {
                        Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash += 0.025f * (1f - skill * 0.5f) * (1f + Math.Min(1f, Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpecial / 20f));
                    }
                }
                else
                {
                    PlayerDescription.BallType nextType = PlayerDescription.BallType.Normal;
                    // For pace bowlers, the delivery with the largest maximum is treated as stock.
                    // On a tie the later check wins, in the order SwingLeg, SwingOff, SeamLeg,
                    // SeamOff.
                    float maxm = Math.Max(PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSwingLeg, Math.Max(PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSwingOff, Math.Max(PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSeamLeg, PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSeamOff)));
                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSwingLeg == maxm)
                        nextType = PlayerDescription.BallType.SwingLeg;
                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSwingOff == maxm)
                        nextType = PlayerDescription.BallType.SwingOff;
                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSeamLeg == maxm)
                        nextType = PlayerDescription.BallType.SeamLeg;
                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSeamOff == maxm)
                        nextType = PlayerDescription.BallType.SeamOff;
                    // A Normal ball calms a pace bowler by 0.1 × skill; his stock special adds a
                    // little, scaled by special; any other special adds twice that.
                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.Normal)
                    {
                        Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash -= 0.1f * skill;
                    }
                    else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == nextType)
                    {
                        Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash += 0.0125f * (1f - skill * 0.5f) * (1f + Math.Min(1f, Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpecial / 20f));
                    }
                    else
                    {
                        Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash += 0.025f * (1f - skill * 0.5f) * (1f + Math.Min(1f, Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpecial / 20f));
                    }
                }

                // Rashness is kept within 0..1.
                if (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash < 0)
                    Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash = 0;
                else if (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash > 1)
                    Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash = 1;
            }

            // _index becomes the Index of the first option under the mouse, or -1 when none is.
            if (_option != null)
            {
                _index = -1;

                for (int i = 0; i < _option.Count; i++)
                {
					if (_option[i].MouseOver(SDL.MouseX, SDL.MouseY))
                    {
                        _index = _option[i].Index;
                        break;
                    }
                }
            }

            // A click on an option changes the practice setting and pushes
            // GameStateChooseDelivery, which takes over as the top state; this run-up then stops
            // at the top-state check below.
            if (SDL.LeftButton && _index != -1)
            {
                int f = Parent.InningStatistics[Parent.InningNumber].Facing;
                int o = (f + 1) % 2;

                SDL.Clear(false, 300);
                switch (_index)
                {
                    case 10: // rh bat
                        PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[0].Facing].Name].BattingHand = PlayerDescription.HandType.Right;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 11: // lh bat
                        PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[0].Facing].Name].BattingHand = PlayerDescription.HandType.Left;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 12: // rh bowl
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].BowlingHand = PlayerDescription.HandType.Right;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 13: // lh bowl
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].BowlingHand = PlayerDescription.HandType.Left;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    // Choosing pace resets the bowler to 130..150 speed, swing 10 and seam 20 both
                    // ways; the spin choices set 60..100 speed with off-spin 20/0 or leg-spin
                    // 10/20 off/leg.
                    case 14: // fast
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].Type = PlayerDescription.BowlerType.Fast;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpeed = 150;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MinSpeed = 130;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSwingLeg = 10;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSwingOff = 10;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSeamLeg = 20;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSeamOff = 20;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 15: // off-spin
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].Type = PlayerDescription.BowlerType.OffSpin;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpeed = 100;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MinSpeed = 60;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpinOff = 20;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpinLeg = 0;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 16: //leg-spin
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].Type = PlayerDescription.BowlerType.LegSpin;

                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpeed = 100;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MinSpeed = 60;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpinOff = 10;
                        PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpinLeg = 20;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 17: // short
                        Parent.length = Main.GameObject.Ball.LengthState.Short;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 18: // good
                        Parent.length = Main.GameObject.Ball.LengthState.Good;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 19: // full
                        Parent.length = Main.GameObject.Ball.LengthState.Full;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 20: // off
                        Parent.line = Main.GameObject.Ball.LineState.Off;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 21: // middle
                        Parent.line = Main.GameObject.Ball.LineState.Middle;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 22: // leg
                        Parent.line = Main.GameObject.Ball.LineState.Leg;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 23: // any line
                        Parent.line = Main.GameObject.Ball.LineState.Any;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;
                    case 24: // any length
                        Parent.length = Main.GameObject.Ball.LengthState.Any;
                        Parent.State.Push(new GameStateChooseDelivery { Parent = Parent });
                        break;

                    // The game menu is added as a state without removing this one.
                    case 0: // Menu
                        Parent.AddState(new GameStateGameMenu(), false);
                        break;

                    // In a career game the innings stops being played live; otherwise quick
                    // simulation starts with end 1000, and both menus are rebuilt.
                    case 5: // Simulate
                        {
                            if (Parent.IsCareer)
                            {
                                Parent.liveAction = false;
                            }
                            else
                            {
                                Parent.QuickSim = true;
                                Parent.QuickSimEnd = 1000f;
                                Parent.Simulation.CreateMenu();
                                CreateMenu();
                            }
                            break;
                        }
                }
            }

            // Per-delivery resets: boundary flags, ball descriptions and ball time, a coin flip on
            // showing stats, and the bowler's speed set to his minimum.
            if (firstRun == true)
            {
                Ball.Instance(Parent).WasBoundary = false;
                Ball.Instance(Parent).WasSix = false;
                Parent.InningStatistics[Parent.InningNumber].BallDescr1 = null;
                Parent.InningStatistics[Parent.InningNumber].BallDescr2 = null;
                Ball.Instance(Parent).Time = 0;
                Parent.ShowStats = r.NextDouble() > 0.5;
                int f = Parent.InningStatistics[Parent.InningNumber].Facing;
                int o = (f + 1) % 2;
                speed = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MinSpeed;

                // Picks Parent.Info. One time in four a second draw gives 1 below 0.33, 0 below
                // 0.5, 2 below 0.75, else 3, falling back to 2 without a current partnership.
                // Otherwise a quarter of the draws give 4 and the rest 5.
                float info = (float)r.NextDouble();

                if (info < 0.25f) {
                    info = (float)r.NextDouble();

                    if (info < 0.33f) {
                        Parent.Info = 1;
                    } else if (info < 1f / 2) {
                        Parent.Info = 0;
                    } else if (info < 3f / 4) {
                        Parent.Info = 2;
                    } else {
                        Parent.Info = 3;
                        if (Parent.InningStatistics[Parent.InningNumber].CurrentPartnership == null)
                            Parent.Info = 2;
                    }

                } else {
                    info = (float)r.NextDouble();
                    if (info < 0.25f) {
                        Parent.Info = 4;
                    } else {
                        Parent.Info = 5;
                        // 5 falls back to 4 while this bowler has fewer than two overs recorded.
                        if (Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (Parent.Bowler.Name) && Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Over.Count < 2)
                            Parent.Info = 4;

                        // From the second innings on, after more than 5 overs, a draw above 0.75
                        // gives 6; otherwise 7 may replace 5.
                        if (Parent.InningNumber > 0 && Parent.InningStatistics[Parent.InningNumber].Over.Count > 5)
                        {
                            if (r.NextDouble() > 0.75)
                            {
                                Parent.Info = 6;
                            }
                            else
                            {

                                // && binds before ||: 7 is chosen when the game is neither in
                                // Split mode nor split, or three splits have happened, or the
                                // other innings' wickets equal Parent.Wickets.
                                if (Parent.Mode != GameInstance.GameMode.Split && !Parent.IsSplit || Parent.SplitCount >= 3 || Parent.InningStatistics[(Parent.InningNumber + 1) % 2].Wickets == Parent.Wickets)
                                {
                                    Parent.Info = 7;
                                }
                                else
                                {
                                    // Otherwise 7 still applies when the first innings lost no
                                    // wicket or lasted 45 overs or more.
                                    bool flagHighlight = Parent.InningNumber > 0 && ((Parent.InningStatistics[0].Wickets == 0 || Parent.InningStatistics[0].Over.Count >= 45));
                                    if (flagHighlight)
                                    {
                                        Parent.Info = 7;
                                    }
                                }
                            }
                        }
                    }
                }

                // A six off the last ball forces 8.
                if (Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count > 0 && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball[Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count - 1].Runs == 6)
                    Parent.Info = 8;

                // Fewer than two balls into the over forces 0, overriding every choice above,
                // including 8.
                if (Parent.Info > 0 && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count < 2)
                    Parent.Info = 0;

                Field.Instance(Parent).ClearSplash();
                
					// Records who batted and bowled this ball.
					Parent.LastBall = new GameInstance.LastDelivery { Bat0 = Parent.Batsman[0].Name, Bat1 = Parent.Batsman[1].Name, Bowl = Parent.Bowler.Name };

                // From here on the per-delivery set-up is done.
                firstRun = false;

                // Input is cleared and swipe power zeroed so a press from the previous ball is not
                // carried in.
                SDL.WaitForNoInput(false, -1);
                SDL.power = 0f;
                
                float dispMax = 0;
                if (bowlerSelected == true && PlayerDescriptionManager.Instance.List.ContainsKey (Parent.Bowler.Name))
                    dispMax = (PlayerDescriptionManager.Instance.List [Parent.Bowler.Name].MaxSpeed / 150f) * 15;
            }


            // Outside practice the state stays here until any key or click (a quick simulation
            // goes straight on), and nothing else runs.
            if (waiting && Parent.IsPracticing == GameInstance.PracticeMode.None)
            {
                if (SDL.KeyPressed || SDL.MouseClicked || Parent.QuickSim)
                {
                    SDL.Clear(false, 300);
                    waiting = false;
                }
                return;
            }

            // Shown once per state, and not in quick simulation. The frame returns after the modal
            // is opened, and the modal's callback then pauses for 5000 with an interrupt when a
            // human bats.
            if (Parent.QuickSim == false && swipeOut == true)
            {
                swipeOut = false;

                if (Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent) == false)
                {
                    if (SettingsManager.Instance.SettingIs("skip-swipe", "true") == false)
                    {
                        Parent.hudY = 0;

                        // The modal's callback arms the pause only against a human batter; on
                        // interrupt it resets the skip and clears input for 500.
                        ModalSwipeOut(delegate
                        {
                            if (Main.GameObject.TeamManager.Instance.IsCPUBatting(Parent) == false)
                            {
                                UI.UICore.PauseWithInterrupt(5000, this, true, delegate
                                {
                                    Parent.ResetSkip();
                                    SDL.Clear(true, 500);
                                });
                            }
                        }, "swipe", true);
                        return;
                    }
                    else
                    {
                        if (Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count == 0 && Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent))
                        {
                            if (Main.GameObject.TeamManager.Instance.IsCPUBatting(Parent) == false)
                            {
                                UI.UICore.PauseWithInterrupt(5000, this, true, delegate
                                {
                                    Parent.ResetSkip();
                                    SDL.Clear(true, 500);
                                });
                            }
                            return;
                        }
                    }
                }
                else
                {

                    // With a CPU bowler the swipe modal is always shown, whatever the skip-swipe
                    // setting.
                    Parent.hudY = 0;
                    ModalSwipeOut(delegate
                    {
                        if (Main.GameObject.TeamManager.Instance.IsCPUBatting(Parent) == false)
                        {
                            UI.UICore.PauseWithInterrupt(5000, this, true, delegate
                            {
                                Parent.ResetSkip();
                                SDL.Clear(true, 500);
                            });
                        }
                    }, "swipe", true);
                    return;
                }
            }
            
            // The bowler is confirmed by a key, a click, quick simulation, a simulated side, or
            // after 500 ms from the state's creation. A true result means the state already
            // switched, so the frame ends.
            if (bowlerSelected == false)
            {
                TimeSpan elapsed = DateTime.Now.Subtract(start);

                if (SDL.KeyPressed || elapsed.TotalMilliseconds > 500 || SDL.MouseClicked || Parent.QuickSim == true || Main.GameObject.TeamManager.Instance.IsSimulated(Parent))
                {
                    if (ConfirmBowler(ms))
                        return;
                }
            }

            // Stops once another state sits on top, for example after a practice option pushed the
            // delivery chooser or the release switched state.
            if (Parent.State.Count == 0 || Parent.PeekIntoState.GetType() != typeof(GameStateRunUp))
            {
                return;
            }

            if (bowlerSelected == true)
            {
                bool isSpin = (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.LegSpin || PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.OffSpin);


                SDL.DX = 0;
                SDL.DY = 0;

                // A bowler who has come to rest is sent on again. A human's speed factor is
                // (MaxSpeed/150) squared, so 120 gives 0.64; a CPU bowler's is MaxSpeed/150. The
                // replays are cleared so the recording starts again.
                if (Parent.Bowler.Velocity.Length() == 0)
                {
                    float displayMax2 = 1;
                    if (Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent) == false)
                        displayMax2 = (PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpeed / 150f);

                    Parent.Bowler.MoveTo(lastMS, target, 1f * displayMax2 * PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpeed / 150f, Parent.Mode, Parent);
                    ClearReplays();
                }

				// The frame is split into ceil(ms/1.5) sub-steps, or ceil(ms/2) when the CPU or a
				// manager bowls: a 16 ms frame gives 11 or 8 steps of ms/steps each. A frame of 0
				// ms runs none.
				bool isSim = Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent) || Main.GameObject.TeamManager.Instance.IsManagedBowling(Parent);

				int lmao = (int)Math.Ceiling(ms / 1.5f);
				if (isSim) {
					lmao = (int)Math.Ceiling(ms / 2.0f);
				}

                Vector3D prevVelocity = Parent.Bowler.Velocity.Copy();
                for (int i = 0; i < lmao; i++)
                {
                    // Frame and timer are saved so the bowling animation can be held in place
                    // while the bowler is still in the air.
                    int lastFrame = Parent.Bowler.Frame;
                    float lastTimer = Parent.Bowler.Timer;

                    for (int s = 0; s < Parent.Fielders; s++)
                    {
                        Parent.Fielder[s].Update(ms / lmao, true);
                    }
                    Parent.Bowler.Update(ms / lmao, false);

                    // The ball rides in the bowler's hand: 20 ahead in Y, and 16 to the side for a
                    // right-hander.
                    Ball.Instance(Parent).Position = Parent.Bowler.Position.Copy();
                    Ball.Instance(Parent).Position.Y += 20;
                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingHand == Main.GameObject.PlayerDescription.HandType.Right)
                        Ball.Instance(Parent).Position.X += 16;

                    if (landed == false && Parent.Bowler.State == PlayerState.Bowling)
                    {
                        Parent.Bowler.Frame = lastFrame;
                        Parent.Bowler.Timer = lastTimer;
                    }

                    // Reaching tgtY during the run-up ends the looping run-up animation at frame
                    // 0.
                    if (Parent.Bowler.Position.Y <= tgtY && Parent.Bowler.SubState == PlayerSubState.Runup)
                    {
                        Parent.Bowler.RepeatAnimation = false;
                        Parent.Bowler.AnimationDone = true;
                        Parent.Bowler.Frame = 0;
                    }

                    AnimatedModel model = ModelCache.FetchModel("bowler");
                    // Frame 15 is both where the airborne animation is held and the frame that
                    // counts as the end of the delivery action.
                    int frameVal = (model != null) ? 15 : 15;

                    float speed2 = Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpeed / (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSpeed * 0.75f);
                    speed2 = (float)Math.Pow(speed2, 2);
                    speed2 = 1f;

                    // The landing spot can be steered only while the bowler is still past 190 -
                    // L/2 in Y and before the stride begins.
                    if (Parent.Bowler.Position.Y > 190 - Main.GameObject.PitchDescription.PITCH_LENGTH / 2 && jumpStart < 0)
                    {
                        if (SDL.UseTouchscreen == false)
                        {
                            // multiplier flips the key directions to match the camera: -1 when the
                            // camera's From1 is negative without the action camera, or with the
                            // action camera while the player should bat.
                            int multiplier = 1;
                            if (Main.GameObject.Config.CameraConfigManager.Instance.List[Main.GameObject.OptionsManager.Instance.Camera].From1 > 0 || (Parent.IsCareer && Parent.ShouldBowl))
                                multiplier = 1;
                            else if ((Main.GameObject.Config.CameraConfigManager.Instance.List[Main.GameObject.OptionsManager.Instance.Camera].From1 < 0 && !Parent.actionCam) || (Parent.actionCam && Parent.ShouldBat))
                                multiplier = -1;

                            if (Parent.actionCam && Parent.ShouldBat)
                                multiplier = -1;

                            // A, Q or Z move left; D, E or C move right. Q, E, Z and C are
                            // diagonals, as they also belong to the up and down groups below. Each
                            // sub-step moves 2/steps, so about 2 units per frame, kept within the
                            // pitch width.
                            if (SDL.Key(Main.GameObject.OptionsManager.Instance.KeyA) || SDL.Key(Main.GameObject.OptionsManager.Instance.KeyQ) || SDL.Key(Main.GameObject.OptionsManager.Instance.KeyZ))
                            {
                                if (land1.X > Main.GameObject.Pitch.Instance(Parent).Position.X)
                                {
                                    land1.X -= 2f / lmao * speed2 * multiplier;
                                }
                            }
                            if (SDL.Key(Main.GameObject.OptionsManager.Instance.KeyD) || SDL.Key(Main.GameObject.OptionsManager.Instance.KeyE) || SDL.Key(Main.GameObject.OptionsManager.Instance.KeyC))
                            {
                                if (land1.X < Main.GameObject.Pitch.Instance(Parent).Position.X + Main.GameObject.PitchDescription.PITCH_WIDTH)
                                {
                                    land1.X += 2f / lmao * speed2 * multiplier;
                                }
                            }

                            // W, Q or E move the spot toward the pitch's Y origin; X, Z or C move
                            // it away, up to 60% of the pitch length.
                            if (SDL.Key(Main.GameObject.OptionsManager.Instance.KeyW) || SDL.Key(Main.GameObject.OptionsManager.Instance.KeyQ) || SDL.Key(Main.GameObject.OptionsManager.Instance.KeyE))
                            {
                                if (land1.Y > Main.GameObject.Pitch.Instance(Parent).Position.Y)
                                {
                                    land1.Y -= 2f / lmao * speed2 * multiplier;
                                }
                            }
                            if (SDL.Key(Main.GameObject.OptionsManager.Instance.KeyX) || SDL.Key(Main.GameObject.OptionsManager.Instance.KeyZ) || SDL.Key(Main.GameObject.OptionsManager.Instance.KeyC))
                            {
                                if (land1.Y < Main.GameObject.Pitch.Instance(Parent).Position.Y + Main.GameObject.PitchDescription.PITCH_LENGTH * 0.6f)
                                {
                                    land1.Y += 2f / lmao * speed2 * multiplier;
                                }
                            }
                        }
                        else
                        {
                            // On touch, a swipe's power places the spot once: X moves by cDX ×
                            // power × 32, and Y is set to base × (1 - power), with base 0.29 L for
                            // spin or 0.5 L for pace. Power 0.5 on pace gives 0.25 L. Power is
                            // then zeroed so the swipe applies once.
                            if (SDL.power > 0)
                            {
                                land1.X += SDL.cDX * SDL.power * 32;

                                if (isSpin)
                                {
                                    land1.Y = 0.29f * Main.GameObject.PitchDescription.PITCH_LENGTH - (SDL.power * (0.29f * Main.GameObject.PitchDescription.PITCH_LENGTH));
                                }
                                else
                                {
                                    land1.Y = 0.5f * Main.GameObject.PitchDescription.PITCH_LENGTH - (SDL.power * (0.5f * Main.GameObject.PitchDescription.PITCH_LENGTH));
                                }

                                SDL.power = 0;

                            }
                        }
                    }

                    // The stride starts within 6 of tgtY plus 2 per no-ball this innings, capped
                    // at 4, so one no-ball gives 8; it also runs after landing once the animation
                    // ends.
                    if (Parent.Bowler.Position.Y <= tgtY + (isSpin ? 6 : 6) + Math.Min(4, Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].NoBalls * 2) || (landed && Parent.Bowler.AnimationDone))
                    {
                        // Once the bowler is at or past his target Y, the target is pushed 0.5
                        // further so he keeps moving through the stride.
                        if (Parent.Bowler.Position.Y <= Parent.Bowler.Target.Y)
                        {
                            Parent.Bowler.Moving = true;
                            Parent.Bowler.Target.Y = Parent.Bowler.Position.Y - 0.5f;
                        }

                        // Runs once, on entering the stride. The bowler drifts sideways by 0.05
                        // (spin) or 0.075 (pace) depending on which side of stumps X + 3 he
                        // approaches. He switches to the bowl animation at frame 6 and jumps with
                        // a Z velocity of 3 + 8 = 11 for spin, or 2 + 6 = 8 for pace, where pace
                        // also keeps 80% of Y speed.
                        if (Parent.Bowler.SubState != PlayerSubState.Bowl)
                        {
                            if (Ball.Instance(Parent).Approach < Parent.Stumps[0].Position.X + 3)
                            {
                                Parent.Bowler.Velocity.X -= (isSpin ? 0.05f : 0.075f);
                            }
                            else
                            {
                                Parent.Bowler.Velocity.X += (isSpin ? 0.05f : 0.075f);
                            }

                            Parent.Bowler.State = PlayerState.Bowling;
                            Parent.Bowler.SubState = PlayerSubState.Bowl;
                            Parent.Bowler.RepeatAnimation = false;
                            Parent.Bowler.AnimationDone = false;
                            Parent.Bowler.Frame = ((model != null) ? 6 : 6);
                            if (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == Main.GameObject.PlayerDescription.BowlerType.LegSpin || Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == Main.GameObject.PlayerDescription.BowlerType.OffSpin)
                            {
                                Parent.Bowler.Velocity.Y *= 1f;
                                Parent.Bowler.Velocity.Z = 3f;
                            }
                            else
                            {
                                Parent.Bowler.Velocity.Y *= 0.8f;
                                Parent.Bowler.Velocity.Z = 2f;
                            }
                            // Recording jumpStart here both ends steering and marks where the
                            // stride began; swipe power status 2 is set at the same time.
                            jumpStart = Parent.Bowler.Position.Y;
                            SDL.powerStatus = 2;
                            Parent.Bowler.Velocity.Z += isSpin ? 8 : 6;
                        }

                        if (!landed && !Parent.Bowler.AnimationDone)
                        {
                            float speed1 = Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpeed / Main.GameObject.PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpeed;
                            speed1 += Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpecial / 20f * 0.5f;
                            float xa = (float)Math.PI * Math.Min(1f, Math.Abs(Parent.Bowler.Position.Y - jumpStart) / Math.Abs(30f * speed1)) + (float)Math.PI / 2;
                            if (xa > Math.PI)
                            {
                                xa = (float)Math.PI;
                            }
                            // Landing is detected when Z velocity is not rising and the bowler is
                            // at the ground. Vertical motion stops, and forward speed drops to a
                            // quarter (spin) or a half (pace); until then the frame is capped at
                            // 15.
                            if (Parent.Bowler.Velocity.Z <= 0 && Parent.Bowler.Position.Z <= 0.01f)
                            {
                                landed = true;
                                Parent.Bowler.Velocity.Z = 0;
                                Parent.Bowler.Velocity.Y *= (isSpin ? 0.25f : 0.5f);
                            }
                            else
                            {
                                if (Parent.Bowler.Frame > frameVal)
                                    Parent.Bowler.Frame = frameVal;
                            }
                            // Gravity: Z velocity falls by 0.098 × 4.5 × the sub-step, about 0.64
                            // for a 1.45 ms step.
                            Parent.Bowler.Velocity.Z -= 0.098f * ms / lmao * 4.5f;
                            Ball.Instance(Parent).Position = Parent.Bowler.Position.Copy();
                            Ball.Instance(Parent).Position.Y += 20;
                            Ball.Instance(Parent).Position.Z = Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Height;
                            if (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingHand == Main.GameObject.PlayerDescription.HandType.Right)
                                Ball.Instance(Parent).Position.X += 16;
                            // One replay frame is recorded, then the sub-step loop is left, so
                            // while the bowler is airborne each frame runs a single sub-step and
                            // the batsmen and umpires are not updated.
                            UpdateReplays();
                            break;
                        }
                    }

                    if (landed)
                    {

                        // After landing, the ball is released once the animation ends or reaches
                        // frame 15 while the bowler is still in the Bowl sub-state.
                        if (Parent.Bowler.AnimationDone || Parent.Bowler.Frame >= frameVal - 0)
                        {
                            if (Parent.Bowler.SubState == PlayerSubState.Bowl)
                            {
                                if (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == Main.GameObject.PlayerDescription.BowlerType.LegSpin || Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == Main.GameObject.PlayerDescription.BowlerType.OffSpin)
                                {
                                    // Plays one of the numbered landing sounds, from 1 up to the
                                    // resource count, for spin or pace.
                                    SDL.PlaySound("land_spin_0" + ((1 + (Cricket.Resources.Maths.Random.Rand.Next() % SDL.GetCountOfResources("land_spin_0")))).ToString(), 1f, 0, -1, 1f);
                                }
                                else
                                {
                                    SDL.PlaySound("land_pace_0" + ((1 + (Cricket.Resources.Maths.Random.Rand.Next() % SDL.GetCountOfResources("land_pace_0")))).ToString(), 1f, 0, -1, 1f);
                                }

                                // For a human bowler, the current swipe power is stored as the
                                // cut, but only when no cut has been set (a negative value).
                                if (Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent) == false && PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).actualCut < 0)
                                {
                                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).actualCut = SDL.power;
                                }
                                Vector3D velocity2 = Parent.Bowler.Velocity.Copy();
                                Parent.Bowler.SubState = PlayerSubState.Runup;
                                Parent.Bowler.Position.Z = 0;
                                // Follow-through: the bowler walks on beyond his position by
                                // MaxSpeed/40 × 20 (spin) or × 30 (pace), at 0.75 × MaxSpeed/150.
                                Parent.Bowler.MoveTo(lastMS, new Vector3D(Parent.Bowler.Target.X, Parent.Bowler.Position.Y - (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSpeed / 40 * (isSpin ? 20 : 30)), 0), 1f * Main.GameObject.PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpeed / 150f * 0.75f, Parent.Mode, Parent);
                                // Process must come before the ball is placed so a free hit is
                                // announced at release.
                                Process(ms);

                                if (OptionsManager.Instance.OUT_DEBUG && GameInstance.VERBOSE) GameInstance.NOPLn("LAND: " + Parent.Bowler.Position.Y);
                                Ball.Instance(Parent).State = Main.GameObject.Ball.BallState.Bowled;
                                Ball.Instance(Parent).Position = Parent.Bowler.Position.Copy();
                                Ball.Instance(Parent).Position.Y += 20;
                                Ball.Instance(Parent).Position.Z = Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Height;
                                if (Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingHand == Main.GameObject.PlayerDescription.HandType.Right)
                                    Ball.Instance(Parent).Position.X += 16;

                                for (int s = 0; s < Parent.Fielders; s++)
                                {
                                    Parent.Fielder[s].ForceStop();
                                }

                                // Calculate needs the landing-time cSize and rashness, so it runs
                                // here, right before the handover.
                                Calculate();
									SwitchState(true, new GameStateDeliver(locked));
                                return;
                            }
                        }
                    }

                    // When the batting side is CPU-controlled and a right stick is present, the
                    // stick times the facing batsman's PitchSpeed sets his velocity. Without a
                    // stick his velocity is cleared and he stops.
                    if (TeamManager.Instance.Controls[Parent.BattingTeam] == Main.GameObject.TeamManager.Control.CPU)
                    {
                        if (GameInstance.RightStick != null)
                        {
                            Vector3D stickVelocity = Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Velocity;
                            if (stickVelocity == null)
                                stickVelocity = new Vector3D();
                            PlayerDescription facingDescription = PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name];
                            // The batsman's existing velocity vector is reused when present, so
                            // its Z is left as it was.
                            stickVelocity.X = GameInstance.RightStick[0] * facingDescription.PitchSpeed;
                            stickVelocity.Y = GameInstance.RightStick[1] * facingDescription.PitchSpeed;
                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Velocity = stickVelocity;
                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Moving = true;
                        }
                        else
                        {
                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Velocity = null;
                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Moving = false;
                        }
                    }

                    Parent.Batsman[0].Update(ms / lmao, false);
                    Parent.Batsman[1].Update(ms / lmao, false);

                    // The facing batsman cannot go further back than 5 inside -L/2.
                    if (Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Position.Y < 0 - (Main.GameObject.PitchDescription.PITCH_LENGTH / 2) + 5)
                    {
                        Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Position.Y = 0 - (Main.GameObject.PitchDescription.PITCH_LENGTH / 2) + 5;
                    }

                    Parent.Umpires[0].Update(ms / lmao, false);
                    Parent.Umpires[1].Update(ms / lmao, false);

                    // One replay frame per sub-step keeps every actor's recording in step.
                    UpdateReplays();
                }
            }


            // In tilt mode 3 against a human batter, the mouse stands in for the tilt sensor.
            // Offsets from the inner-screen centre are normalised to -1..1, corrected for aspect
            // ratio and scaled by 32, with the horizontal offset feeding SensorDY and the vertical
            // one SensorDX. On a 16:9 screen the right edge gives 32 × 9/16 = 18.
            if (SDL.LeftButton && Main.GameObject.TeamManager.Instance.IsCPUBatting(Parent) == false && Main.GameObject.OptionsManager.Instance.TiltControls == 3)
            {
					float mx = SDL.MouseX;
					float my = SDL.MouseY;
                float p = mx - OpenGL.INNER_WIDTH / 2;
                float q = my - OpenGL.INNER_HEIGHT / 2;

                p /= OpenGL.INNER_WIDTH / 2;
                q /= OpenGL.INNER_HEIGHT / 2;
                q *= (float)OpenGL.INNER_WIDTH / (float)OpenGL.INNER_HEIGHT;

                int h5 = Parent.InningStatistics[Parent.InningNumber].Facing;

                p /= (float)OpenGL.INNER_WIDTH / (float)OpenGL.INNER_HEIGHT;

                CricketHeroesAndroid.MainActivity.SensorDY = (p) * 32f;
                CricketHeroesAndroid.MainActivity.SensorDX = (q) * 32f;
            }
        }

        /// <summary>
        /// Draws the run-up. It shows the aim circle and pulses cSize for a human bowler on
        /// keyboard, and draws the options, the cursor and the key prompt. It also handles the
        /// pause blink and the tutorials. Quick simulation shows only a progress message, and an
        /// invalid state skips rendering.
        /// </summary>
        public override void ProcessVisual(float ms, float ms2)
        {

            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            // Quick simulation draws nothing but the progress message.
            if (Parent.QuickSim)
            {
                UICore.ShowProgress(0, 1, "Doing some plumbing", ((Parent.Index == -1 || Parent.Child.Count > 0) && Parent.QuickSim == false));
                return;
            }

            Parent.barsTimer = 1;

            global::Resources.Fonts.Font f = UI.Theme.DefaultFont;

            // The aim circle is drawn with radius (4 + concentration) × cSize, so a steadier
            // bowler and a smaller pulse show a tighter target.
            if (Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent) == false && Main.GameObject.TeamManager.Instance.IsManagedBowling(Parent) == false && SDL.UseTouchscreen == false)
            {

                Parent.Look(ms);

                float con = 0;

                con = CalculateConcentration();

                UICore.DrawTarget(land1.X, land1.Y, (4 + con) * cSize, 16, 1, global::Utility.Graphics.Colour.White, global::Utility.Graphics.Colour.DarkRed, 0f);

                OpenGL.Stop3D();
                OpenGL.SetColour(Color.White);

                // Pulses at 0.0025 per ms, 0.04 on a 16 ms frame. The grow limit is 1.75 + (1 -
                // skill/100): at skill 60 the size turns back after passing 2.15 and is reset to
                // 1.75. The shrink limit is 0.125.
                cSize += ms * (cDir == 0 ? 1 : -1) * 0.0025f;
                if (cSize > 1.75f + (1 - PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Skill / 100f))
                {
                    cDir = 1;
                    cSize = 1.75f;
                }
                else if (cSize < 0.125f)
                {
                    cSize = 0.125f;
                    cDir = 0;
                }
            }

            Team aa = Main.GameObject.TeamManager.Instance.TeamList[Parent.BowlingTeam];

            // The ball's time runs at 1.5 × real time while the bowler moves.
            if (Parent.Bowler.Moving)
            {
                Ball.Instance(Parent).Time += ms * 1.5f;
            }

            // Where the aiming circle above is not drawn, the circle pulses between 1 and about
            // 1.25 instead; with it drawn, this pulse would undo that one.
            if (Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent) || Main.GameObject.TeamManager.Instance.IsManagedBowling(Parent) || SDL.UseTouchscreen)
            {
                cSize += ms * (cDir == 0 ? 0.1f : -0.1f);


                if (cSize > 1.25)
                {
                    cDir = 1;
                }
                else if (cSize < 1f)
                {
                    cSize = 1;
                    cDir = 0;
                }
            }

            // Outside practice every option is drawn, last to first; in practice only options with
            // an Index above 999 are drawn.
            if (Parent.IsPracticing == GameInstance.PracticeMode.None)
                hideOption = false;

            for (int i = _option.Count - 1; i >= 0; i--)
            {
                if (_option[i].Index > 999 || Parent.IsPracticing == GameInstance.PracticeMode.None)
                    _option[i].Draw(_index, ms);
            }

            // Drawing stops when the innings number is out of range, when the facing batsman has
            // no entry in the innings statistics, or when this is no longer the top state.
            if (Parent.InningNumber >= Parent.InningStatistics.Length)
                return;

            if (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name) == false) return;

            if (Parent.PeekIntoState.GetType() != typeof(GameStateRunUp)) return;


            // Mouse movement wakes the cursor: 3 units at ms/30 per frame last 90 ms of frames.
            // The cursor is drawn without a gamepad or with mouse override.
            if (SDL.DeltaX != 0 || SDL.DeltaY != 0) wakeup = 3f;
            if (SDL.UseGamepad == false || SDL.shouldMouseOverride == true)
            {
                if (wakeup > 0)
                {


                    wakeup -= ms / 30f;

                    OpenGL.SetColour(Color.White);
                    RenderCursor();
                }
            }

            int back = Parent.InningStatistics[Parent.InningNumber].Facing;

            // The prompt box is centred, 50 high and 15 wider than the text on each side.
            if (waiting && Parent.IsPracticing == GameInstance.PracticeMode.None)
            {
                string text = "Press any key for next delivery";
                Size s = f.Measure(text);

                UI.UICore.DrawWindow(OpenGL.Width / 2 - s.Width / 2 - 15, OpenGL.Height / 2 - 25, (OpenGL.Width / 2) + s.Width / 2 + 15, (OpenGL.Height / 2) + 25, null);
                OpenGL.SetColour(Color.White);
                f.Render(OpenGL.Width / 2 - s.Width / 2, (OpenGL.Height / 2) + s.Height / 2, text, false);
            }

            GL.Disable(All.Blend);
            OpenGL.SetColour(Color.White);

            // The batsman-movement tutorial message is shown once: tutorialIndex moves from 0 to
            // 1.
            if (Parent.quick == false && Parent.IsPracticing == GameInstance.PracticeMode.None)
            {
                if (GameInstance.tutorialIndex == 0)
                {
                    UICore.ModalMessage("The batsman can move in the crease while the bowler runs up. Use the directional keys to move around [\0\u0001\u0002\u0003]", 0, null);
                    GameInstance.tutorialIndex = 1;
                }
            }

            // While paused, a pause with an interrupt is armed when nothing is loading, and TAP TO
            // PLAY blinks.
            if (UICore.Paused)
            {
                if (Game.Loader.Count == 0) {
                    UI.UICore.PauseWithInterrupt (5000, this, true, delegate {
                        Parent.ResetSkip ();
                        SDL.Clear (true, 500);
                    });
                }

                UICore.Blink("TAP TO PLAY", 0, 25 + 20 + 20);
            }

            firstRender = false;

            RenderBase(ms);
            RenderBack(ms);

            ProcessTutorials(-1);

            // Run-up tutorials run only while the bowler moves, and only when tutorialAux exists.
            if (Parent.Bowler.Moving && tutorialAux != null)
            {
                 tutorialAux.HandleRunupTutorials(runupCount, this, null);
            }
            runupCount++;
        }

        /// <summary>
        /// Sets up the run-up once the bowler is confirmed. It returns true only on the simulation
        /// path, which switches to GameStateDeliver at once. Otherwise it fixes the target and
        /// tgtY, starts the bowler, shifts some fielders and walks the non-striker back, then
        /// returns false so the sub-step loop takes over.
        /// </summary>
        bool ConfirmBowler(float ms)
        {


            bowlerSelected = true;

            Ball.Instance(Parent).State = Main.GameObject.Ball.BallState.None;

            bool isSpin = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.LegSpin || PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.OffSpin;

            float speedA = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpeed / PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSpeed;
            float skill = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Skill / 100f;

            // The current over is added to the bowler's list while the target is worked out, so
            // the no-ball counts below include it, and it is removed again afterwards.
            Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Over.Add(Parent.InningStatistics[Parent.InningNumber].CurrentOver);
            Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Recalculate();

            // Target X is the approach line, pulled 4 toward zero for a CPU bowler. Target Y is
            // pitch Y + L - 26, plus 16 (spin) or height + 4 (pace), less (speed ratio × (1 -
            // skill/20)) squared × 12, plus 2 per no-ball including one extra, capped at 6.
            // Example: pace, height 20, speed 140 of 150, skill 0.8: ratio 0.896, squared 0.803, ×
            // 12 ≈ 9.6, giving pitch Y + L - 9.6.
            if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualMaxSpecial > 0)
                target = new Vector3D(Ball.Instance(Parent).Approach - ((Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent)) ? 4 * Math.Sign(Ball.Instance(Parent).Approach) : 0), Main.GameObject.Pitch.Instance(Parent).Position.Y + Main.GameObject.PitchDescription.PITCH_LENGTH - 26 + (isSpin ? 16 : PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Height + 4) - (float)Math.Pow((Math.Min(150f, PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].ActualSpeed) / PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpeed) * (1f - skill * 0.05f), 2) * 12f + Math.Min(6, (Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].NoBalls + 1) * 2), 0);
            else
                target = new Vector3D(Ball.Instance(Parent).Approach - ((Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent)) ? 4 * Math.Sign(Ball.Instance(Parent).Approach) : 0), Main.GameObject.Pitch.Instance(Parent).Position.Y + Main.GameObject.PitchDescription.PITCH_LENGTH - 26 + (isSpin ? 16 : PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Height + 4) - (float)Math.Pow((Math.Min(150f, PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].ActualSpeed) / PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpeed) * (1f - skill * 0.05f), 2) * 12f + Math.Min(6, (Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].NoBalls + 1) * 2), 0);


            // Rashness pulls the target back by up to 4 × Rash, less one per no-ball: Rash 0.5
            // with no no-balls gives 2.
            target.Y -= System.Math.Max(0, 4 - Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].NoBalls) * PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash;

            // tgtY keeps the value before the stride offsets below; with height 20 and no no-balls
            // the offsets net -10 + 12 = +2.
            tgtY = target.Y;
            float ff = 1f;
            target.Y -= Math.Min(32f, PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Height) * ((isSpin ? 0.5f : 0.5f) / ff);
            target.Y += 12;

            target.Y += Math.Min(6, Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].NoBalls * 2);

            // The current over is taken back out so the bowler's statistics are as they were.
            Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Over.Remove(Parent.InningStatistics[Parent.InningNumber].CurrentOver);
            Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Recalculate();

            if (OptionsManager.Instance.OUT_DEBUG && GameInstance.VERBOSE) GameInstance.NOPLn("TARGETY: " + target.Y + " / " + (Main.GameObject.Pitch.Instance(Parent).Position.Y + 177f));
            // The bowler starts 4 out from the approach line, on the side away from stumps X + 3.
            Parent.Bowler.Position.X = Ball.Instance(Parent).Approach;
            if (Parent.Bowler.Position.X < Parent.Stumps[0].Position.X+3)
                {
				Parent.Bowler.Position.X -= 4;
                }
            else
                {
				Parent.Bowler.Position.X += 4;
                }
            Parent.ResetNonFacing();

            float ax = Parent.Bowler.Position.X;
            float sx = Parent.Stumps[0].Position.X;


            // In simulation the bowler is placed at the crease, the ball in his hand as at a landing,
            // and the delivery goes straight on. The error vector and concentration are set to zero, and the
            // replays cleared as a run-up by hand clears them (a run-out review replays them; a quick sim records none).
            if (OptionsManager.Instance.Simulate || Parent.QuickSim)
            {
                // Simulated balls place the bowler at Y 170 - L/2 on the approach line, stopped
                // and facing north.
                Parent.Bowler.Position.Y = 170 - Main.GameObject.PitchDescription.PITCH_LENGTH / 2;
                Parent.Bowler.Position.X = Ball.Instance(Parent).Approach;
                Parent.Bowler.Position.Z = 0;
                Parent.Bowler.Stop();
                Parent.Bowler.SubState = Main.GameObject.Player.PlayerSubState.DirectionNorth;
                Ball.Instance(Parent).State = Main.GameObject.Ball.BallState.Bowled;
                Ball.Instance(Parent).Position = Parent.Bowler.Position.Copy();
                Ball.Instance(Parent).Position.Y += 20;
                Ball.Instance(Parent).Position.Z = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Height;
                if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingHand == Main.GameObject.PlayerDescription.HandType.Right)
                    Ball.Instance(Parent).Position.X += 16;
                // Quick simulation skips the free-hit message.
                if (!Parent.QuickSim)
                Process(ms);
                if (OptionsManager.Instance.OUT_DEBUG && GameInstance.VERBOSE) GameInstance.NOPLn("LAND: " + Parent.Bowler.Position.Y);
                for (int s = 0; s < Parent.Fielders; s++)
                {
                    Parent.Fielder[s].ForceStop();
                }
                // The error vector and concentration are zeroed here rather than computed by
                // Calculate.
                PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Circle = new Vector3D();
                Parent.Circle = new Vector3D();
                Parent.Concentration = 0;
                ClearReplays();

                SwitchState(true, new GameStateDeliver(locked));
                return true;
            } 

            // A human bowler's run-up speed factor is MaxSpeed/150; a CPU bowler's is 1.
            float speed3 = 1f;
            if (Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent) == false) speed3 = (PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpeed / 150f);

            // Stop
            Parent.Bowler.ForceStop();

            ClearReplays ();
            runupCount++;

            // Spinners run at speed3 × MaxSpeed/150 with the slow run-up animation. Seamers run at
            // speed3 × (1 + 0.75 × MaxSpeed/150), 1.75 for a human at 150, with the fast
            // animation.
            if (isSpin)
            {
                Parent.Bowler.SubRole = Main.GameObject.Player.PlayerSubRole.Spinner;
                Parent.Bowler.MoveTo(lastMS, target, 1f * speed3 * PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpeed / 150f, Parent.Mode, Parent);
                Parent.Bowler.IgnoreSwitch = true;
                Parent.Bowler.Animation = "runup_slow";
                Parent.Bowler.IgnoreSwitch = false;
            }
            else
            {
                Parent.Bowler.SubRole = Main.GameObject.Player.PlayerSubRole.Seamer;
                Parent.Bowler.MoveTo(lastMS, target, 1f * speed3 * (1.0f + ((float)PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].MaxSpeed / 150f * 0.75f)), Parent.Mode, Parent);
                Parent.Bowler.IgnoreSwitch = true;                
                Parent.Bowler.Animation = "runup_fast";
                Parent.Bowler.IgnoreSwitch = false;
            }


            // Centre of the pitch; pulled fielders walk to 48 either side of it in Y.
            Vector3D fielderPos = Main.GameObject.Pitch.Instance(Parent).Position.Copy().Add(new Vector3D((float)(Main.GameObject.PitchDescription.PITCH_WIDTH / 2), (float)(Main.GameObject.PitchDescription.PITCH_LENGTH / 2), 0));

            bool isRight = Main.GameObject.PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].BattingHand == Main.GameObject.PlayerDescription.HandType.Right;

            // Each fielder outside 28% of the boundary ellipse has an even chance of being pulled
            // toward the pitch. The rest, unless slips, may creep 48 in Y when they sit between
            // the 20% and 50% rings.
            for (int i = 0; i < Parent.Fielders; i++)
            {
                if (Cricket.Resources.Maths.Random.Rand.NextDouble () > 0.5 && !IsPointInsideEllipse(Parent.Fielder[i].Position.X, Parent.Fielder[i].Position.Y, Field.Instance(Parent).BoundaryRadiusW * 0.28f, Field.Instance(Parent).BoundaryRadiusH * 0.28f, Main.GameObject.Pitch.Instance(Parent).Position.X + Main.GameObject.PitchDescription.PITCH_WIDTH / 2, Main.GameObject.Pitch.Instance(Parent).Position.Y + Main.GameObject.PitchDescription.PITCH_LENGTH / 2))
                {

                    // Only fielders on the side where X is below the centre for a right-handed
                    // batter, or above it for a left-hander, are moved.
                    bool sideway = (isRight && Parent.Fielder[i].Position.X > Main.GameObject.Pitch.Instance(Parent).Position.X + Main.GameObject.PitchDescription.PITCH_WIDTH / 2) || (!isRight && Parent.Fielder[i].Position.X < Main.GameObject.Pitch.Instance(Parent).Position.X + Main.GameObject.PitchDescription.PITCH_WIDTH / 2);

                    if (!sideway)
                    {
                        // Finds the nearest other fielder. recordUp is true when that fielder's Y
                        // is equal or greater; with no other fielder it stays false.
                        float record = float.MaxValue;
                        bool recordUp = false;
                        for (int j = 0; j < Parent.Fielders; j++)
                        {
                            if (i != j)
                            {
                                float curr = Parent.Fielder[j].Position.Sub(Parent.Fielder[i].Position).Length();
                                if (curr < record)
                                {
                                    record = curr;
                                    if (Parent.Fielder[j].Position.Y < Parent.Fielder[i].Position.Y)
                                        recordUp = false;
                                    else
                                        recordUp = true;

                                }
                            }
                        }

                        // recordUp sends the fielder to the centre Y - 48, otherwise to Y + 48, at
                        // speed 0.125; the shared centre is put back afterwards for the next
                        // fielder.
                        if (recordUp)
                            fielderPos.Y -= 8 * 6;
                        else
                            fielderPos.Y += 8 * 6;
                        Parent.Fielder[i].MoveTo(lastMS, fielderPos.Copy(), 0.25f / 2f, Parent.Mode, Parent);
                        if (recordUp)
                            fielderPos.Y += 8 * 6;
                        else
                            fielderPos.Y -= 8 * 6;
                    }
                }
                else
                    if (Parent.Fielder[i].FieldPosition.IndexOf("slip") == -1 && IsPointInsideEllipse(Parent.Fielder[i].Position.X, Parent.Fielder[i].Position.Y, Field.Instance(Parent).BoundaryRadiusW * 0.5f, Field.Instance(Parent).BoundaryRadiusH * 0.5f, Main.GameObject.Pitch.Instance(Parent).Position.X + Main.GameObject.PitchDescription.PITCH_WIDTH / 2, Main.GameObject.Pitch.Instance(Parent).Position.Y + Main.GameObject.PitchDescription.PITCH_LENGTH / 2) && !IsPointInsideEllipse(Parent.Fielder[i].Position.X, Parent.Fielder[i].Position.Y, Field.Instance(Parent).BoundaryRadiusW * 0.2f, Field.Instance(Parent).BoundaryRadiusH * 0.2f, Main.GameObject.Pitch.Instance(Parent).Position.X + Main.GameObject.PitchDescription.PITCH_WIDTH / 2, Main.GameObject.Pitch.Instance(Parent).Position.Y + Main.GameObject.PitchDescription.PITCH_LENGTH / 2))
                {

                    // Same side rule and nearest-fielder rule as above, but this fielder moves 48
                    // in Y from his own position instead of from the pitch centre.
                    bool sideway = (isRight && Parent.Fielder[i].Position.X > Main.GameObject.Pitch.Instance(Parent).Position.X + Main.GameObject.PitchDescription.PITCH_WIDTH / 2) || (!isRight && Parent.Fielder[i].Position.X < Main.GameObject.Pitch.Instance(Parent).Position.X + Main.GameObject.PitchDescription.PITCH_WIDTH / 2);

                    if (!sideway)
                    {
                        float record = float.MaxValue;
                        bool recordUp = false;
                        for (int j = 0; j < Parent.Fielders; j++)
                        {
                            if (i != j)
                            {
                                float curr = Parent.Fielder[j].Position.Sub(Parent.Fielder[i].Position).Length();
                                if (curr < record)
                                {
                                    record = curr;
                                    if (Parent.Fielder[j].Position.Y < Parent.Fielder[i].Position.Y)
                                        recordUp = false;
                                    else
                                        recordUp = true;

                                }
                            }
                        }

                        Vector3D fp = Parent.Fielder[i].Position.Copy();
                        if (recordUp)
                            fp.Y -= 8 * 6;
                        else
                            fp.Y += 8 * 6;
                        Parent.Fielder[i].MoveTo(lastMS, fp.Copy(), 0.25f / 2f, Parent.Mode, Parent);
                        if (recordUp)
                            fp.Y += 8 * 6;
                        else
                            fp.Y -= 8 * 6;
                    }
                }
            }

            // A CPU batter is reset to his stance before the ball.
            if (TeamManager.Instance.IsCPUBatting(Parent))
            {
                Parent.ResetBatsman();
            }

            // The non-striker keeps his X and walks at 0.125 to 106 behind the second stumps' Y
            // (26 + 40 + 40).
            int couldA = (Parent.InningStatistics[Parent.InningNumber].Facing + 1) % 2;

            Vector3D finalF = new Vector3D(Parent.Batsman[couldA].Position.X, Parent.Stumps[1].Position.Y - 26 - 40, 0);
            finalF.Y -= 40;

            Parent.Batsman[couldA].WalkTo(ms, finalF, 0.25f / 2f, GameInstance.GameMode.None);

            // The bowler enters the run-up sub-state with a looping animation.
            Parent.Bowler.SubState = PlayerSubState.Runup;
            Parent.Bowler.RepeatAnimation = true;
            Parent.Bowler.AnimationDone = false;

            // False lets ProcessInput carry on into the sub-step loop in the same frame.
            return false;
        }
    }
}
