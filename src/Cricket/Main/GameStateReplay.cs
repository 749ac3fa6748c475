/*
 * Plays back the last delivery by moving the players, the stumps and the ball along their recorded
 * frames, letting the user pause, step, scrub and change camera, then hands the scene back. Setup
 * waits for the first ProcessInput call. It picks the start frame from the bowler's recording,
 * saves the ball trail, wait time and names, builds replay objects for each participant, and swaps
 * in the names stored for the last ball. Each later call turns the fractional timeStep into
 * SetReplay calls and an interpolated wait time, advances timeStep by elapsed time and speed, and
 * maps keys and buttons to option indexes. Leaving through case 3 or Back writes the saved state
 * back onto Parent and removes this state.
 */
using System;
using System.Collections.Generic;
using Utility.Graphics;
using Cricket.Main.GameObject.Config;
using Cricket.Utility.Maths;
using Cricket.Main.UI;
using Utility.Input;
using Cricket.Main.GameObject;

namespace Cricket.Main
{
    [Serializable()]
    public class GameStateReplay : GameStateMenu
    {
        /// <summary>
        /// Playback position in recorded frames; the integer part picks the frame and the fraction
        /// blends wait times between that frame and the next.
        /// </summary>
        float timeStep;
        /// <summary>
        /// Frame count of the bowler's recording, refreshed during each ProcessInput; the last
        /// playable frame is maxTimeStep - 1.
        /// </summary>
        int maxTimeStep;
        /// <summary>
        /// Built from the live participants on the first ProcessInput and handed back to them
        /// through SetReplay on exit.
        /// </summary>
        GameObjectReplay ball;
        GameObjectReplay bowler;
        GameObjectReplay keeper;
        List<GameObjectReplay> umpires, batsmen, fielders, stumps;
        Vector2D offset;
        float waitTime;
        BallStatistics bstat;
        public int Camera = -1;
        bool paused = true;
        /// <summary>
        /// Names the participants had before the replay; they are restored on exit.
        /// </summary>
        public List<string> prevNames = new List<string>();
        /// <summary>
        /// Copies of the ball trail taken before the ball is reset.
        /// </summary>
        List<Vector3D> prevTrail = new List<Vector3D>();
        public bool faded = true;
        readonly string[] SPEED = new string[] { "SLOW", "NORMAL", "FAST" };
        /// <summary>
        /// Index into SPEED, from 0 to 2; ProcessInput also uses it to set the frame rate.
        /// </summary>
        public int speed = 1;
        /// <summary>
        /// Recreated by every CreateMenu call, which is why ProcessInput reassigns its Min, Max and
        /// value each frame.
        /// </summary>
        MenuTrackBar bar;
        GameStateDeliver prevState;
        /// <summary>
        /// Set to 300 once playback first reaches the last frame.
        /// </summary>
        float countdown;
        bool counting;
        List<string> toDelete = new List<string>();
        bool wasCatch;
        /// <summary>
        /// First frame shown; stepping back and the jump to start never go below it.
        /// </summary>
        int startIdx;

        /// <summary>
        /// Neither constructor touches Parent; firstRun defers all scene setup to the first
        /// ProcessInput.
        /// </summary>
        public GameStateReplay()
        {
            enterAnimate = false;
            bstat = null;
            firstRun = true;
            Camera = OptionsManager.Instance.Camera;
            CreateMenu();
        }

        public GameStateReplay(BallStatistics b, GameStateDeliver state)
        {
            prevState = state;
            Camera = OptionsManager.Instance.Camera;
            bstat = b;
            firstRun = true;
            CreateMenu();
        }

        /// <summary>
        /// Lays out a row 810 pixels wide, centred on the screen: three 65-pixel buttons 70 apart
        /// at left, left+70 and left+140, then the camera selector from left+210 to left+810. The
        /// track bar above spans the same width. Called again whenever paused, Camera or speed
        /// changes, so the icon, arrows and label follow them.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            this._option = new List<MenuOption>();

            int width = 810;
            int left = OpenGL.INNER_WIDTH / 2 - width / 2;
            int origLeft = left;

