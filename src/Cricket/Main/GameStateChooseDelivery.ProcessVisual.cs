/*
 * Draws the bowler's delivery-choice screen each frame and turns a chosen speed band into a
 * concrete speed. ProcessVisual first bails out for quick simulation, active child states, a
 * missing ball model or a CPU bowler. Otherwise it draws a preview for the current subState: the
 * rotated ball model, the pitch target with an accuracy circle, or a slider for speed or movement.
 * It then draws high-index options, the FAST/AVE/SLOW buttons and their sliding animation, the
 * cursor, the base and back layers, and the tutorials. A button press calls CalculateSpeed, which
 * writes the speed field that the speed slider later shows.
 */
using System;
using System.Drawing;

using Resources.Models;
using Resources.Fonts;

using Cricket.Utility.Maths;
using Cricket.Resources.Maths;

using Cricket.Main.UI;
using Cricket.Main.Auxiliary;
using Cricket.Main.GameObject;
using Cricket.Main.GameObject.Config;

using Resources.Textures;
using OpenTK.Graphics.ES11;
using Resources.Sprites;
using Utility.Graphics;
using Utility.Input;

using Font = Resources.Fonts.Font;

namespace Cricket.Main
{
    public partial class GameStateChooseDelivery : GameState
    {
        /// <summary>
        /// Reads the same "delivery-speed" setting that the button and slide-animation code below
        /// checks directly; true only when the stored value equals "true".
        /// </summary>
        public bool CanAnimated
        {
            get
            {
                return SettingsManager.Instance.SettingIs("delivery-speed", "true");
            }
        }

        // ***********************************************************************************
        public override void ProcessVisual(float ms, float ms2)
		{
            // Under quick simulation the simulation view is hidden and nothing else is drawn this
            // frame.
            if (Parent.QuickSim)
            {
                Parent.simulation.Show(false);

                return;
            }

            // A pushed child state, or a Parent.Index other than -1, means another screen owns the
            // display, so this state hides the simulation and draws nothing.
            if (Parent.Child.Count > 0 || Parent.Index != -1)
            {
                Parent.simulation.Show(false);

                return;
            }

            if (Parent.QuickSim)
            {
                Parent.simulation.Show(false);

                return;
            }

			Font font = Theme.DefaultFont;

            // Every preview below depends on the ball model, so a null model skips the whole
            // frame, including the cursor and base rendering at the end.
            if (_model == null)
            {
                return;
            }

            // When the CPU bowls there is nothing for the player to choose; fadedIn is still set
            // so other code sees the screen as shown.
            if (Cricket.Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent))
            {
                fadedIn = true;

                return;
            }
            
