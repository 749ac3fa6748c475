/*
 * Shows one-time coaching popups during a cricket match, and can also show a tutorial picked at
 * random. The static RenderTutorial* methods each open a modal through
 * UI.UICore.ModalMessageAsModal, and some pass a draw action that shows key or stick images. The
 * instance Handle* methods are polled from game states. They check whether a human controls the
 * relevant side, and they store "true" under SettingsManager keys of the form "tutorial-..." so
 * each popup appears once. Popups raised by Handle* are wrapped in state.ModalRenderFadeOut, and
 * most dismissal actions call state.ModalRenderFadeIn, which then runs the caller's callback. The
 * static timing fields are shared by CanShowRandomTutorial, which gates the random tutorial, and
 * ModalRandomTutorial, which picks and shows it.
 */
using System;
using System.Collections.Generic;

using Cricket.Main;
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using Cricket.Main.GameObject.Config;

using Utility.Graphics;
using Utility.Input;

using TIMER = System.Timers;

namespace Cricket.Main.Auxiliary
{
    /// <summary>
    /// One instance belongs to a GameInstance and serves the Handle* methods. The render methods,
    /// the tutorial list and the timing fields are static, so every instance shares them.
    /// </summary>
    public class TutorialAux
    {
        /// <summary>
        /// Common signature of the RenderTutorial* methods, so they can be stored in Callbacks and
        /// called by index. checkInput is forwarded twice to ModalMessageAsModal, and callback
        /// becomes the dismissal action in the methods that pass it on.
        /// </summary>
        public delegate void RenderTutorial(
            GameState state = null,
            Boolean checkInput = true,
            Action callback = null
        );
        /// <summary>
        /// Game whose bowler, batsmen, innings statistics and career flag the Handle* methods read;
        /// IsCPUBowling and IsCPUBatting are asked about this instance.
        /// </summary>
        public GameInstance Parent;
        /// <summary>
        /// Single-shot timer created the first time the seam tutorial is shown; after 10 seconds it
        /// marks the delivery-speed tutorial as seen through OnTimedEvent.
        /// </summary>
        private TIMER.Timer timer;

        /// <summary>
        /// Ten tutorials that ModalRandomTutorial indexes from 0 to 9, so their order fixes which
        /// tutorial each minute value maps to. RenderTutorialDeliverySpeed is not in the list and
        /// only appears through HandleChooseTutorials.
        /// </summary>
        public static List<RenderTutorial> Callbacks = new List<RenderTutorial>
        {
            RenderTutorialBatMove,
            RenderTutorialBatShot,
            RenderTutorialBatShot2,
            RenderTutorialReturn,
            RenderTutorialRun,
            RenderTutorialSprint,
            RenderTutorialDelivery,
            RenderTutorialDeliveryType,
            RenderTutorialField,
            RenderTutorialAppeal
        };

        /// <summary>
        /// Tick, in 100 ns units, at which the current random-tutorial window began; -1 until
        /// CanShowRandomTutorial first runs.
        /// </summary>
        public static Int64 startTick = -1;
        /// <summary>
        /// Reference tick for measuring gaps between calls; CanShowRandomTutorial and
        /// ModalRandomTutorial move it forward, and the gap from it decides resets and eligibility.
        /// </summary>
        public static Int64 lastTick = -1;
        /// <summary>
        /// True until ModalRandomTutorial first runs. While true, CanShowRandomTutorial skips the
        /// gap rule and only moves lastTick when it resets the window.
        /// </summary>
        public static Boolean firstTutorial = true;

        public TutorialAux(GameInstance _parent)
        {
            this.Parent = _parent;
        }

        /// <summary>
        /// Decides whether a random tutorial may be shown now, counting in ticks where 10,000,000
        /// ticks make one second. The window restarts on the first call or after a 5 s gap, and the
        /// answer is true only once the window is at least 3 s old. Example after the first
        /// tutorial, with calls every frame: lastTick moves forward whenever more than 0.1 s has
        /// passed, so diff stays under 1 s and the result turns true 3 s into the window. A single
        /// 2 s pause makes that call return false.
        /// </summary>
        public static Boolean CanShowRandomTutorial()
        {
            var now = DateTime.Now.Ticks;
            // 50,000,000 ticks is 5 s. A first call, or a gap that long, resets both the window
            // start and the reference tick, so started is about zero and this call returns false.
            if (startTick == -1 || now - lastTick >= 50000000) // 5s
            {
                startTick = now;
                lastTick = now;
            }
            // Both differences read the clock again, slightly after now. started is the age of the
            // window and diff is the time since the reference tick.
            var started = DateTime.Now.Ticks - startTick;
            var diff = DateTime.Now.Ticks - lastTick;
            // 1,000,000 ticks is 0.1 s. The reference tick follows frequent calls, but diff is
            // already computed, so this call's result still uses the gap as it was before the
            // update.
            if (!firstTutorial && diff > 1000000) // 1s
            {
                lastTick = now;
            }
            // 30,000,000 ticks is 3 s and 10,000,000 is 1 s. Before the first tutorial, lastTick
            // stays at the window start. With steady calls the result is therefore true from 3 s
            // until the 5 s reset, then false again for the next 3 s.
            return started >= 30000000 && (firstTutorial || diff <= 10000000); // 10s
        }