            _option.Add(new MenuOptionImage(left, OpenGL.INNER_HEIGHT - UICore.BUTTON_HEIGHT - 10, left + 65, OpenGL.INNER_HEIGHT - 10, 0, false, "gui", "gui", "rw"));  
            left += 70;
            // The middle button shows play while paused and pause while running; both use option
            // index 1.
            if (paused)
                _option.Add(new MenuOptionImage(left, OpenGL.INNER_HEIGHT - UICore.BUTTON_HEIGHT - 10, left + 65, OpenGL.INNER_HEIGHT - 10, 1, false, "gui", "gui", "play"));  
            else
                _option.Add(new MenuOptionImage(left, OpenGL.INNER_HEIGHT - UICore.BUTTON_HEIGHT - 10, left + 65, OpenGL.INNER_HEIGHT - 10, 1, false, "gui", "gui", "pause"));  

            left += 70;   
            _option.Add(new MenuOptionImage(left, OpenGL.INNER_HEIGHT - UICore.BUTTON_HEIGHT - 10, left + 65, OpenGL.INNER_HEIGHT - 10, 2, false, "gui", "gui", "ffw"));

            left += 70;
            // The camera arrows use indexes 100 and 101 and are enabled only while one more step
            // stays in range, since the label reads List[Camera] directly.
            AddMultioptionButton(left, OpenGL.INNER_HEIGHT - UICore.BUTTON_HEIGHT - 10, left + 600, OpenGL.INNER_HEIGHT - 10, 100, Camera > 0, 101, Camera < CameraConfigManager.Instance.List.Count - 1, "CAMERA", CameraConfigManager.Instance.List[Camera].Name, Theme.DefaultFont);

            int bottom = OpenGL.INNER_HEIGHT - UICore.BUTTON_HEIGHT;
            // The bar's bottom sits 15 pixels above bottom, which is 5 pixels above the top of the
            // button row.
            bar = new MenuTrackBar(origLeft, bottom - 15 - UICore.BUTTON_HEIGHT, origLeft + width, bottom - 15, 0,0,0,1);
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                GameInstance.throwup = false;

                // Each bowler frame whose animation contains both bowl and appeal moves startIdx
                // to 10 frames before it, floored at 0. The scan stops at the first non-null frame
                // containing neither. If frames 0 to 24 match and frame 25 does not, startIdx ends
                // at 14.
                for (int i = 0; i < Parent.Bowler.Replay.Count; i++)
                {
                    if (Parent.Bowler.Replay[i] != null && ((PlayerReplay)Parent.Bowler.Replay[i]).Animation.IndexOf("bowl") != -1 && ((PlayerReplay)Parent.Bowler.Replay[i]).Animation.IndexOf("appeal") != -1)
                        startIdx = Math.Max(0,i - 10);

                    if (Parent.Bowler.Replay[i] != null && ((PlayerReplay)Parent.Bowler.Replay[i]).Animation.IndexOf("bowl") == -1 && ((PlayerReplay)Parent.Bowler.Replay[i]).Animation.IndexOf("appeal") == -1)
                        break;
                }

                timeStep = startIdx;

                // The trail is copied before Reset, so the copies in prevTrail outlive the reset
                // and can be restored on exit.
                for (int i = 0; i < Ball.Instance(Parent).Trail.Count; i++)
                    prevTrail.Add(Ball.Instance(Parent).Trail[i].Copy());

                Ball.Instance(Parent).Reset();
                // The live wait time is overwritten every frame during playback, so the original
                // is kept for exit.
                waitTime = Parent.waitTime;
                firstRun = false;
                Parent.Bowler.InReplay = true;
                Parent.Batsman[0].InReplay = true;
                Parent.Batsman[1].InReplay = true;

                for (int i = 0; i < Parent.Fielders; i++)
                {
                    Parent.Fielder[i].InReplay = true;
                    Parent.Fielder[i].catchDir = null;
                }
                Parent.WicketKeeper.catchDir = null;
                Parent.Bowler.catchDir = null;

                // Built after the ball reset and the catchDir clearing; on exit they are passed
                // back to the same objects through SetReplay.
                ball = new BallReplay(Ball.Instance(Parent));
                bowler = new PlayerReplay(Parent.Bowler);
                keeper = new PlayerReplay(Parent.WicketKeeper);
                batsmen = new List<GameObjectReplay>();
                fielders = new List<GameObjectReplay>();
                stumps = new List<GameObjectReplay>();
                umpires = new List<GameObjectReplay>();

