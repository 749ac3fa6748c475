namespace Cricket.Main
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using Cricket.Resources.Maths;
    
    using GameEngine.Resources.Sound;
    using Cricket.Resources;
    
    using OpenTK.Graphics.ES11;
    using Cricket.Main.GameObject;
    using Cricket.Main.UI;
    using global::Utility.Graphics;
    using global::Utility.Input;
    
    using CricketHeroesAndroid;
    using Android.App;
    
    public partial class GameInstance
    {
        #region State Engine

        /// <summary>
        /// Move the game through one frame
        /// </summary>
        /// <returns>Flag indicating whether a frame was rendered</returns>
        public bool NextStep()
        {
        	// Nothing advances while an advert is on screen, not even the frame clock, so the
        	// first frame after the advert sees one long deltaTime covering the whole advert.
        	if (MainActivity.Instance.showingAd)
        	{
        		return false;
        	}
        	
        	
            // Process threads
            StartBackground();
            // Background and worker threads are started before the empty-state check below, so
            // they keep running even when there is no game state to show.
            StartWorking();

            // Check game state valid
            if(state.Count == 0)
                return false;

            // Get next input and prepare for frame render
            const int BASE = 1;
            const float BASE_FPS = 60;
            float targetFPS = speed;

            #region Quick Simulate Delivery

            // When SimulateFromStart is set, reaching any ball-by-ball state turns on quick
            // simulation with an end of 10000 overs, which in practice runs the match to its end
            // unless something later resets QuickSimEnd.
            if (state.Count > 0 && (state.Peek().GetType() == typeof(GameStateChooseBowler) || state.Peek().GetType() == typeof(GameStateChooseBatsman) || state.Peek().GetType() == typeof(GameStateChooseDelivery) || state.Peek().GetType() == typeof(GameStateRunUp) || state.Peek().GetType() == typeof(GameStateDeliver)))
            {
            	if (!QuickSim && SimulateFromStart)
            	{
            		QuickSim = true;
            		QuickSimEnd = 10000;
            	}
            }

            #endregion

            #region In Game Menu


            CheckIngameMenu();

            #endregion
            
            #region Precise Time

            // DateTime.Now has a coarse resolution on some devices, so deltaTime can come out as 0
            // on one frame and as a double step on the next.
            DateTime curTime = DateTime.Now;
            float deltaTime = (float)(curTime.Subtract(last)).TotalMilliseconds;
            last = curTime;
            total += deltaTime;
            simTime += deltaTime;
            simTime2 += deltaTime;
            
            // The CPU plays the batting side only while quick simulation is on, and for a managed
            // team only if this innings has auto batting lineup set. The bounds checks keep
            // InningNumber inside InningStatistics before it is indexed.
            bool CPUBatting = (TeamManager.Instance.IsCPUBatting(this) && quickSim && (!TeamManager.Instance.IsManagedBatting(this) || (InningStatistics != null && InningNumber > -1 && InningNumber < InningStatistics.Length && InningStatistics[InningNumber] != null && InningStatistics[InningNumber] != null && InningStatistics[InningNumber].AutoBattingLineup)));
            bool CPUBowling = (TeamManager.Instance.IsCPUBowling(this) && quickSim && (!TeamManager.Instance.IsManagedBowling(this) || (InningStatistics != null && InningNumber > -1 && InningNumber < InningStatistics.Length && InningStatistics[InningNumber] != null && InningStatistics[InningNumber] != null && InningStatistics[InningNumber].AutoBowlingLineup)));
            // MenuOrMatch is true for screens that wait on the player: menus, a manual match-state
            // screen, end of match, inning break, messages and the versus screen. Any other state
            // counts as automatic.
            bool MenuOrMatch = state.Count > 0 && (state.Peek().GetType().IsSubclassOf(typeof(GameStateMenu)) ||
                                (state.Peek().GetType() == typeof(GameStateMatchState) && ((GameStateMatchState)state.Peek()).manual) ||
                                state.Peek().GetType() == typeof(GameStateEndOfMatch) || state.Peek().GetType() == typeof(GameStateInningBreak) ||
                                state.Peek().GetType() == typeof(GameStateMessage) || state.Peek().GetType() == typeof(GameStateVersus));
            bool Auto;
            // Order matters in this chain. The first test that matches decides Auto, and choosing
            // a batsman is settled by the batting side alone.
            if(state.Count == 0 || !MenuOrMatch)
                Auto = true;
            else if(state.Peek().GetType() == typeof(GameStateChooseBowler) && (CPUBowling || (quickSim && quickSimEnd > 1000f && !TeamManager.Instance.IsManagedBowling(this))))
                Auto = true;
            else if(state.Peek().GetType() == typeof(GameStateMatchState) && !((GameStateMatchState)state.Peek()).manual && CPUBatting && CPUBowling)
                Auto = true;
            else if(state.Peek().GetType() == typeof(GameStateChooseBatsman))
                Auto = CPUBatting || (quickSim && quickSimEnd > 1000f && !TeamManager.Instance.IsManagedBatting(this));
            else
                Auto = false;

            // A managed team that is not on auto lineup always picks its own bowler, even when the
            // chain above turned Auto on.
            if(ManagementSim && state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseBowler) && TeamManager.Instance.IsManagedBowling(this) && !CPUBowling)
                Auto = false;
            if(ManagementSim && state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseBatsman) && TeamManager.Instance.IsManagedBatting(this) && !CPUBatting)
                Auto = false;
            // Auto can only stay true while quick simulation is on; with live play every state
            // waits for input.
            Auto = Auto && quickSim;

                    #region Quick Sim Setup
                        // oldQuickSim and the two saved control values let this frame change
                        // control and quickSim for its own use. quickSim is put back after
                        // rendering, and the controls are put back at the end of the method when
                        // ShouldPlay is set.
                        bool oldQuickSim = quickSim;
                        TeamManager.Control battingControl = (BattingTeam != null && TeamManager.Instance.Controls.ContainsKey(BattingTeam)) ? TeamManager.Instance.Controls[BattingTeam] : TeamManager.Control.CPU;
                        TeamManager.Control bowlingControl = (BowlingTeam != null && TeamManager.Instance.Controls.ContainsKey(BowlingTeam)) ? TeamManager.Instance.Controls[BowlingTeam] : TeamManager.Control.CPU;
                        // Any exception in this block is swallowed, and Auto and quickSim keep
                        // whatever values they had when it was thrown. For example, an unknown
                        // BattingTeam key only makes the frame run with partly updated settings.
                        try
                        {
                            bool shouldCaptain = ShouldCaptain;
                            if(!SimulateFromStart)
                            {
                                // The player takes part only during delivery-related states.
                                // Everywhere else both teams are first set to CPU, and a side is
                                // given back to the keyboard only when ShouldBat or ShouldBow asks
                                // for it.
                                if(ShouldPlay || shouldCaptain)
                                {
                                    Auto = false;
                                    quickSim = false;

                                    TeamManager.Instance.Controls[BattingTeam] = TeamManager.Control.CPU;
                                    TeamManager.Instance.Controls[BowlingTeam] = TeamManager.Control.CPU;
                            
                                    if(state.Count > 0 && !state.Peek().GetType().IsSubclassOf(typeof(GameStateMenu)))
                                    {
                                        if(state.Count > 0 && (state.Peek().GetType() == typeof(GameStateChooseDelivery) || state.Peek().GetType() == typeof(GameStateRunUp) ||
                                                                      state.Peek().GetType() == typeof(GameStateDeliver) || state.Peek().GetType() == typeof(GameStateBoundary) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateNewSpell) ||
                                                                              state.Count > 0 && state.Peek().GetType() == typeof(GameStateNewBatsman) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateFallOfWicket)))
                                        {
                                            if(ShouldBat)
                                            {
                                                liveAction = true;
                                                TeamManager.Instance.Controls[BattingTeam] = TeamManager.Control.HumanKeyboard;
                                            }
                                            if(ShouldBowl)
                                            {
                                                liveAction = true;
                                                TeamManager.Instance.Controls[BowlingTeam] = TeamManager.Control.HumanKeyboard;
                                            }
                                    
                                            // If neither ShouldBat nor ShouldBowl claimed a side,
                                            // the ball is simulated with both teams on CPU.
                                            if(!liveAction)
                                            {
                                                Auto = true;
                                                quickSim = true;

                                                TeamManager.Instance.Controls[BattingTeam] = TeamManager.Control.CPU;
                                                TeamManager.Instance.Controls[BowlingTeam] = TeamManager.Control.CPU;
                                            }
                                        }
                                        else if(shouldCaptain && (state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseBatsman) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseBowler)))
                                        {
                                            // A captain picks a batsman only when their team is
                                            // batting, and picks a bowler only when their team is
                                            // bowling. Any other selection screen is simulated.
                                            string careerPlayer = isCareer ? FindCareerPlayer() : null;
                                            string playerTeam = FindPlayerTeam(careerPlayer);
                                            if(playerTeam == BattingTeam && state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseBatsman))
                                            {
                                                TeamManager.Instance.Controls[BattingTeam] = TeamManager.Control.HumanKeyboard;
                                            }
                                            else if(playerTeam == BowlingTeam && state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseBowler))
                                            {
                                                TeamManager.Instance.Controls[BowlingTeam] = TeamManager.Control.HumanKeyboard;
                                            }
                                            else
                                            {
                                                Auto = true;
                                                quickSim = true;
                                            }
                                        }
                                    }
                                }
                                else if(IsCareer && ((liveAction && ((FindPlayerTeam() == BattingTeam || FindPlayerTeam() == BowlingTeam))) || (!liveAction || !quickSim)) && (!ShouldPlay && state.Count > 0) && (state.Count > 0 && (state.Peek().GetType() == typeof(GameStateChooseDelivery) || state.Peek().GetType() == typeof(GameStateChooseBatsman) ||
                                                                    state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseBowler) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateRunUp) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateDeliver) ||
                                                                    state.Count > 0 && state.Peek().GetType() == typeof(GameStateNewSpell) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateNewBatsman) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateBoundary) ||
                                                                    state.Count > 0 && state.Peek().GetType() == typeof(GameStateFallOfWicket))))
                                {
                                    // In a career match the player's turns happen live only when
                                    // WasSelected is set and liveAction is on. Otherwise the state
                                    // is simulated.
                                    if(WasSelected)
                                    {
                                        if(!liveAction)
                                        {
                                            Auto = true;
                                            quickSim = true;
                                        }
                                        else
                                        {
                                            Auto = false;
                                            quickSim = false;

                                            TeamManager.Instance.Controls[BattingTeam] = TeamManager.Control.CPU;
                                            TeamManager.Instance.Controls[BowlingTeam] = TeamManager.Control.CPU;
                                        }
                                    }
                                    else
                                    {
                                        Auto = true;
                                        quickSim = true;
                                    }
                                }
                            }
                            else if(state.Count > 0)
                            {
                                // With SimulateFromStart set, every ball-by-ball state is
                                // simulated no matter who controls the teams.
                                if((state.Count > 0 && (state.Peek().GetType() == typeof(GameStateChooseDelivery) || state.Peek().GetType() == typeof(GameStateChooseBatsman) ||
                                                                    state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseBowler) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateRunUp) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateDeliver) ||
                                                                    state.Count > 0 && state.Peek().GetType() == typeof(GameStateNewSpell) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateNewBatsman) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateBoundary) ||
                                                                    state.Count > 0 && state.Peek().GetType() == typeof(GameStateFallOfWicket))))
                                {
                                    quickSim = true;
                                    Auto = true;
                                }
                            }
                        }
                        catch(Exception)
                        {
                        }
                        // While child instances exist this instance only runs them, so its own
                        // states are always run in the background.
                        if(Child.Count > 0) // force sub-instances
                            Auto = true;
                    #endregion

            renderedSim = false;
            
            // The action camera is used only in career mode and is turned off every frame in any
            // other mode.
            if(!IsCareer)
            	actionCam = false;
            
            if(quickSim || Auto)
            {
            	simulation.ProcessInput(2);
            }
        	// MinFrameRate is forced to 60 here and raised to 120 during quick simulation. The
        	// value read back at line 265 is restored at line 286, so only this timing block ever
        	// sees the 120.
        	OptionsManager.Instance.MinFrameRate = 60;
        	
            curTime = DateTime.Now;
            // Once a second the visible and actual frame counters are stored as lvfps and lafps,
            // and the prediction window starts again.
            float pTime = (int)(curTime.Subtract(vTime)).TotalMilliseconds;
            if(pTime >= 1000f)
            {
            	vTime = DateTime.Now;
            	lvfps = vfps;
            	lafps = afps;
            	vfps = 0;
            	afps = 0;
            	framesRendered = 0;
            	lastTimestamp = DateTime.Now;
            }
            int minFramerate = OptionsManager.Instance.MinFrameRate;
            if(quickSim)
            	OptionsManager.Instance.MinFrameRate = 120;
            
            curTime = DateTime.Now;
            pTime = (int)(curTime.Subtract(lastTimestamp)).TotalMilliseconds;
            int timeTaken = (int)pTime;
            // predictedFPS extrapolates frames over milliseconds. For example, 30 frames in 400 ms
            // gives 75. It is 0 in the first millisecond of a window.
            predictedFPS = timeTaken > 0 ? (int)((float)framesRendered / timeTaken * 1000f) : 0;
            // When the predicted rate is below the minimum, the frame-skip budget grows by
            // SKIP_UP_CURVE * maxDelta each frame. When it is above, the budget shrinks and the
            // thread sleeps in proportion to the excess. Line 281 caps the budget at maxDelta *
            // BASE and line 284 keeps it from going below 0.
            if(!quickSim && OptionsManager.Instance.MinFrameRate > 15 && predictedFPS < OptionsManager.Instance.MinFrameRate && lvfps >= MIN_FPS && afps > 0)
            {
            	lastSkipTime += (SKIP_UP_CURVE * maxDelta);
            }else if(predictedFPS > OptionsManager.Instance.MinFrameRate)
            {
            	lastSkipTime -= (SKIP_DOWN_CURVE * maxDelta);
            	// 1000 / MinFrameRate is integer division. With a minimum of 60 this gives 16 ms,
            	// and 75 fps over 400 ms sleeps 16 * 15 * 0.4 = 96 ms.
            	Thread.Sleep((int)(1000 / OptionsManager.Instance.MinFrameRate * (predictedFPS - OptionsManager.Instance.MinFrameRate) * (timeTaken / 1000f)));
            }
            if(lastSkipTime > maxDelta * BASE)
            	lastSkipTime = maxDelta * BASE;
            
            if(lastSkipTime < 0)
            	lastSkipTime = 0;
            OptionsManager.Instance.MinFrameRate = minFramerate;
            #endregion

            #region Render

            bool Waiting = false;
            if(!Waiting)
            {
                framesRendered++;
                vfps++;
                
                string parentClass = ((state.Count > 0) ? state.Peek().GetType().ToString() : "null");
                
            	Ignore = false;
            	
#region Framerate Timing

{
	// total is cleared on every rendered frame, so it only ever holds the last deltaTime.
	total = 0;

            float oldSpeed = OptionsManager.Instance.Speed;
            if(state.Count > 0 && (state.Count > 0 && state.Peek().GetType() == typeof(GameStateRunUp) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateDeliver)))
            {
                // During the run-up and delivery, normal play is fixed at speed 50 so that bowling
                // timing does not depend on the user's speed setting. The change to speed is never
                // undone here.
                if(isPracticing == PracticeMode.None)
                    speed = 50f;
            }
            float ratio = 1f / BASE_FPS * speed;
            // delta is the step per tick scaled by speed. At speed 60 it is 1/60, and after the
            // 1.5 factor below it is 0.025. Every state receives targetFPS * delta as its step.
            float delta = 1000 / BASE_FPS / 1000 * (speed / 60f); // Convert from ticks
            ODiff = 1000f / BASE_FPS / 1000f * ((OptionsManager.Instance.Speed >= 3f) ? 1.4666667f : 1.1666666f);
            if(Auto)
                delta = 1000 / BASE_FPS / 1000 * (speed / 60f); // Convert from ticks
            delta *= 1.5f;
            // maxDelta is set once, on the first frame, from that frame's delta. It then scales
            // the frame-skip curve for the rest of the run.
            if(maxDelta == 0)
                maxDelta = delta * targetFPS;
            
            ODiff *= 1.5f;
            ODiff = targetFPS * ODiff;
            // The slow-down effect plays only in live play. Its speed climbs back toward 1 as its
            // timer runs out.
            if(SLOW_DOWN_TIMER > 0 && !QuickSim)
            {
                SLOW_DOWN_TIMER -= .3f * targetFPS * delta;
                SLOW_DOWN_SPEED += .1f * delta;
                if(SLOW_DOWN_SPEED > 1)
                    SLOW_DOWN_SPEED = 1;
                delta *= SLOW_DOWN_SPEED;
            }
            
            OptionsManager.Instance.Speed = oldSpeed;

#endregion
                
#region [Replay Showing]

                GameObjectReplay.Update();
#endregion

                        #region DisplayState
                        // Display current state to the screen

                render = true;
                // render starts true and is cleared when there is no state, when the instance is
                // automatic or running children, or when the frame-skip budget covers the last
                // frame's step.
                if(state.Count == 0)
                    render = false;
                if(Child != null && Child.Count > 0)
                {
                	quickSim = true;
                	Auto = true;
                }
                if(Auto)
                    render = false;
                if(render)
                {
                	if(USE_FRAMESKIP && skipTime >= lastDelta && OptionsManager.Instance.MinFrameRate > 15)
                	{
                		skipTime -= lastDelta;
                		render = false;
                	}
                }
                if(render)
                {
                	GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                	
                	// Each frame that is drawn adds to skipTime, which is capped at one lastDelta.
                	// So at most one frame in a row is skipped before another is drawn.
                	skipTime += lastSkipTime;

                	if(skipTime > lastDelta * BASE)
                		skipTime = lastDelta * BASE;
                	
                	afps++;
                }
                bool nRender = !render;

                SDL.Update();

                if(render && (!quickSim || !Auto))
                {
                        if(NeedsUpdate)
                        {
                            if(InningStatistics == null || InningNumber < 0 || InningNumber > InningStatistics.Length - 1)
                                NeedsUpdate = false;
                        }
                        if(NeedsUpdate)
                        {
                            UpdatePitch();
                            NeedsUpdate = false;
                        }
                                // Both branches do the same thing, so run-up and delivery states
                                // are displayed like any other state.
                                if(parentClass == "Cricket.Main.GameStateRunUp" || parentClass == "Cricket.Main.GameStateDeliver")
                                {
                                    quick = Display(targetFPS * delta);
                                }
                                else
                                {
                                    quick = Display(targetFPS * delta);
                                }
                }
                else
                {
                    // While children run under the tournament view, this instance does not update
                    // at all. In every other case a frame that is not drawn still updates values
                    // such as the replay, with its step scaled up by skip.
                    if(Child == null || Child.Count <= 0 || (State.Count <= 0 || State.Peek().GetType() != typeof(GameStateTournamentView)))
                        UpdateOnly(targetFPS * delta * (1 + skip));    // Update some values (such as replay)
                }

                        #endregion

                lastDelta = delta * targetFPS;
                
                        #region Frame Calculation
                // dontCare marks states that quick simulation can run without waiting, which are
                // choosing the delivery, run-up and delivery. When there is no state it is also
                // true.
                bool dontCare = (state.Count == 0 || (state.Count > 0 && (state.Peek().GetType() == typeof(GameStateChooseDelivery))) ||
                (state.Count > 0 && (state.Peek().GetType() == typeof(GameStateRunUp))) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateDeliver));
                bool waitingForExtra = quickSim && TeamManager.Instance.IsCPUBowling(this) && TeamManager.Instance.IsCPUBatting(this);

                // must sim
                if (simulateFromStart && InningNumber != -1 && InningStatistics != null && InningStatistics.Length > 0 && InningNumber < InningStatistics.Length  && InningStatistics[InningNumber] != null && !CareerPlaying)
                {
                    if (!(IsCareer && liveAction))
                        quickSim = true;
                }
                        #endregion

                        #region Sim Control
                        // Sim frame
                if(Auto)
                {
                    // In a management sim the automatic state advances only while a quick
                    // simulation with an end set is running.
                    if((Child == null || Child.Count <= 0 || (State.Count <= 0 || State.Peek().GetType() != typeof(GameStateTournamentView))) && (!ManagementSim || (quickSim && quickSimEnd != -1f)))
                    {
                        GameState topState = state.Peek();
                        topState.Parent = this;
                        curTime = DateTime.Now;
                        #region Stuff
// A state that has no version is given StateVersion. A state whose version differs breaks into an
// attached debugger, and the call is a no-op when no debugger is attached.
if(topState.Version == -1)
	topState.Version = StateVersion;
if (topState.Version != StateVersion)
	Debugger.Break();
                        #endregion

                        topState.ProcessInput(targetFPS * delta);             

                        curTime = DateTime.Now;
                    }
                }
                else if(state.Count > 0)
                {
                    // In quick simulation the dontCare states advance only after simTime reaches
                    // (2 - SimSpeed)^2 * 12.5 ms. For example, SimSpeed 1 gives 12.5 ms. When both
                    // sides are CPU the wait is 0, and other states advance every frame.
                    if(!quickSim || ((simTime >= ((waitingForExtra ? 0 : ((float)(2f - (OptionsManager.Instance.SimSpeed))) * ((float)(2f - (OptionsManager.Instance.SimSpeed)))) * 12.5f) && dontCare) || !dontCare))
                    {
                    	simTime = 0;
                        if(Auto && OptionsManager.Instance.Play)
                        {
                            // The type name is matched in lower case. Every state whose name
                            // contains "menu", "choose" or "match" ends this loop and is handled
                            // by the block at line 509.
                            while(OptionsManager.Instance.Play && state.Count > 0 && (((state.Peek().GetType()).ToString().ToLower().IndexOf("menu") == -1) && (state.Count > 0 && ((state.Peek().GetType()).ToString().ToLower().IndexOf("choose") == -1) && (state.Count > 0 && ((state.Peek().GetType()).ToString().ToLower().IndexOf("match") == -1)))))
                            {
                                OpenGL.Clear();
                                if(Auto)
                                    BackgroundManager.Instance._Draw("Loading", true);

                                GameState topState = state.Peek();
                                topState.Parent = this;

                                // The simulation view is drawn at most once per frame, and never
                                // under a menu state or on a frame that was not going to be drawn.
                                if(Auto && !renderedSim && !Ignore && !nRender)
                                {
                                    if(state.Count == 0 || !state.Peek().GetType().IsSubclassOf(typeof(GameStateMenu)))
                                    {
                                        renderedSim = true;
                                        OpenGL.Init2D(true, -1, -1);
                                        OpenGL.PushState(simulation);
                                        simulation.Render(targetFPS * delta);
                                        OpenGL.PopState();
                                        OpenGL.Stop2D();
                                    }
                                }

                                if(render)
                                {
                                    curTime = DateTime.Now;
                                    #region Stuff
if(topState.Version == -1)
	topState.Version = StateVersion;
if (topState.Version != StateVersion)
	Debugger.Break();
                                    #endregion

                                    topState.ProcessInput(targetFPS * delta);

                                    curTime = DateTime.Now;
                                    curTime = DateTime.Now;
                            
                                    OpenGL.Init2D(true, -1, -1);

                                                topState.ProcessVisual(targetFPS * delta, ratio);
                            
                                    OpenGL.Stop2D();
                                            curTime = DateTime.Now;
                                }
                                else
                                {
                                    #region Stuff
if(topState.Version == -1)
	topState.Version = StateVersion;
if (topState.Version != StateVersion)
	Debugger.Break();
                                    #endregion

                                    topState.ProcessInput(targetFPS * delta);
                                }
                                OpenGL.Update();

                                UICore.DoEvents();
                            }

                            if(state.Count > 0 && ((state.Peek().GetType()).ToString().ToLower().IndexOf("menu") != -1 || (state.Count > 0 && (state.Peek().GetType()).ToString().ToLower().IndexOf("choose") != -1 || state.Count > 0 && (state.Peek().GetType()).ToString().ToLower().IndexOf("match") != -1)))
                            {
                                GameState topState = state.Peek();
                                topState.Parent = this;
                                if(render)
                                {
                                    #region Stuff
if(topState.Version == -1)
	topState.Version = StateVersion;
if (topState.Version != StateVersion)
	Debugger.Break();
                                    #endregion

                                    topState.ProcessInput(targetFPS * delta);

                                    OpenGL.Init2D(true, -1, -1);
                                    topState.ProcessVisual(targetFPS * delta, ratio);
                                    OpenGL.Stop2D();
                                }
                                else
                                {
                                    #region Stuff

if(topState.Version == -1)
	topState.Version = StateVersion;
if (topState.Version != StateVersion)
	Debugger.Break();

                                    #endregion

                                    topState.ProcessInput(targetFPS * delta);
                                }
                            }
                        }
                        else if(Auto)
                        {
                            GameState topState = state.Peek();
                            topState.Parent = this;
                            if(dontCare)
                                OptionsManager.Instance.Play = true;
                                    // An automatic frame runs only the selection, menu, replay,
                                    // match-state, message and end-of-match states. Any other
                                    // state is left unprocessed this frame.
                                    if(topState.GetType() == typeof(GameStateChooseDelivery) || topState.GetType() == typeof(GameStateChooseBatsman) ||
                                       topState.GetType() == typeof(GameStateChooseBowler) || topState.GetType().IsSubclassOf(typeof(GameStateMenu)) ||
                                       topState.GetType() == typeof(GameStateReplay) || topState.GetType() == typeof(GameStateMatchState) || topState.GetType() == typeof(GameStateMessage) ||
                                       topState.GetType() == typeof(GameStateEndOfMatch))
                                    {
                                        if(render)
                                        {
                                            #region Stuff
if(topState.Version == -1)
	topState.Version = StateVersion;
if (topState.Version != StateVersion)
	Debugger.Break();

                                            #endregion

                                            topState.ProcessInput(targetFPS * delta);

                                            OpenGL.Init2D(true, -1, -1);
                                            topState.ProcessVisual(targetFPS * delta, ratio);
                                            OpenGL.Stop2D();
                                        }
                                        else
                                        {
                                            #region Stuff
if(topState.Version == -1)
	topState.Version = StateVersion;
if (topState.Version != StateVersion)
	Debugger.Break();

                                            #endregion

                                            topState.ProcessInput(targetFPS * delta);
                                        }
                                    }
                        }
                        else
                        {
                            GameState topState = state.Peek();
                            topState.Parent = this;
                                    if(render)
                                    {
                                        #region Stuff
if(topState.Version == -1)
	topState.Version = StateVersion;
if (topState.Version != StateVersion)
	Debugger.Break();

                                        #endregion

                                        topState.ProcessInput(targetFPS * delta);

                                        if(!Ignore)
                                        {
                                            // OpenGL.state is set before drawing only in this
                                            // path. Drawing is skipped entirely when Ignore is
                                            // set.
                                            OpenGL.state = topState;
                                            OpenGL.Init2D(true, -1, -1);
                                            topState.ProcessVisual(targetFPS * delta, ratio);
                                            OpenGL.Stop2D();
                                        }
                                    }
                                    else
                                    {
                                        #region Stuff
if(topState.Version == -1)
	topState.Version = StateVersion;
if (topState.Version != StateVersion)
	Debugger.Break();

                                        #endregion

                                        topState.ProcessInput(targetFPS * delta);
                                    }
                        }
                    }
                }

                if(!render)
                    BackgroundManager.Instance._Draw("Loading", true);

                        #region Children