        /// <summary>
        /// Shows one tutorial chosen from the wall-clock minute and restarts the gap that
        /// CanShowRandomTutorial measures. The message opens without input checking and with no
        /// callback.
        /// </summary>
        public static void ModalRandomTutorial(GameState state = null)
        {
            // Clearing firstTutorial switches CanShowRandomTutorial to the rule that requires
            // calls less than 1 s apart.
            firstTutorial = false;
            var ticks = DateTime.Now.Ticks;
            lastTick = ticks;
            // Minutes since the tick origin, so the chosen index changes once a minute. Example:
            // 1,054,321,987.4 total minutes mod 10 gives 7.4, which the cast turns into 7,
            // RenderTutorialDeliveryType.
            var minutes = TimeSpan.FromTicks(ticks).TotalMinutes;
            var id = (int) (minutes % TutorialAux.Callbacks.Count);
            // The state given by the caller, possibly null, is passed through. With null state,
            // RenderTutorialField falls back to the appeal message.
            TutorialAux.Callbacks[id](state, false);
        }

        /// <summary>
        /// Explains tapping Run again to go faster. Its dismissal action is always empty, whatever
        /// callback is given.
        /// </summary>
        public static void RenderTutorialSprint(GameState state = null, bool checkInput = true, Action callback = null)
        {
            UI.UICore.ModalMessageAsModal(
                "You've set off for a run. The batsmen are only jogging now, but they can go faster if you tap Run again.", 150, () => { }, state, checkInput, checkInput, () => { }
            );
        }

        /// <summary>
        /// Asks the batsman to return to the crease. The given callback, or an empty action when it
        /// is null, runs on dismissal; HandleRunningTutorials relies on this to fade back in.
        /// </summary>
        public static void RenderTutorialReturn(GameState state = null, bool checkInput = true, Action callback = null)
        {
            UI.UICore.ModalMessageAsModal(
                "You're out of your crease! Tap Back to return.", 150, () => { }, state, checkInput, checkInput, callback ?? (() => { })
            );
        }

        /// <summary>
        /// Explains Run and Back after a hit; its dismissal action is always empty, whatever
        /// callback is given.
        /// </summary>
        public static void RenderTutorialRun(GameState state = null, bool checkInput = true, Action callback = null)
        {
            UI.UICore.ModalMessageAsModal(
                "Now that you've hit the ball you can take a run. Tap Run to run and Back to return.", 150, () => { }, state, checkInput, checkInput, () => { }
            );
        }

        /// <summary>
        /// Shown by HandleRunupTutorials the first time a human bats, and by the random picker at
        /// index 0. It passes callback through, so the fade-in follows dismissal.
        /// </summary>
        public static void RenderTutorialBatMove(GameState state = null, bool checkInput = true, Action callback = null)
        {
            UI.UICore.ModalMessageAsModal(
                "You can move around the crease by swiping the right stick.", 150, () => { }, state, checkInput, checkInput, callback ?? (() => { })
            );
        }