                umpires.Add(new PlayerReplay(Parent.Umpires[0]));
                umpires.Add(new PlayerReplay(Parent.Umpires[1]));
                batsmen.Add(new PlayerReplay(Parent.Batsman[0]));
                batsmen.Add(new PlayerReplay(Parent.Batsman[1]));
                for (int i = 0; i < Parent.Fielders; i++)
                    fielders.Add(new PlayerReplay(Parent.Fielder[i]));

                stumps.Add(new StumpsReplay(Parent.Stumps[0]));
                stumps.Add(new StumpsReplay(Parent.Stumps[1]));

                paused = false;

                // prevNames is ordered batsman 0, batsman 1, bowler. Both exits read it by those
                // indexes, so the order must match.
                prevNames.Add(Parent.Batsman[0].Name);
                prevNames.Add(Parent.Batsman[1].Name);
                prevNames.Add(Parent.Bowler.Name);

                // Shows the names recorded for the last ball while the replay runs.
                Parent.Batsman[0].Name = Parent.LastBall.Bat0;
                Parent.Batsman[1].Name = Parent.LastBall.Bat1;
                Parent.Bowler.Name = Parent.LastBall.Bowl;

                // Rebuilt now that paused is false, so the middle button shows pause.
                CreateMenu();
            }

            // For timeStep 4.25, prev is 4, next is 5 and percent is 0.75, so waitTime =
            // WaitTimes[4]*0.75 + WaitTimes[5]*0.25. maxTimeStep still holds the previous call's
            // count here (0 on the first call), and next stays at prev on the last frame. The
            // bounds check skips the blend when either index is outside WaitTimes.
            float percent = 1.0f - (timeStep - (int)timeStep);
            int prev = (int)timeStep;
            int next = prev < maxTimeStep - 1 ? prev + 1 : prev;

            if (prev >= 0 && next >= 0 && prev < Parent.WaitTimes.Count && next < Parent.WaitTimes.Count)
                Parent.waitTime = Parent.WaitTimes[prev] * percent + Parent.WaitTimes[next] * (1.0f - percent);

            // The bowler, keeper, batsmen and stumps are positioned unconditionally. The umpires,
            // fielders and ball below are positioned only while timeStep is inside their own
            // recording, so a shorter recording holds its last set frame.
            Parent.Bowler.SetReplay(timeStep);
            Parent.WicketKeeper.SetReplay(timeStep);
            Parent.Batsman[0].SetReplay(timeStep);
            Parent.Batsman[1].SetReplay(timeStep);
            Parent.Stumps[0].SetReplay(timeStep);
            Parent.Stumps[1].SetReplay(timeStep);

            if (timeStep < Parent.Umpires[0].Replay.Count)
                Parent.Umpires[0].SetReplay(timeStep);

            if (timeStep < Parent.Umpires[1].Replay.Count)
                Parent.Umpires[1].SetReplay(timeStep);

            for (int i = 0; i < Parent.Fielders; i++)
            {
                if (timeStep < Parent.Fielder[i].Replay.Count)
                    Parent.Fielder[i].SetReplay(timeStep);

                // Within this method throwup is cleared only at setup, and it is set whenever a
                // fielder's current animation contains throwball_up.
                if (Parent.Fielder[i].Animation.IndexOf("throwball_up") != -1)
                    GameInstance.throwup = true;

                if (Parent.Fielder[i].Animation.IndexOf("throwball_up") == -1)
                {
                    for (int j = (int)timeStep - 1; j >= 0; j--)
                    {
                        if (j < Parent.Fielder[i].Replay.Count && Parent.Fielder[i].Replay[j] != null && Parent.Fielder[i].Replay[j].Animation.IndexOf("throwball_up") != -1)
                            break;
                    }
                }
            }

            Ball instance = Ball.Instance(Parent);
            if (timeStep < instance.Replay.Count)
                instance.SetReplay(timeStep);

