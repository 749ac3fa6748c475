/*
 * Runs the end-of-match screen once per frame. It closes the match, builds the next-or-stats menu
 * and writes every player, calendar and tournament change the result implies. On the first pass it
 * folds any open over into its innings, posts a score summary, trims the state stack and, under
 * the shared game lock, runs one of two bookkeeping paths. Tournament and series games that were
 * not abandoned take the full path (calendar, pay, equipment, experience, form, fatigue, ratings,
 * sponsorships, training); all other games take a lighter form-and-rating pass and then save the
 * player database. Once finish is set, career statistics are counted a single time, the result
 * text and pool tables are written, and the state stack is rebuilt around a tournament view or the
 * main menu. The firstRun, finish, handledStats and write fields stop each step from repeating
 * across frames, and a showing error holds everything back until a press clears it.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Input;
namespace Cricket
{
    namespace Main
    {
        //after a match, choose next or stats
        public partial class GameStateEndOfMatch : GameState
        {
            /// <summary>
            /// Runs once per frame while this screen is active. A firstRun pass closes the match
            /// and writes every career, stat and tournament change. Later frames only handle the
            /// menu or the finish hand-off.
            /// </summary>
            public override void ProcessInput(float ms)
            {
                // Before the menu is built, a super over is downgraded to a normal finish unless
                // innings slots 2 and 3 both exist and hold statistics. The result text later
                // reads those slots directly.
                if (firstRun)
                {
                    // A super over is kept only when its two extra innings really hold statistics.
                    // Clearing IsSuperOver here, before anything reads it, means the result text,
                    // the super-over score suffix and the winner lookup later in the method all
                    // fall back to the two main innings. This block sits ahead of the error check,
                    // so it runs on every frame while firstRun is still true. Once the flag has
                    // been cleared, the test has nothing more to do.
                    if (Parent.IsSuperOver)
                    {
                        // Length is tested first, so an array with fewer than four innings never
                        // has index 2 or 3 read.
                        if (Parent.InningStatistics.Length < 4 || Parent.InningStatistics[2] == null || Parent.InningStatistics[3] == null)
                            Parent.IsSuperOver = false;
                    }
                    // The simulation flags are copied here because the lines below clear them on
                    // every frame.
                    wasQuickSim = Parent.QuickSim;
                    // SimulateUntilGame, copied into wasUntilNext just below, is not cleared
                    // anywhere in this method, so the hand-off code can still read its live value
                    // when it sets finish. QuickSim and SimulateFromStart are reset on every frame
                    // further down, which is why their values must be saved here before that reset
                    // runs. None of the three copies is read again in this method.
                    wasFromStart = Parent.SimulateFromStart;
                    wasUntilNext = Parent.SimulateUntilGame;

                    // An over still in progress is moved into the innings' Over list so its balls
                    // count in the totals below. An empty current over is left alone, so no
                    // zero-ball over is added.
                    for (int a = 0; a < Parent.InningStatistics.Length; ++a)
                        if (Parent.InningStatistics[a] != null)
                            if (Parent.InningStatistics[a].CurrentOver != null && Parent.InningStatistics[a].CurrentOver.Ball.Count > 0)
                            {
                                // A match that ends part-way through an over leaves its last balls
                                // in CurrentOver. This step puts them into the innings' Over list
                                // with the rest, so anything that walks the Over list sees every
                                // ball bowled. Null innings slots are passed over by the test
                                // above.
                                Parent.InningStatistics[a].Over.Add(Parent.InningStatistics[a].CurrentOver);
                                // CurrentOver is cleared so a second pass cannot add the same over
                                // twice.
                                Parent.InningStatistics[a].CurrentOver = null;
                            }
                }
                // The quick-sim and simulate-from-start flags are reset on every frame, not only
                // the first. The next match then never starts in simulation by mistake.
                Parent.QuickSim = false;
                // QuickSimInn and QuickSimEnd are both set to -1 together with the flags, so no
                // innings range from the finished match is carried into the next one.
                Parent.QuickSimInn = -1;
                Parent.QuickSimEnd = -1;
                // SimulateUntilGame and SimulateUntilNextFormat are not part of this reset. Later
                // steps in this method read them to decide whether progress screens are shown and
                // whether the hand-off runs straight away.
                Parent.SimulateFromStart = false;
                // While an error is showing, input only dismisses it, and the rest of the frame is
                // skipped. That includes the firstRun bookkeeping, which waits until the error is
                // cleared.
                if (error != 0)
                {
                    // No hit test is made here, so a press anywhere on the screen dismisses the
                    // error. Setting error back to 0 lets the next frame run the whole method,
                    // including the first-pass work that was held back.
                    if (SDL.LeftButton)
                    {
                        error = 0;
                    }
                    // Returning before the lock means no career, statistics or hand-off work can
                    // happen while an error is on screen. The hover scan and click handling below
                    // are skipped too, so the menu cannot be used until the error is gone.
                    return;
                }
                // This block and the bookkeeping inside the lock both test firstRun, and firstRun
                // is only cleared at the end of that bookkeeping. On an error-free first frame the
                // summary, the stack trim, the menu build and the career updates therefore all run
                // one after another in the same frame.
                if (firstRun)
                {
                    // When InningNumber is 0 the loop below never runs and an empty string is
                    // still added to the result list. Every innings slot below InningNumber must
                    // be non-null, because Team1, Runs and Wickets are read from it without a
                    // check.
                    string inningsSummary = "";
                    // Builds a summary such as "A:250/7|B:251/4", one "team:runs/wickets" entry
                    // per played innings, joined by '|' with no trailing separator.
                    for (int t = 0; t < Parent.InningNumber; ++t)
                    {
                        // Team1 is the side that batted in that innings, the same field the
                        // bowling statistics later record as the opponent. The separator test
                        // compares t with InningNumber - 1, so only the last entry has no '|'
                        // after it, and a single innings gives just one entry.
                        inningsSummary += Parent.InningStatistics[t].Team1 + ":" + Parent.InningStatistics[t].Runs.ToString() + "/" + Parent.InningStatistics[t].Wickets.ToString() + (t < Parent.InningNumber - 1 ? "|" : "");
                    }
                    // The summary goes to the outer instance when there is one, so nested games
                    // report to the top-level owner.
                    if (Parent.Parent != null)
                        Parent.Parent.ChildResult.Add(inningsSummary);
                    else
                        Parent.ChildResult.Add(inningsSummary);

                    // Leaves exactly one state under this screen on the stack: the one
                    // PeekIntoState returns. Every other state is dropped.
                    GameState g = Parent.PeekIntoState;
                    // g is read before Clear, because once the stack has been emptied the peeked
                    // state can no longer be reached through it. Pushing it back leaves it as the
                    // only state, and the other states that led up to this screen are dropped.
                    Parent.State.Clear();
                    Parent.State.Push(g);
                    // The menu is built once, on the first error-free frame and after the stack
                    // has been trimmed. Later frames reuse the same option list for hover and
                    // click handling, so nothing here rebuilds it when the screen stays up for
                    // several frames.
                    CreateMenu(false);
                    // Only Test matches set to 5 days may write team scores. Shorter Test matches
                    // keep the write flag off.
                    if (Parent.Mode == GameInstance.GameMode.Test) write = write && Parent.MaxDays == 5;
                    Parent.QuickSim = false;

                }
                // lidx is worked out again each frame from the hover position. It stays -1 when
                // the pointer is over no option.
                if (_option != null)
                {
                    // lidx is reset before each scan, so a pointer that has moved off every option
                    // since the last frame selects nothing. When _option is null the whole block
                    // is skipped and lidx keeps the value it had on the previous frame.
                    lidx = -1;
                    for (int k = 0; k < _option.Count; ++k)
                        if (_option[k].MouseOver(SDL.MouseX, SDL.MouseY))
                        {

                            // lidx takes the option's own Index rather than its position k in the
                            // list. The switch below therefore depends on the indexes the menu
                            // assigned, not on the order the options were added.
                            lidx = _option[k].Index;
                            // The scan stops at the first option under the pointer, so if two
                            // options overlap, the one earlier in the list wins.
                            break;
                        }
                }
                // A press counts only when the pointer is over an option on this frame. A press
                // anywhere else leaves the input state untouched and the frame continues into the
                // locked block as usual.
                if (SDL.LeftButton && lidx != -1)
                {
                    // Clears input with a 300 value so one tap does not fire twice across frames.
                    SDL.Clear(false, 300);

                    // Only indexes 0 and 1 are handled. Any other index falls out of the switch
                    // and the frame carries on as if nothing had been pressed, apart from the
                    // input having been cleared.
                    switch (lidx)
                    {
                        case 0://next
                            // Next does not return from this method, so the locked block below
                            // still runs on the same frame and sees whatever state Next has just
                            // changed.
                            Next();
                            break;

                        case 1://stats
                            Stats();
                            // Stats returns at once so nothing else in this frame runs after the
                            // switch of screen.
                            return;
                    }
                }



                // All career and tournament changes below run under the shared game lock, so other
                // threads never see half-updated player data.
                lock (GameInstance.locker)
                {

                    // The bookkeeping only runs on the first pass, and only when the batting team
                    // still exists in the team list.
                    if (firstRun && TeamManager.Instance.TeamList.ContainsKey(Parent.BattingTeam))
                    {
                        // One shared generator feeds growth, weight change, equipment purchases
                        // and the team-mate choice below. The order of these steps therefore
                        // decides which draw each of them receives, and adding or moving a draw
                        // changes every result after it.
                        Cricket.Resources.Maths.MersenneTwister r = Cricket.Resources.Maths.Random.Rand;
                        Parent.QuickSim = false;
                        OptionsManager.Instance.Play = false;
                        // next stays false unless the calendar step below reports that a new day
                        // was reached. It gates only the daily upkeep loop; the equipment restock
                        // and the experience and form updates run either way.
                        bool next = false;

                        // Tournament and series matches that were not abandoned take the full
                        // career path. Every other match takes the lighter form-only update in the
                        // else branch.
                        if ((Parent.IsTournament || Parent.IsSeries) && !abandon)
                        {
                            // Calendar moves, pay, sponsorship income, daily upkeep and equipment
                            // restocking happen only in career and manager games. Other tournament
                            // and series games skip this block and go straight to the fielding
                            // resets, experience and form updates that follow it.
                            if (Parent.IsCareer || Parent.isManager)
                            {
                                // The last stored result decides whether this fixture involves
                                // teams that just played. If it does not, the calendar may advance
                                // by a rest gap.
                                int lastResult = Parent.TournamentResult.Count - 1;
                                // IndexOf on the whole result string is used as a rough test for
                                // "is either current team named in the last result".
                                if (lastResult == -1 || (Parent.TournamentResult[lastResult].IndexOf(Parent.BattingTeam) == -1 && Parent.TournamentResult[lastResult].IndexOf(Parent.BowlingTeam) == -1))
                                {
                                    // careerGame counts the fixtures played since the calendar
                                    // last moved.
                                    Parent.careerGame++;
                                    // mMinRestDays is the count careerGame has to exceed before
                                    // the date moves. With the base value 1 the date moves on the
                                    // second counted fixture; when it rises to 2, it moves on the
                                    // third. The counter only rises on fixtures whose teams are
                                    // not in the latest result.
                                    int mMinRestDays = 1;
                                    // Only checked when at least three earlier results exist,
                                    // because the loop reads lastResult-1 and lastResult-2.
                                    if (lastResult > mMinRestDays)
                                    {
                                        // same starts false and becomes true if either of the two
                                        // results before the latest one shares a team with it. It
                                        // only decides whether the rest count grows by one.
                                        bool same = false;
                                        // Looks back two results and compares team names with the
                                        // latest one. Stored entries look like "pool:team:index@A
                                        // vs B: ...", so the part after '@' and before ':' holds
                                        // "A vs B".
                                        for (int t = 1; t < 2 + 1; ++t)
                                        {
                                            // t takes the values 1 and 2, so the entries at
                                            // lastResult - 1 and lastResult - 2 are compared with
                                            // the latest entry in turn. The loop stops early on
                                            // the first match.
                                            var fixtureTeams = Parent.TournamentResult[lastResult - t];
                                            // When the entry contains '@', only the text after the
                                            // first '@' is kept; without one, the whole entry is
                                            // used as it is.
                                            if (fixtureTeams.IndexOf("@") != -1)
                                                fixtureTeams = fixtureTeams.Split('@')[1];
                                            // Cutting at the first ':' keeps only the fixture
                                            // part. For a stored entry built later in this method,
                                            // the text after '@' starts with "A vs B: ", so this
                                            // leaves "A vs B".
                                            fixtureTeams = fixtureTeams.Split(':')[0];
                                            // The latest entry is cut the same way as the earlier
                                            // one, on every pass of the loop, even though it does
                                            // not change between passes.
                                            var lastFixtureTeams = Parent.TournamentResult[lastResult];
                                            if (lastFixtureTeams.IndexOf("@") != -1)
                                                lastFixtureTeams = lastFixtureTeams.Split('@')[1];
                                            lastFixtureTeams = lastFixtureTeams.Split(':')[0];
                                            // Each Substring expects " vs " in the text. A result
                                            // without it makes IndexOf return -1 and would throw
                                            // here.
                                            string currteam1 = fixtureTeams.Substring(0, fixtureTeams.IndexOf(" vs"));
                                            // currteam2 starts four characters past the start of "
                                            // vs ", the length of that separator. So "A vs B"
                                            // yields "A" from the Substring above and "B" here,
                                            // and the same split is applied to the latest fixture
                                            // below.
                                            string currteam2 = fixtureTeams.Substring(fixtureTeams.IndexOf(" vs ") + 4);
                                            string lastteam1 = lastFixtureTeams.Substring(0, lastFixtureTeams.IndexOf(" vs"));
                                            string lastteam2 = lastFixtureTeams.Substring(lastFixtureTeams.IndexOf(" vs ") + 4);
                                            // All four pairings are tested, so a team that appears
                                            // on either side of both fixtures is enough to set
                                            // same and end the loop.
                                            if (currteam1 == lastteam1 || currteam1 == lastteam2 || currteam2 == lastteam1 || currteam2 == lastteam2)
                                            {
                                                same = true;
                                                break;
                                            }
                                        }
                                        // When neither of the last two fixtures shares a team with
                                        // the latest one, one more game must pass before the
                                        // calendar moves.
                                        if (!same)
                                            mMinRestDays++;
                                    }
                                    // Once enough fixtures have gone by, the counter resets and
                                    // the date moves forward. next is true only when
                                    // AdvanceCareerDate reports that a new day was reached.
                                    if (Parent.careerGame > mMinRestDays)
                                    {
                                        // careerGame restarts from zero each time the date moves,
                                        // so the next run of fixtures is counted afresh against
                                        // the rest threshold.
                                        Parent.careerGame = 0;
                                        // The step length depends on format: 7 days for a Test;
                                        // for every other format, 3 days when careerDay is a
                                        // multiple of 6 and 2 days otherwise. Only the value
                                        // returned by AdvanceCareerDate is kept in next.
                                        if (Parent.Mode == GameInstance.GameMode.Test)
                                        {
                                            // Test matches move the calendar by a week.
                                            next = Parent.AdvanceCareerDate(7);
                                        }
                                        else if (Parent.MaximumOvers < 21)
                                        {
                                            // Every sixth career day gets a 3-day gap instead of
                                            // 2. The two branches under this Test check are the
                                            // same today.
                                            if (Parent.careerDay % 6 == 0)
                                                next = Parent.AdvanceCareerDate(3);
                                            else
                                                next = Parent.AdvanceCareerDate(2);
                                        }
                                        else
                                        {
                                            // Example: careerDay 12 gives 12 % 6 == 0 and a 3-day
                                            // step, while careerDay 13 gives a 2-day step.
                                            if (Parent.careerDay % 6 == 0)
                                                next = Parent.AdvanceCareerDate(3);
                                            else
                                                next = Parent.AdvanceCareerDate(2);
                                        }
                                    }
                                }
                                else
                                {
                                    // A fixture involving a team that just played always moves the
                                    // calendar at once, by a longer gap: 8 days for a Test, 2 for
                                    // 20 overs or fewer, 3 otherwise.
                                    Parent.careerGame = 0;
                                    if (Parent.Mode == GameInstance.GameMode.Test)
                                    {
                                        // A Test involving a team that has just played moves the
                                        // calendar by 8 days, one more than the 7 used on the
                                        // rest-gap path.
                                        next = Parent.AdvanceCareerDate(8);
                                    }
                                    else if (Parent.MaximumOvers < 21)
                                    {
                                        next = Parent.AdvanceCareerDate(2);
                                    }
                                    else
                                    {
                                        next = Parent.AdvanceCareerDate(3);
                                    }
                                }
                                // Daily player upkeep (growth, weight, pay, quality of life) runs
                                // only when the calendar actually moved.
                                if (next)
                                {
                                    // c counts players visited since the last progress refresh and
                                    // is set back to 0 at each refresh, so the refresh fires once
                                    // every 100 players rather than only on the 100th.
                                    int c = 0;
                                    // The keys are copied first so changes to players during the
                                    // loop cannot break the enumeration.
                                    var ids = new string[PlayerDescriptionManager.Instance.List.Keys.Count];
                                    PlayerDescriptionManager.Instance.List.Keys.CopyTo(ids, 0);
                                    // Every player in the database is visited, but only career
                                    // players receive the growth, weight, pay and quality-of-life
                                    // changes inside the loop.
                                    foreach (string id in ids)
                                    {
                                        c++;
                                        // The progress display is refreshed every 100 players so a
                                        // long roster does not freeze the screen.
                                        if (c % 100 == 0) {
                                            // This call uses the same top-level, not-simulating
                                            // condition that guards the progress call after the
                                            // bookkeeping, so both progress displays follow one
                                            // rule.
                                            UICore.ShowProgress(0, 1, "Updating players", Parent.Index == -1 && !Parent.SimulateUntilGame && !Parent.SimulateUntilNextFormat, false, true, true);
                                            c = 0;
                                        }
                                        if (PlayerDescriptionManager.Instance.List[id].IsCareerPlayer)
                                        {
                                            PlayerDescription p = PlayerDescriptionManager.Instance.List[id];
                                            // Players under 21 may grow. The chance falls as
                                            // height rises: add = 1 - Height/40, so at 30 it is
                                            // 25% and from 40 up it is zero.
                                            if (p.Age < 21)
                                            {
                                                // Example: Height 20 gives add 0.5, a 50% chance of
                                                // growing on this day. From Height 40 upward add is
                                                // zero or negative, and NextDouble never returns
                                                // less than 0, so such players never grow.
                                                float add = 1f - (p.Height / 40f);
                                                if (r.NextDouble() < add)
                                                {
                                                    // A growth step adds 1/32 to Height and 1/1024 of
                                                    // the current Weight, so a weight of 70 rises by
                                                    // about 0.068. Weight is raised with height so the
                                                    // weight-to-height ratio moves only slightly.
                                                    float weightGainRatio = (1f / 1024f);
                                                    p.Height += 1f / 32f;
                                                    p.Weight += weightGainRatio * p.Weight;
                                                }
                                            }
                                            // dot mixes cardio training against quality of life. A
                                            // positive value means weight gain and a negative one
                                            // means weight loss, each with probability |dot| or
                                            // 1+dot.
                                            float dot = 1f - ((p.TrainCardio / 2f) - (p.QualityOfLife * 2f));
                                            // Example: TrainCardio 1 and QualityOfLife 0.25 give
                                            // dot = 1 - (0.5 - 0.5) = 1, a certain gain.
                                            // TrainCardio 4 with QualityOfLife 0 gives dot = -1,
                                            // so the loss chance 1 + dot is zero and weight stays
                                            // where it is.
                                            if (dot > 0 && r.NextDouble() < dot)
                                            {
                                                // The gain is half of dot, so dot 0.5 adds 0.25. dot
                                                // has no upper cap: a high quality of life with
                                                // little cardio can push it above 1, which also
                                                // makes the gain larger than 0.5.
                                                p.Weight += 0.5f * dot;
                                                // A gain that would push Weight/Height to 50 or more
                                                // is undone, and a loss reaching 30 or less is
                                                // undone, so the ratio stays within those bounds.
                                                float last = p.Weight / p.Height;
                                                if (last >= 50f)
                                                {
                                                    p.Weight -= 0.5f * dot;
                                                }
                                            }
                                            else if (dot < 0 && r.NextDouble() < (1f + dot))
                                            {
                                                // The loss is an eighth of 1 + dot, the same figure
                                                // used as its chance, so dot -0.5 loses 0.0625 with
                                                // a 50% chance.
                                                p.Weight -= 0.125f * (1f + dot);
                                                float last = p.Weight / p.Height;
                                                if (last <= 30f)
                                                {
                                                    p.Weight += 0.125f * (1f + dot);
                                                }
                                            }

                                            // Pay is the salary scaled by 1 - QualityOfLife, never
                                            // below 10%. At QualityOfLife 0.95, a salary of 1000
                                            // pays 100.
                                            int amount = (int)(p.Salary(Parent.FindPlayerTeam(id)) * System.Math.Max(0.1, 1f - p.QualityOfLife));
                                            // The loop runs backwards because finished
                                            // sponsorships are removed during it.
                                            for (int j = Parent.careerSponsorship.Count - 1; j >= 0; j--)
                                            {
                                                // careerSponsorship belongs to the game instance,
                                                // not to p, so every career player visited adds the
                                                // same deals to their own amount. A deal removed
                                                // while one player is being paid is no longer paid
                                                // to players visited after that.
                                                var spons = Parent.careerSponsorship[j];
                                                // today is the current career date built from the
                                                // calendar fields. It is rebuilt for each deal, but
                                                // the fields do not change inside this loop.
                                                DateTime today = new DateTime(Parent.calendarYear, Parent.calendarMonth, Parent.calendarDay);
                                                // signed is the date the deal ends, Duration
                                                // calendar months after Start. The deal's full term
                                                // in days is therefore signed minus Start, which
                                                // varies with the lengths of the months covered.
                                                DateTime signed = spons.Start.AddMonths(spons.Duration);
                                                // duration is how long the deal has run so far,
                                                // today minus Start. It drives both the pro-rata
                                                // test and the removal test below.
                                                var duration = today.Subtract(spons.Start);
                                                // A deal younger than the current month pays pro
                                                // rata. For example, 10 days into a 30-day month a
                                                // 3000 deal pays 1000. Older deals pay the full
                                                // amount.
                                                if (duration.TotalDays < DateTime.DaysInMonth(Parent.calendarYear, Parent.calendarMonth)) {
                                                    amount += (int)(spons.Amount * (float)duration.TotalDays / DateTime.DaysInMonth(Parent.calendarYear, Parent.calendarMonth));
                                                }
                                                else {
                                                    amount += spons.Amount;
                                                }
                                                // Removal is checked after paying, so the final
                                                // period is still paid out.
                                                if (duration.TotalDays >= signed.Subtract(spons.Start).TotalDays)
                                                {
                                                    // Removing index j shifts only the entries above it,
                                                    // which this backward loop has already visited, so
                                                    // no deal is skipped.
                                                    Parent.careerSponsorship.RemoveAt(j);
                                                }
                                            }
                                            // Salary and sponsorship income reach Money in a
                                            // single addition, after every deal has been visited.
                                            p.Money += amount;
                                            // Only the player the user controls gets this toast.
                                            // Both figures in it are multiplied by the currency
                                            // factor for display, while Money itself is stored
                                            // without that conversion.
                                            if (p.IsPlayer)
                                            {
                                                // The toast shows amounts in the player's national
                                                // currency. Index 0 is the symbol and index 1 the
                                                // conversion factor.
                                                Game.AddToast("You have earned " +
                                                    RegionalDescriptionManager.Instance.currency[p.Nationality][0] +
                                                    Parent.Split((int)(amount * (float)RegionalDescriptionManager.Instance.currency[p.Nationality][1])) + ". You now have " +
                                                    RegionalDescriptionManager.Instance.currency[p.Nationality][0] +
                                                    Parent.Split((int)(p.Money * (float)RegionalDescriptionManager.Instance.currency[p.Nationality][1])) + 
                                                    " in your bank account.", CricketHeroesAndroid.MainActivity.Emoji("money"), null, null);
                                                
                                            }
                                            // Quality of life is recomputed only for players the
                                            // user does not control.
                                            if (!p.IsPlayer)
                                            {
                                                float form = 0;
                                                // A player who is good at both skills gets a blended
                                                // form. Players with Timing 39 or below use bowling
                                                // form only.
                                                if (p.Timing > 39f && p.Skill > 39f)
                                                {
                                                    // Both values exceed 39 here, so total is above 78
                                                    // and the division cannot be by zero.
                                                    var total = p.Timing + p.Skill;
                                                    // BattingForm is weighted by Timing/total, but
                                                    // BowlingForm is not divided by total, so this sum
                                                    // can exceed either form alone.
                                                    form = (p.BattingForm * p.Timing / total) + (p.BowlingForm * p.Skill);
                                                }
                                                else if (p.Timing > 39f)
                                                {
                                                    // This branch is reached only when Skill is 39 or
                                                    // less, so a batting-only player is judged on
                                                    // batting form alone.
                                                    form = p.BattingForm;
                                                }
                                                else
                                                {
                                                    // Every remaining player, including one weak at both
                                                    // skills, is judged on bowling form.
                                                    form = p.BowlingForm;
                                                }
                                                // Normalises form to 0..1 and inverts it, so low
                                                // form gives a high value here.
                                                form = 1f - ((form - MIN_FORM) / (MAX_FORM - MIN_FORM));
                                                // yields is the weighted sum built just below; with
                                                // every item at 0.8 it is 0.8. With inverted form
                                                // 0.5 and popularity 0.4, the average set after it
                                                // is (0.5 + 0.8 + 0.6) / 3, about 0.63.
                                                float yields = 0;
                                                // The equipment weights add up to 1: bat 0.5, helmet
                                                // 0.25, pads and gloves 0.125 each.
                                                yields += p.DurabilityBat() * 0.5f;
                                                yields += p.DurabilityPads() * 0.125f;
                                                yields += p.DurabilityHelmet() * 0.25f;
                                                yields += p.DurabilityGloves() * 0.125f;
                                                // QualityOfLife is the plain average of inverted
                                                // form, weighted equipment durability and inverted
                                                // popularity.
                                                p.QualityOfLife = (form + yields + (1f-p.Popularity)) / 3f;
                                            }
                                        }
                                    }
                                }
                                // Equipment restocking runs for every AI player after each career
                                // fixture, whether or not the calendar moved.
                                var playerIds = new string[PlayerDescriptionManager.Instance.List.Keys.Count];
                                PlayerDescriptionManager.Instance.List.Keys.CopyTo(playerIds, 0);
                                // The test is IsPlayer rather than IsCareerPlayer, so every player
                                // the user does not control may restock, whether or not they are a
                                // career player.
                                foreach (string id in playerIds)
                                {
                                    PlayerDescription p = PlayerDescriptionManager.Instance.List[id];
                                    if (!p.IsPlayer)
                                    {
                                        // These weights match the ones in the quality-of-life sum,
                                        // so a raw bat durability of 0.2 becomes 0.1 here and is
                                        // compared against 1/8 in that weighted form.
                                        float bt = p.DurabilityBat() * 0.5f;
                                        float bp = p.DurabilityPads() * 0.125f;
                                        float bh = p.DurabilityHelmet() * 0.25f;
                                        float bg = p.DurabilityGloves() * 0.125f;
                                        // durs and enums are parallel lists: index 0 is the bat, 1
                                        // the pads, 2 the helmet and 3 the gloves, and q indexes
                                        // both of them together.
                                        List<float> durs = new List<float>();
                                        durs.Add(bt);
                                        durs.Add(bp);
                                        durs.Add(bh);
                                        durs.Add(bg);
                                        List<EquipmentDescription.EQUIPMENT_TYPE> enums = new List<EquipmentDescription.EQUIPMENT_TYPE>();
                                        enums.Add(EquipmentDescription.EQUIPMENT_TYPE.bat);
                                        enums.Add(EquipmentDescription.EQUIPMENT_TYPE.pad);
                                        enums.Add(EquipmentDescription.EQUIPMENT_TYPE.helmet);
                                        enums.Add(EquipmentDescription.EQUIPMENT_TYPE.gloves);
                                        // Each durability here is already weighted, so the 1/8
                                        // threshold means different wear levels for different
                                        // items. For the bat it is 0.25 raw, and for the pads 1.0
                                        // raw.
                                        for (int q = 0; q < durs.Count; ++q)
                                        {
                                            if (durs[q] < 1f / 8f)
                                            {
                                                // The chance of buying grows as the item wears.
                                                // Players in debt never buy.
                                                if (r.NextDouble() < 1f - durs[q] && p.Money >= 0)
                                                {
                                                    // bestPrice 0 means nothing affordable has been
                                                    // found yet. An item with Cost 0 can never be
                                                    // chosen, because the test needs a Cost above the
                                                    // current best.
                                                    int bestPrice = 0;
                                                    string selection = "";
                                                    // Picks the most expensive item the player can
                                                    // afford in that category.
                                                    foreach (var spid in EquipmentDescriptionManager.Instance.List[enums[q]].Keys)
                                                    {
                                                        // Items priced the same as the current best are
                                                        // passed over, so among equal prices the first one
                                                        // met in the dictionary's enumeration order is kept.
                                                        if (EquipmentDescriptionManager.Instance.List[enums[q]][spid].Cost > bestPrice && p.Money >= EquipmentDescriptionManager.Instance.List[enums[q]][spid].Cost)
                                                        {
                                                            bestPrice = EquipmentDescriptionManager.Instance.List[enums[q]][spid].Cost;
                                                            selection = spid;
                                                        }
                                                    }
                                                    if (bestPrice > 0)
                                                    {
                                                        p.AddEquipment(selection, enums[q]);
                                                        // The price is taken from Money after the item is
                                                        // added. Money can fall to exactly 0, which still
                                                        // passes the debt check on the next scan, but then
                                                        // no item priced above 0 is affordable.
                                                        p.Money -= bestPrice;
                                                        // After a purchase, q = -1 restarts the scan from
                                                        // the bat, using the durabilities computed before
                                                        // the purchase. Spending stops once no affordable
                                                        // item remains.
                                                        q = -1;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Finishing depends on whether play simulates until the next game, in
                            // a career too: the hub's Next simulates its computer-only fixtures so.
                            finish = Parent.SimulateUntilGame;
                            // Per-match fielding counters reset for both teams, and
                            // PreviousExperience takes a snapshot so the experience gained can be
                            // shown later.
                            for (int i = 0; i < TeamManager.Instance.TeamList[Parent.BattingTeam].Players.Count; i++)
                            {
                                PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BattingTeam].Players[i]].PreviousExperience =
                                    PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BattingTeam].Players[i]].Experience;
                                // Missfielded and Fielded are zeroed for every squad member,
                                // whether or not they took part in the field.
                                PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BattingTeam].Players[i]].Missfielded = 0;
                                PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BattingTeam].Players[i]].Fielded = 0;
                                // The career player earns 10 XP per catch. Their captaincy-refusal
                                // count falls by one per match, never below zero.
                                if (Parent.IsCareer && !Parent.isManager && Parent.FindCareerPlayer() == TeamManager.Instance.TeamList[Parent.BattingTeam].Players[i])
                                {
                                    // updatePlayer marks that the career player was in one of the
                                    // squads. The leaderboard call after the statistics depends on
                                    // it.
                                    updatePlayer = true;
                                    PlayerDescription p = PlayerDescriptionManager.Instance.List[Parent.FindCareerPlayer()];
                                    // SuccessfulCatches is read from the squad entry, which is the
                                    // same record as p here, so 3 catches add 30 experience.
                                    p.Experience += PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BattingTeam].Players[i]].SuccessfulCatches * 10;
                                    p.RejectCaptaincy--;
                                    if (p.RejectCaptaincy < 0)
                                        p.RejectCaptaincy = 0;

                                }
                                // SuccessfulCatches is cleared only after it has been read for XP.
                                PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BattingTeam].Players[i]].SuccessfulCatches = 0;
                            }
                            // The bowling side gets the same resets and catch experience; the
                            // captaincy-refusal countdown is applied only in the batting-side
                            // loop.
                            for (int i = 0; i < TeamManager.Instance.TeamList[Parent.BowlingTeam].Players.Count; i++)
                            {
                                PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[i]].PreviousExperience =
                                   PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[i]].Experience;
                                PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[i]].Missfielded = 0;
                                PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[i]].Fielded = 0;
                                if (Parent.IsCareer && !Parent.isManager && Parent.FindCareerPlayer() == TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[i])
                                {
                                    updatePlayer = true;
                                    PlayerDescription p = PlayerDescriptionManager.Instance.List[Parent.FindCareerPlayer()];
                                    p.Experience += PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[i]].SuccessfulCatches * 10;
                                }
                                PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[i]].SuccessfulCatches = 0;
                            }
                            // Innings are capped by both the expected count and the array length,
                            // so super-over slots beyond ExpectedInnings are skipped.
                            for (int n = 0; n < Math.Min(Parent.ExpectedInnings, Parent.InningStatistics.Length); ++n)
                            {
                                // Null innings slots are skipped. Each non-null slot updates its
                                // batters first and then its bowlers, so a player who did both in
                                // one innings gets both updates in that order.
                                if (Parent.InningStatistics[n] != null)
                                {

                                    var _ids = new string[Parent.InningStatistics[n].Batsman.Keys.Count];
                                    Parent.InningStatistics[n].Batsman.Keys.CopyTo(_ids, 0);
                                    foreach (var id in _ids)
                                    {
                                        float scoreTends = 0f;
                                        // Experience is given only in career and manager games,
                                        // while the rating and form changes below apply in every
                                        // tournament or series game that reaches this point.
                                        if ((Parent.IsCareer || Parent.isManager))
                                        {
                                            // Batting XP is 2 per run, scaled between 0.75 and 1.0
                                            // by average bowler quality per ball. For example, 50
                                            // runs with quality/balls of 0.5 gives 100 × 0.875 =
                                            // 87.
                                            int xp = (int)(((float)Parent.InningStatistics[n].Batsman[id].Runs * 2) * (0.75f + 0.25f * ((float)Parent.InningStatistics[n].Batsman[id].qualityOfBowlers / (Parent.InningStatistics[n].Batsman[id].Balls > 0 ? Parent.InningStatistics[n].Batsman[id].Balls : 1))));

                                            // Formats not named in this chain, such as Split, keep
                                            // the unscaled figure.
                                            if (Parent.Mode == GameInstance.GameMode.Test)
                                            {
                                                // A Test keeps three quarters, so 87 becomes 65
                                                // after truncation.
                                                xp = (int)((float)xp * 0.75f);
                                            }
                                            else if (Parent.Mode == GameInstance.GameMode.T20)
                                            {
                                                // In T20 XP scales with strike rate against 125, so
                                                // 125 gives full XP and 62.5 gives half. One-day
                                                // formats use 90.
                                                float mLimit = 100f + 25f;
                                                // A strike rate above 125 raises the XP above the
                                                // base; 150 gives a factor of 1.2. The Max keeps the
                                                // factor from going below zero.
                                                xp = (int)((float)xp * Math.Max(0f, Parent.InningStatistics[n].Batsman[id].StrikeRate / mLimit));
                                            }
                                            else if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Pro45 || Parent.Mode == GameInstance.GameMode.Pro40)
                                            {
                                                float mLimit = 90f;
                                                // Example: 100 base XP at a strike rate of 45
                                                // becomes 50.
                                                xp = (int)((float)xp * Math.Max(0f, Parent.InningStatistics[n].Batsman[id].StrikeRate / mLimit));
                                            }

                                            // Players other than the career player earn 75% of the
                                            // XP.
                                            PlayerDescriptionManager.Instance.List[id].Experience += xp * OptionsManager.Instance.GetSpecial("XP_BATTING") * (PlayerDescriptionManager.Instance.List[id].IsCareerPlayer ? 1f : 0.75f);
                                        }

                                        // percentile is the expected score: base timing times
                                        // current form, scaled down by format.
                                        float percentile = PlayerDescriptionManager.Instance.List[id].OriginalTiming * PlayerDescriptionManager.Instance.List[id].BattingForm;
                                        // default(GameMode) is the enum's zero value; it is
                                        // grouped with Beach and HongKongSixes at the 0.5 factor.
                                        if (Parent.Mode == default(GameInstance.GameMode) || Parent.Mode == GameInstance.GameMode.Beach || Parent.Mode == GameInstance.GameMode.HongKongSixes)
                                        {
                                            percentile *= 0.5f;
                                        }
                                        else if (Parent.Mode == GameInstance.GameMode.T20)
                                        {
                                            // Example: OriginalTiming 80 and BattingForm 1.0 give
                                            // 80 × 0.3 = 24 expected runs in a T20.
                                            percentile *= 0.3f;
                                        }
                                        else if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Split || Parent.Mode == GameInstance.GameMode.OneDay)
                                        {
                                            // Pro40, Pro45 and Test are not in this test, so they
                                            // use the 0.45 factor in the last branch.
                                            percentile *= 0.4f;
                                        }
                                        else {
                                            percentile *= 0.45f;
                                        }
                                        // A not-out batsman can only gain form, never lose it. A
                                        // dismissed one moves at most ±0.1.
                                        if (Parent.InningStatistics[n].Batsman[id].HowOut.Length == 0)
                                        {
                                            // Each run above or below expectation shifts form by
                                            // 0.01. For example, 70 runs against an expected 40
                                            // gives +0.3, which is capped to 0.1.
                                            scoreTends = Math.Min(0.1f, Math.Max(0f, ((float)Parent.InningStatistics[n].Batsman[id].Runs - percentile) / 10f));
                                        }
                                        else {
                                            // Example: out for 20 against an expected 45 gives
                                            // -2.5, which is held at -0.1.
                                            scoreTends = Math.Min(0.1f, Math.Max(-0.1f, ((float)Parent.InningStatistics[n].Batsman[id].Runs - percentile) / 10f));
                                        }
                                        // The batting rating changes by the form trend times the
                                        // opposing bowling strength times the runs, and never
                                        // drops below 500.
                                        PlayerDescriptionManager.Instance.List[id].scoreBatting += (int)(scoreTends * (TeamManager.Instance.GetBowlingTeamStrength(Parent.InningStatistics[n].Team2) * 10f) * Parent.InningStatistics[n].Batsman[id].Runs);
                                        // Example: trend 0.1, bowling strength 0.5 and 60 runs
                                        // have just added (int)(0.1 × 5 × 60) = 30. The floor is
                                        // applied after the change, so a large drop stops at 500.
                                        if (PlayerDescriptionManager.Instance.List[id].scoreBatting < 500f)
                                            PlayerDescriptionManager.Instance.List[id].scoreBatting = 500f;
                                        // Fatigue, injury rolls and coach messages happen only in
                                        // career and manager games; the other tournament games
                                        // skip straight to the form step.
                                        if (Parent.IsCareer || Parent.isManager)
                                        {
                                            // injury is the fatigue level from before this
                                            // innings, kept so the 0.5 and 0.75 crossings can be
                                            // detected further down.
                                            var injury = PlayerDescriptionManager.Instance.List[id].Injury;
                                            if (!PlayerDescriptionManager.Instance.List[id].IsPlayer)
                                            {
                                                // Fatigue adds 0.01 per 50 balls faced and is capped
                                                // at 1. Both branches add the same amount.
                                                PlayerDescriptionManager.Instance.List[id].Injury += (Parent.InningStatistics[n].Batsman[id].Balls / 50f) * 0.01f;
                                            }
                                            else
                                            {
                                                PlayerDescriptionManager.Instance.List[id].Injury += (Parent.InningStatistics[n].Batsman[id].Balls / 50f) * 0.01f;
                                            }
                                            // Example: 120 balls faced add 120 / 50 × 0.01 =
                                            // 0.024.
                                            if (PlayerDescriptionManager.Instance.List[id].Injury > 1f) PlayerDescriptionManager.Instance.List[id].Injury = 1f;
                                            var last = PlayerDescriptionManager.Instance.List[id].InjuryType;
                                            // ApplyInjury runs only in the first innings loop, so
                                            // a player is not rolled for injury once per innings.
                                            if (n == 0)
                                                PlayerDescriptionManager.Instance.List[id].ApplyInjury(Parent.Mode, (Parent.careerDay - Parent.prevCareerDay) / 7f, Parent);
                                            // Fires when a player with no injury type gains one.
                                            // The test checks `last` before the call, and
                                            // ApplyInjury may have set a new type since then.
                                            if (string.IsNullOrEmpty(last) && last != PlayerDescriptionManager.Instance.List[id].InjuryType && PlayerDescriptionManager.Instance.List[id].IsPlayer)
                                            {
                                                // The message shows InjuryTime as weeks, adding an
                                                // 's' whenever it is above 1.
                                                Game.AddToast("Looks like you've done up a " + PlayerDescriptionManager.Instance.List[id].InjuryType + ". Doc says you'll be out for " + PlayerDescriptionManager.Instance.List[id].InjuryTime.ToString() + 
                                                    " week" + (PlayerDescriptionManager.Instance.List[id].InjuryTime > 1f ? "s" : "") + ". Rest up.", null, null, "texture://./textures/coach_angry.png");
                                                // A new injury lowers the COACH relationship by 3.
                                                PlayerDescriptionManager.Instance.List[id].AdjustRelationship("COACH", -3);
                                            }
                                            else if (!string.IsNullOrEmpty(last) && string.IsNullOrEmpty(PlayerDescriptionManager.Instance.List[id].InjuryType) && PlayerDescriptionManager.Instance.List[id].IsPlayer)
                                            {
                                                // Recovery, when the type goes from set to empty,
                                                // brings a message but no change to the
                                                // relationship.
                                                Game.AddToast("The doc's given you the all clear. Let's see what you look like in the nets.", null, null, "texture://./textures/coach_happy.png");
                                            }
                                            else if (PlayerDescriptionManager.Instance.List[id].IsPlayer)
                                            {
                                                // Coach warnings fire only when fatigue crosses 0.5
                                                // or 0.75 in this match, not every match above the
                                                // line.
                                                if (injury < 0.5f && PlayerDescriptionManager.Instance.List[id].Injury >= 0.5f)
                                                {
                                                    Game.AddToast("You're working too hard, kid. Take it easy or your might hurt yourself.", null, null, "texture://./textures/coach_worried.png");
                                                    PlayerDescriptionManager.Instance.List[id].AdjustRelationship("COACH", -1);
                                                }
                                                else if (injury < 0.75f && PlayerDescriptionManager.Instance.List[id].Injury >= 0.75f)
                                                {
                                                    // Crossing 0.75 costs 2 points. A jump from below
                                                    // 0.5 straight to 0.75 or more shows only the 0.5
                                                    // message, because that branch is tested first.
                                                    Game.AddToast("Listen to me - you're killing yourself out there. Rest up or I'll have to bench you.", null, null, "texture://./textures/coach_angry.png");
                                                    PlayerDescriptionManager.Instance.List[id].AdjustRelationship("COACH", -2);
                                                }
                                            }
                                        }

                                        // The format scaling runs before the sign test below, so
                                        // only the sign of scoreTends decides the step size.
                                        switch (Parent.Mode)
                                        {
                                            case GameInstance.GameMode.Slog:
                                            case GameInstance.GameMode.T20:
                                            case GameInstance.GameMode.Beach:
                                            case GameInstance.GameMode.HongKongSixes:
                                                scoreTends *= 0.125f;
                                                break;
                                            case GameInstance.GameMode.OneDay:
                                            case GameInstance.GameMode.Pro40:
                                            case GameInstance.GameMode.Pro45:
                                            case GameInstance.GameMode.Split:
                                                scoreTends *= 0.175f;
                                                break;
                                            // Formats absent from this switch, such as None, keep
                                            // scoreTends unscaled; only its sign matters for the
                                            // step that follows.
                                            case GameInstance.GameMode.Test:
                                                scoreTends *= 0.2f;
                                                break;
                                        }
                                        // Form moves in fixed steps of ±0.0125. With no trend,
                                        // form drifts back toward 1.0 by 0.00625.
                                        if (scoreTends < 0f)
                                            scoreTends = -0.0125f;
                                        else if (scoreTends > 0f)
                                            scoreTends = 0.0125f;
                                        else if (PlayerDescriptionManager.Instance.List[id].BattingForm > 1f)
                                        {
                                            // Example: with no trend, a form of 1.2 becomes
                                            // 1.19375 and a form of 0.9 becomes 0.90625. A form of
                                            // exactly 1.0 gets a step of 0 and stays where it is.
                                            scoreTends = -0.00625f;
                                        }
                                        else if (PlayerDescriptionManager.Instance.List[id].BattingForm < 1f)
                                        {
                                            scoreTends = 0.00625f;
                                        }
                                        // The quality-of-life factor applied here stays in
                                        // scoreTends, so in these modes the form change below uses
                                        // the scaled step as well as popularity.
                                        if (Parent.IsCareer || Parent.isManager) {
                                            // Lower quality of life makes popularity swing harder.
                                            // At QualityOfLife 0.25 the step grows by 9.4%.
                                            float qualityOfLifeGap = 0.75f - (PlayerDescriptionManager.Instance.List[id].QualityOfLife - 0.25f);

                                            // Example: QualityOfLife 0 gives a gap of 1 and a
                                            // factor of 1.125, so 0.0125 becomes about 0.0141.
                                            // QualityOfLife 1 gives a gap of 0 and leaves the step
                                            // unchanged.
                                            scoreTends *= 1f + (qualityOfLifeGap * 0.125f);

                                            // Popularity moves by the scaled step, so a good
                                            // innings raises it and a poor one lowers it, then it
                                            // is held within 0 to 1.
                                            PlayerDescriptionManager.Instance.List[id].Popularity += scoreTends;
                                            if (PlayerDescriptionManager.Instance.List[id].Popularity < 0f)
                                                PlayerDescriptionManager.Instance.List[id].Popularity = 0f;
                                            if (PlayerDescriptionManager.Instance.List[id].Popularity > 1f)
                                                PlayerDescriptionManager.Instance.List[id].Popularity = 1f;


                                            // Each piece of equipment loses 1.5 durability per
                                            // ball faced, truncated. For example, 30 balls costs
                                            // 45.
                                            int multiplier = (int)(Parent.InningStatistics[n].Batsman[id].Balls * 1.5f);

                                            // Durability is indexed by each equipment type's hash
                                            // code, which for an enum is its underlying value. All
                                            // four items lose the same amount, whatever the player
                                            // used.
                                            PlayerDescriptionManager.Instance.List[id].Durability[EquipmentDescription.EQUIPMENT_TYPE.bat.GetHashCode()] -= multiplier;
                                            PlayerDescriptionManager.Instance.List[id].Durability[EquipmentDescription.EQUIPMENT_TYPE.helmet.GetHashCode()] -= multiplier;
                                            PlayerDescriptionManager.Instance.List[id].Durability[EquipmentDescription.EQUIPMENT_TYPE.pad.GetHashCode()] -= multiplier;
                                            PlayerDescriptionManager.Instance.List[id].Durability[EquipmentDescription.EQUIPMENT_TYPE.gloves.GetHashCode()] -= multiplier;
                                        }

                                        // Form is changed after popularity and then held within
                                        // MIN_FORM and MAX_FORM.
                                        PlayerDescriptionManager.Instance.List[id].BattingForm += scoreTends;
                                        if (PlayerDescriptionManager.Instance.List[id].BattingForm < MIN_FORM)
                                            PlayerDescriptionManager.Instance.List[id].BattingForm = MIN_FORM;
                                        if (PlayerDescriptionManager.Instance.List[id].BattingForm > MAX_FORM)
                                            PlayerDescriptionManager.Instance.List[id].BattingForm = MAX_FORM;
                                        // Form history is kept only for the first two innings and
                                        // holds the 10 latest values per format.
                                        if (n < 2)
                                        {
                                            // A format's history list is created the first time
                                            // this player gets a value in that format.
                                            if (!PlayerDescriptionManager.Instance.List[id].BattingFormHistory.ContainsKey(Parent.Mode))
                                                PlayerDescriptionManager.Instance.List[id].BattingFormHistory.Add(Parent.Mode, new List<float>());
                                            PlayerDescriptionManager.Instance.List[id].BattingFormHistory[Parent.Mode].Add(PlayerDescriptionManager.Instance.List[id].BattingForm);
                                            // Values are dropped from the front, so index 0 is
                                            // always the oldest value kept.
                                            while (PlayerDescriptionManager.Instance.List[id].BattingFormHistory[Parent.Mode].Count > 10)
                                                PlayerDescriptionManager.Instance.List[id].BattingFormHistory[Parent.Mode].RemoveAt(0);
                                        }
                                    }
                                    // Bowlers of the same innings are handled after its batters.
                                    var keys = new string[Parent.InningStatistics[n].Bowler.Keys.Count];
                                    Parent.InningStatistics[n].Bowler.Keys.CopyTo(keys, 0);
                                    foreach (var key in keys)
                                    {
                                        // Bowlers with no completed overs are skipped.
                                        if (Parent.InningStatistics[n].Bowler[key].Over.Count > 0)
                                        {
                                            float scoreTends = 0f;
                                            // Example: 3 wickets outside a Test with
                                            // qualityOfBatsmen 1.5 give (int)(3 × 20 × 0.875) =
                                            // 52, before the XP_BOWLING multiplier and the 75%
                                            // share for players other than the career player.
                                            if ((Parent.IsCareer || Parent.isManager) && Parent.InningStatistics[n].Bowler[key].Over.Count > 0)
                                            {
                                                // Bowling XP is 10 per wicket in Tests and 20
                                                // otherwise, scaled between 0.75 and 1.0 by batsman
                                                // quality per wicket.
                                                PlayerDescriptionManager.Instance.List[key].Experience += (int)((float)Parent.InningStatistics[n].Bowler[key].Wickets * (Parent.Mode == GameInstance.GameMode.Test ? 10 : 20) * (0.75f + 0.25f * ((float)Parent.InningStatistics[n].Bowler[key].qualityOfBatsmen / (Parent.InningStatistics[n].Bowler[key].Wickets > 0 ? Parent.InningStatistics[n].Bowler[key].Wickets : 1)))) * OptionsManager.Instance.GetSpecial("XP_BOWLING") * (PlayerDescriptionManager.Instance.List[key].IsCareerPlayer ? 1f : 0.75f);
                                                //Bowler goes for runs below 8/over
                                                if (Parent.Mode != GameInstance.GameMode.Test)
                                                {
                                                    if (Parent.Mode == GameInstance.GameMode.T20)
                                                    {
                                                        float XP_OPPONENT_RUNS_ALLOWED_CONDITION = 8f;
                                                        // Economy below the format limit earns 5 XP per run
                                                        // under it. For example, T20 economy 6 gives (8 - 6)
                                                        // × 5 = 10. The Test branch of the inner ternary can
                                                        // never be taken here.
                                                        PlayerDescriptionManager.Instance.List[key].Experience += (int)(Math.Max(0f, XP_OPPONENT_RUNS_ALLOWED_CONDITION - Parent.InningStatistics[n].Bowler[key].Economy) * (Parent.Mode == GameInstance.GameMode.Test ? 2.5f : 5f));
                                                    }
                                                    else if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Pro45 || Parent.Mode == GameInstance.GameMode.Pro40)
                                                    {
                                                        // One-day formats use 6 runs per over as the line,
                                                        // so economy 4.5 earns (6 - 4.5) × 5 = 7.5,
                                                        // truncated to 7.
                                                        float XP_OPPONENT_RUNS_ALLOWED_CONDITION = 6f;
                                                        PlayerDescriptionManager.Instance.List[key].Experience += (int)(Math.Max(0f, XP_OPPONENT_RUNS_ALLOWED_CONDITION - Parent.InningStatistics[n].Bowler[key].Economy) * (Parent.Mode == GameInstance.GameMode.Test ? 2.5f : 5f));
                                                    }
                                                }
                                            }
                                            // With wickets the trend comes from the bowling
                                            // average; without them it comes from skill alone,
                                            // where OriginalSkill 30 gives -0.04 and 70 gives
                                            // +0.04.
                                            if (Parent.InningStatistics[n].Bowler[key].Wickets > 0)
                                            {
                                                // An average below the skill-based expectation of 28
                                                // to 38 runs per wicket lifts form. Each run better
                                                // adds 0.01, capped at ±0.1.
                                                float bowlingAverage = (float)Parent.InningStatistics[n].Bowler[key].Runs / (float)Parent.InningStatistics[n].Bowler[key].Wickets;
                                                // Example: OriginalSkill 80 and BowlingForm 1.0 give
                                                // 28 + 0.2 × 10 = 30; 50 runs for 2 wickets average
                                                // 25 and give +0.05.
                                                float percentile = 28f + (1f - (PlayerDescriptionManager.Instance.List[key].OriginalSkill * PlayerDescriptionManager.Instance.List[key].BowlingForm / 100f)) * 10;
                                                scoreTends = Math.Min(0.1f, Math.Max(-0.1f, (percentile - bowlingAverage) / 10f));
                                            }
                                            else {
                                                // A bowler with no wickets loses up to 0.1, less the
                                                // higher the skill. At OriginalSkill 50 or more this
                                                // change is zero or positive.
                                                scoreTends -= 0.1f * (1f - (PlayerDescriptionManager.Instance.List[key].OriginalSkill / 50f));
                                            }
                                            // The rating is multiplied by wickets, so wicketless
                                            // bowlers keep their bowling rating and only the 500
                                            // floor can change it.
                                            PlayerDescriptionManager.Instance.List[key].scoreBowling += (int)(scoreTends * (TeamManager.Instance.GetBattingTeamStrength(Parent.InningStatistics[n].Team1) * 10f) * Parent.InningStatistics[n].Bowler[key].Wickets * 10);
                                            // Example: trend 0.05, batting strength 0.6 and 3
                                            // wickets have just added (int)(0.05 × 6 × 3 × 10) =
                                            // 9.
                                            if (PlayerDescriptionManager.Instance.List[key].scoreBowling < 500f)
                                                PlayerDescriptionManager.Instance.List[key].scoreBowling = 500f;

                                            // expectedEconomy is the economy expected for the skill.
                                            // For example, in a T20 at skill 80 it is 8.5 - 2.0 =
                                            // 6.5.
                                            var expectedEconomy = 1f;
                                            // Formats outside the three named branches below, such
                                            // as Slog, Beach or HongKongSixes, use the 12.5 base.
                                            if (Parent.Mode == GameInstance.GameMode.Test)
                                            {
                                                // Example: a Test bowler with skill 60 is expected
                                                // to concede 3.5 - 0.6 = 2.9 runs per over.
                                                expectedEconomy = 3.50f - (1f * (PlayerDescriptionManager.Instance.List[key].OriginalSkill / 100f));
                                            }
                                            else if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Split || Parent.Mode == GameInstance.GameMode.Pro40 || Parent.Mode == GameInstance.GameMode.Pro45)
                                            {
                                                expectedEconomy = 6f - (2f * (PlayerDescriptionManager.Instance.List[key].OriginalSkill / 100f));
                                            }
                                            else if (Parent.Mode == GameInstance.GameMode.T20)
                                            {
                                                expectedEconomy = 8.5f - (2.5f * (PlayerDescriptionManager.Instance.List[key].OriginalSkill / 100f));
                                            }
                                            else {
                                                expectedEconomy = 12.5f - (2.5f * (PlayerDescriptionManager.Instance.List[key].OriginalSkill / 100f));
                                            }

                                            // Economy above the expected value adds to scoreTends,
                                            // at half weight and capped at ±0.05.
                                            scoreTends += Math.Min(0.1f, Math.Max(-0.1f, (Parent.InningStatistics[n].Bowler[key].Economy - expectedEconomy) / 2.5f)) * 0.5f;

                                            // The bowling trend is final here, before fatigue.
                                            // Example: economy 9 against an expected 6.5 gave
                                            // min(0.1, 2.5 / 2.5) × 0.5 = 0.05 from the economy
                                            // part.
                                            if (Parent.IsCareer || Parent.isManager) {
                                                var injury = PlayerDescriptionManager.Instance.List[key].Injury;
                                                if (!PlayerDescriptionManager.Instance.List[key].IsPlayer)
                                                {
                                                    // Bowling uses 60 balls per 0.01 step, slower than
                                                    // batting's 50, so 60 balls add exactly 0.01.
                                                    PlayerDescriptionManager.Instance.List[key].Injury += (Parent.InningStatistics[n].Bowler[key].Balls / 60f) * 0.01f;
                                                }
                                                else
                                                {
                                                    PlayerDescriptionManager.Instance.List[key].Injury += (Parent.InningStatistics[n].Bowler[key].Balls / 60f) * 0.01f;
                                                }
                                                if (PlayerDescriptionManager.Instance.List[key].Injury > 1f) PlayerDescriptionManager.Instance.List[key].Injury = 1f;
                                                var last = PlayerDescriptionManager.Instance.List[key].InjuryType;
                                                // As with batting, the roll is made only in the
                                                // first innings, with the days since prevCareerDay
                                                // given in weeks.
                                                if (n == 0)
                                                    PlayerDescriptionManager.Instance.List[key].ApplyInjury(Parent.Mode, (Parent.careerDay - Parent.prevCareerDay) / 7f, Parent);

                                                // A player who both batted and bowled in the first
                                                // innings goes through ApplyInjury and these
                                                // messages twice in one match.
                                                if (string.IsNullOrEmpty(last) && last != PlayerDescriptionManager.Instance.List[key].InjuryType && PlayerDescriptionManager.Instance.List[key].IsPlayer)
                                                {
                                                    Game.AddToast("Looks like you've done up a " + PlayerDescriptionManager.Instance.List[key].InjuryType + ". Doc says you'll be out for " + PlayerDescriptionManager.Instance.List[key].InjuryTime.ToString() + 
                                                        " week" + (PlayerDescriptionManager.Instance.List[key].InjuryTime > 1f ? "s" : "") + ".", null, null, "texture://./textures/coach_worried.png");
                                                    PlayerDescriptionManager.Instance.List[key].AdjustRelationship("COACH", -3);
                                                }
                                                else if (!string.IsNullOrEmpty(last) && string.IsNullOrEmpty(PlayerDescriptionManager.Instance.List[key].InjuryType) && PlayerDescriptionManager.Instance.List[key].IsPlayer)
                                                {
                                                    Game.AddToast("The doc's given you the all clear. Let's see what you look like in the nets.", null, null, "texture://./textures/coach_happy.png");
                                                }
                                                else if (PlayerDescriptionManager.Instance.List[key].IsPlayer)
                                                {
                                                    // injury was read here after any batting fatigue for
                                                    // this innings had been added, so a crossing is
                                                    // reported by whichever step passes the line.
                                                    if (injury < 0.5f && PlayerDescriptionManager.Instance.List[key].Injury >= 0.5f)
                                                    {
                                                        Game.AddToast("You're working too hard, kid. Take it easy or your might hurt yourself.", null, null, "texture://./textures/coach_worried.png");
                                                        PlayerDescriptionManager.Instance.List[key].AdjustRelationship("COACH", -1);
                                                    }
                                                    else if (injury < 0.75f && PlayerDescriptionManager.Instance.List[key].Injury >= 0.75f)
                                                    {
                                                        Game.AddToast("Listen to me - you're killing yourself out there. Rest up or I'll have to bench you.", null, null, "texture://./textures/coach_angry.png");
                                                        PlayerDescriptionManager.Instance.List[key].AdjustRelationship("COACH", -2);
                                                    }
                                                }
                                            }

                                            switch (Parent.Mode)
                                            {
                                                case GameInstance.GameMode.Slog:
                                                case GameInstance.GameMode.T20:
                                                case GameInstance.GameMode.Beach:
                                                case GameInstance.GameMode.HongKongSixes:
                                                    scoreTends *= 0.125f;
                                                    break;
                                                case GameInstance.GameMode.OneDay:
                                                case GameInstance.GameMode.Pro40:
                                                case GameInstance.GameMode.Pro45:
                                                case GameInstance.GameMode.Split:
                                                    scoreTends *= 0.175f;
                                                    break;
                                                case GameInstance.GameMode.Test:
                                                    scoreTends *= 0.2f;
                                                    break;
                                            }
                                            // The same fixed steps as batting apply: ±0.0125 when
                                            // there is a trend, or a 0.00625 drift toward 1.0 when
                                            // there is none.
                                            if (scoreTends < 0f)
                                                scoreTends = -0.0125f;
                                            else if (scoreTends > 0f)
                                                scoreTends = 0.0125f;
                                            else if (PlayerDescriptionManager.Instance.List[key].BowlingForm > 1f)
                                            {
                                                scoreTends = -0.00625f;
                                            }
                                            else if (PlayerDescriptionManager.Instance.List[key].BowlingForm < 1f)
                                            {
                                                scoreTends = 0.00625f;
                                            }
                                            // Bowling popularity changes only in a career game,
                                            // unlike batting, which also changes in manager mode.
                                            if (Parent.IsCareer) {
                                                // The quality-of-life scaling matches batting, but
                                                // in manager mode the bowling step is left unscaled
                                                // and popularity does not move.
                                                float qualityOfLifeGap = 0.75f - (PlayerDescriptionManager.Instance.List[key].QualityOfLife - 0.25f);

                                                scoreTends *= 1f + (qualityOfLifeGap * 0.125f);
                                                
                                                PlayerDescriptionManager.Instance.List[key].Popularity += scoreTends;
                                                if (PlayerDescriptionManager.Instance.List[key].Popularity < 0f)
                                                    PlayerDescriptionManager.Instance.List[key].Popularity = 0f;
                                                if (PlayerDescriptionManager.Instance.List[key].Popularity > 1f)
                                                    PlayerDescriptionManager.Instance.List[key].Popularity = 1f;
                                            }
                                            // The coach reacts only when this step moves the
                                            // user's bowling form across 1.0 in the first innings.
                                            if (n == 0 && PlayerDescriptionManager.Instance.List[key].IsPlayer && PlayerDescriptionManager.Instance.List[key].BowlingForm < 1f && PlayerDescriptionManager.Instance.List[key].BowlingForm + scoreTends > 1f) {
                                                // Both coach tests compare the form before and after
                                                // the step about to be applied, using the value
                                                // already scaled above.
                                                Game.AddToast("Nicely done! Looks like you're finding your rhythm.", null, null, "texture://./textures/coach_happy.png");
                                            }
                                            else if (n == 0 && PlayerDescriptionManager.Instance.List[key].IsPlayer && PlayerDescriptionManager.Instance.List[key].BowlingForm > 1f && PlayerDescriptionManager.Instance.List[key].BowlingForm + scoreTends < 1f)
                                            {
                                                Game.AddToast("Hmm, you're losing your touch. Maybe hit the gym and the nets and let's see if we can turn this around..", null, null, "texture://./textures/coach_worried.png");
                                                PlayerDescriptionManager.Instance.List[key].AdjustRelationship("COACH", -1);
                                            }

                                            PlayerDescriptionManager.Instance.List[key].BowlingForm += scoreTends;
                                            if (PlayerDescriptionManager.Instance.List[key].BowlingForm < MIN_FORM)
                                                PlayerDescriptionManager.Instance.List[key].BowlingForm = MIN_FORM;
                                            if (PlayerDescriptionManager.Instance.List[key].BowlingForm > MAX_FORM)
                                                PlayerDescriptionManager.Instance.List[key].BowlingForm = MAX_FORM;
                                            if (n < 2)
                                            {
                                                if (!PlayerDescriptionManager.Instance.List[key].BowlingFormHistory.ContainsKey(Parent.Mode))
                                                    PlayerDescriptionManager.Instance.List[key].BowlingFormHistory.Add(Parent.Mode, new List<float>());
                                                PlayerDescriptionManager.Instance.List[key].BowlingFormHistory[Parent.Mode].Add(PlayerDescriptionManager.Instance.List[key].BowlingForm);
                                                while (PlayerDescriptionManager.Instance.List[key].BowlingFormHistory[Parent.Mode].Count > 10)
                                                    PlayerDescriptionManager.Instance.List[key].BowlingFormHistory[Parent.Mode].RemoveAt(0);
                                            }
                                        }
                                    }
                                }
                            }
                            // From here the career path runs once per match, after every innings
                            // has been processed.
                            if (Parent.IsCareer || Parent.isManager)
                            {
                                // New sponsorships are offered first, then deals whose term has
                                // ended are removed before the players are upgraded.
                                Parent.OfferSponsorship();
                                // This pass only removes ended deals and pays nothing. Unlike the
                                // pay loop, it runs whether or not the calendar moved.
                                for (int j = Parent.careerSponsorship.Count - 1; j >= 0; j--)
                                {
                                    var spons = Parent.careerSponsorship[j];
                                    DateTime today = new DateTime(Parent.calendarYear, Parent.calendarMonth, Parent.calendarDay);
                                    DateTime signed = spons.Start.AddMonths(spons.Duration);
                                    var duration = today.Subtract(spons.Start);
                                    if (duration.TotalDays >= signed.Subtract(spons.Start).TotalDays)
                                    {
                                        Parent.careerSponsorship.RemoveAt(j);
                                    }
                                }

                                // UpgradePlayers and TrainAll run only after every experience and
                                // form change for this match has been written.
                                UpgradePlayers();

                                PlayerDescriptionManager.Instance.TrainAll(Parent.BattingTeam, Parent.BowlingTeam, Parent);

                                // When the career player is not in their team's list but the team
                                // played, a random team-mate is penalised so the player's standing
                                // changes relative to the side.
                                if (!Parent.isManager)
                                {
                                    // player is the career player's id, and team is the team
                                    // FindPlayerTeam returns for it.
                                    string player = Parent.FindCareerPlayer();
                                    string team = Parent.FindPlayerTeam(player);
                                    // The penalty applies only when that team took part in this
                                    // match.
                                    if (team == Parent.BattingTeam || team == Parent.BowlingTeam)
                                    {
                                        bool skip = false;
                                        // skip turns true as soon as the player's id is found in
                                        // the team's squad, in which case no team-mate is touched.
                                        foreach (string id in TeamManager.Instance.TeamList[team].Players)
                                        {
                                            if (id == player)
                                            {
                                                skip = true;
                                                break;
                                            }
                                        }
                                        if (!skip)
                                        {
                                            // where and typ stay -1 until a team-mate is chosen;
                                            // typ 0 means Timing is cut, 1 means Skill, and 2
                                            // means either.
                                            int where = -1;
                                            int typ = -1;
                                            // Keeps looping until a matching team-mate is found.
                                            // If no other player meets the condition, the loop
                                            // never ends.
                                            while (where == -1)
                                            {
                                                // The career player's own strengths choose the
                                                // search: Timing above 50 first, then Skill above
                                                // 50, otherwise anyone in the squad.
                                                if (PlayerDescriptionManager.Instance.List[player].Timing > 50f)
                                                {
                                                    // Batsmen are searched from the end of the list and
                                                    // bowlers from the start. Each candidate is taken
                                                    // with 50% chance.
                                                    for (int i = TeamManager.Instance.TeamList[team].Players.Count - 1; i >= 0; --i)
                                                    {
                                                        // A scan can end with nobody picked, since each
                                                        // candidate passes only on a 50% draw; the while
                                                        // loop then scans again from the same end.
                                                        if (TeamManager.Instance.TeamList[team].Players[i] != player && PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[team].Players[i]].Timing > 50f && r.NextDouble() > 0.5)
                                                        {
                                                            where = i;
                                                            typ = 0;
                                                            break;
                                                        }
                                                    }
                                                }
                                                else if (PlayerDescriptionManager.Instance.List[player].Skill > 50f)
                                                {
                                                    for (int i = 0; i < TeamManager.Instance.TeamList[team].Players.Count; ++i)
                                                    {
                                                        if (TeamManager.Instance.TeamList[team].Players[i] != player && PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[team].Players[i]].Skill > 50f && r.NextDouble() > 0.5)
                                                        {
                                                            where = i;
                                                            typ = 1;
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    for (int i = TeamManager.Instance.TeamList[team].Players.Count - 1; i >= 0; --i)
                                                    {
                                                        if (TeamManager.Instance.TeamList[team].Players[i] != player && r.NextDouble() > 0.5)
                                                        {
                                                            where = i;
                                                            typ = 2;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            // Example: a team-mate at Timing 60 drops to 57.
                                            if (typ == 0)
                                            {
                                                // The chosen team-mate loses 5% of the matching
                                                // skill.
                                                PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[team].Players[where]].Timing *= 0.95f;
                                            }
                                            else if (typ == 1)
                                            {
                                                PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[team].Players[where]].Skill *= 0.95f;
                                            }
                                            else if (typ == 2)
                                            {
                                                // For the general case a 50% draw picks whether
                                                // Timing or Skill is cut.
                                                if (r.NextDouble() > 0.5)
                                                { PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[team].Players[where]].Timing *= 0.95f; }
                                                else
                                                { PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[team].Players[where]].Skill *= 0.95f; }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Friendly or abandoned matches only change form, at one tenth of the
                            // career step, and then save the player database.
                            for (int n = 0; n < Math.Min(Parent.ExpectedInnings, Parent.InningStatistics.Length); ++n)
                            {
                                // This path handles abandoned tournament or series games and every
                                // game outside a tournament or series, so even an abandoned match
                                // changes form and ratings from whatever innings exist.
                                if (Parent.InningStatistics[n] != null)
                                {
                                    // Unlike the career path, this loop enumerates the Batsman
                                    // keys directly instead of a copied array.
                                    foreach (var key in Parent.InningStatistics[n].Batsman.Keys)
                                    {
                                        float scoreTends = 0;

                                        // Experience is still given here whenever the career or
                                        // manager flag is set, using the same formula as the
                                        // career path.
                                        if ((Parent.IsCareer || Parent.isManager))
                                        {
                                            int xp = (int)(((float)Parent.InningStatistics[n].Batsman[key].Runs * 2) * (0.75f + 0.25f * ((float)Parent.InningStatistics[n].Batsman[key].qualityOfBowlers / (Parent.InningStatistics[n].Batsman[key].Balls > 0 ? Parent.InningStatistics[n].Batsman[key].Balls : 1))));

                                            if (Parent.Mode == GameInstance.GameMode.Test)
                                            {
                                                xp = (int)((float)xp * 0.75f);
                                            }
                                            else if (Parent.Mode == GameInstance.GameMode.T20)
                                            {
                                                float mLimit = 100f + 25f;
                                                xp = (int)((float)xp * Math.Max(0f, Parent.InningStatistics[n].Batsman[key].StrikeRate / mLimit));
                                            }
                                            else if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Pro45 || Parent.Mode == GameInstance.GameMode.Pro40)
                                            {
                                                float mLimit = 90f;
                                                xp = (int)((float)xp * Math.Max(0f, Parent.InningStatistics[n].Batsman[key].StrikeRate / mLimit));
                                            }

                                            PlayerDescriptionManager.Instance.List[key].Experience += xp * OptionsManager.Instance.GetSpecial("XP_BATTING") * (PlayerDescriptionManager.Instance.List[key].IsCareerPlayer ? 1f : 0.75f);
                                        }

                                        float percentile = PlayerDescriptionManager.Instance.List[key].OriginalTiming * PlayerDescriptionManager.Instance.List[key].BattingForm;

                                        if (Parent.Mode == default(GameInstance.GameMode) || Parent.Mode == GameInstance.GameMode.Beach || Parent.Mode == GameInstance.GameMode.HongKongSixes)
                                        {
                                            percentile *= 0.5f;
                                        }
                                        else if (Parent.Mode == GameInstance.GameMode.T20)
                                        {
                                            percentile *= 0.3f;
                                        }
                                        else if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Split || Parent.Mode == GameInstance.GameMode.OneDay)
                                        {
                                            percentile *= 0.4f;
                                        }
                                        else {
                                            percentile *= 0.45f;
                                        }
                                        if (Parent.InningStatistics[n].Batsman[key].HowOut.Length == 0)
                                        {
                                            scoreTends = Math.Min(0.1f, Math.Max(0f, ((float)Parent.InningStatistics[n].Batsman[key].Runs - percentile) / 10f));
                                        }
                                        else {
                                            scoreTends = Math.Min(0.1f, Math.Max(-0.1f, ((float)Parent.InningStatistics[n].Batsman[key].Runs - percentile) / 10f));
                                        }
                                        // The batting rating moves by the full trend here, just as
                                        // on the career path; only the form change is damped.
                                        PlayerDescriptionManager.Instance.List[key].scoreBatting += (int)(scoreTends * (TeamManager.Instance.GetBowlingTeamStrength(Parent.InningStatistics[n].Team2) * 10f) * Parent.InningStatistics[n].Batsman[key].Runs);
                                        if (PlayerDescriptionManager.Instance.List[key].scoreBatting < 500f)
                                            PlayerDescriptionManager.Instance.List[key].scoreBatting = 500f;

                                        // This path has no fatigue, popularity or equipment wear
                                        // before the step is fixed.
                                        switch (Parent.Mode)
                                        {
                                            case GameInstance.GameMode.Slog:
                                            case GameInstance.GameMode.T20:
                                            case GameInstance.GameMode.Beach:
                                            case GameInstance.GameMode.HongKongSixes:
                                                scoreTends *= 0.125f;
                                                break;
                                            case GameInstance.GameMode.OneDay:
                                            case GameInstance.GameMode.Pro40:
                                            case GameInstance.GameMode.Pro45:
                                            case GameInstance.GameMode.Split:
                                                scoreTends *= 0.175f;
                                                break;
                                            case GameInstance.GameMode.Test:
                                                scoreTends *= 0.2f;
                                                break;
                                        }
                                        if (scoreTends < 0f)
                                            scoreTends = -0.0125f;
                                        else if (scoreTends > 0f)
                                            scoreTends = 0.0125f;
                                        else if (PlayerDescriptionManager.Instance.List[key].BattingForm > 1f)
                                        {
                                            scoreTends = -0.00625f;
                                        }
                                        else if (PlayerDescriptionManager.Instance.List[key].BattingForm < 1f)
                                        {
                                            scoreTends = 0.00625f;
                                        }

                                        // The coach reacts only to the user's player in the first
                                        // innings. The test uses the undamped step, so it can fire
                                        // even though the change applied is a tenth of that.
                                        if (n == 0 && PlayerDescriptionManager.Instance.List[key].IsPlayer && PlayerDescriptionManager.Instance.List[key].BattingForm < 1f && PlayerDescriptionManager.Instance.List[key].BattingForm + scoreTends > 1f)
                                        {
                                            Game.AddToast("Excellent! Looks like you're finding your stride.", null, null, "texture://./textures/coach_happy.png");
                                        }
                                        else if (n == 0 && PlayerDescriptionManager.Instance.List[key].IsPlayer && PlayerDescriptionManager.Instance.List[key].BattingForm > 1f && PlayerDescriptionManager.Instance.List[key].BattingForm + scoreTends < 1f)
                                        {
                                            Game.AddToast("Hmm, you're losing your touch. Maybe hit the gym and the nets and let's see if we can turn this around..", null, null, "texture://./textures/coach_worried.png");
                                            PlayerDescriptionManager.Instance.List[key].AdjustRelationship("COACH", -1);
                                        }

                                        // Example: a positive step of 0.0125 moves form by 0.00125
                                        // here.
                                        PlayerDescriptionManager.Instance.List[key].BattingForm += scoreTends * 0.1f;
                                        if (PlayerDescriptionManager.Instance.List[key].BattingForm < MIN_FORM)
                                            PlayerDescriptionManager.Instance.List[key].BattingForm = MIN_FORM;
                                        if (PlayerDescriptionManager.Instance.List[key].BattingForm > MAX_FORM)
                                            PlayerDescriptionManager.Instance.List[key].BattingForm = MAX_FORM;
                                        if (n < 2)
                                        {
                                            if (!PlayerDescriptionManager.Instance.List[key].BattingFormHistory.ContainsKey(Parent.Mode))
                                                PlayerDescriptionManager.Instance.List[key].BattingFormHistory.Add(Parent.Mode, new List<float>());
                                            PlayerDescriptionManager.Instance.List[key].BattingFormHistory[Parent.Mode].Add(PlayerDescriptionManager.Instance.List[key].BattingForm);
                                            while (PlayerDescriptionManager.Instance.List[key].BattingFormHistory[Parent.Mode].Count > 10)
                                                PlayerDescriptionManager.Instance.List[key].BattingFormHistory[Parent.Mode].RemoveAt(0);
                                        }
                                    }
                                    // Bowling here mirrors the career path, without fatigue,
                                    // injury, popularity or coach messages.
                                    foreach (var key in Parent.InningStatistics[n].Bowler.Keys)
                                    {
                                        if (Parent.InningStatistics[n].Bowler[key].Over.Count > 0)
                                        {

                                            float scoreTends = 0;
                                            if ((Parent.IsCareer || Parent.isManager) && Parent.InningStatistics[n].Bowler[key].Over.Count > 0)
                                            {
                                                PlayerDescriptionManager.Instance.List[key].Experience += (int)((float)Parent.InningStatistics[n].Bowler[key].Wickets * (Parent.Mode == GameInstance.GameMode.Test ? 10 : 20) * (0.75f + 0.25f * ((float)Parent.InningStatistics[n].Bowler[key].qualityOfBatsmen / (Parent.InningStatistics[n].Bowler[key].Wickets > 0 ? Parent.InningStatistics[n].Bowler[key].Wickets : 1)))) * OptionsManager.Instance.GetSpecial("XP_BOWLING") * (PlayerDescriptionManager.Instance.List[key].IsCareerPlayer ? 1f : 0.75f);
                                                //Bowler goes for runs below 8/over
                                                if (Parent.Mode != GameInstance.GameMode.Test)
                                                {
                                                    if (Parent.Mode == GameInstance.GameMode.T20)
                                                    {
                                                        float XP_OPPONENT_RUNS_ALLOWED_CONDITION = 8f;
                                                        PlayerDescriptionManager.Instance.List[key].Experience += (int)(Math.Max(0f, XP_OPPONENT_RUNS_ALLOWED_CONDITION - Parent.InningStatistics[n].Bowler[key].Economy) * (Parent.Mode == GameInstance.GameMode.Test ? 2.5f : 5f));
                                                    }
                                                    else if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Pro45 || Parent.Mode == GameInstance.GameMode.Pro40)
                                                    {
                                                        float XP_OPPONENT_RUNS_ALLOWED_CONDITION = 6f;
                                                        PlayerDescriptionManager.Instance.List[key].Experience += (int)(Math.Max(0f, XP_OPPONENT_RUNS_ALLOWED_CONDITION - Parent.InningStatistics[n].Bowler[key].Economy) * (Parent.Mode == GameInstance.GameMode.Test ? 2.5f : 5f));
                                                    }
                                                }
                                            }
                                            if (Parent.InningStatistics[n].Bowler[key].Wickets > 0)
                                            {
                                                float bowlingAverage = (float)Parent.InningStatistics[n].Bowler[key].Runs / (float)Parent.InningStatistics[n].Bowler[key].Wickets;
                                                float percentile = 28f + (1f - (PlayerDescriptionManager.Instance.List[key].OriginalSkill * PlayerDescriptionManager.Instance.List[key].BowlingForm / 100f)) * 10;
                                                scoreTends = Math.Min(0.1f, Math.Max(-0.1f, (percentile - bowlingAverage) / 10f));
                                            }
                                            else {
                                                // The friendly path multiplies by BowlingForm here,
                                                // so in-form bowlers are penalised less. The career
                                                // path does not.
                                                scoreTends -= 0.1f * (1f - (PlayerDescriptionManager.Instance.List[key].OriginalSkill * PlayerDescriptionManager.Instance.List[key].BowlingForm / 50f));
                                            }
                                            // The bowling rating also uses the full trend, as on
                                            // the career path.
                                            PlayerDescriptionManager.Instance.List[key].scoreBowling += (int)(scoreTends * (TeamManager.Instance.GetBattingTeamStrength(Parent.InningStatistics[n].Team1) * 10f) * Parent.InningStatistics[n].Bowler[key].Wickets * 10);
                                            if (PlayerDescriptionManager.Instance.List[key].scoreBowling < 500f)
                                                PlayerDescriptionManager.Instance.List[key].scoreBowling = 500f;

                                            var expectedEconomy = 1f;
                                            if (Parent.Mode == GameInstance.GameMode.Test)
                                            {
                                                expectedEconomy = 3.50f - (1f * (PlayerDescriptionManager.Instance.List[key].OriginalSkill / 100f));
                                            }
                                            else if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Split || Parent.Mode == GameInstance.GameMode.Pro40 || Parent.Mode == GameInstance.GameMode.Pro45)
                                            {
                                                expectedEconomy = 6f - (2f * (PlayerDescriptionManager.Instance.List[key].OriginalSkill / 100f));
                                            }
                                            else if (Parent.Mode == GameInstance.GameMode.T20)
                                            {
                                                expectedEconomy = 8.5f - (2.5f * (PlayerDescriptionManager.Instance.List[key].OriginalSkill / 100f));
                                            }
                                            else {
                                                expectedEconomy = 12.50f - (2.5f * (PlayerDescriptionManager.Instance.List[key].OriginalSkill / 100f));
                                            }

                                            scoreTends += Math.Min(0.1f, Math.Max(-0.1f, (Parent.InningStatistics[n].Bowler[key].Economy - expectedEconomy) / 2.5f)) * 0.5f;

                                            switch (Parent.Mode)
                                            {
                                                case GameInstance.GameMode.Slog:
                                                case GameInstance.GameMode.T20:
                                                case GameInstance.GameMode.Beach:
                                                case GameInstance.GameMode.HongKongSixes:
                                                    scoreTends *= 0.125f;
                                                    break;
                                                case GameInstance.GameMode.OneDay:
                                                case GameInstance.GameMode.Pro40:
                                                case GameInstance.GameMode.Pro45:
                                                case GameInstance.GameMode.Split:
                                                    scoreTends *= 0.175f;
                                                    break;
                                                case GameInstance.GameMode.Test:
                                                    scoreTends *= 0.2f;
                                                    break;
                                            }
                                            if (scoreTends < 0f)
                                                scoreTends = -0.0125f;
                                            else if (scoreTends > 0f)
                                                scoreTends = 0.0125f;
                                            else if (PlayerDescriptionManager.Instance.List[key].BowlingForm > 1f)
                                            {
                                                scoreTends = -0.00625f;
                                            }
                                            else if (PlayerDescriptionManager.Instance.List[key].BowlingForm < 1f)
                                            {
                                                scoreTends = 0.00625f;
                                            }

                                            // Bowling form also moves by a tenth of the step, for
                                            // example -0.00125 after a poor spell.
                                            PlayerDescriptionManager.Instance.List[key].BowlingForm += scoreTends * 0.1f;
                                            if (PlayerDescriptionManager.Instance.List[key].BowlingForm < MIN_FORM)
                                                PlayerDescriptionManager.Instance.List[key].BowlingForm = MIN_FORM;
                                            if (PlayerDescriptionManager.Instance.List[key].BowlingForm > MAX_FORM)
                                                PlayerDescriptionManager.Instance.List[key].BowlingForm = MAX_FORM;
                                            if (n < 2)
                                            {
                                                if (!PlayerDescriptionManager.Instance.List[key].BowlingFormHistory.ContainsKey(Parent.Mode))
                                                    PlayerDescriptionManager.Instance.List[key].BowlingFormHistory.Add(Parent.Mode, new List<float>());
                                                PlayerDescriptionManager.Instance.List[key].BowlingFormHistory[Parent.Mode].Add(PlayerDescriptionManager.Instance.List[key].BowlingForm);
                                                while (PlayerDescriptionManager.Instance.List[key].BowlingFormHistory[Parent.Mode].Count > 10)
                                                    PlayerDescriptionManager.Instance.List[key].BowlingFormHistory[Parent.Mode].RemoveAt(0);
                                            }
                                        }
                                    }
                                }
                            }
                            // Saves straight away because this path never reaches AutoSave.
                            PlayerDescriptionManager.Instance.Save(Game.PlayerBDB);
                        }
                        // Cleared only once the bookkeeping is done, so an error before this point
                        // repeats it on the next frame.
                        firstRun = false;
                        // The progress screen shows only for an interactive top-level game, not
                        // during bulk simulation.
                        if (Parent.Index == -1 && !Parent.SimulateUntilGame && !Parent.SimulateUntilNextFormat)  
                        {
                            // One draw pass runs before the progress message is shown.
                            ProcessVisual(ms, 0f);
                            UICore.ShowProgress(0, 0, "Doing some plumbing", true, false, false, true);
                        }
                    }
                    // finish is tested on every frame, not just the first. On the friendly path
                    // the bookkeeping does not set it, so it keeps whatever value it already had.
                    if (finish)
                    {
                        SDL.Clear(false, 300);
                        // The fade-out runs only when Index is -1, the same top-level test used by
                        // the progress screens.
                        if(Parent.Index == -1) 
                            ModalRenderFadeOut(null, null, false);

                        if (Parent.IsTournament || Parent.IsSeries)
                        {
                            // handledStats keeps the statistics from being counted twice if finish
                            // stays set for more frames.
                            if (!abandon && !handledStats)
                            {
                                // In manager mode careerPlayer is null, so no id matches it and
                                // the achievement calls never fire for any player.
                                string careerPlayer = Parent.isManager ? null : Parent.FindCareerPlayer();
                                handledStats = true;
                                // The key is the bowler id; index 0 holds wickets and index 1
                                // holds runs.
                                Dictionary<string, int[]> matchFigures = new Dictionary<string, int[]>();
                                for (int b = 0; b < TeamManager.Instance.TeamList[Parent.BattingTeam].Players.Count; ++b)
                                {
                                    var id = TeamManager.Instance.TeamList[Parent.BattingTeam].Players[b];
                                    // Being in either squad is enough to mark the career player as
                                    // involved.
                                    if (id == careerPlayer)
                                        updatePlayer = true;
                                    // Each player in both squads gets a match counted in their
                                    // format total, whether or not they batted or bowled.
                                    if (!PlayerDescriptionManager.Instance.List[id].career.ContainsKey(Parent.Mode))
                                    { PlayerDescriptionManager.Instance.List[id].career.Add(Parent.Mode, new CareerDescription()); PlayerDescriptionManager.Instance.List[id].career[Parent.Mode].matches++; }
                                    else
                                        PlayerDescriptionManager.Instance.List[id].career[Parent.Mode].matches++;
                                    // A yearly history entry is created only when the format has
                                    // no history yet. Later matches add to the last entry,
                                    // whatever its year.
                                    if (!PlayerDescriptionManager.Instance.List[id].careerHistory.ContainsKey(Parent.Mode))
                                    {
                                        PlayerDescriptionManager.Instance.List[id].careerHistory.Add(Parent.Mode, new List<CareerDescription>());
                                        PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode].Add(new CareerDescription());
                                        PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode].Count - 1].year = Parent.calendarYear;
                                        PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode].Count - 1].matches++;
                                    }
                                    else
                                        PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode].Count - 1].matches++;
                                }
                                for (int b = 0; b < TeamManager.Instance.TeamList[Parent.BowlingTeam].Players.Count; ++b)
                                {
                                    var id = TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[b];
                                    if (id == careerPlayer)
                                        updatePlayer = true;
                                    if (!PlayerDescriptionManager.Instance.List[id].career.ContainsKey(Parent.Mode))
                                    { PlayerDescriptionManager.Instance.List[id].career.Add(Parent.Mode, new CareerDescription()); PlayerDescriptionManager.Instance.List[id].career[Parent.Mode].matches++; }
                                    else
                                        PlayerDescriptionManager.Instance.List[id].career[Parent.Mode].matches++;
                                    if (!PlayerDescriptionManager.Instance.List[id].careerHistory.ContainsKey(Parent.Mode))
                                    {
                                        PlayerDescriptionManager.Instance.List[id].careerHistory.Add(Parent.Mode, new List<CareerDescription>());
                                        PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode].Add(new CareerDescription());
                                        PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode].Count - 1].year = Parent.calendarYear;
                                        PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode].Count - 1].matches++;
                                    }
                                    else
                                        PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[id].careerHistory[Parent.Mode].Count - 1].matches++;
                                }

                                // Innings beyond ExpectedInnings, such as super overs, add nothing
                                // to career figures.
                                for (int n = 0; n < Math.Min(Parent.ExpectedInnings, Parent.InningStatistics.Length); ++n)
                                {
                                    if (Parent.InningStatistics[n] != null)
                                    {
                                        foreach (string key in Parent.InningStatistics[n].Batsman.Keys)
                                        {
                                            // Totals go to three levels: the all-time fields on
                                            // the player, the per-format career record and the
                                            // latest yearly history entry.
                                            if (!PlayerDescriptionManager.Instance.List[key].career.ContainsKey(Parent.Mode))
                                                PlayerDescriptionManager.Instance.List[key].career.Add(Parent.Mode, new CareerDescription());
                                            PlayerDescriptionManager.Instance.List[key].Runs += Parent.InningStatistics[n].Batsman[key].Runs;
                                            PlayerDescriptionManager.Instance.List[key].BallsFaced += Parent.InningStatistics[n].Batsman[key].Balls;
                                            PlayerDescriptionManager.Instance.List[key].Fours += Parent.InningStatistics[n].Batsman[key].Fours;
                                            PlayerDescriptionManager.Instance.List[key].Sixes += Parent.InningStatistics[n].Batsman[key].Sixes;
                                            PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].runs += Parent.InningStatistics[n].Batsman[key].Runs;
                                            PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].ballsFaced += Parent.InningStatistics[n].Batsman[key].Balls;
                                            PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].fours += Parent.InningStatistics[n].Batsman[key].Fours;
                                            PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].sixes += Parent.InningStatistics[n].Batsman[key].Sixes;
                                            PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].runs +=
                                                Parent.InningStatistics[n].Batsman[key].Runs;
                                            PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].ballsFaced +=
                                                Parent.InningStatistics[n].Batsman[key].Balls;
                                            PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].fours +=
                                                Parent.InningStatistics[n].Batsman[key].Fours;
                                            PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].sixes +=
                                                Parent.InningStatistics[n].Batsman[key].Sixes;
                                            // Centuries and fifties do not overlap. 100 counts
                                            // only as a hundred.
                                            if (Parent.InningStatistics[n].Batsman[key].Runs > 99)
                                            {
                                                if (key == careerPlayer)
                                                    CricketHeroesAndroid.MainActivity.Instance.GameSparkAchievement("event_centurion", "Score a 100 in any format", 5);
                                                PlayerDescriptionManager.Instance.List[key].Hundreds++;
                                                PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].hundreds++;
                                                PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].hundreds++;
                                            }
                                            else if (Parent.InningStatistics[n].Batsman[key].Runs > 49)
                                            {
                                                if (key == careerPlayer)
                                                {
                                                    // Strike rate is runs per 100 balls. For example, 60
                                                    // off 25 is 240, which earns the striker
                                                    // achievement.
                                                    float abs = (float)Parent.InningStatistics[n].Batsman[key].Runs / (float)Parent.InningStatistics[n].Batsman[key].Balls * 100;
                                                    // Example: 55 off 120 balls gives about 45.8, below
                                                    // 50. Rates from 50 up to 200 earn neither
                                                    // achievement.
                                                    if(abs < 50)
                                                    {
                                                        CricketHeroesAndroid.MainActivity.Instance.GameSparkAchievement("event_nurdler", "Score a 50 at a strike rate of less than 50", 5);
                                                    }
                                                    else if (abs > 200)
                                                    {
                                                        CricketHeroesAndroid.MainActivity.Instance.GameSparkAchievement("event_striker", "Score a 50 at a strike rate of more than 200", 5);
                                                    }
                                                }
                                                PlayerDescriptionManager.Instance.List[key].Fifties++;
                                                PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].fifties++;
                                                PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].fifties++;
                                            }
                                            // A null or empty HowOut means not out. Only innings
                                            // with at least one ball count as not outs.
                                            if (Parent.InningStatistics[n].Batsman[key].HowOut == null || Parent.InningStatistics[n].Batsman[key].HowOut.Length == 0)
                                            {
                                                // A batter listed with no balls faced counts neither
                                                // as not out nor as an innings.
                                                if (Parent.InningStatistics[n].Batsman[key].Balls > 0)
                                                {
                                                    PlayerDescriptionManager.Instance.List[key].NotOuts++;
                                                    PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].notOuts++;
                                                    PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].notOuts++;
                                                }
                                            }
                                            if (Parent.InningStatistics[n].Batsman[key].Balls > 0)
                                            {
                                                // Per-innings runs are stored negative for not-out
                                                // scores, so 45* is kept as -45.
                                                PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1]._runs.Add(Parent.InningStatistics[n].Batsman[key].Runs * (Parent.InningStatistics[n].Batsman[key].HowOut == null || Parent.InningStatistics[n].Batsman[key].HowOut.Length == 0 ? -1: 1));
                                                // _runs, _balls and _vs are parallel lists with one
                                                // entry per innings in which a ball was faced: runs,
                                                // balls and the opposing team.
                                                PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1]._balls.Add(Parent.InningStatistics[n].Batsman[key].Balls);
                                                PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1]._vs.Add(Parent.InningStatistics[n].Team2);
                                                // Innings counts only batters who faced at least one
                                                // ball.
                                                PlayerDescriptionManager.Instance.List[key].Innings++;
                                                PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].innings++;
                                                PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].innings++;
                                                // When frontFoot and backFoot sum to 0 the
                                                // preferences are left unchanged, which avoids
                                                // dividing by zero.
                                                float get = PlayerDescriptionManager.Instance.List[key].frontFoot + PlayerDescriptionManager.Instance.List[key].backFoot;
                                                if (get > 0)
                                                {
                                                    // Example: frontFoot 30 and backFoot 10 give greater
                                                    // 0.75 and lesser 0.25, so OffBackfoot 60 gains 0.15
                                                    // and OffFrontfoot 60 gains 0.45.
                                                    float greater = PlayerDescriptionManager.Instance.List[key].frontFoot / get;
                                                    float lesser = PlayerDescriptionManager.Instance.List[key].backFoot / get;
                                                    // Shot preference grows by 1% of the current value
                                                    // times the share of back-foot or front-foot play,
                                                    // capped at 100.
                                                    PlayerDescriptionManager.Instance.List[key].OffBackfoot += PlayerDescriptionManager.Instance.List[key].OffBackfoot * lesser * 0.01f;
                                                    PlayerDescriptionManager.Instance.List[key].OffFrontfoot += PlayerDescriptionManager.Instance.List[key].OffFrontfoot * greater * 0.01f;
                                                    if (PlayerDescriptionManager.Instance.List[key].OffBackfoot > 100)
                                                        PlayerDescriptionManager.Instance.List[key].OffBackfoot = 100f;
                                                    if (PlayerDescriptionManager.Instance.List[key].OffFrontfoot > 100)
                                                        PlayerDescriptionManager.Instance.List[key].OffFrontfoot = 100f;
                                                }
                                                // The side split works the same way: OnOff grows
                                                // with the leg-side share and OnLeg with the
                                                // off-side share.
                                                get = PlayerDescriptionManager.Instance.List[key].offSide + PlayerDescriptionManager.Instance.List[key].legSide;
                                                if (get > 0)
                                                {
                                                    float greater = PlayerDescriptionManager.Instance.List[key].offSide / get;
                                                    float lesser = PlayerDescriptionManager.Instance.List[key].legSide / get;
                                                    PlayerDescriptionManager.Instance.List[key].OnOff += PlayerDescriptionManager.Instance.List[key].OnOff * lesser * 0.01f;
                                                    PlayerDescriptionManager.Instance.List[key].OnLeg += PlayerDescriptionManager.Instance.List[key].OnLeg * greater * 0.01f;
                                                    if (PlayerDescriptionManager.Instance.List[key].OnOff > 100)
                                                        PlayerDescriptionManager.Instance.List[key].OnOff = 100f;
                                                    if (PlayerDescriptionManager.Instance.List[key].OnLeg > 100)
                                                        PlayerDescriptionManager.Instance.List[key].OnLeg = 100f;
                                                }
                                                // srs is this innings' strike rate; Balls is above 0
                                                // in this branch, so the division is defined.
                                                float srs = (float)Parent.InningStatistics[n].Batsman[key].Runs / (float)Parent.InningStatistics[n].Batsman[key].Balls * 100;
                                                // The ODI strike rate moves toward this innings by
                                                // the relative gap, scaled between 0.75 and 1.0 by
                                                // timing, and stays within 50 to 150.
                                                float strikeRateShift = ((srs - PlayerDescriptionManager.Instance.List[key].DefaultStrikeRateODI) / PlayerDescriptionManager.Instance.List[key].DefaultStrikeRateODI) * (0.75f + 0.25f * (PlayerDescriptionManager.Instance.List[key].Timing / 100f));
                                                // Example: default 80, innings rate 120 and Timing
                                                // 60 give (40 / 80) × 0.9 = 0.45, so the default
                                                // becomes 80.45.
                                                PlayerDescriptionManager.Instance.List[key].DefaultStrikeRateODI += strikeRateShift;
                                                if (PlayerDescriptionManager.Instance.List[key].DefaultStrikeRateODI > 150)
                                                    PlayerDescriptionManager.Instance.List[key].DefaultStrikeRateODI = 150f;
                                                if (PlayerDescriptionManager.Instance.List[key].DefaultStrikeRateODI < 50)
                                                    PlayerDescriptionManager.Instance.List[key].DefaultStrikeRateODI = 50f;
                                            }
                                            // An equal score still upgrades the record to not out,
                                            // but never replaces a not-out with an out.
                                            if (Parent.InningStatistics[n].Batsman[key].Runs > PlayerDescriptionManager.Instance.List[key].HighestScore)
                                            {
                                                // The per-format and yearly bests are checked only
                                                // inside this branch, so they change only when the
                                                // score also beats the all-time best.
                                                PlayerDescriptionManager.Instance.List[key].HighestScore = Parent.InningStatistics[n].Batsman[key].Runs;
                                                PlayerDescriptionManager.Instance.List[key].HighestNotOut = (Parent.InningStatistics[n].Batsman[key].HowOut == null || Parent.InningStatistics[n].Batsman[key].HowOut.Length == 0);
                                                if (Parent.InningStatistics[n].Batsman[key].Runs > PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].highestScore)
                                                {
                                                    PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].highestScore = Parent.InningStatistics[n].Batsman[key].Runs;
                                                    PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].highestNotOut = (Parent.InningStatistics[n].Batsman[key].HowOut == null || Parent.InningStatistics[n].Batsman[key].HowOut.Length == 0);
                                                }
                                                if (Parent.InningStatistics[n].Batsman[key].Runs > PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].highestScore)
                                                {
                                                    PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].highestScore = Parent.InningStatistics[n].Batsman[key].Runs;
                                                    PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].highestNotOut = (Parent.InningStatistics[n].Batsman[key].HowOut == null || Parent.InningStatistics[n].Batsman[key].HowOut.Length == 0);
                                                }
                                            }
                                            else if (Parent.InningStatistics[n].Batsman[key].Runs == PlayerDescriptionManager.Instance.List[key].HighestScore)
                                            {
                                                // An out at the same score leaves HighestNotOut as
                                                // it was.
                                                if (Parent.InningStatistics[n].Batsman[key].HowOut == null || Parent.InningStatistics[n].Batsman[key].HowOut.Length == 0)
                                                {
                                                    PlayerDescriptionManager.Instance.List[key].HighestNotOut = true;
                                                    if (Parent.InningStatistics[n].Batsman[key].Runs == PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].highestScore)
                                                        PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].highestNotOut = true;
                                                    if (Parent.InningStatistics[n].Batsman[key].Runs == PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].highestScore)
                                                        PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].highestNotOut = true;
                                                }
                                            }
                                        }
                                        foreach (string key in Parent.InningStatistics[n].Bowler.Keys)
                                        {
                                            if (!PlayerDescriptionManager.Instance.List[key].career.ContainsKey(Parent.Mode))
                                                PlayerDescriptionManager.Instance.List[key].career.Add(Parent.Mode, new CareerDescription());
                                            // Bowlers with no overs are recorded in the career
                                            // list but add nothing to any counters.
                                            if (Parent.InningStatistics[n].Bowler[key].Over.Count > 0)
                                            {
                                                // _runs2, _balls2, _wkts and _vs2 are parallel
                                                // per-innings bowling lists; the opponent recorded
                                                // is the batting side.
                                                PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1]._runs2.Add(Parent.InningStatistics[n].Bowler[key].Runs);
                                                PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1]._balls2.Add(Parent.InningStatistics[n].Bowler[key].Balls);
                                                PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1]._wkts.Add(Parent.InningStatistics[n].Bowler[key].Wickets);
                                                PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1]._vs2.Add(Parent.InningStatistics[n].Team1);
                                                PlayerDescriptionManager.Instance.List[key].RunsConceded += Parent.InningStatistics[n].Bowler[key].Runs;
                                                PlayerDescriptionManager.Instance.List[key].Wickets += Parent.InningStatistics[n].Bowler[key].Wickets;
                                                PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].runsConceded += Parent.InningStatistics[n].Bowler[key].Runs;
                                                PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].wickets += Parent.InningStatistics[n].Bowler[key].Wickets;
                                                PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].runsConceded +=
                                                    Parent.InningStatistics[n].Bowler[key].Runs;
                                                PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].wickets +=
                                                    Parent.InningStatistics[n].Bowler[key].Wickets;
                                                // Balls are counted from the over records, one per
                                                // ball entry, not from the Balls figure.
                                                for (int b = 0; b < Parent.InningStatistics[n].Bowler[key].Over.Count; ++b)
                                                {
                                                    for (int w = 0; w < Parent.InningStatistics[n].Bowler[key].Over[b].Ball.Count; ++w)
                                                    {
                                                        PlayerDescriptionManager.Instance.List[key].Balls++;
                                                        PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].balls++;
                                                        PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].balls++;
                                                    }
                                                }
                                                // Best figures go to more wickets first, then fewer
                                                // runs. MostRuns 0 is treated as unset.
                                                if (Parent.InningStatistics[n].Bowler[key].Wickets > PlayerDescriptionManager.Instance.List[key].MostWickets)
                                                {
                                                    // A new wicket best replaces the runs too, whatever
                                                    // they are.
                                                    PlayerDescriptionManager.Instance.List[key].MostWickets = Parent.InningStatistics[n].Bowler[key].Wickets;
                                                    PlayerDescriptionManager.Instance.List[key].MostRuns = Parent.InningStatistics[n].Bowler[key].Runs;
                                                    PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].mostWickets = Parent.InningStatistics[n].Bowler[key].Wickets;
                                                    PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].mostRuns = Parent.InningStatistics[n].Bowler[key].Runs;
                                                    PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].mostWickets = Parent.InningStatistics[n].Bowler[key].Wickets;
                                                    PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].mostRuns = Parent.InningStatistics[n].Bowler[key].Runs;
                                                }
                                                else if (Parent.InningStatistics[n].Bowler[key].Wickets == PlayerDescriptionManager.Instance.List[key].MostWickets)
                                                {
                                                    if (Parent.InningStatistics[n].Bowler[key].Runs < PlayerDescriptionManager.Instance.List[key].MostRuns || PlayerDescriptionManager.Instance.List[key].MostRuns == 0)
                                                    {
                                                        PlayerDescriptionManager.Instance.List[key].MostRuns = Parent.InningStatistics[n].Bowler[key].Runs;
                                                        PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].mostRuns = Parent.InningStatistics[n].Bowler[key].Runs;
                                                        PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].mostRuns = Parent.InningStatistics[n].Bowler[key].Runs;
                                                    }
                                                }
                                                // innings2 counts bowling innings with at least one
                                                // ball.
                                                if (Parent.InningStatistics[n].Bowler[key].Balls > 0)
                                                {
                                                    PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].innings2++;
                                                    PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].innings2++;
                                                }
                                                int sum = 0;
                                                // Sums this bowler's wickets up to innings n. The
                                                // ten-wicket haul can count again in later innings
                                                // once the total reaches 10.
                                                for (int j = 0; j <= n; ++j)
                                                {
                                                    // Innings without an entry for this bowler add
                                                    // nothing to the sum.
                                                    if (Parent.InningStatistics[j].Bowler.ContainsKey(key))
                                                    {
                                                        sum += Parent.InningStatistics[j].Bowler[key].Wickets;
                                                    }
                                                }
                                                // Example: 4 wickets in innings 0 and 6 in innings 2
                                                // reach 10 at n = 2, which counts one haul there.
                                                if (sum >= 10)
                                                {
                                                    PlayerDescriptionManager.Instance.List[key].TenWicketHauls++;
                                                    if (key == careerPlayer)
                                                        CricketHeroesAndroid.MainActivity.Instance.GameSparkAchievement("event_tenner", "Take 10 wickets in a match", 5);
                                                    PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].twHauls++;
                                                    PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].twHauls++;
                                                }
                                                // Five-wicket and four-wicket hauls do not overlap.
                                                if (Parent.InningStatistics[n].Bowler[key].Wickets > 4)
                                                {
                                                    PlayerDescriptionManager.Instance.List[key].FiveWicketHauls++;
                                                    if (key == careerPlayer)
                                                        CricketHeroesAndroid.MainActivity.Instance.GameSparkAchievement("event_fiver", "Take 5 wickets in an inning", 5);
                                                    PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].fwHauls++;
                                                    PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].fwHauls++;
                                                }
                                                else if (Parent.InningStatistics[n].Bowler[key].Wickets > 3)
                                                {
                                                    PlayerDescriptionManager.Instance.List[key].FourWicketHauls++;
                                                    PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].fwHauls2++;
                                                    PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].fwHauls2++;
                                                }
                                                // matchFigures adds up each bowler's wickets and runs over
                                                // the match for the best-match-figures record.
                                                if (!matchFigures.ContainsKey(key)) matchFigures.Add(key, new int[] { Parent.InningStatistics[n].Bowler[key].Wickets, Parent.InningStatistics[n].Bowler[key].Runs });
                                                else
                                                {
                                                    matchFigures[key][0] += Parent.InningStatistics[n].Bowler[key].Wickets;
                                                    matchFigures[key][1] += Parent.InningStatistics[n].Bowler[key].Runs;
                                                }
                                                // bWickets and bRuns keep the best innings figures
                                                // per format: more wickets, or equal wickets for
                                                // fewer runs.
                                                if (Parent.InningStatistics[n].Bowler[key].Wickets > PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].bWickets || 
                                                    (Parent.InningStatistics[n].Bowler[key].Wickets == PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].bWickets && Parent.InningStatistics[n].Bowler[key].Runs < PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].bRuns))
                                                {
                                                    PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].bWickets = Parent.InningStatistics[n].Bowler[key].Wickets;
                                                    PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].bRuns = Parent.InningStatistics[n].Bowler[key].Runs;
                                                }
                                                // The yearly entry keeps its own best innings
                                                // figures under the same rule.
                                                if (Parent.InningStatistics[n].Bowler[key].Wickets > PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].bWickets ||
                                                    (Parent.InningStatistics[n].Bowler[key].Wickets == PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].bWickets && 
                                                    Parent.InningStatistics[n].Bowler[key].Runs < PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].bRuns))
                                                {
                                                    PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].bWickets = Parent.InningStatistics[n].Bowler[key].Wickets;
                                                    PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].bRuns = Parent.InningStatistics[n].Bowler[key].Runs;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Match figures are compared only after all innings are summed, so
                                // 4/30 and 6/40 count as one 10/70 record.
                                foreach (string key in matchFigures.Keys)
                                {
                                    if (matchFigures[key][0] > PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].bWickets2 ||
                                                    (matchFigures[key][0] == PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].bWickets2 && matchFigures[key][1] < PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].bRuns2))
                                    {
                                        PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].bWickets2 = matchFigures[key][0];
                                        PlayerDescriptionManager.Instance.List[key].career[Parent.Mode].bRuns2 = matchFigures[key][1];
                                    }
                                    if (matchFigures[key][0] > PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].bWickets2 ||
                                    (matchFigures[key][0] == PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].bWickets2 && 
                                    matchFigures[key][1] < PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].bRuns2))
                                    {
                                        PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].bWickets2 = matchFigures[key][0];
                                        PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode][PlayerDescriptionManager.Instance.List[key].careerHistory[Parent.Mode].Count - 1].bRuns2 = matchFigures[key][1];
                                    }
                                }
                                // The leaderboard is updated only for a career player who actually
                                // appeared in a match played live.
                                if(updatePlayer && !Parent.simmedCareer)
                                {
                                    // The leaderboard receives the career player's total
                                    // experience, truncated to an int.
                                    CricketHeroesAndroid.MainActivity.Instance.GameSparkLeaderboard((int)PlayerDescriptionManager.Instance.List[careerPlayer].Experience, null);
                                }
                            }
                        }
                        // Limited-overs matches are scored here. Tests go to UpdateTestResults.
                        if (Parent.Mode != GameInstance.GameMode.Test)
                        {
                            // done is set as soon as a limited-overs result is handled, before the
                            // result text is built.
                            done = true;
                            if (Parent.IsTournament || Parent.IsSeries)
                            {
                                // map collects each side's runs, wickets and overs and is passed
                                // to AddResult along with the result text.
                                var map = new TournamentResult();
                                if (abandon || callOff)
                                    map.Abandon = true;
                                // Innings 0 belongs to the BowlingTeam and innings 1 to the
                                // BattingTeam, because sides have swapped by the end of the match.
                                map.Runs.Add(Parent.BattingTeam, abandon ? 0 : Parent.InningStatistics[1].Runs);
                                // The first side's figures are stored even when the match was
                                // abandoned; only the chasing side is zeroed.
                                map.Runs.Add(Parent.BowlingTeam, Parent.InningStatistics[0].Runs);
                                map.Wickets.Add(Parent.BattingTeam, abandon ? 0 : Parent.InningStatistics[1].Wickets);
                                map.Wickets.Add(Parent.BowlingTeam, Parent.InningStatistics[0].Wickets);
                                // Overs are stored as whole overs plus a fraction, so 3 legal
                                // balls gives .5, not .3.
                                map.Overs.Add(Parent.BattingTeam, abandon ? 0 : Parent.InningStatistics[1].CountValidBalls / 6f);
                                // Example: 123 legal balls, 20 overs and 3 balls, are stored as
                                // 20.5.
                                map.Overs.Add(Parent.BowlingTeam, Parent.InningStatistics[0].CountValidBalls / 6f);

                                string team = null;

                                // bat names the side that batted first and field the chasing side,
                                // both as upper-case animation names.
                                string bat = TeamManager.Instance.TeamList[Parent.BowlingTeam].Animation.ToUpper();
                                string field = TeamManager.Instance.TeamList[Parent.BattingTeam].Animation.ToUpper();
                                string result = "";
                                // The result opens with "BAT vs FIELD: ", the fixture part the
                                // rest-gap check cuts out by splitting at ':'.
                                result += bat + " vs " + field + ": ";
                                string loc = "";
                                // Finds the home team whose upper-case animation name matches the
                                // pitch location. loc stays empty if none matches.
                                foreach (string key in TeamManager.Instance.TeamList.Keys)
                                {
                                    // CompareTo matches only when Location is written in the same
                                    // upper case as the name. If several teams match, the last one
                                    // in enumeration order wins.
                                    if (TeamManager.Instance.TeamList[key].Animation.ToUpper().CompareTo(Pitch.Instance(Parent).Description.Location) == 0)
                                    {
                                        loc = key;
                                    }
                                }

                                if (!abandon)
                                {
                                    if (Parent.IsSuperOver)
                                    {
                                        // Example: super-over runs of 12 for the chasing side
                                        // against 9 give "FIELD wins by 3 runs (S/O)". If the
                                        // super-over runs and the main-innings wickets are both
                                        // level, nothing is added after the opening text.
                                        if (Parent.InningStatistics.Length > 2 && Parent.InningStatistics[2] != null && Parent.InningStatistics[3] != null)
                                        {
                                            // A tied super over is decided on main-innings
                                            // wickets, counted out of 10.
                                            if (Parent.InningStatistics[3].Runs > Parent.InningStatistics[2].Runs)
                                                result += field + " wins by " + (Parent.InningStatistics[3].Runs - Parent.InningStatistics[2].Runs).ToString() + " runs (S/O)";
                                            else if (Parent.InningStatistics[2].Runs > Parent.InningStatistics[3].Runs)
                                                result += bat + " wins by " + (Parent.InningStatistics[2].Runs - Parent.InningStatistics[3].Runs).ToString() + " runs (S/O)";
                                            else if (Parent.InningStatistics[1].Wickets < Parent.InningStatistics[0].Wickets)
                                                result += field + " wins by " + (10 - Parent.InningStatistics[1].Wickets).ToString() + " wickets (S/O)";
                                            else if (Parent.InningStatistics[0].Wickets < Parent.InningStatistics[1].Wickets)
                                                result += bat + " wins by " + (10 - Parent.InningStatistics[0].Wickets).ToString() + " wickets (S/O)";
                                        }
                                        else {
                                            result += "Match tied";
                                        }
                                    }
                                    else if ((Parent.DuckworthLewisRuns != -1 ? Parent.DuckworthLewisRuns : Parent.InningStatistics[0].Runs) > Parent.InningStatistics[1].Runs)
                                    {
                                        // DuckworthLewisRuns replaces the first-innings total when
                                        // it is not -1, so a target of 180 against 170 chased
                                        // gives a 10-run win marked (D/L).
                                        result += bat + " wins by " + ((Parent.DuckworthLewisRuns != -1 ? Parent.DuckworthLewisRuns : Parent.InningStatistics[0].Runs) - Parent.InningStatistics[1].Runs).ToString() + " runs";
                                        if (Parent.DuckworthLewisRuns != -1)
                                            result += " (D/L)";
                                        // write keeps team ratings from being recalculated more
                                        // than once. The winner is always passed as the first
                                        // argument.
                                        if (write)
                                        {
                                            // The two returned values are applied to the teams in
                                            // argument order; true is passed for a decided result
                                            // and false for a tie.
                                            var recalculate = CalculateScores(Parent.BowlingTeam, Parent.BattingTeam, loc, true);
                                            UpdateTeamScore(Parent.BowlingTeam, recalculate[0]);
                                            UpdateTeamScore(Parent.BattingTeam, recalculate[1]);
                                            write = false;
                                        }
                                    }
                                    else if (Parent.InningStatistics[1].Runs > (Parent.DuckworthLewisRuns != -1 ? Parent.DuckworthLewisRuns : Parent.InningStatistics[0].Runs))
                                    {
                                        if(Parent.Mode == GameInstance.GameMode.Beach)
                                        {
                                            // In Beach mode a chasing win is reported by run
                                            // margin, but labelled with "wickets".
                                            result += field + " wins by " + (Parent.InningStatistics[1].Runs - Parent.InningStatistics[0].Runs).ToString() + " wickets";
                                            if (Parent.DuckworthLewisRuns != -1)
                                                result += " (D/L)";
                                        }
                                        else
                                        {
                                            // The margin is Parent.Wickets minus the wickets lost,
                                            // so 10 - 4 gives 6 wickets.
                                            result += field + " wins by " + (Parent.Wickets - Parent.InningStatistics[1].Wickets).ToString() + " wickets";
                                            if (Parent.DuckworthLewisRuns != -1)
                                                result += " (D/L)";
                                        }
                                        if (write)
                                        {
                                            var recalculate = CalculateScores(Parent.BattingTeam, Parent.BowlingTeam, loc, true);
                                            UpdateTeamScore(Parent.BattingTeam, recalculate[0]);
                                            UpdateTeamScore(Parent.BowlingTeam, recalculate[1]);
                                            write = false;
                                        }
                                    }
                                    else if ((Parent.DuckworthLewisRuns != -1 ? Parent.DuckworthLewisRuns : Parent.InningStatistics[0].Runs) == Parent.InningStatistics[1].Runs)
                                    {
                                        result += "Match tied";
                                        if (write)
                                        {
                                            var recalculate = CalculateScores(Parent.BattingTeam, Parent.BowlingTeam, loc, false);
                                            UpdateTeamScore(Parent.BattingTeam, recalculate[0]);
                                            UpdateTeamScore(Parent.BowlingTeam, recalculate[1]);
                                            write = false;
                                        }
                                    }
                                }
                                else {
                                    result += "Match abandoned";
                                }
                                // The first side's score always follows; 10 or more wickets are
                                // shown as all out.
                                result += " : " + bat + " " + Parent.InningStatistics[0].Runs.ToString() + (Parent.InningStatistics[0].Wickets >= 10 ? " all out" : " / " + Parent.InningStatistics[0].Wickets.ToString());
                                // For an abandoned match only the first side's score is written.
                                if (result.IndexOf("abandoned") == -1)
                                {
                                    result += " vs " + field + " " + Parent.InningStatistics[1].Runs.ToString() + (Parent.InningStatistics[1].Wickets >= 10 ? " all out" : " / " + Parent.InningStatistics[1].Wickets.ToString());
                                }
                                if (Parent.IsSuperOver && !abandon)
                                {
                                    result += " (S/O: " + Parent.InningStatistics[2].Runs.ToString() + " / " + Parent.InningStatistics[2].Wickets.ToString() + " vs " + Parent.InningStatistics[3].Runs.ToString() + " / " + Parent.InningStatistics[3].Wickets.ToString() + ")";
                                }
                                if(!abandon)
                                {
                                    // The winner is read back from the result text: the first word
                                    // after the first ':'. This depends on the format "X vs Y:
                                    // NAME wins ...".
                                    var person = result.Split(':')[1].Trim().Split(' ')[0];
                                    // FindTeamName turns that upper-case name back into a team id.
                                    // For "Match tied" the word read is "Match", and unless that
                                    // names one of the two sides, the tie test below decides.
                                    var team2 = TeamManager.Instance.FindTeamName(person);
                                    if (team2 == Parent.BowlingTeam)
                                    {
                                        TournamentTeam ct = Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BowlingTeam];
                                        ct.Wins++;
                                        ct = Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BattingTeam];
                                        ct.Losses++;
                                        // UpdateNonTest receives a short outcome text: the
                                        // winner's id followed by " wins".
                                        UpdateNonTest(Parent.BowlingTeam + " wins");
                                        // team records the winner for AddResult and stays null for
                                        // ties and abandoned matches.
                                        team = Parent.BowlingTeam;
                                    }
                                    else if (team2 == Parent.BattingTeam)
                                    {
                                        TournamentTeam ct = Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BowlingTeam];
                                        ct.Losses++;
                                        ct = Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BattingTeam];
                                        ct.Wins++;
                                        UpdateNonTest(Parent.BattingTeam + " wins");
                                        team = Parent.BattingTeam;
                                    }
                                    else if ((Parent.DuckworthLewisRuns != -1 ? Parent.DuckworthLewisRuns : Parent.InningStatistics[0].Runs) == Parent.InningStatistics[1].Runs)
                                    {
                                        // A tie is recorded in the pool table as a draw for both
                                        // sides.
                                        TournamentTeam ct = Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BowlingTeam];
                                        ct.Draws++;
                                        ct = Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BattingTeam];
                                        ct.Draws++;
                                        UpdateNonTest("Match drawn");
                                    }
                                }
                                else
                                {
                                    TournamentTeam ct = Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BowlingTeam];
                                    ct.Draws++;
                                    ct = Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BattingTeam];
                                    ct.Draws++;
                                    UpdateNonTest("Match abandoned");
                                }
                                Parent.AddResult(Parent.CurrentFixture, map, team, Parent, result);
                                // The stored key has the form "pool:team1:index@result". The
                                // tournament code above splits on '@' and ':' to compare teams.
                                Parent.TournamentResult.Add(Parent.CurrentFixture.Pool + ":" + Parent.CurrentFixture.Team1 + ":" + (Parent.teams[Parent.CurrentFixture.Pool][Parent.CurrentFixture.Team1].Result.Count - 1).ToString() + "@" + result);
                                // handlingStates records whether a screen was pushed, so the
                                // fallback below does not push a second one.
                                bool handlingStates = false;
                                // InningNumber is reset and every state is removed before any new
                                // screen is pushed.
                                Parent.InningNumber = 0;
                                Parent.RemoveAllStates();
                                // Challenge games push nothing here and go to the main-menu
                                // fallback.
                                if (!Parent.IsChallenge)
                                {
                                    // Control goes back to the tournament view, or for a
                                    // non-tournament match with pending updates, to the main menu.
                                    if (Parent.IsTournament || Parent.IsSeries || update.Count > 0)
                                    {
                                        // AutoSave runs before Dispose and before the innings
                                        // records are dropped.
                                        AutoSave();
                                        Parent.Dispose();
                                        handlingStates = true;
                                        Parent.InningStatistics = null;
                                        GameState g = null;
                                        if (Parent.IsTournament || Parent.IsSeries)
                                        {
                                            g = new GameStateTournamentView();
                                        }
                                        else
                                        {
                                            g = new GameStateMainMenu();
                                        }
                                        g.Parent = Parent;
                                        Parent.State.Push(g);
                                    }
                                    if (Parent.IsTournament || Parent.IsSeries)
                                    {
                                        // Can push a second tournament view on top of the one just
                                        // pushed when a human side was involved.
                                        if ((!TeamManager.Instance.IsCPUBatting(Parent) && batInc) || (!TeamManager.Instance.IsCPUBowling(Parent) && bowlInc))
                                        {
                                            AutoSave();
                                            Parent.Dispose();
                                            Parent.InningStatistics = null;
                                            GameState g = new GameStateTournamentView();
                                            g.Parent = Parent;
                                            Parent.State.Push(g);
                                        }
                                    }
                                }
                                // Every path that pushes no new state falls back to the main menu,
                                // so the stack is never left empty.
                                if (!handlingStates)
                                {
                                    Parent.Dispose();
                                    Parent.InningStatistics = null;
                                    GameState g = new GameStateMainMenu();
                                    g.Parent = Parent;
                                    Parent.State.Push(g);
                                }
                            }
                            else
                            {
                                // The non-tournament hand-off matches the tournament one, except
                                // that the mode is cleared.
                                Parent.InningNumber = 0;
                                Parent.RemoveAllStates();
                                // Outside tournaments the mode is reset so the next match starts
                                // fresh.
                                Parent.Mode = GameInstance.GameMode.None;
                                bool handlingStates = false;
                                if (!Parent.IsChallenge)
                                {
                                    // Neither IsTournament nor IsSeries is set in this branch, so
                                    // only pending updates lead to a push, and the screen pushed
                                    // is the main menu.
                                    if (Parent.IsTournament || Parent.IsSeries || update.Count > 0)
                                    {
                                        AutoSave();
                                        Parent.Dispose();
                                        handlingStates = true;
                                        Parent.InningStatistics = null;
                                        GameState g = null;
                                        if (Parent.IsTournament || Parent.IsSeries)
                                        {
                                            g = new GameStateTournamentView();
                                        }
                                        else
                                        {
                                            g = new GameStateMainMenu();
                                        }
                                        g.Parent = Parent;
                                        if ((Parent.IsTournament || Parent.IsSeries) && ((!TeamManager.Instance.IsCPUBatting(Parent) && batInc) || (!TeamManager.Instance.IsCPUBowling(Parent) && bowlInc)))
                                        {
                                            AutoSave();
                                            GameState gg = new GameStateTournamentView();
                                            gg.Parent = Parent;
                                            Parent.State.Push(gg);
                                        }
                                        else
                                        {
                                            Parent.State.Push(g);
                                        }
                                    }
                                }
                                if (!handlingStates)
                                {
                                    Parent.Dispose();
                                    Parent.InningStatistics = null;
                                    GameState g = new GameStateMainMenu();
                                    g.Parent = Parent;
                                    Parent.State.Push(g);
                                }
                            }
                        }
                        else
                        {
                            // Test results are stored through their own routine before the same
                            // hand-off logic runs.
                            UpdateTestResults();
                            // Test hand-offs match the limited-overs ones, except that the extra
                            // tournament view is pushed without a second Dispose.
                            if (Parent.IsTournament || Parent.IsSeries)
                            {
                                Parent.InningNumber = 0;
                                Parent.RemoveAllStates();
                                bool handlingStates = false;
                                if (!Parent.IsChallenge)
                                {
                                    if (Parent.IsTournament || Parent.IsSeries || update.Count > 0)
                                    {
                                        AutoSave();
                                        Parent.Dispose();
                                        handlingStates = true;
                                        Parent.InningStatistics = null;
                                        GameState g = null;
                                        if (Parent.IsTournament || Parent.IsSeries)
                                        {
                                            g = new GameStateTournamentView();
                                        }
                                        else
                                        {
                                            g = new GameStateMainMenu();
                                        }
                                        g.Parent = Parent;
                                        Parent.State.Push(g);
                                    }
                                    if (Parent.IsTournament || Parent.IsSeries)
                                    {
                                        if ((!TeamManager.Instance.IsCPUBatting(Parent) && batInc) || (!TeamManager.Instance.IsCPUBowling(Parent) && bowlInc))
                                        {
                                            AutoSave();
                                            Parent.InningStatistics = null;
                                            GameState g = new GameStateTournamentView();
                                            g.Parent = Parent;
                                            Parent.State.Push(g);
                                        }
                                    }
                                }
                                if (!handlingStates)
                                {
                                    Parent.Dispose();
                                    Parent.InningStatistics = null;
                                    GameState g = new GameStateMainMenu();
                                    g.Parent = Parent;
                                    Parent.State.Push(g);
                                }
                            }
                            else
                            {
                                // A Test outside a tournament or series also clears the mode
                                // before the hand-off.
                                Parent.InningNumber = 0;
                                Parent.RemoveAllStates();
                                Parent.Mode = GameInstance.GameMode.None;
                                bool handlingStates = false;
                                if (!Parent.IsChallenge)
                                {
                                    if (Parent.IsTournament || Parent.IsSeries || update.Count > 0)
                                    {
                                        AutoSave();
                                        Parent.Dispose();
                                        handlingStates = true;
                                        Parent.InningStatistics = null;
                                        GameState g = null;
                                        if (Parent.IsTournament || Parent.IsSeries)
                                        {
                                            g = new GameStateTournamentView();
                                        }
                                        else
                                        {
                                            g = new GameStateMainMenu();
                                        }
                                        g.Parent = Parent;
                                        Parent.State.Push(g);
                                    }
                                    if (Parent.IsTournament || Parent.IsSeries)
                                    {
                                        if ((!TeamManager.Instance.IsCPUBatting(Parent) && batInc) || (!TeamManager.Instance.IsCPUBowling(Parent) && bowlInc))
                                        {
                                            AutoSave();
                                            Parent.InningStatistics = null;
                                            GameState g = new GameStateTournamentView();
                                            g.Parent = Parent;
                                            Parent.State.Push(g);
                                        }
                                    }
                                }
                                if (!handlingStates)
                                {
                                    Parent.Dispose();
                                    Parent.InningStatistics = null;
                                    GameState g = new GameStateMainMenu();
                                    g.Parent = Parent;
                                    Parent.State.Push(g);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