        /// <summary>
        /// Lists the shot controls. The draw action tests SDL.useGamepad each time it runs and
        /// draws either a keyboard grid or one stick image. The second argument is picked once at
        /// the call: 60 with a gamepad, 150 otherwise.
        /// </summary>
        public static void RenderTutorialBatShot(GameState state = null, bool checkInput = true, Action callback = null)
        {
            // Declared outside the draw action and captured by it; every run of the action assigns
            // both before using them.
            Int32 x;
            Int32 y;
            UI.UICore.ModalMessageAsModal(
                "When you're ready to play your shot tap the left pad. You can tap the center of the left stick to play a defensive shot.",
                SDL.useGamepad ? 60 : 150, () =>
                {
                    // Keyboard layout: three rows of 100-pixel cells, Q W E, then A _ D, then Z X
                    // C. Each row sits 25 pixels further right and 100 pixels lower than the one
                    // above. With INNER_WIDTH 800, the cells start at x 225, 325, 425 on y 50; at
                    // 250 and 450 on y 150; and at 275, 375, 475 on y 250. The first float value
                    // rises by 45 going round the grid: D 0, C 45, X 90, Z 135, A 180, Q 225, W
                    // 270, E 315.
                    if (!SDL.useGamepad)
                    {
                        x = OpenGL.INNER_WIDTH / 2 - 175;
                        y = 50;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" +
                            Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_Q.png", "Late cut", 225f, 70f
                        );
                        x += 100;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" +
                            Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_W.png", "Reverse sweep", 270f, 50f
                        );
                        x += 100;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" +
                            Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_E.png", "Leg glance", 315f, 70f
                        );
                        x = OpenGL.INNER_WIDTH / 2 - 175 + 25;
                        y += 100;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" +
                            Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_A.png", "Cut", 180f, 70f
                        );
                        // Two steps skip the middle cell of the row, leaving a gap between A and
                        // D.
                        x += 100;
                        x += 100;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR +
                            "controls" + Game.PATH_SEPARATOR + "Keyboard_White_D.png", "Sweep", 0f, 70f
                        );
                        x = OpenGL.INNER_WIDTH / 2 - 175 + 50;
                        y += 100;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR +
                            "controls" + Game.PATH_SEPARATOR + "Keyboard_White_Z.png", "Cover drive", 135f, 70f
                        );
                        x += 100;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR +
                            "controls" + Game.PATH_SEPARATOR + "Keyboard_White_X.png", "Straight drive", 90f, 50f
                        );
                        x += 100;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR +
                            "controls" + Game.PATH_SEPARATOR + "Keyboard_White_C.png", "On drive", 45f, 70f
                        );
                    }
                    else
                    {
                        // Centers one 100-pixel image horizontally: half the inner width minus
                        // half the image.
                        x = OpenGL.INNER_WIDTH / 2 - 50;
                        y = 140;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" +
                            Game.PATH_SEPARATOR + "360_Right_Stick.png", "Push the stick to play a shot", 225f, 70f
                        );
                    }
                }, state, checkInput, checkInput, callback ?? (() => { })
            );
        }

        /// <summary>
        /// Second batting tutorial in the random list. With a keyboard it shows text only; with a
        /// gamepad it shows the same stick image as RenderTutorialBatShot. Its dismissal action is
        /// always empty.
        /// </summary>
        public static void RenderTutorialBatShot2(GameState state = null, bool checkInput = true, Action callback = null)
        {
            UI.UICore.ModalMessageAsModal(
                "When you're ready to play your shot tap around the pitch in the direction you want to play the ball.",
                SDL.useGamepad ? 60 : 150, () =>
                {
                    if (SDL.useGamepad)
                    {
                        Int32 x = OpenGL.INNER_WIDTH / 2 - 50;
                        Int32 y = 140;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" +
                            Game.PATH_SEPARATOR + "360_Right_Stick.png", "Push the stick to play a shot", 225f, 70f
                        );
                    }
                }, state, checkInput, checkInput, () => { }
            );
        }

        /// <summary>
        /// Explains the appeal dial. HandleDeliveryTutorials shows it once, and RenderTutorialField
        /// uses it outside career mode. The keyboard branch draws one key image; the gamepad branch
        /// draws the right stick labelled for fielding.
        /// </summary>
        public static void RenderTutorialAppeal(GameState state = null, bool checkInput = true, Action callback = null)
        {
            UI.UICore.ModalMessageAsModal(
                "You have a chance to appeal for a catch/LBW. The dial in the shows how much time you have left. If you want to appeal tap the screen.", 60,
                () =>
                {
                    if (!SDL.useGamepad)
                    {
                        var x = OpenGL.INNER_WIDTH / 2 - 50;
                        var y = 140;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" +
                            Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_S.png", "Tap to appeal", 215f,
                            70f
                        );
                    }
                    else
                    {
                        Int32 x = OpenGL.INNER_WIDTH / 2 - 50;
                        Int32 y = 140;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR +
                            "controls" + Game.PATH_SEPARATOR + "360_Right_Stick.png", "Push to field", 225f, 70f
                        );
                    }
                }, state, checkInput, checkInput, callback ?? (() => { })
            );
        }

        /// <summary>
        /// Chooses between two messages. With no state, or outside career mode, it calls
        /// RenderTutorialAppeal with the same arguments, so callback runs there. In career mode it
        /// shows the fielding timing message, whose dismissal action is always empty.
        /// </summary>
        public static void RenderTutorialField(GameState state = null, bool checkInput = true, Action callback = null)
        {
            // A null state short-circuits before state.Parent is read.
            if (state == null || !state.Parent.isCareer)
            {
                TutorialAux.RenderTutorialAppeal(state, checkInput, callback);
            }
            else
            {
                UI.UICore.ModalMessageAsModal(
                    "When you're ready to field the ball tap the screen. If your timing is off you will fumble the ball.", 60,
                    () =>
                    {
                        if (!SDL.useGamepad)
                        {
                            var x = OpenGL.INNER_WIDTH / 2 - 50;
                            var y = 140;
                            UI.UICore.DrawHelpImage(
                                x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" +
                                Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_S.png", "Tap to field", 215f,
                                70f
                            );
                        }
                        else
                        {
                            Int32 x = OpenGL.INNER_WIDTH / 2 - 50;
                            Int32 y = 140;
                            UI.UICore.DrawHelpImage(
                                x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" +
                                Game.PATH_SEPARATOR + "360_Right_Stick.png", "Push to field", 225f, 70f
                            );
                        }
                    }, state, checkInput, checkInput, () => { }
                );
            }
        }

        /// <summary>
        /// Follow-up to a seam message, reached only from HandleChooseTutorials while the
        /// delivery-speed setting is unset. Its second argument is 0 and it draws nothing.
        /// </summary>
        public static void RenderTutorialDeliverySpeed(GameState state = null, bool checkInput = true, Action callback = null)
        {
            UI.UICore.ModalMessageAsModal(
                "Great, you've adjusted the seam position. Now pick a speed from the list on the left of your screen. " +
                "NOTE: you can still adjust the seam position before picking your speed.",
                0, () => { }, state, checkInput, checkInput, callback ?? (() => { })
            );
        }

        /// <summary>
        /// Explains the bowling swipe. HandleChooseTutorials shows it once when the approach is
        /// chosen, and its callback starts the fade-in.
        /// </summary>
        public static void RenderTutorialDelivery(GameState state = null, bool checkInput = true, Action callback = null)
        {
            UI.UICore.ModalMessageAsModal(
                "When you're ready to bowl swipe (in the box) from the popping crease to where you want the ball to land. You will bowl from the point you swipe from.", 60,
                () =>
                {
                    if (!SDL.useGamepad)
                    {
                        var x = OpenGL.INNER_WIDTH / 2 - 50;
                        var y = 140;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" +
                            Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_E.png", "Swipe up to set your delivery",
                            215f, 70f
                        );
                    }
                    else
                    {
                        Int32 x = OpenGL.INNER_WIDTH / 2 - 50;
                        Int32 y = 140;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR +
                            "controls" + Game.PATH_SEPARATOR + "360_Right_Stick.png", "Push the stick to adjust your pace", 225f, 70f
                        );
                    }
                }, state, checkInput, checkInput, callback ?? (() => { })
            );
        }

        /// <summary>
        /// Explains rotating the seam; HandleChooseTutorials shows it the first time the ball is
        /// chosen. A keyboard gets A and D images 200 pixels apart, and a gamepad gets the left
        /// stick. callback is passed as given, with no empty default.
        /// </summary>
        public static void RenderTutorialDeliveryType(GameState state = null, bool checkInput = true, Action callback = null)
        {
            UI.UICore.ModalMessageAsModal(
                "You can adjust your seam position to change the type of delivery. Try pointing it towards the slips and see what happens.",
                SDL.useGamepad ? 60 : 150, () =>
                {
                    if (!SDL.useGamepad)
                    {
                        // Same positions as A and D in the middle row of the shot grid in
                        // RenderTutorialBatShot.
                        var x = OpenGL.INNER_WIDTH / 2 - 175 + 25;
                        var y = 150;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" +
                            Game.PATH_SEPARATOR + "Keyboard_White_A.png", "Rotate the ball left", 180f,
                            70f
                        );
                        x += 100;
                        x += 100;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" +
                            Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_D.png", "Rotate the ball right", 0f,
                            70f
                        );
                    }
                    else
                    {
                        Int32 x = OpenGL.INNER_WIDTH / 2 - 50;
                        Int32 y = 140;
                        UI.UICore.DrawHelpImage(
                            x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" +
                            Game.PATH_SEPARATOR + "360_Left_Stick.png", "Rotate the ball", 225f, 70f
                        );
                    }
                }, state, checkInput, checkInput, callback
            );
        }

        /// <summary>
        /// Timer handler that runs after 10 s. Marking delivery-speed as seen means a seam message
        /// dismissed later goes straight to the fade-in instead of the speed tutorial.
        /// System.Timers raises it on a thread-pool thread, not on the game loop.
        /// </summary>
        private static void OnTimedEvent(Object source, TIMER.ElapsedEventArgs e)
        {
            String sTutor = "delivery-speed";
            SettingsManager.Instance.UpdateSetting(sTutor, "true");
        }

        /// <summary>
        /// Called while a human chooses a delivery. In the ChooseBall sub-state it shows the seam
        /// tutorial once. On later calls it runs callback and explains a delivery type the first
        /// time the seam position crosses that type's threshold. In ChooseApproach it shows the
        /// swipe tutorial once. After any popup it returns and leaves callback to the fade-in
        /// chain.
        /// </summary>
        public void HandleChooseTutorials(GameStateChooseDelivery state, Action callback = null)
        {
            // Nothing is shown over another modal or while the computer bowls, and callback is not
            // run in that case.
            if (Game.Modal.Count > 0 ||
                TeamManager.Instance.IsCPUBowling(this.Parent))
            {
                return;
            }

            if (state.subState == GameStateChooseDelivery.ChooseDeliveryState.ChooseBall)
            {
                var sTutorial = "tutorial-bowl-seam";
                if (!SettingsManager.Instance.SettingIs(sTutorial, "true"))
                {
                    // Created and started only on this first showing; it runs after 10,000 ms and
                    // fires once because AutoReset is cleared.
                    this.timer = new TIMER.Timer(10000);
                    this.timer.Elapsed += new TIMER.ElapsedEventHandler(OnTimedEvent);
                    this.timer.Enabled = true;
                    timer.AutoReset = false;
                    this.timer.Start();
                    // The setting is written before the fade starts, so the popup will not be
                    // offered again even if it is never dismissed.
                    SettingsManager.Instance.UpdateSetting(sTutorial, "true");
                    // Fade out, show the message, then on dismissal fade back in and only then run
                    // callback; most popups in this class follow this nesting.
                    state.ModalRenderFadeOut(
                        () => TutorialAux.RenderTutorialDeliveryType(
                            state,
                            true,
                            () => state.ModalRenderFadeIn(() =>
                            {
                                if (callback != null)
                                {
                                    callback();
                                }
                            }, Theme.Darkest, false)
                        ),
                        Theme.Darkest,
                        false
                    );
                    return;
                }
                else
                {
                    // The seam tutorial was already seen, so callback runs first, before any
                    // delivery-type message is considered.
                    if (callback != null)
                    {
                        callback();
                    }

                    // Checked again because callback may have opened a modal or changed who bowls.
                    if (Game.Modal.Count > 0 ||
                        TeamManager.Instance.IsCPUBowling(this.Parent))
                    {
                        return;
                    }
                    // Only a change from prevSeamPosition can trigger a message; these are float
                    // values, so any movement counts.
                    if (!TeamManager.Instance.IsCPUBowling(this.Parent) && state.prevSeamPosition != state.seamPosition)
                    {
                        // Key prefix by bowler kind, tutorial-spinner- or tutorial-pace-; the
                        // delivery name is appended once found.
                        sTutorial = "tutorial-" + (this.Parent.Bowler.IsSpinner() ? "spinner" : "pace") + "-";
                        var mod = (String) null;
                        var message = "";
                        var oldValue = state.prevSeamPosition;
                        var newValue = state.seamPosition;
                        Boolean right = this.Parent.Bowler.BowlsRight();
                        // A threshold counts only when oldValue is short of it and newValue is on
                        // or past it, so holding the seam past a line does not repeat the match.
                        // Tests run in order and the first match wins. Moving a right-arm orthodox
                        // spinner from -20 to -60 crosses both -30 and -50 but gives found 1. A
                        // newValue within 5 of zero gives found 0, which has no case below, so no
                        // message appears.
                        if (this.Parent.Bowler.IsSpinner())
                        {
                            var found = -1;
                            if (this.Parent.Bowler.IsOrthodoxSpinner())
                            {
                                // Right-arm orthodox uses -30 and -50 on the negative side, and
                                // 120 on either side for extra overspin.
                                if (right)
                                {
                                    // off spinner
                                    if (Math.Abs(newValue) < 5)
                                    {
                                        found = 0;
                                    }
                                    else if (oldValue > -30f && newValue <= -30f)
                                    {
                                        found = 1;
                                    }
                                    else if (oldValue > -50f && newValue <= -50f)
                                    {
                                        found = 2;
                                    }
                                    else if ((oldValue > -120f && newValue <= -120f) || (oldValue < 120f && newValue >= 120f))
                                    {
                                        found = 3;
                                    }
                                }
                                else
                                {
                                    // Left-arm orthodox mirrors it on the positive side at 30 and
                                    // 50.
                                    if (Math.Abs(newValue) < 5)
                                    {
                                        found = 0;
                                    }
                                    else if (oldValue < 30 && newValue >= 30f)
                                    {
                                        found = 6;
                                    }
                                    else if (oldValue < 50 && newValue >= 50f)
                                    {
                                        found = 7;
                                    }
                                    else if ((oldValue > -120 && newValue <= -120f) || (oldValue < 120f && newValue >= 120f))
                                    {
                                        found = 3;
                                    }
                                }
                            }
                            else if (right)
                            {
                                // Right-arm spinners that are not orthodox: positive 30 and 50
                                // both give found 4. The -30 test comes after the 120 test, so a
                                // jump from -20 to -130 gives 3, not 5.
                                if (Math.Abs(newValue) < 5)
                                {
                                    found = 0;
                                }
                                else if (oldValue < 30f && newValue >= 30f)
                                {
                                    found = 4;
                                }
                                else if (oldValue < 50f && newValue >= 50f)
                                {
                                    found = 4;
                                }
                                else if ((oldValue > -120f && newValue <= -120f) || (oldValue < 120f && newValue >= 120f))
                                {
                                    found = 3;
                                }
                                else if (oldValue > -30f && newValue <= -30f)
                                {
                                    found = 5;
                                }
                            }
                            else
                            {
                                // Left-arm spinners that are not orthodox mirror the right-arm
                                // case: negative 30 and 50 give 8, and positive 30 gives 9.
                                if (Math.Abs(newValue) < 5)
                                {
                                    found = 0;
                                }
                                else if (oldValue > -30f && newValue <= -30f)
                                {
                                    found = 8;
                                }
                                else if (oldValue > -50f && newValue <= -50f)
                                {
                                    found = 8;
                                }
                                else if ((oldValue > -120f && newValue <= -120f) || (oldValue < 120f && newValue >= 120f))
                                {
                                    found = 3;
                                }
                                else if (oldValue < 30f && newValue >= 30f)
                                {
                                    found = 9;
                                }
                            }
                            // Maps found to a key suffix and a message. The part of mod before the
                            // first hyphen becomes the title, so offie-right is shown as offie.
                            switch (found)
                            {
                                case 1:
                                    mod = "offie-right";
                                    message = "This ball will turn into a right-handed batsman.";
                                    break;
                                case 2:
                                    mod = "overspin-right";
                                    message =
                                        "This ball will turn into the batsman a little bit and extract a bit more bounce.";
                                    break;
                                case 3:
                                    mod = "topspin";
                                    message = "The extra overspin on this delivery will extract a lot more bounce from the pitch.";
                                    break;
                                case 4:
                                    mod = "leggie-right";
                                    message =
                                        "This ball will turn away from a right-handed batsman.";
                                    break;
                                case 5:
                                    mod = "googly-right";
                                    message =
                                        "This ball will turn into a right-handed batsman.";
                                    break;
                                case 6:
                                    mod = "offie-left";
                                    message =
                                        "This ball will turn away from a right-handed batsman.";
                                    break;
                                case 7:
                                    mod = "overspin-left";
                                    message =
                                        "This ball will turn away from the batsman a little bit and extract a bit more bounce.";
                                    break;
                                case 8:
                                    mod = "leggie-left";
                                    message =
                                        "This ball will turn into a right-handed batsman.";
                                    break;
                                case 9:
                                    mod = "googly-left";
                                    message =
                                        "This ball will turn away from a right-handed batsman.";
                                    break;
                            }
                        }
                        else
                        {
                            // Pace bowlers use the same crossing rule, without the near-zero test
                            // or the arm distinction. Negative thresholds are tested before the
                            // 120 test and positive ones after it. Example: moving from 40 to 55
                            // matches only the 50 test and gives found 4, a leg cutter.
                            var found = -1;
                            if (oldValue > -30 && newValue <= -30f)
                            {
                                found = 0;
                            }
                            else if (oldValue > -50 && newValue <= -50f)
                            {
                                found = 1;
                            }
                            else if ((oldValue > -120f && newValue <= -120f) || (oldValue < 120f && newValue >= 120f))
                            {
                                found = 2;
                            }
                            else if (oldValue < 30f && newValue >= 30f)
                            {
                                found = 3;
                            }
                            else if (oldValue < 50f && newValue >= 50f)
                            {
                                found = 4;
                            }
                            // A found of -1 leaves mod null, so no message follows.
                            switch (found)
                            {
                                case 0:
                                    mod = "inswinger";
                                    message = "This ball will swing into a right-handed batsman.";
                                    break;
                                case 1:

                                    mod = "off cutter";
                                    message =
                                        "This ball will jag back into a right-handed batsman.";
                                    break;
                                case 2:
                                    mod = "cross seam";
                                    message = "If the seam grips on the pitch this ball will bounce more than expected.";
                                    break;
                                case 3:
                                    mod = "outswinger";
                                    message =
                                        "This ball will swing away from a right-handed batsman.";
                                    break;
                                case 4:
                                    mod = "leg cutter";
                                    message =
                                        "This ball will jag away from a right-handed batsman.";
                                    break;
                            }
                        }

                        // Example keys: tutorial-pace-outswinger, tutorial-spinner-googly-left.
                        // Each is shown at most once.
                        if (mod != null)
                        {
                            sTutorial += mod;
                            if (!SettingsManager.Instance.SettingIs(sTutorial, "true"))
                            {
                                SettingsManager.Instance.UpdateSetting(sTutorial, "true");
                                // Title then message, such as "cross seam - If the seam grips...".
                                // The modal has no draw action, and its dismissal either chains
                                // the speed tutorial or fades straight back in. callback is not
                                // called again here, since it already ran above.
                                state.ModalRenderFadeOut(
                                    () => UI.UICore.ModalMessageAsModal(
                                        mod.Split('-')[0].ToLower() + " - " + message, 0, null, state, true, true,
                                        () =>
                                        {
                                            var sSpeed = "delivery-speed";
                                            // The speed tutorial follows a seam message only if
                                            // neither this path nor the 10 s timer has set
                                            // delivery-speed.
                                            if (!SettingsManager.Instance.SettingIs(sSpeed, "true"))
                                            {
                                                SettingsManager.Instance.UpdateSetting(sSpeed, "true");
                                                TutorialAux.RenderTutorialDeliverySpeed(
                                                    state,
                                                    true,
                                                    () => state.ModalRenderFadeIn(() => { }, Theme.Darkest, false)
                                                );
                                            }
                                            else
                                            {
                                                state.ModalRenderFadeIn(() => { }, Theme.Darkest, false);
                                            }
                                        }
                                    ),
                                    null,
                                    false
                                );
                                return;
                            }
                        }
                    }
                }
            }

            // Reached outside ChooseBall, or when the ChooseBall path showed nothing; the guard
            // repeats because callback may have opened a modal.
            if (Game.Modal.Count > 0 ||
                TeamManager.Instance.IsCPUBowling(this.Parent))
            {
                return;
            }
            // subState is read again here, so if callback moved it to ChooseApproach, the swipe
            // tutorial can follow in the same call.
            if (!TeamManager.Instance.IsCPUBowling(this.Parent) &&
                state.subState == GameStateChooseDelivery.ChooseDeliveryState.ChooseApproach)
            {
                var sTutorial = "tutorial-bowl-crease";
                if (!SettingsManager.Instance.SettingIs(sTutorial, "true"))
                {
                    SettingsManager.Instance.UpdateSetting(sTutorial, "true");
                    state.ModalRenderFadeOut(
                        () => TutorialAux.RenderTutorialDelivery(
                            state,
                            true,
                            () => state.ModalRenderFadeIn(() =>
                            {
                                if (callback != null)
                                {
                                    callback();
                                }
                            }, Theme.Darkest, false)
                        ),
                        Theme.Darkest,
                        false
                    );
                    return;
                }
            }
        }

        /// <summary>
        /// Called during the bowler's run-up. For a human batting side it shows the footwork
        /// tutorial the first time. On later run-ups it shows the Safe/Loft message once, when the
        /// HUD values pass their thresholds. If nothing is shown, callback is not called.
        /// </summary>
        public void HandleRunupTutorials(Int32 runupCount, GameState state, Action callback = null)
        {
            if (!TeamManager.Instance.IsCPUBatting(this.Parent))
            {
                var sTutorial = "tutorial-bat-feet";
                if (!SettingsManager.Instance.SettingIs(sTutorial, "true"))
                {
                    SettingsManager.Instance.UpdateSetting(sTutorial, "true");
                    state.ModalRenderFadeOut(
                        () => TutorialAux.RenderTutorialBatMove(
                            state,
                            true,
                            () => state.ModalRenderFadeIn(() =>
                            {
                                if (callback != null)
                                {
                                    callback();
                                }
                            }, Theme.Darkest, false)
                        ),
                        Theme.Darkest,
                        false
                    );
                    return;
                }
                else if (GameInstance.ActiveInstance.hudY >= 27 && GameInstance.ActiveInstance.lengthY <= 0)
                {
                    // Uses hudY and lengthY from GameInstance.ActiveInstance rather than Parent;
                    // the message shows when hudY is 27 or more and lengthY is at most zero.
                    sTutorial = "tutorial-bat-shot2";
                    if (!SettingsManager.Instance.SettingIs(sTutorial, "true"))
                    {
                        SettingsManager.Instance.UpdateSetting(sTutorial, "true");
                        // This fade-out passes null instead of Theme.Darkest, and the message has
                        // no draw action.
                        state.ModalRenderFadeOut(
                            () => UI.UICore.ModalMessageAsModal(
                                "Tap on Safe to play a grounded shot. Tap on Loft to try to go over the top!", 0, null, state,
                                true, true, () => state.ModalRenderFadeIn(() =>
                                {
                                    if (callback != null)
                                    {
                                        callback();
                                    }
                                }, Theme.Darkest, false)
                            ),
                            null,
                            false
                        );
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Called while the batsmen run; it shows the return-to-crease tutorial once to a human
        /// batting side.
        /// </summary>
        public void HandleRunningTutorials(BattingAux battingAux, FieldingAux fieldingAux, GameAux gameAux, GameState state,
            Action callback = null)
        {
            if (!TeamManager.Instance.IsCPUBatting(this.Parent))
            {
                var sTutorial = "tutorial-bat-return";
                // Triggers when the facing batsman's MinY is greater than the line CREASE in from
                // the -PITCH_LENGTH/2 end. Example with PITCH_LENGTH 20 and CREASE 1.2: the line
                // is at -8.8, so MinY -8 triggers and -9 does not.
                if (this.Parent.Batsman[gameAux.GetFacingBatsman()].MinY > 0 - PitchDescription.PITCH_LENGTH / 2 + FieldingAux.CREASE &&
                    !SettingsManager.Instance.SettingIs(sTutorial, "true"))
                {
                    SettingsManager.Instance.UpdateSetting(sTutorial, "true");
                    state.ModalRenderFadeOut(
                        () => TutorialAux.RenderTutorialReturn(
                            state,
                            true,
                            () => state.ModalRenderFadeIn(() =>
                            {
                                if (callback != null)
                                {
                                    callback();
                                }
                            }, Theme.Darkest, false)
                        ),
                        Theme.Darkest,
                        false
                    );
                    return;
                }
            }
        }

        /// <summary>
        /// Polled during a delivery while a human bats. It checks, in turn: the shot tutorial as
        /// the ball crosses a line near the far end, timing feedback after a shot, the appeal
        /// tutorial, and fielding feedback. Only the appeal branch returns, so several branches can
        /// start popups in one call.
        /// </summary>
        public void HandleDeliveryTutorials(BattingAux battingAux, FieldingAux fieldingAux, Int32 locked, GameState state,
            Action callback = null)
        {
            if (!TeamManager.Instance.IsCPUBatting(this.Parent))
            {
                // Distance in from the far pitch end, Pitch Y plus PITCH_LENGTH, of the line the
                // bowled ball must cross.
                var padding = 20;

                // True only on the step where the ball's Y drops from above the line to below it.
                // Example with pitch Y 0 and length 2012: the line is at 1992, so a move from 1995
                // to 1988 triggers, while 1990 to 1985 does not.
                if (Ball.Instance(this.Parent).State == Ball.BallState.Bowled &&
                    Ball.Instance(this.Parent).PreviousPosition.Y > Pitch.Instance(this.Parent).Position.Y +
                    PitchDescription.PITCH_LENGTH - padding &&
                    Ball.Instance(this.Parent).Position.Y < Pitch.Instance(this.Parent).Position.Y + PitchDescription.PITCH_LENGTH - padding)
                {
                    var sTutorial = "tutorial-bat-shot";
                    if (!SettingsManager.Instance.SettingIs(sTutorial, "true"))
                    {
                        // Recorded before the locked test, so when locked is -1 the tutorial is
                        // marked seen but not shown.
                        SettingsManager.Instance.UpdateSetting(sTutorial, "true");
                        if (locked != -1)
                        {
                            state.ModalRenderFadeOut(() => TutorialAux.RenderTutorialBatShot(
                                state,
                                true,
                                () => state.ModalRenderFadeIn(() =>
                                {
                                    if (callback != null)
                                    {
                                        callback();
                                    }
                                }, Theme.Darkest, false)
                            ), Theme.Darkest, false);
                        }
                    }
                }
                // Facing batsman index taken from the current innings statistics.
                var facing = this.Parent.InningStatistics[this.Parent.InningNumber].Facing;
                // Timing feedback needs a shot played, a batting aid set, and the facing batsman's
                // animation at base3, frame 0.
                if (battingAux.battingAid != null && battingAux.playedShot &&
                    this.Parent.Batsman[facing].Animation == "base3" &&
                    this.Parent.Batsman[facing].Frame == 0)
                {
                    // Key such as tutorial-bat-EARLY. The key is recorded even for an aid that
                    // matches none of the four texts below, in which case nothing appears.
                    var sTutorial = "tutorial-bat-" + battingAux.battingAid;
                    if (!SettingsManager.Instance.SettingIs(sTutorial, "true"))
                    {
                        SettingsManager.Instance.UpdateSetting(sTutorial, "true");
                        if (battingAux.battingAid.CompareTo("EARLY") == 0)
                        {
                            state.ModalRenderFadeOut(
                                () => UI.UICore.ModalMessageAsModal(
                                    "Looks like you played a little too early. Try holding back your shot a fraction of a second.", 0, null, state,
                                    true, true, () => state.ModalRenderFadeIn(() =>
                                    {
                                        if (callback != null)
                                        {
                                            callback();
                                        }
                                    }, Theme.Darkest, false)
                                ),
                                Theme.Darkest,
                                false
                            );
                        }
                        if (battingAux.battingAid.CompareTo("LATE") == 0)
                        {
                            state.ModalRenderFadeOut(
                                () => UI.UICore.ModalMessageAsModal(
                                    "Looks like you played a little too late. Try playing your shot a fraction of a second earlier.", 0, null, state,
                                    true, true, () => state.ModalRenderFadeIn(() =>
                                    {
                                        if (callback != null)
                                        {
                                            callback();
                                        }
                                    }, Theme.Darkest, false)
                                ),
                                Theme.Darkest,
                                false
                            );
                        }
                        if (battingAux.battingAid.CompareTo("GOOD") == 0)
                        {
                            state.ModalRenderFadeOut(
                                () => UI.UICore.ModalMessageAsModal(
                                    "Almost there! A fraction of a second either way and you'll be ready to take on the best!", 0, null, state,
                                    true, true, () => state.ModalRenderFadeIn(() =>
                                    {
                                        if (callback != null)
                                        {
                                            callback();
                                        }
                                    }, Theme.Darkest, false)
                                ),
                                Theme.Darkest,
                                false
                            );
                        }
                        // Unlike the other aids, the fade-in is requested right after the message
                        // opens rather than from its dismissal, and the message's own dismissal
                        // action is empty.
                        if (battingAux.battingAid.CompareTo("PERFECT!") == 0)
                        {
                            state.ModalRenderFadeOut(() =>
                                {
                                    UI.UICore.ModalMessageAsModal("Great job! You're ready to take on the big boys!", 0, null, state, true,
                                        true, () => { });
                                    state.ModalRenderFadeIn(() =>
                                    {
                                        if (callback != null)
                                        {
                                            callback();
                                        }
                                    }, Theme.Darkest, false);
                                },
                                Theme.Darkest,
                                false
                            );
                        }
                    }
                }
                // Shown only while the human bowls and an appeal window is open, marked by
                // appealTime above zero.
                if (fieldingAux.appealTime > 0 && !TeamManager.Instance.IsCPUBowling(this.Parent))
                {
                    var sTutorial = "tutorial-bowl-appeal";
                    if (!SettingsManager.Instance.SettingIs(sTutorial, "true"))
                    {
                        SettingsManager.Instance.UpdateSetting(sTutorial, "true");
                        state.ModalRenderFadeOut(
                            () => TutorialAux.RenderTutorialAppeal(
                                state,
                                true,
                                () => state.ModalRenderFadeIn(() =>
                                {
                                    if (callback != null)
                                    {
                                        callback();
                                    }
                                }, Theme.Darkest, false)
                            ),
                            Theme.Darkest,
                            false
                        );
                        // Returning skips the fielding checks for this call; they wait for a later
                        // poll.
                        return;
                    }
                }
                if (fieldingAux.fieldingAid != null)
                {
                    // Key such as tutorial-field-LATE. As with batting, a value that matches none
                    // of the texts is recorded without a popup.
                    var sTutorial = "tutorial-field-" + fieldingAux.fieldingAid;
                    if (!SettingsManager.Instance.SettingIs(sTutorial, "true"))
                    {
                        SettingsManager.Instance.UpdateSetting(sTutorial, "true");
                        if (fieldingAux.fieldingAid.CompareTo("EARLY") == 0)
                        {
                            state.ModalRenderFadeOut(
                                () => UI.UICore.ModalMessageAsModal(
                                    "Looks like you tried to field the ball a little too early. Try holding back a fraction of a second.", 0,
                                    null, state, true, true, () => state.ModalRenderFadeIn(() =>
                                    {
                                        if (callback != null)
                                        {
                                            callback();
                                        }
                                    }, Theme.Darkest, false)
                                ),
                                Theme.Darkest,
                                false
                            );
                        }
                        if (fieldingAux.fieldingAid.CompareTo("LATE") == 0)
                        {
                            state.ModalRenderFadeOut(
                                () => UI.UICore.ModalMessageAsModal(
                                    "Looks like you tried to field a little too late. Try fielding a fraction of a second earlier.", 0, null, state,
                                    true, true, () => state.ModalRenderFadeIn(() =>
                                    {
                                        if (callback != null)
                                        {
                                            callback();
                                        }
                                    }, Theme.Darkest, false)
                                ),
                                Theme.Darkest,
                                false
                            );
                        }
                        // FIELD! opens RenderTutorialField, which outside career mode shows the
                        // appeal message. Its dismissal action is empty, and the fade-in is
                        // requested straight after it opens.
                        if (fieldingAux.fieldingAid.CompareTo("FIELD!") == 0)
                        {
                            state.ModalRenderFadeOut(() =>
                                {
                                    TutorialAux.RenderTutorialField(state, true, () => { });
                                    state.ModalRenderFadeIn(() =>
                                    {
                                        if (callback != null)
                                        {
                                            callback();
                                        }
                                    }, Theme.Darkest, false);
                                },
                                Theme.Darkest,
                                false
                            );
                        }
                        if (fieldingAux.fieldingAid.CompareTo("PERFECT!") == 0)
                        {
                            state.ModalRenderFadeOut(
                                () => UI.UICore.ModalMessageAsModal("Excellent! You're fielding like a pro!", 0, null, state, true, true, () =>
                                {
                                    state.ModalRenderFadeIn(() =>
                                    {
                                        if (callback != null)
                                        {
                                            callback();
                                        }
                                    }, Theme.Darkest, false);
                                }),
                                Theme.Darkest,
                                false
                            );
                        }
                    }
                }
            }
        }
    }
}