            Parent.Bowler.Timer = 0.0f;
            Parent.WicketKeeper.Timer = 0.0f;
            Parent.Batsman[0].Timer = 0.0f;
            Parent.Batsman[1].Timer = 0.0f;
            Parent.Umpires[0].Timer = 0.0f;
            Parent.Umpires[1].Timer = 0.0f;
            for (int i = 0; i < Parent.Fielders; i++)
                Parent.Fielder[i].Timer = 0.0f;

            // The bowler's recording sets the length of the whole replay, and the bar's range runs
            // from startIdx to that count.
            maxTimeStep = Parent.Bowler.Replay.Count;
            bar.Min = startIdx;
            bar.Max = maxTimeStep;

            if (!paused)
            {
                // The divisor is milliseconds per frame: about 7.67 at speed 0, 5.33 at speed 1
                // and 3.00 at speed 2. At normal speed, 16 ms advances about 3 frames.
                timeStep += ms / (24 - (14f + (speed + 1) * 2.333f));

                // At the end, playback holds on the last frame without pausing; the counting flag
                // makes the countdown start only once.
                if (timeStep > maxTimeStep - 1)
                {
                    timeStep = maxTimeStep - 1;
                    if (!counting)
                    {
                        countdown = 3 * 100;
                        counting = true;
                    }
                }

                bar.SetValue((int)timeStep);
            }
            else
                bar.SetValue((int)timeStep);

            // Falls on every call, paused or not and even before counting starts; it is reset to
            // 300 only the first time the end is reached.
            countdown -= ms / 1;

            UpdateOptionIndex();

            // Keys fake a click on an option index so they share the switch below: left is 0 (step
            // back), right 2 (step forward), up 4 (to start), down 5 (to end), escape 3 (exit) and
            // space 1 (play or pause). When several keys are held, a later key in this list
            // overrides an earlier one.
            if (SDL.Key(SDL.SDLK_LEFT))
            {
                SDL.LeftButton = true;
                _index = 0;
            }

            if (SDL.Key(SDL.SDLK_RIGHT))
            {
                SDL.LeftButton = true;
                _index = 2;
            }

            if (SDL.Key(SDL.SDLK_UP))
            {
                SDL.LeftButton = true;
                _index = 4;
            }

            if (SDL.Key(SDL.SDLK_DOWN))
            {
                SDL.LeftButton = true;
                _index = 5;
            }

            if (SDL.Key(SDL.SDLK_ESCAPE))
            {
                SDL.LeftButton = true;
                _index = 3;
            }

            if (SDL.Key(SDL.SDLK_SPACE))
            {
                SDL.LeftButton = true;
                _index = 1;
            }

            ProcessESC(false, null, Back);

