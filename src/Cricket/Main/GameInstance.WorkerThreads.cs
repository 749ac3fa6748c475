/*
 * Computes how settled a batsman is and runs the game's jobs, worker loop and background loop.
 * Work arrives as WorkBundle items: ProcessJobs takes at most one per call from JobQueue on the
 * caller's thread, while ProcessWorker drains WorkerQueue on a below-normal-priority thread
 * started by StartWorking. A failing bundle is logged, re-queued with its Retries raised, and
 * dropped once Retries reaches five. ProcessBackground and ThreadChildren drive other GameInstance
 * objects through ProcessLoop, which scales the frame step, stamps or checks the top state's
 * version, feeds it input and tears the instance down at the end of a match. The worker and
 * background paths hold drawLock around their work, and the Start/Stop pairs set and clear the
 * working and running flags that keep those loops alive.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;

using System.Threading;
using global::Utility.Input;
using Cricket.Utility;
using Cricket.Main.GameObject;
using Android.App;
using global::Android.Media;
using global::Android.OS;
using Xamarin.Essentials;

namespace Cricket.Main
{
	public partial class GameInstance
    {
        /// <summary>
        /// Returns a 0 to 1 settledness for the batsman at Batsman[index] in the current innings,
        /// from the balls faced against a balls-to-settle target and the batsman's shot
        /// probabilities against each bowler. Strike rate and timing come from the active batsman
        /// description, not from index.
        /// </summary>
        public float GetSettled(int index)
        {
            // Beach, Slog and HongKongSixes skip the calculation and always count the batsman as
            // fully settled (1.0).
            if (Mode == GameMode.Beach || Mode == GameMode.Slog || Mode == GameMode.HongKongSixes) return 1.0f;
            // In quick sim adjust stays 1; otherwise it is the mean of pitch spin, seam and swing,
            // so spin 0.3, seam 0.6 and swing 0.3 give 0.4 and cut ballsToSettle to 40%.
            float adjust = 1.0f;
            if (!QuickSim)
            {
                adjust = 0.0f;
                adjust += Pitch.Instance(this).Description.Spin;
                adjust += Pitch.Instance(this).Description.Seam;
                adjust += Pitch.Instance(this).Description.Swing;
                adjust /= 3.0f;
            }
            var bat = InningStatistics[InningNumber].Batsman[Batsman[index].Name];
            var meanShotChance = 0.0f;
            var bowlerCount = 0.0f;
            // meanShotChance becomes the mean over bowlers of each bowler's mean shot probability; negative
            // probabilities are skipped, and a bowler with no usable shots does not count towards
            // the outer mean.
            foreach (var o in InningStatistics[InningNumber].BowlingOrder)
            {
                float bowlerShotChance = 0.0f;
                float shotCount = 0.0f;
                foreach (var s in ShotDescriptionManager.Instance.ShotList.Keys)
                {
                    float chance = bat.GetShotProbability(o, s);
                    if(chance >= 0.0f)
                    {
                        bowlerShotChance += chance;
                        shotCount += 1.0f;
                    }
                }
                if (shotCount > 0.0f)
                {
                    bowlerShotChance /= shotCount;
                    meanShotChance += bowlerShotChance;
                    bowlerCount += 1.0f;
                }
            }
            // With no bowlers or no usable shots meanShotChance stays 0, so the batsman reads as unsettled
            // apart from the mode bonus below.
            if (bowlerCount > 0.0f)
            {
                meanShotChance /= bowlerCount;
            }
            // Strike rate becomes an offset from 100 clamped to ±30 and scaled to -1..1, so 115
            // gives 0.5 and anything above 130 gives 1; a higher value lowers ballsToSettle.
            float sr = PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this).DefaultStrikeRate(Mode) - 100.0f;
            if (sr < -30.0f) sr = -30.0f;
            if (sr > 30.0f) sr = 30.0f;
            sr /= 30.0f;
            // Timing is read as a fraction and capped at 0.95, which keeps the 2 - timing factors
            // at 1.05 or more.
            float timing = Math.Min(PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this).timing / 100.0f, 0.95f);
            // A CPU batsman uses mod 3; a human batsman uses 4 minus the difficulty level, so
            // level 1 gives 3 and level 2 gives 2, and a lower mod raises the (4 - mod) term.
            float mod = 3.0f;
            if (!TeamManager.Instance.IsCPUBatting(this))
            {
                mod = 4 - (int)OptionsManager.Instance.Level;
            }
            // The multiplier is |2 - level| / 2 truncated to an int, so for integer levels it is 0
            // at levels 1 to 3 and 1 at levels 0 and 4; at 0 timing drops out of every formula
            // below.
            timing *= (int)Math.Abs((2 - (int)OptionsManager.Instance.Level) / 2.0f);
            // ballsToSettle is the number of balls faced needed to be fully settled. With mod 3, timing 0.9 and
            // sr 0.5 it is 2 + 12 * 1.1 - 1.5 = 13.7 balls.
            float ballsToSettle = (4.0f - mod) * 2.0f + 12.0f * (2.0f - timing) - (sr * mod);
            if (Mode == GameMode.Test)
            {
                // Test matches settle more slowly and halve the strike-rate effect inside the
                // bracket: with mod 3, timing 0.9 and sr 0.5 this is 8 + 28 * 0.85 = 31.8 balls.
                ballsToSettle = (4.0f - mod) * 8.0f + 28.0f * (2.0f - timing - (sr * 0.5f));
            }
            else if (Mode == GameMode.OneDay)
            {
                // One-day matches sit between the default and Test: with the same inputs this is 4
                // + 20 * 1.1 - 1.5 = 24.5 balls.
                ballsToSettle = (4.0f - mod) * 4.0f + 20.0f * (2.0f - timing) - (sr * mod);
            }
            // When adjust is 0 (a pitch with no spin, seam or swing), ballsToSettle is 0 and the settle
            // fraction is taken as 1, the same value Min gives for Balls / 0 when Balls is above 0.
            ballsToSettle *= adjust;
            // The settle fraction Balls / ballsToSettle is capped at 1 and then scaled by meanShotChance. Truncating
            // to an int percentage rounds down to 0.01 steps.
            int val = (int)(meanShotChance * Math.Max(0.0f, Math.Min(1.0f, ballsToSettle != 0.0f ? bat.Balls / ballsToSettle : 1.0f) * 100.0f));
            // Example: 10 balls faced against 20 needed gives 50 before scaling; with
            // meanShotChance 0.6 val is 30 and ret 0.30.
            var ret = val / 100.0f;
            // Shorter formats get a flat bonus capped at 1.0; Beach, Slog and HongKongSixes
            // already returned early, so that branch is not reached here.
            if (Mode == GameMode.Beach || Mode == GameMode.Slog || Mode == GameMode.HongKongSixes)
            {
                ret = Math.Min(1.0f, ret + 0.1f);
            }
            else if (Mode == GameMode.T20)
            {
                // T20 adds 0.05, so 0.97 becomes 1.0 and 0.5 becomes 0.55.
                ret = Math.Min(1.0f, ret + 0.05f);
            }
            else if (Mode == GameMode.OneDay|| Mode == GameMode.Pro40 || Mode == GameMode.Pro45)
            {
                ret = Math.Min(1.0f, ret + 0.0125f);
            }
            return ret;
        }
        /// <summary>
        /// Runs at most one queued job per call. A bundle whose state version differs from
        /// StateVersion skips its work with a log line but still runs its callback.
        /// </summary>
        public void ProcessJobs()
        {
            DateTime start = DateTime.Now;
            WorkBundle bundle = null;
            if (JobQueue.TryDequeue(out bundle))
            {
                // Retries counts failed attempts; once it reaches five the bundle is dropped
                // instead of run, and a bundle marked Critical rethrows the last exception stored
                // on it.
                if (bundle.Retries < 5)
                {
                    try
                    {
                        if (bundle.State != null)
                        {
                            if(bundle.State.Version != StateVersion)
                            {
                                NOPLn(bundle.State.GetType() + " version does not match " + StateVersion);
                            } else
                            {
                                // The work step receives the active instance's lastDelta, not this
                                // instance's.
                                bundle.State.DoWork(ActiveInstance.lastDelta);
                            }
                        }
                        if (bundle.Callback != null)
                        {
                            bundle.Callback.Invoke();
                        }
                    }
                    catch (Exception e)
                    {
                        NOPLn("Worker [" + bundle.Tag + "] error: " + e.Message);
                        NOPLn("Worker [" + bundle.Tag + "] stacktrace: " + e.StackTrace);
                        // The exception is kept on the bundle so a later critical drop can rethrow
                        // it, and re-enqueueing puts the bundle behind any jobs already waiting.
                        bundle.Exception = e;
                        bundle.Retries++;
                        JobQueue.Enqueue(bundle);
                    }
                }
                else
                {
                    NOPLn("Worker [" + bundle.Tag + "] timed out: " + (bundle.State != null ? bundle.State.GetType().ToString() : "no state"));
                    if (bundle.Critical) throw bundle.Exception;
                }
                // The elapsed time covers the whole attempt, including a failed one, and anything
                // over 33 ms also logs a warning.
                int ms = (int)(DateTime.Now.Subtract(start).TotalMilliseconds);
                NOPLn("Processed [" + bundle.Tag + "] job in " + ms + "ms");
                if (ms > 33)
                {
                    NOPLn("Warning [" + bundle.Tag + "] took too long!");
                }
            }
        }
        /// <summary>
        /// Polls WorkerQueue until working is cleared, sleeping 1 ms on every pass whether or not a
        /// job ran. Unlike ProcessJobs it does no version check, stores no exception and never
        /// throws for an exhausted bundle.
        /// </summary>
        public void ProcessWorker()
        {
            while (working)
            {
                WorkBundle bundle = null;
                WorkerQueue.TryDequeue(out bundle);
                if (bundle != null)
                {
                    if (bundle.Retries < 5)
                    {
                        try
                        {
                            // State work and callback run under drawLock, so they do not overlap
                            // other code holding that lock, including ProcessBackground's frame
                            // steps.
                            lock(drawLock)
                            {
                                if (bundle.State != null)
                                {
                                    bundle.State.DoWork(ActiveInstance.lastDelta);
                                }
                                if (bundle.Callback != null)
                                {
                                    bundle.Callback.Invoke();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            NOPLn("Worker error: " + e.Message);
                            NOPLn("Worker stacktrace: " + e.StackTrace);
                            bundle.Retries++;
                            WorkerQueue.Enqueue(bundle);
                        }
                    }
                    else
                    {
                        NOPLn("Worker timed out: " + (bundle.State != null ? bundle.State.GetType().ToString() : ""));
                    }
                }
                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// Takes one GameInstance at a time from BackgroundQueue and steps it until its Terminate
        /// flag is set; others wait in the queue. The running flag is only checked between
        /// instances, so an instance in progress ends only through Terminate.
        /// </summary>
        public void ProcessBackground()
        {
            while (running)
            {
                GameInstance inst = null;
                BackgroundQueue.TryDequeue(out inst);
                var processChildren = inst != null;
                if (processChildren)
                {
                    NOPLn("Got background job");
                    while(!inst.Terminate)
                    {
                        try
                        {
                            lock (drawLock)
                            {
                                // ProcessLoop runs on this instance, so Ignore and ODiff are set
                                // here, while update, input and teardown act on inst.
                                ProcessLoop(lastRatio, inst);
                            }
                        } catch (Exception exec)
                        {
                            NOPLn(exec.Message);
                            // Any exception from a frame step abandons that instance by setting
                            // Terminate, which ends the inner loop.
                            inst.Terminate = true;
                        }
                        Thread.Sleep(1);
                    }
                    NOPLn("Finished job!");
                }
            }
        }
        /// <summary>
        /// Clears working so ProcessWorker exits at its next pass, then also aborts the thread; any
        /// exception from the abort is swallowed, so stopping never throws.
        /// </summary>
        public void StopWorker()
        {
            working = false;
            try
            {
                if (workerThread != null)
                {
                    workerThread.Abort();
                }
            } catch (Exception)
            {

            }
        }
        public void StopBackground()
        {
            running = false;
            try
            {
                if (thread != null)
                {
                    thread.Abort();
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The working flag keeps repeat calls from starting a second worker; after StopWorker a
        /// new thread is created.
        /// </summary>
        public void StartWorking()
        {
            if (working) return;
            working = true;
            workerThread = new Thread(ProcessWorker);
            workerThread.Priority = ThreadPriority.BelowNormal;
            workerThread.Start();
        }
        /// <summary>
        /// Same guard as StartWorking, using running and the background thread field.
        /// </summary>
        public void StartBackground()
        {
            if (running) return;
            running = true;
            thread = new Thread(ProcessBackground);
            thread.Priority = ThreadPriority.BelowNormal;
            thread.Start();
        }
        /// <summary>
        /// Thread entry taking the child instance as an object. It steps the child for as long as
        /// this instance has states and the child is still listed in its parent's Child list, which
        /// ProcessLoop ends by removing the child at the end of a match. Unlike ProcessBackground
        /// it takes no drawLock and does not sleep between passes.
        /// </summary>
        public void ThreadChildren(object id)
        {
            GameInstance rInst = (GameInstance)id;
            NOPLn("STARTING THREAD WITH CHILD: " + rInst.GetHashCode());
            while (state != null && state.Count > 0 && rInst != null && rInst.Parent != null &&
                    rInst.Parent.Child != null && rInst.Parent.Child.Contains(rInst))
            {
                if (CanProcessChildren)
                {
                    ProcessLoop(lastRatio, rInst);
                }
            }
            NOPLn("THREAD FINISHED FOR CHILD: " + rInst.GetHashCode());
        }
        /// <summary>
        /// Advances one frame for instance: scales the step by ratio, updates, makes sure the top
        /// state belongs to instance and matches StateVersion, feeds it input, and disposes the
        /// instance once it reaches the end of a match or the tournament view.
        /// </summary>
        public void ProcessLoop(float ratio, GameInstance instance)
        {
            float sppFPS = 60.0f;
            float DESIRED_FPS = 60.0f;
            string rT = state.Count > 0 ? state.Peek().GetType().ToString() : "null";
            Ignore = false;

            float userSpeed = OptionsManager.Instance.Speed;
            
            // Outside practice, run-up and delivery states use 50 instead of 60, making the step
            // 5/6 as long.
            if (instance.state.Count > 0)
            {
                
                if (instance.state.Count > 0 && instance.PeekIntoState.GetType() == typeof(GameStateRunUp) ||
                    (instance.state.Count > 0 && instance.PeekIntoState.GetType() == typeof(GameStateDeliver)))
                {
                    if(isPracticing == PracticeMode.None)
                    {
                        sppFPS = 50.0f;
                    }
                }
                
            }
            float DESIRED_TIME = 1.0f / DESIRED_FPS * sppFPS;
            float timeAdjust = (1000.0f / DESIRED_FPS / 1000.0f) * (sppFPS / 60.0f);
            // ODiff is 1/60 * 7/6 below speed 3 and 1/60 * 22/15 otherwise; after the 1.5 factor
            // that is about 0.0292 or 0.0367, then multiplied by ratio.
            if (OptionsManager.Instance.Speed < 3.0f)
            {
                ODiff = (1000.0f / DESIRED_FPS / 1000.0f) * (7.0f / 6);
            } else
            {
                ODiff = (1000.0f / DESIRED_FPS / 1000.0f) * (22.0f / 15);
            }


            // With the 1.5 factor the step is 1/60 * 1.5 = 0.025 normally and about 0.0208 for
            // run-up and delivery.
            timeAdjust = (1000.0f / DESIRED_FPS / 1000.0f) * (sppFPS / 60.0f);
            timeAdjust *= 1.5f;
            ODiff *= 1.5f;
            ODiff = ratio * ODiff;
            OptionsManager.Instance.Speed = userSpeed;
            
            int count = 0;
            // Locking the instance serialises its update and input with any other code that locks
            // the same object.
            lock (instance)
            {
                
                // count is 0 here, so the update step is ratio * timeAdjust.
                instance.UpdateOnly(ratio * timeAdjust * (count + 1));
                var cpu = instance.quickSim && TeamManager.Instance.IsCPUBowling(instance) && TeamManager.Instance.IsCPUBatting(instance);
                // A game set to simulate from the start switches to quick sim once the current
                // innings has statistics, unless career play is running or the instance is a
                // career game with live action.
                if (instance.simulateFromStart && instance.InningNumber != -1 && instance.InningStatistics != null && instance.InningStatistics.Length > 0 &&
                    instance.InningNumber < instance.InningStatistics.Length && instance.InningStatistics[instance.InningNumber] != null && !instance.CareerPlaying)
                {
                    if (!(instance.IsCareer && instance.liveAction))
                    {
                        instance.quickSim = true;
                    }
                }
                var st = instance.PeekIntoState;
                // The top state is re-parented to instance every frame, so its input handling
                // always acts on the instance being stepped.
                st.Parent = instance;
                // A version of -1 marks an unstamped state, which takes the current StateVersion;
                // a state carrying another version breaks into an attached debugger.
                if (st.Version == -1)
                {
                    st.Version = StateVersion;
                } else
                {
                    if (st.Version != StateVersion)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                }
                
                st.ProcessInput(ratio * timeAdjust);
                // Detaching from the parent ends the ThreadChildren loop for this instance, and
                // Terminate ends ProcessBackground's inner loop.
                if (st.GetType() == typeof(GameStateEndOfMatch) || st.GetType() == typeof(GameStateTournamentView))
                {
                    if (instance.Parent != null && instance.Parent.Child != null && instance.Parent.Child.Contains(instance))
                    {
                        instance.Parent.Child.Remove(instance);
                    }
                    instance.Dispose();
                    instance.Terminate = true;
                }
            }
            
        }
        public static float Speed { get; set; }
        public static float NetAdjust { get; set; }
        public static float PauseH { get; set; }
        public static float PauseSpd { get; set; }
        
        /// <summary>
        /// Seconds per frame at 60 fps scaled by speed; speed 1.5 gives 0.025.
        /// </summary>
        public float TimeDiff
        {
            get
            {
                float DESIRED_FPS = 60.0f;
                return 1.0f / DESIRED_FPS * speed;
            }
        }
        /// <summary>
        /// Reads the speed multiplier from the first line of speed.cfg in APPFOLDER and copies it
        /// to the static Speed. Parsing with the invariant culture reads "1.5" the same on every
        /// device locale, and text that is not a number makes float.Parse throw.
        /// </summary>
        public void StartLoop()
        {
            NetAdjust = 1.0f;

            FastFileReader r = new FastFileReader(Game.Asset(APPFOLDER + "speed.cfg"));
            speed = float.Parse(r.ReadLine(), CultureInfo.InvariantCulture);
            r.Close();
            Speed = speed;            
        }
        public void CheckIngameMenu()
        {
            // Only a fresh Escape press counts (down now, up on the previous frame), and only when
            // there are no child instances and the game is not networked.
            if (Child.Count == 0 && SDL.Key(SDL.SDLK_ESCAPE) && !SDL.OldKey(SDL.SDLK_ESCAPE) && !IsNetworked)
            {
                if (state.Count == 0 || (state.Count > 0 && state.Peek().GetType() != typeof(GameStateEndOfMatch)))
                {

                    // During quick sim the current innings' last over index is recorded as
                    // QuickSimEnd and QuickSimInn is reset; QuickSim is cleared only while the
                    // simulation menu is rebuilt and then set again.
                    if (QuickSim)
                    {
                        if(InningStatistics != null && InningNumber < InningStatistics.Length && InningStatistics[InningNumber] != null)
                        {
                            QuickSimEnd = InningStatistics[InningNumber].Over.Count - 1;
                        }
                        QuickSimInn = -1;
                        QuickSim = false;
                        simulation.CreateMenu(false);
                        QuickSim = true;
                    }
                    // No menu opens over a dialog or over the bowler or batsman picker.
                    if (!(state.Count > 0 && state.Count > 0 && state.Peek().GetType() == typeof(GameStateDialog)) &&
                        !(state.Count > 0 && state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseBowler)) &&
                        !(state.Count > 0 && state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseBatsman)))
                    {

                        if (state.Count > 0 && state.Count > 0 && state.Peek().GetType() == typeof(GameStateEndOfMatch) && inningNumber == 2)
                        {
                            
                            if (IsTournament)
                            {
                                RemoveAllStates();
                                GameState nextState = new GameStateTournamentView();
                                nextState.Parent = this;
                              
                                state.Push(nextState);
                            } 
                            else
                            {
                                RemoveAllStates();
                                GameState nextState = new GameStateMainMenu(); 
                                nextState.Parent = this;
                                state.Push(nextState);
                            }
                        }
                        else
                        {
                            // The menu opens when there is no state, when the tournament view is
                            // on top, or when the top state is neither a GameStateMenu subclass
                            // nor the title screen.
                            if (state.Count == 0 || (state.Count > 0 && state.Peek().GetType() == typeof(GameStateTournamentView) ||
                                (!state.Peek().GetType().IsSubclassOf(typeof(GameStateMenu)) && state.Count > 0 && state.Peek().GetType() != typeof(GameStateTitle))))
                            {
                                // During delivery choice the menu is held back only when the
                                // sub-state is ChooseApproach or Done and an approach has already
                                // been swiped.
                                if(state.Count == 0 || state.Peek().GetType() != typeof(GameStateChooseDelivery) ||
                                    ((state.Peek() as GameStateChooseDelivery).subState != GameStateChooseDelivery.ChooseDeliveryState.ChooseApproach &&
                                    (state.Peek() as GameStateChooseDelivery).subState != GameStateChooseDelivery.ChooseDeliveryState.Done ||
                                    !((state.Peek() as GameStateChooseDelivery).HasSwipedApproach())))
                                {
                                    AddState(new GameStateGameMenu(), false);
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Zeroes lastDelta and lastSkipTime; the active instance's lastDelta is the value job
        /// states receive in DoWork.
        /// </summary>
        public void ResetSkip()
        {
            lastDelta = 0.0f;
            lastSkipTime = 0.0f;
        }
    }
}