			// The per-step preview is drawn only while a choice is still open, for a human bowler,
			// and when IsPracticing is not PracticeMode.None.
			if (subState != ChooseDeliveryState.Done && ! Parent.QuickSim && !Cricket.Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent) && Parent.IsPracticing != GameInstance.PracticeMode.None)
			{
                OpenGL.SetColour(Color.White);

                string title = "";
                string use = "";

                // Picks a header and a key hint for each sub-state; any sub-state not listed
                // leaves both strings empty.
                switch (subState)
                {
                    case ChooseDeliveryState.ChoosePosition:
                        title = "CHOOSE POSITION";
                        use = "\t - lock in position";
                        break;

                    case ChooseDeliveryState.ChooseBall:
                        title = "CHOOSE GRIP & LENGTH";
                        use = "\t - lock in delivery";
                        break;

                    case ChooseDeliveryState.ChooseApproach:
                        title = "SWIPE APPROACH, DIRECTION & SPEED";
                        use = "\t - lock in approach";
                        break;

                    case ChooseDeliveryState.ChooseMovement:
                        title = "CHOOSE MOVEMENT";
                        use = "\u0000/\u0002 - reduce, \u0001/\u0003 - increase, \t - lock in";
                        break;

                    case ChooseDeliveryState.ChooseSpeed:
                        title = "CHOOSE SPEED";
                        use = "\u0000/\u0002 - reduce, \u0001/\u0003 - increase, \t - lock in";
                        break;
                }

                Font titleFont = Theme.DefaultFont;

                System.Drawing.Size sz = titleFont.Measure(title);

                Colour lightLine = new Colour();
                lightLine.Red = 0.75f;
                lightLine.Green = 1.00f;
                lightLine.Blue = 0.75f;
                lightLine.Alpha = 1.00f;

                int x1 = OpenGL.INNER_WIDTH / 2 - 160;
                int x2 = x1;
                int y1 = 20;

                int x4 = x1 + 320;
                int y2 = 50;

                // Grip and length step: darkens the whole screen and renders the ball model on its
                // own in 3D.
                if (subState == ChooseDeliveryState.ChooseBall)
                {
                    OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, Theme.Dark);

                    OpenGL.Color3(1, 1, 1);

                    // The current texture is saved so the model's normal look can be put back
                    // after the preview render.
                    Texture tempTex = _model.Texture;

                    // Spin bowlers get a texture chosen by game mode and a raised camera; other
                    // bowlers keep the model's own texture and a level camera.
                    if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.LegSpin || Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.OffSpin)
                    {
                        OpenGL.SetColour(Color.White);

                        // Beach, HongKongSixes and Slog share one texture; Test splits on
                        // StartTime at 1200; every other mode uses the remaining texture.
                        if (Parent.Mode == GameInstance.GameMode.Beach || Parent.Mode == GameInstance.GameMode.HongKongSixes || Parent.Mode == GameInstance.GameMode.Slog)
                        {
                            _model.Texture = TextureManager.Instance.GetTexture("textures" + Game.PATH_SEPARATOR + "slog_ball_texture.bmp", true);
                        }
                        else if (Parent.Mode == GameInstance.GameMode.Test && Parent.StartTime < 1200)
                        {
                            _model.Texture = TextureManager.Instance.GetTexture("textures" + Game.PATH_SEPARATOR + "test_ball_texture.bmp", true);
                        }
                        else if (Parent.Mode == GameInstance.GameMode.Test)
                        {
							_model.Texture = TextureManager.Instance.GetTexture("textures" + Game.PATH_SEPARATOR + "dn_test_ball_texture.bmp", true);
                        }
                        else
                        {
                            _model.Texture = TextureManager.Instance.GetTexture("textures" + Game.PATH_SEPARATOR + "odi_ball_texture.bmp", true);
                        }

                        OpenGL.SetColour(Color.White);
                        // Sets a 60-degree perspective with near and far planes of 1 and 10000,
                        // and places the camera at (0, -7.25, 5) looking at the origin with Z up.
                        OpenGL.Init3D(60, 1, 10000, false);
                        Parent.LookAt(0, -7.25f, 5, 0, 0, 0, 0, 0, 1);

                        // The shared ball rotation is tilted by 50 degrees (50/360*2π ≈ 0.873 rad)
                        // about X and turned by seamPosition degrees about Z just for this render.
                        // The same amounts are taken off again below in reverse order, so the
                        // ball's stored rotation ends where it started.
                        Cricket.Main.GameObject.Ball.Instance(Parent).rotation.X += (float)(50.0f / 360 * Math.PI * 2);

                        Cricket.Main.GameObject.Ball.Instance(Parent).rotation.Z += seamPosition / 360.0f * (float)Math.PI * 2.0f;

                        _model.Render3D(Parent, Cricket.Main.GameObject.Ball.Instance(Parent).rotation, Vector3D.Zero, "base", 0, false, false, false, true);

                        Cricket.Main.GameObject.Ball.Instance(Parent).rotation.Z -= seamPosition / 360.0f * (float)Math.PI * 2.0f;

                        Cricket.Main.GameObject.Ball.Instance(Parent).rotation.X -= (float)(50.0f / 360 * Math.PI * 2);

                        // Puts back the saved texture and sets all four ball caches to 10000 after
                        // every preview render.
                        _model.Texture = tempTex;
                        Cricket.Main.GameObject.Ball.Instance(Parent).Cache1 = 10000;
                        Cricket.Main.GameObject.Ball.Instance(Parent).Cache2 = 10000;
                        Cricket.Main.GameObject.Ball.Instance(Parent).Cache3 = 10000;
                        Cricket.Main.GameObject.Ball.Instance(Parent).Cache4 = 10000;

                        OpenGL.Stop3D();
                    }
                    else
                    {
                    // Same render as the spin branch, but with the camera at (0, -7, 0), so it
                    // looks along Y at the same height as the ball.
                    OpenGL.SetColour(Color.White);
                    OpenGL.Init3D(60, 1, 10000, false);
                    Parent.LookAt(0, -7, 0, 0, 0, 0, 0, 0, 1);

                    Cricket.Main.GameObject.Ball.Instance(Parent).rotation.X += (float)(50.0f / 360 * Math.PI * 2);

                    Cricket.Main.GameObject.Ball.Instance(Parent).rotation.Z += seamPosition / 360.0f * (float)Math.PI * 2.0f;

                    _model.Render3D(Parent, Cricket.Main.GameObject.Ball.Instance(Parent).rotation, Vector3D.Zero, "base", 0, false, false, false, true);

                    Cricket.Main.GameObject.Ball.Instance(Parent).rotation.Z -= seamPosition / 360.0f * (float)Math.PI * 2.0f;

                    Cricket.Main.GameObject.Ball.Instance(Parent).rotation.X -= (float)(50.0f / 360 * Math.PI * 2);

                    _model.Texture = tempTex;
                    Cricket.Main.GameObject.Ball.Instance(Parent).Cache1 = 10000;
                    Cricket.Main.GameObject.Ball.Instance(Parent).Cache2 = 10000;
                    Cricket.Main.GameObject.Ball.Instance(Parent).Cache3 = 10000;
                    Cricket.Main.GameObject.Ball.Instance(Parent).Cache4 = 10000;

                    OpenGL.Stop3D();
                    }
                }
                else if (subState == ChooseDeliveryState.ChooseApproach)
                {
                    // Approach step: a 320 x 560 box (2*dx by 2*dy) centred on the inner screen
                    // stands for the pitch.
                    int dx = 160;
                    int dy = 280;

                    int x1Dir = OpenGL.INNER_WIDTH / 2 - dx;
                    int x2Dir = x1Dir + dx * 2;

                    int y1Dir = OpenGL.INNER_HEIGHT / 2 - dy;
                    int y2Dir = y1Dir + dy * 2;

                    // Counts as inside only when both the drag start point and the current mouse
                    // point are within the box, so a swipe that begins or ends outside gets no
                    // aiming circle.
                    bool inBox = ((SDL.DragX >= x1Dir) && (SDL.DragY >= y1Dir) && (SDL.DragX <= (x1Dir + dx * 2)) && (SDL.DragY <= (y1Dir + dy * 2)) && (SDL.MouseX >= x1Dir) && (SDL.MouseY >= y1Dir) && (SDL.MouseX <= (x1Dir + dx * 2)) && (SDL.MouseY <= (y1Dir + dy * 2)));

                    OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, Theme.Dark);

                    OpenGL.Color3(1, 1, 1);

                    // The pitch's sprite sheet texture is drawn into the box. Its UVs run from 0
                    // to PITCH_WIDTH/width and PITCH_LENGTH/height, so only the pitch-sized corner
                    // of the sheet is stretched across it.
                    Texture tempTex = TextureManager.Instance.GetTexture(SpritesheetManager.Instance.GetSpriteSheet(Cricket.Main.GameObject.Pitch.Instance(Parent).Sheet).Texture, true);

                    GL.Enable(All.Texture2D);
                    GL.BindTexture(All.Texture2D, tempTex.ID);

                    tempTex.Render(x1Dir, y1Dir, x2Dir, y2Dir, 0, 0, (float)PitchDescription.PITCH_WIDTH / (float)tempTex.Width, (float)PitchDescription.PITCH_LENGTH / (float)tempTex.Height);

                    GL.Disable(All.Texture2D);

                    // The frame turns transparent red while a swipe is inside the box.
                    UICore.DrawFrame(x1Dir, y1Dir, x2Dir, y2Dir, (inBox ? Theme.TransparentRed : Theme.Dark));

                    UICore.DrawTarget(x1Dir, y1Dir, x2Dir, y2Dir);

                    if (inBox)
                    {
                        // Any swipe inside the box marks HasSetField.
                        HasSetField = true;

                        // Pace is the bowler's Skill divided by 100 and damps several of the error
                        // terms below.
                        float pace = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Skill / 100;

                        bool spin = false;

                        switch (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type)
                        {
                            case PlayerDescription.BowlerType.LegSpin:
                            case PlayerDescription.BowlerType.OffSpin:
                                spin = true;
                                break;
                        }

                        float runs = 0;
                        int balls = 0;

                        // Economy uses the runs of the bowler's last completed over plus the
                        // current over. The ball count is 6 plus the valid balls bowled so far
                        // this over. A bowler with no completed over keeps runs and balls at 0, so
                        // eco is 0.
                        if (Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Over.Count > 0)
                        {
                            runs = Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Over[Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.Bowler.Name].Over.Count - 1].Runs;

                            runs += Parent.InningStatistics[Parent.InningNumber].CurrentOver.Runs;

                            balls = 6 + Parent.InningStatistics[Parent.InningNumber].CurrentOver.ValidBalls;
                        }

                        // Converts the rate to runs per six balls; for example 10 runs over 9
                        // balls gives 10/9*6 ≈ 6.67.
                        float eco = balls > 0 ? (runs / balls) : 0;

                        eco *= 6;

                        float fitness = Parent.Bowler.Stamina / 10.0f;

                        float ideal = spin ? 9 : 8;

                        // Rash is a spread built from three terms. The first is the stamina gap
                        // from the ideal (9 for spin, 8 otherwise), capped at 5 and damped by
                        // pace. The second is the economy above 4, capped at 4 and left out in
                        // Test. The third is field water, capped at 1 and weighted 2.5. Example:
                        // pace 0.8, stamina 6, eco 6.67, dry field gives 2*0.8 + 2.67 + 0 = 4.27.
                        float rash = Math.Min(5, Math.Abs(ideal - Parent.Bowler.Stamina)) * (1.0f - pace * 0.25f)
                            + (Parent.Mode != GameInstance.GameMode.Test ? Math.Max(0, Math.Min(eco - 4, 4)) : 0) * 1
                            + Math.Min(Cricket.Main.GameObject.Field.Instance(Parent).AverageWater, 1) * 2.5f;

                        // Lower pace adds up to 10 more, and weaker BowlingControl adds up to 10
                        // (the gap from 100, capped at 50, then divided by 5). Continuing the
                        // example with control 70: 4.27 + 2 + 6 = 12.27.
                        rash += (1 - pace) * 10;
                        rash += (Math.Min(50, 100 - Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingControl) / 5);

                        if (!Cricket.Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent))
                        {
                            // Spread grows through the over: with 3 valid balls and pace 0.8 the
                            // factor is 1 + 0.5*0.92 = 1.46, taking 12.27 to about 17.9.
                            rash *= 1 + Parent.InningStatistics[Parent.InningNumber].CurrentOver.ValidBalls / 6.0f * (1.0f - 0.1f * pace);
                        }
                        else
                        {
                            rash *= 1 + Parent.InningStatistics[Parent.InningNumber].CurrentOver.ValidBalls / 6.0f * (1.0f - 0.1f * pace);
                        }

                        if (Parent.Mode == GameInstance.GameMode.Test)
                        {
                            // In Test an older ball adds to the spread: each ball of BallAge past
                            // 30 adds 0.5/30, so age 60 multiplies by 1.5.
                            rash *= (1.0f + Math.Max(0, Parent.BallAge - 30) / 30.0f * 0.5f);
                        }	

                        // Caps the built-up spread at 15 before the bowler's own Rash factor is
                        // applied, so the example's 17.9 becomes 15.
                        if (rash > 15)
                        {
                            rash = 15;
                        }

                        // The bowler's Rash rating scales the capped value by 1 + Rash*0.125*(1 +
                        // wet), so the final figure can go above 15.
                        rash *= (1.0f + Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Rash * 0.125f * (1.0f + Parent.wet));

                        // Converts the spread from pitch units into screen pixels, using the
                        // half-width dx against PITCH_WIDTH.
                        rash = rash / PitchDescription.PITCH_WIDTH * dx;

                        GL.LineWidth(4);
						// The circle centred on the mouse shows the possible landing area. Its
						// radius is twice the scaled spread, drawn with a 4-pixel line, and the
						// width is restored to 1 afterwards.
						OpenGL.DrawCircle(SDL.MouseX, SDL.MouseY, rash * 2, Colour.White, 16);
                        GL.LineWidth(1);

                        // The yellow line traces the swipe from its start point to the current
                        // mouse position.
                        OpenGL.DrawLine(SDL.DragX, SDL.DragY, SDL.MouseX, SDL.MouseY, Colour.Yellow, 6);
                    }
                }
                else if (subState == ChooseDeliveryState.ChooseSpeed)
                {
                    // Speed step: a small window above the centre holds the label and a slider
                    // below it.
                    string sMessage = "SPEED";

                    Size s = font.Measure(sMessage);

                    UICore.DrawWindow(OpenGL.INNER_WIDTH / 2 - s.Width / 2 - 10, OpenGL.INNER_HEIGHT / 2 - 33,
                        OpenGL.INNER_WIDTH / 2 + s.Width / 2 + 10, OpenGL.INNER_HEIGHT / 2 - 3, null);

                    // The label is drawn four times in black, offset one pixel left, right, up and
                    // down, and then in white on top, giving an outlined look.
                    GL.Color4((byte)0, (byte)0, (byte)0, (byte)255);
                    font.Render(OpenGL.INNER_WIDTH / 2 - s.Width / 2 - 1, OpenGL.INNER_HEIGHT / 2 - 18 + s.Height / 2, sMessage, false);
                    font.Render(OpenGL.INNER_WIDTH / 2 - s.Width / 2 + 1, OpenGL.INNER_HEIGHT / 2 - 18 + s.Height / 2, sMessage, false);
                    font.Render(OpenGL.INNER_WIDTH / 2 - s.Width / 2, OpenGL.INNER_HEIGHT / 2 - 18 + s.Height / 2 - 1, sMessage, false);
                    font.Render(OpenGL.INNER_WIDTH / 2 - s.Width / 2, OpenGL.INNER_HEIGHT / 2 - 18 + s.Height / 2 + 1, sMessage, false);

                    OpenGL.SetColour(Color.White);
                    font.Render(OpenGL.INNER_WIDTH / 2 - s.Width / 2, OpenGL.INNER_HEIGHT / 2 - 18 + s.Height / 2, sMessage, false);

                    // The slider range comes from the active bowler's minimum and maximum speeds
                    // for this game.
                    float min = GameStatePlayerRecords.GetMinSpeed(Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent), Parent);
                    float max = GameStatePlayerRecords.GetMaxSpeed(Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent), Parent);

					// One slider object is shared with the movement step. A unit of "km/h" marks a
					// speed slider, so it is rebuilt when missing or when the current one has an
					// empty unit.
					if (slider == null || slider.Unit.Length == 0)
					{
						slider = new Cricket.Main.UI.MenuSlider(OpenGL.INNER_WIDTH / 2 - 100, OpenGL.INNER_HEIGHT / 2 + 2, OpenGL.INNER_WIDTH / 2 + 100, OpenGL.INNER_HEIGHT / 2 + 32, min, max, speed, 1, "km/h", "", null, false, false, false);
					}

					// Range and value are written each frame, so the slider always shows the
					// current speed field and the current bowler's limits.
					slider.Min = min;
					slider.Max = max;
					slider.Value = speed;

                    slider.Draw(-1, ms, false);
                }
                else if (subState == ChooseDeliveryState.ChooseMovement && Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType != PlayerDescription.BallType.ArmBall && Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType != PlayerDescription.BallType.Normal && Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType != PlayerDescription.BallType.TopSpin && Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType != PlayerDescription.BallType.Flipper)
                {
                    string sMessage = "SEAM";

                    // The label comes from the delivery type's name in lower case: a name
                    // containing "swing" shows SWING, one containing "spin" shows SPIN, and
                    // anything else stays SEAM. SwingLeg gives SWING, LegSpin gives SPIN and
                    // SeamOff gives SEAM.
                    if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType.ToString().ToLower().IndexOf("swing") != -1)
                    {
                        sMessage = "SWING";
                    }
                    else if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType.ToString().ToLower().IndexOf("spin") != -1)
                    {
                        sMessage = "SPIN";
                    }

                    Size s = font.Measure(sMessage);

                    UICore.DrawWindow(OpenGL.INNER_WIDTH / 2 - s.Width / 2 - 10, OpenGL.INNER_HEIGHT / 2 - 33,
                        OpenGL.INNER_WIDTH / 2 + s.Width / 2 + 10, OpenGL.INNER_HEIGHT / 2 - 3, null);

                    GL.Color4((byte)0, (byte)0, (byte)0, (byte)255);
                    font.Render(OpenGL.INNER_WIDTH / 2 - s.Width / 2 - 1, OpenGL.INNER_HEIGHT / 2 - 18 + s.Height / 2, sMessage, false);
                    font.Render(OpenGL.INNER_WIDTH / 2 - s.Width / 2 + 1, OpenGL.INNER_HEIGHT / 2 - 18 + s.Height / 2, sMessage, false);
                    font.Render(OpenGL.INNER_WIDTH / 2 - s.Width / 2, OpenGL.INNER_HEIGHT / 2 - 18 + s.Height / 2 - 1, sMessage, false);
                    font.Render(OpenGL.INNER_WIDTH / 2 - s.Width / 2, OpenGL.INNER_HEIGHT / 2 - 18 + s.Height / 2 + 1, sMessage, false);

                    OpenGL.SetColour(Color.White);
                    font.Render(OpenGL.INNER_WIDTH / 2 - s.Width / 2, OpenGL.INNER_HEIGHT / 2 - 18 + s.Height / 2, sMessage, false);

                    // The slider runs from 0 to the bowler's maximum for the chosen swing, seam or
                    // spin direction. Each branch writes the same delivery type back unchanged.
                    float min = 0;
                    float max = 0;

                    if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.Normal)
                    {
                        min = 0;
                        max = 0;

                        Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.Normal;
                    }
                    else if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.SwingLeg)
                    {
                        min = 0;
                        max = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSwingLeg;

                        Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.SwingLeg;
                    }
                    else if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.SwingOff)
                    {
                        min = 0;
                        max = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSwingOff;

                        Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.SwingOff;
                    }
                    else if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.SeamLeg)
                    {
                        min = 0;
                        max = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSeamLeg;

                        Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.SeamLeg;
                    }
                    else if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.SeamOff)
                    {
                        min = 0;
                        max = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSeamOff;

                        Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.SeamOff;
                    }
                    else if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.LegSpin)
                    {
                        min = 0;
                        max = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSpinLeg;

                        Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.LegSpin;
                    }
                    else if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.OffSpin)
                    {
                        min = 0;
                        max = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSpinOff;

                        Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.OffSpin;
                    }
                    else if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.ArmBall)
                    {
                        min = 0;
                        max = 0;

                        Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.ArmBall;
                    }
                    else if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.TopSpin)
                    {
						min = 0;
						max = 0;

						Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.TopSpin;
					}
                    else if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType == PlayerDescription.BallType.Flipper)
                    {
						min = 0;
						max = 0;

						Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).DeliveryType = PlayerDescription.BallType.Flipper;
					}

					// The reverse of the speed step's check: a slider with a non-empty unit is a
					// speed slider, so it is replaced by a unitless movement slider bound to the
					// special field.
					if (slider == null || slider.Unit.Length > 0)
					{
						slider = new Cricket.Main.UI.MenuSlider(OpenGL.INNER_WIDTH / 2 - 100, OpenGL.INNER_HEIGHT / 2 + 2, OpenGL.INNER_WIDTH / 2 + 100, OpenGL.INNER_HEIGHT / 2 + 32, min, max, special, 1, "", "", null, true, false, false);
					}

					slider.Min = min;
					slider.Max = max;
					slider.Value = special;

                    slider.Draw(-1, ms, false);

                    OpenGL.SetColour(Color.White);
                }
            }	

            // Options are drawn from last to first, and only those whose Index is above 999 are
            // drawn here.
            for (int p = _option.Count - 1; p >= 0; p--)
            {
                if (_option[p].Index > 999)
                {
                    _option[p].Draw(_index, ms, false);
                }
            }

            // Any mouse movement resets the cursor timer that counts down near the end of this
            // method.
            if (SDL.DeltaX != 0 || SDL.DeltaY != 0)
            {
                wakeup = 3;
            }

            int x1B = OpenGL.INNER_WIDTH / 2 - 58;
            int x2B = x1B + 116;

            int y1B = OpenGL.INNER_HEIGHT - 72;
            int y2B = y1B + 56;

            // The FAST/AVE/SLOW buttons appear only for a human bowler during the grip and length
            // step, and only when the delivery-speed setting is on.
            if (!Cricket.Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent))
            {
                if (subState == ChooseDeliveryState.ChooseBall)
                {
                    if (SettingsManager.Instance.SettingIs("delivery-speed", "true"))
                    {
                        OpenGL.Init2D();

                        int buttonX = 140;
                        int buttonY = 64;
                        int buttonLeft = 20;
                        // Leaves room for three 64-pixel buttons with their gaps above the bottom
                        // edge (INNER_HEIGHT - 232). lengthY shifts the whole column down while it
                        // slides out of view.
                        int y = OpenGL.INNER_HEIGHT - buttonY - 20 - buttonY - 10 - buttonY - 10 + (int)lengthY;

                        PlayerDescription pd = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent);

                        y += 10;

                        // Each button is 132 x 56 and highlighted when its index matches locked. A
                        // press stores 0, 1 or 2 in locked, computes speed from it and sets next.
                        if (UICore.DrawImmediateButton(buttonLeft, y, buttonLeft + buttonX - 8, y + buttonY - 8, 0, "FAST", locked == 0, false, true))
                        {
                            locked = 0;

                            CalculateSpeed(pd);

                            next = true;
                        }

                        y += buttonY + 10;

                        if (UICore.DrawImmediateButton(buttonLeft, y, buttonLeft + buttonX - 8, y + buttonY - 8, 0, "AVE", locked == 1, false, true))
                        {
                            locked = 1;

                            CalculateSpeed(pd);

                            next = true;
                        }

                        y += buttonY + 10;

                        if (UICore.DrawImmediateButton(buttonLeft, y, buttonLeft + buttonX - 8, y + buttonY - 8, 0, "SLOW", locked == 2, false, true))
                        {
                            locked = 2;

                            CalculateSpeed(pd);

                            next = true;
                        }

                        OpenGL.Stop2D();
                    }
                }
            }

            // Once hudY passes 47, the button column's slide speeds up by half each frame (2
            // becomes 3, then 4.5, then 6.75). speedDir sets the direction. lengthY stops at initY
            // going out or at 0 coming back, and the slide halts there. A ySpeed of 0 stays 0, so
            // the slide moves only after ySpeed has been set elsewhere.
            if (Parent.hudY > 47)
            {
                if (SettingsManager.Instance.SettingIs("delivery-speed", "true"))
                {
                    ySpeed *= 1.5f;
                    lengthY += ySpeed * speedDir;

                    if (lengthY > initY && speedDir > 0)
                    {
                        lengthY = initY;

                        ySpeed = 0;
                    }

                    if (lengthY < 0 && speedDir < 0)
                    {
                        lengthY = 0;

                        ySpeed = 0;
                    }
                }
            }

			// The cursor is drawn only without a gamepad or when the mouse overrides it. The timer
			// of 3 loses ms/30 each frame, so the cursor stays for about 90 ms after the last
			// movement, about six frames at 16 ms.
			if (! SDL.UseGamepad || SDL.shouldMouseOverride)
			{
				if (wakeup > 0)
				{
					wakeup -= ms / 30;

					RenderCursor();
				}
			}

            firstRender = false;

			// Base layers are drawn after the step previews and buttons. The back control is left
			// out during the approach swipe.
			RenderBase(ms);

			if (subState != ChooseDeliveryState.ChooseApproach)
			{
				RenderBack(ms);
			}

            tutorialAux.HandleChooseTutorials(this, null);
        }

        /// <summary>
        /// Turns the locked band into a speed between the bowler's minimum and maximum. Spinners
        /// use 0.8 (FAST), 0.4 (AVE) or a random value in [0, 0.25) (SLOW). Other bowlers use 1.0,
        /// 0.75 or a random value in [0.25, 0.5). A locked value outside 0 to 2 keeps 0.5. The pd
        /// argument picks the branch, but the range comes from the active bowler.
        /// </summary>
        public void CalculateSpeed(PlayerDescription pd)
        {
            float min = GameStatePlayerRecords.GetMinSpeed(PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent), Parent);
            float max = GameStatePlayerRecords.GetMaxSpeed(PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent), Parent);

            speed = 0.5f;

            switch (pd.Type)
            {
                case PlayerDescription.BowlerType.LegSpin:
                case PlayerDescription.BowlerType.OffSpin:
                    if (locked == 0)
                    {
                        speed = 0.8f;
                    }
                    else if (locked == 1)
                    {
                        speed = 0.4f;
                    }
                    else if (locked == 2)
                    {
                        speed = (float)r.NextDouble() * 0.25f;
                    }
                    break;

                default:
                    if (locked == 0)
                    {
                        speed = 1.0f;
                    }
                    else if (locked == 1)
                    {
                        speed = 0.75f;
                    }
                    else if (locked == 2)
                    {
                        speed = 0.25f + (float)r.NextDouble() * 0.25f;
                    }
                    break;
            }

            // Adds jitter of up to ±0.1. Because the band value is not clamped afterwards, FAST
            // for a pace bowler can reach 1.1 and end up to a tenth of the range above max.
            speed = speed - 0.1f + 0.2f * (float)r.NextDouble();

            // Maps the fraction onto the range: with min 120, max 150 and a fraction of 0.75,
            // speed is 120 + 30*0.75 = 142.5.
            speed = min + (max - min) * speed;
        }
    }
}