            if (SDL.LeftButton && _index != -1)
            {
                SDL.Clear(false, 300);

                // Indexes 6 to 9 are accepted and ignored.
                switch (_index)
                {
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                        break;
                    // CreateMenu rebuilds the selector so its arrows and label match the new
                    // camera.
                    case 100:
                        Camera--;
                        CreateMenu();
                        break;
                    case 101:
                        Camera++;
                        CreateMenu();
                        break;
                    case 10:
                        // Cycles 0, 1, 2, 0.
                        speed = (speed + 1) % 3;
                        CreateMenu();
                        break;
                    // Steps one frame back, clamped at startIdx. The bar catches up on the next
                    // call, which sets it from timeStep.
                    case 0:
                        timeStep--;
                        if (timeStep < startIdx)
                            timeStep = startIdx;
                        break;
                    case 1:
                        SDL.Clear(false, 300); SDL.LeftButton = false;
                        paused = !paused;
                        // Rebuilt so the middle button swaps between the play and pause icons.
                        CreateMenu();
                        break;
                    case 2:
                        // Steps one whole frame forward from any fractional position, clamped to
                        // the last frame.
                        timeStep++;
                        if (timeStep > maxTimeStep - 1)
                            timeStep = maxTimeStep - 1;
                        bar.SetValue((int)timeStep);
                        break;
                    case 4:
                        
                        timeStep = startIdx;
                        bar.SetValue((int)timeStep);
                        break;
                    case 5:
                        timeStep = maxTimeStep - 1;
                        bar.SetValue((int)timeStep);
                        break;
                    case 3:
                        // Each path is deleted on its own, and a failure is ignored so the
                        // remaining deletions and the exit still run.
                        for (int i = 0; i < toDelete.Count; i++)

                            try
                            {
                                System.IO.File.Delete(toDelete[i]);
                            }
                            catch (Exception)
                            {

                            }
                        // Restoration runs inside the fade-out callback, so the replay keeps
                        // drawing until the fade ends. It restores the wait time, the names in
                        // their setup order, every replay object, the trail copies and InReplay,
                        // then removes this state.
                        ModalRenderFadeOut(delegate
                        {
                            Parent.waitTime = this.waitTime;
                            Parent.Batsman[0].Name = this.prevNames[0];
                            Parent.Batsman[1].Name = this.prevNames[1];
                            Parent.Bowler.Name = this.prevNames[2];
                            Ball.Instance(Parent).SetReplay(ball);
                            Parent.Bowler.SetReplay(bowler);
                            Parent.WicketKeeper.SetReplay(keeper);
                            Parent.Batsman[0].SetReplay(batsmen[0]);
                            Parent.Batsman[1].SetReplay(batsmen[1]);
                            Parent.Umpires[0].SetReplay(umpires[0]);
                            Parent.Umpires[1].SetReplay(umpires[1]);
                            for (int i = 0; i < Parent.Fielders; i++)

                                Parent.Fielder[i].SetReplay(fielders[i]);

                            // Fresh copies are appended, so prevTrail itself never becomes part of
                            // the ball's trail.
                            for (int j = 0; j < this.prevTrail.Count; j++)
                                Ball.Instance(Parent).Trail.Add(this.prevTrail[j].Copy());

                            Parent.Bowler.InReplay = false;
                            Parent.Batsman[0].InReplay = false;
                            Parent.Batsman[1].InReplay = false;
                            for (int i = 0; i < Parent.Fielders; i++)
                                Parent.Fielder[i].InReplay = false;

                            Parent.Umpires[0].InReplay = false;
                            Parent.Umpires[1].InReplay = false;
                            Parent.RemoveState();
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// This is the header "Back" path and the back key's. Unlike case 3, it runs immediately
        /// with no fade.
        /// </summary>
        public void Back()
        {
            Parent.waitTime = this.waitTime;
            Parent.Batsman[0].Name = this.prevNames[0];
            Parent.Batsman[1].Name = this.prevNames[1];
            Parent.Bowler.Name = this.prevNames[2];
            // Unlike the case 3 callback, this leaves the umpires' replay objects and InReplay
            // flags as they are.
            Ball.Instance(Parent).SetReplay(ball);
            Parent.Bowler.SetReplay(bowler);
            Parent.WicketKeeper.SetReplay(keeper);
            Parent.Batsman[0].SetReplay(batsmen[0]);
            Parent.Batsman[1].SetReplay(batsmen[1]);
            for (int i = 0; i < Parent.Fielders; i++)

                Parent.Fielder[i].SetReplay(fielders[i]);

            for (int j = 0; j < this.prevTrail.Count; j++)
                Ball.Instance(Parent).Trail.Add(this.prevTrail[j].Copy());

            Parent.Bowler.InReplay = false;
            Parent.Batsman[0].InReplay = false;
            Parent.Batsman[1].InReplay = false;
            for (int i = 0; i < Parent.Fielders; i++)
                Parent.Fielder[i].InReplay = false;

            Parent.RemoveState();
        }
        
        public override void ProcessVisual(float ms, float ms2)
        {
            // Nothing is drawn once the fade-out has finished.
            if (fadedOut) return;
            if (OptionsManager.Instance.Simulate) Parent.Display(-1); 
            
            // The header's Back button routes through ForceESC to Back.
            UIHeaderManager.Instance.ShowHeader("REPLAY", true, "Back", true,
                () => ForceESC(() => { this.Back(); })
                , null,false, null, AnimatingOut);
            RenderBase(ms);

            bar.Draw();
            // Update returns -1 when the bar was not moved. Otherwise the chosen frame becomes
            // timeStep and playback pauses, and CreateMenu swaps the middle icon to play.
            int ret = bar.Update();
            if (ret != -1)
            {
                timeStep = ret;
                paused = true;
                CreateMenu();
            }

            RenderCursor();
            RenderBack(ms);

            ProcessFadeIn();
        }
    }
}