CanProcessChildren = true;
// With ThreadSim on, each child gets its own thread, and a thread is restarted only once it has
// stopped. Without it, the children run here in reverse order using the previous frame's ratio.
if(OptionsManager.Instance.ThreadSim)
{
if(Child.Count > 0)
{
	#region More Stuff
	for(int i = 0; i < Child.Count; i++)
	{
    	#region Stuff
    	// childThread grows with null entries to match Child by index, and it never shrinks when
    	// there are fewer children.
    	while(childThread.Count <= i)
    		childThread.Add(null);
    	if(childThread[i] == null || (childThread[i].ThreadState != System.Threading.ThreadState.Running && childThread[i].ThreadState != System.Threading.ThreadState.Unstarted && childThread[i].ThreadState != System.Threading.ThreadState.WaitSleepJoin))
    	{
    		if(childThread[i] != null)
    			NOPLn("Starting thread: " + i + " (" + childThread[i].ThreadState.ToString() + ")");
    		childThread[i] = new Thread(new ParameterizedThreadStart(ThreadChildren));
    		childThread[i].Start(Child[i]);
    	}
    	#endregion
	}
	#endregion
}
}else
{
	for(int i = Child.Count - 1; i >= 0; i--)
	{
		ProcessLoop(lastRatio, Child[i]);
	}
}
            // lastRatio is stored after the children run, so child instances always lag by one
            // frame.
            lastRatio = targetFPS;
                        #endregion
                        
                        #region T20 Simulate Part
                // StopNext takes effect at the next selection state. If quick simulation is on, it
                // stops at the current over. Otherwise it starts a simulation over the remaining
                // innings, up to innings 3 in a Test and innings 1 in other modes.
                if(state.Count > 0 && StopNext)
                {
                    if(state.Count > 0 && (state.Peek().GetType() == typeof(GameStateChooseBatsman) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseBowler) || state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseDelivery)))
                    {
                        StopNext = false;
                        if(QuickSim)
                        {
                            // Turning QuickSim off and on again resets it with the new end over,
                            // if the setter reacts to each change.
                            QuickSimEnd = InningStatistics[InningNumber].Over.Count - 1;
                            QuickSimInn = -1;
                            QuickSim = false;
                            QuickSim = true;
                        }
                        else
                        {
                            QuickSim = true;
                            QuickSimEnd = InningStatistics[InningNumber].Over.Count + 10000;
                            QuickSimInn = (Mode == GameMode.Test) ? 3 : 1;
                            LastSimTime = TimeManager.Instance.Time(this);
                            LastSimOver = InningStatistics[InningNumber].Over.Count;
                            OptionsManager.Instance.Simulate = false;
                        }
                    }
                }
                        #endregion
            // This keeps the quickSim value set during this frame, StopNext's above included, since
            // line 721 puts it back, so the save at line 133 does not survive this frame.
            oldQuickSim = quickSim;

                if(!renderedSim)
                {
                	// draw last ball
                	
                	if(Auto || Child.Count > 0)
                	{
	                    renderedSim = true;

	                    simTime2 = 0;
	                    OpenGL.Init2D(true, -1, -1);
	                    OpenGL.PushState(simulation);
	                    simulation.Render(targetFPS * delta);
	                    OpenGL.PopState();
	                    OpenGL.Stop2D();
	                    render = true;
                	}
                }
                // This branch only pushes and pops the simulation state without drawing it.
                if(!renderedSim && Auto)
                {
                        if(state.Count == 0 || !state.Peek().GetType().IsSubclassOf(typeof(GameStateMenu)))
                        {
                            renderedSim = true;
                            OpenGL.Init2D(true, -1, -1);
                            OpenGL.PushState(simulation);
                            OpenGL.PopState();
                            OpenGL.Stop2D();
                        }
                }

                if(render)
                    OpenGL.Update();
}
                #endregion
            }
            quickSim = oldQuickSim;
            // A quick simulation without an end over never lasts past this frame.
            QuickSim = QuickSim && QuickSimEnd != -1;

            if(QuickSim && QuickSimEnd != -1 && InningNumber != -1 && InningStatistics != null && InningStatistics.Length > 0 && InningNumber < InningStatistics.Length && InningStatistics[InningNumber] != null)
            {
                if(QuickSimInn != -1 && InningNumber > QuickSimInn)
                {
                    QuickSim = false;
                    QuickSimEnd = -1;

                    liveAction = true;
                }
                // The overs played include partial overs. For example, 12 overs and 3 valid balls
                // is 12.5. In non-Test modes the end is capped at MaximumOvers. Reaching it hands
                // play back live.
                if(InningStatistics[InningNumber].Over.Count + InningStatistics[InningNumber].CurrentOver.ValidBalls / 6f >= (Mode != GameMode.Test ? Math.Min((float)MaximumOvers, QuickSimEnd) : QuickSimEnd))
                {
                    QuickSim = false;
                    QuickSimEnd = -1;

                    liveAction = true;
                }
            }

            CanProcessChildren = true;

            if(ShouldPlay)
            {
                if(TeamManager.Instance.Controls.ContainsKey(BattingTeam))
                    TeamManager.Instance.Controls[BattingTeam] = battingControl;
                if(TeamManager.Instance.Controls.ContainsKey(BowlingTeam))
                    TeamManager.Instance.Controls[BowlingTeam] = bowlingControl;
            }

            if(OptionsManager.Instance.MusicVolume > 0.01 || OptionsManager.Instance.SoundVolume > 0.01 || OptionsManager.Instance.CommentaryVolume > 0.01 || OptionsManager.Instance.AmbientVolume > 0.01)
            	SoundManager.Instance.Update(targetFPS);  // process sound

            if(state.Count == 0)
            {
                UICore.ShowProgress(0, 1, "Doing some plumbing", !QuickSim, false, false, true);
                OpenGL.Update();
            }
            else
            {
                // When the top state changes, idle and sound clearing is skipped for the delivery
                // state, and the old state's fade flags and the shared drag values are reset.
                if(state.Peek() != lastState && !renderedSim)
                {
                    if(state.Peek().GetType() != typeof(GameStateDeliver))
                    {
                        SDL.Clear(false, 300);
                        SDL.ClearIdle();
                    }
                    if(lastState != null)
                    {
                        lastState.fadedIn = false;
                        lastState.fadedOut = false;
                        GameState.lastDrag = -1f;
                        GameState.dragSpd = 1.5f;
                    }
                    lastState = state.Peek();
                }

                if(lastDelta > 0)
                {
                    if(OpenGL.IsIngame(state.Peek()))
                    {
                        IsPlayingMenu = false;
                        if(SoundMenuID > 0 && SoundMenuVol > 0)
                        {
                            // Each fade step is lastDelta * 0.01. With lastDelta at 1.5, the fade
                            // takes about 67 frames from 1 to 0.
                            SoundMenuVol -= lastDelta * .01f;
                            if(SoundMenuVol < 0)
                                SoundMenuVol = 0;
                            SDL.FadeSound(SoundMenuID, DEFAULT_MENU_VOL, SoundMenuVol);
                        }

                        IsPlayingCrowd = true;
                        // lastLoops starts at -1, so the first crowd clip plays once per session
                        // with 1 to 3 loops. After that, new clips replace it every 1.5 s per
                        // loop.
                        if(SoundCrowdID < 1 && lastLoops == -1)
                        {
                            lastLoops = 1 + Cricket.Resources.Maths.Random.Rand.Next() % 3;
                            lastLoopDue = DateTime.Now.AddSeconds((int)(1.5f * lastLoops));
                            SoundCrowdID = SDL.PlaySound("crowd_0" + (1 + Cricket.Resources.Maths.Random.Rand.Next() % SDL.GetCountOfResources("crowd_0")), 0, lastLoops);
                            SoundCrowdVol = 0;
                        }
                        if(SoundCrowdID > 0 && SoundCrowdVol < 1)
                        {
                            SoundCrowdVol += lastDelta * .01f;
                            if(SoundCrowdVol > 1)
                                SoundCrowdVol = 1;
                            SDL.FadeSound(SoundCrowdID, DEFAULT_CROWD_VOL, SoundCrowdVol);
                        }
                        // After the due time, a new crowd clip of 5 to 19 loops fades in while the
                        // previous one fades out. Only one crossfade runs at a time.
                        if(DateTime.Now.CompareTo(lastLoopDue) > 0 && !switchCrowd)
                        {
                            switchCrowd = true;
                            prevCrowdID = SoundCrowdID;
                            prevCrowdVol = SoundCrowdVol;
                            SoundCrowdID = -1;
                            SoundCrowdVol = 0;
                            lastLoops = 5 + Cricket.Resources.Maths.Random.Rand.Next() % 15;
                            lastLoopDue = DateTime.Now.AddSeconds((int)(1.5f * lastLoops));
                            SoundCrowdID = SDL.PlaySound("crowd_0" + (1 + Cricket.Resources.Maths.Random.Rand.Next() % SDL.GetCountOfResources("crowd_0")), 0, lastLoops);
                            SoundCrowdVol = 0;
                        }
                        if(switchCrowd)
                        {
                            if(prevCrowdVol > 0)
                            {
                                prevCrowdVol -= lastDelta * .01f;
                                if(prevCrowdVol < 0)
                                {
                                    switchCrowd = false;
                                    prevCrowdVol = 0;
                                }
                                SDL.FadeSound(prevCrowdID, DEFAULT_CROWD_VOL, prevCrowdVol);
                            }
                            else
                                switchCrowd = false;
                        }
                    }
                    else
                    {
                        IsPlayingMenu = true;
                        // Menu music starts only when MusicVolume is above 1. The else branch
                        // stops any playing menu music once MusicVolume is 1 or below.
                        if(SoundMenuID < 1 && OptionsManager.Instance.MusicVolume > 1)
                        {
                            SoundMenuID = SDL.PlaySound("menu", 0, -1);
                            SoundMenuVol = 0;
                        }
                        else if(SoundMenuID > -1 && OptionsManager.Instance.MusicVolume <= 1)
                        {
                            SDL.StopSound(ref SoundMenuID);
                        }
                        if(SoundMenuID > 0 && SoundMenuVol < 1)
                        {
                            SoundMenuVol += lastDelta * .01f;
                            if(SoundMenuVol > 1)
                                SoundMenuVol = 1;
                            SDL.FadeSound(SoundMenuID, DEFAULT_MENU_VOL, SoundMenuVol);
                        }

                        IsPlayingCrowd = false;
                        if(SoundCrowdID > 0 && SoundCrowdVol > 0)
                        {
                            SoundCrowdVol -= lastDelta * .01f;
                            if(SoundCrowdVol < 0)
                                SoundCrowdVol = 0;
                            SDL.FadeSound(SoundCrowdID, DEFAULT_CROWD_VOL, SoundCrowdVol);
                        }
                    }
                }
            }
            #endregion
            
            
            // An advert that opened during this frame stops anything being presented, even though
            // the frame was already processed.
            if (MainActivity.Instance.showingAd)
            {
            	return false;
            }
            
            if(render)
            {
				if (Game.Toasts.Count > 0)
					MainActivity.game.ShowToast(lastDelta);
					
				OpenGL.Post();	
            }
            
            // shouldRender is cleared every frame whatever was drawn.
            Game.shouldRender = false;
            
            return render;

        }
        #endregion
    }
}
