using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid;
using Utility.Graphics;
using Utility.Input;
using Xunit;

namespace Cricket.Tests
{
    public class LineupJobTests
    {
        /// <summary>A Test quick match played by the computer to a delivery, where the player takes
        /// both sides and pauses: MANAGEMENT → FIELD SETTING, a fielder dragged stands where he was
        /// dropped once the field is set (OK); then MANAGEMENT → DECLARE ends the innings.</summary>
        [Fact]
        public void FielderIsPlacedAndDeclarationEndsTheInnings()
        {
            using var run = new GameRun();
            Assert.True(run.QuickMatchPastToss("TEST MATCH", out _));
            GameInstance game = MainActivity.game.instance;
            Assert.Equal(GameInstance.GameMode.Test, game.Mode);
            Action<TeamManager.Control> control = c => { foreach (string t in new[] { game.BattingTeam, game.BowlingTeam }) TeamManager.Instance.Controls[t] = c; };
            // Whatever screen is on top meanwhile (versus, replay, a ball in play), Back at a delivery.
            Assert.True(run.Until(() =>
            {
                GameState top = run.Top;
                if (Game.Tutorial.Count > 0 || Game.Modal.Count > 0) run.Do("wait 300", "tap 480 24");   // a hint waits for a tap
                else if (GameState.StartShowingModalTutorial || GameState.AnimatingOut) run.Do("wait 100");
                else if (top is GameStateRunUp || top is GameStateChooseDelivery) { control(TeamManager.Control.HumanKeyboard); run.Do("back", "wait 500"); }
                else if (top is GameStateVersus) run.Do("tap 480 270", "wait 300");
                else if (top is GameStateReplay) run.Do("back", "wait 300");
                return top is GameStateGameMenu;
            }, 120000), "the in-match menu");
            Assert.True(run.TapOption<GameStateGameMenu>("MANAGEMENT"));
            Assert.True(run.TapOption<GameStateGameManageMenu>("FIELD SETTING"));
            Assert.True(run.Until(() => run.Top is GameStateFieldEditor editor && editor._option.Count > 0));   // its first frame has reset the field

            // The field drawn as the editor draws it: the pitch's middle at the screen's, the
            // boundary an oval between the headers.
            int h = (OpenGL.INNER_HEIGHT - UIHeader.HEADER_HEIGHT * 2 - 20) / 2, w = (OpenGL.INNER_WIDTH - 20) / 2;
            if ((float)h / w < 9f / 16f) w = (int)(h * 16 / 9f);
            Field field = Field.Instance(game);
            Cricket.Utility.Maths.Vector3D mid = Pitch.Instance(game).Position.Copy();
            mid.X += PitchDescription.PITCH_WIDTH / 2;
            mid.Y += PitchDescription.PITCH_LENGTH / 2;
            Func<Player, (int x, int y)> screen = p => (OpenGL.INNER_WIDTH / 2 + (int)((p.Position.X - mid.X) / field.BoundaryRadiusW * w),
                OpenGL.INNER_HEIGHT / 2 + (int)((p.Position.Y - mid.Y) / field.BoundaryRadiusH * h));
            // A fielder on the left of the pitch is dragged to a place in the ring on that side
            // (again if the frames missed the drag); the fielder nearest the drop stands under it.
            (int x, int y) target = (OpenGL.INNER_WIDTH / 2 - w * 3 / 10, OpenGL.INNER_HEIGHT / 2 + h / 5);
            Func<Player, int> away = p => Math.Abs(screen(p).x - target.x) + Math.Abs(screen(p).y - target.y);
            Func<Player> nearest = () => game.Fielder.Take(game.Fielders).OrderBy(away).First();
            Assert.True(run.Until(() =>
            {
                if (away(nearest()) <= 6) return true;
                Player fielder = game.Fielder.Take(game.Fielders).Where(p => screen(p).x < OpenGL.INNER_WIDTH / 2 - 40).OrderBy(away).FirstOrDefault() ?? nearest();
                if (Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                else run.Do($"drag {screen(fielder).x} {screen(fielder).y - 4} {target.x} {target.y}", "wait 500");
                return false;
            }, 30000), "a fielder stands where he was dropped, nearest " + away(nearest()) + " on " + run.Top?.GetType().Name + " tutorial " + Game.Tutorial.Count + " modal " + Game.Modal.Count);
            Assert.True(run.Until(() => { if (run.Top is GameStateFieldEditor) run.Do(Game.Tutorial.Count > 0 ? "tap 900 500" : "tap 880 24", "wait 400"); return run.Top is GameStateGameManageMenu; }), "OK sets the field");
            Player placed = nearest();
            Assert.True(away(placed) <= 6, "he stays there");
            Assert.Equal(placed.Position.X, placed.OriginalPosition.X);   // where he stands for the deliveries to come
            Assert.Equal(placed.Position.Y, placed.OriginalPosition.Y);

            string batting = game.BattingTeam;
            InningStatistics first = game.InningStatistics[0];
            Assert.True(run.TapOption<GameStateGameManageMenu>("DECLARE"));
            Assert.Equal(1, game.InningNumber);
            Assert.Same(first, game.InningStatistics[0]);
            Assert.Equal(batting, game.BowlingTeam);
            Assert.Equal(batting, game.InningStatistics[1].Team2);
            Assert.True(run.Until(() => run.Top is GameStateMatchState));
        }
    }

    public class SideSetupJobTests
    {
        /// <summary>Taps the option with this text on the screen on top, the list scrolled to its
        /// end first when the option lies below the screen (to its top otherwise).</summary>
        static void TapRow(GameRun run, string text)
        {
            Assert.True(run.Until(() => run.Top._option?.ToList().Any(m => m.Text == text) == true), text);   // once its first frame has built it
            GameState s = run.Top;
            MenuOption o = s._option.First(m => m.Text == text);
            int bottom = s._option.Where(m => m.Y2 > UIHeader.HEADER_HEIGHT).Max(m => m.Y2);
            int end = OpenGL.INNER_HEIGHT - 5;   // the screen's bottom border
            int dy = o.Y2 > end ? end - bottom : 0;
            for (int i = 0; i < 6; i++) run.Do(dy < 0 ? "drag 480 500 480 60" : "drag 480 100 480 540", "wait 200");
            run.TapSettled((o.X1 + o.X2) / 2, (o.Y1 + o.Y2) / 2 + dy);
        }

        /// <summary>Four Nations Cup with Australia the player's side: its squad (AUTO) saved into
        /// the first squad file, a player then left out and the file loaded back is the squad the
        /// team keeps; at its first match the XI taken with a second keeper goes on to the batting
        /// order, the keeper (the second one picked), the bowlers (back goes to the keeper), and
        /// umpire selection (the tournament's own, on to the toss).</summary>
        [Fact]
        public void PickedSideGoesThroughOrderKeeperAndBowlersAndASquadIsSavedAndLoaded()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            Assert.True(run.TapTo<GameStateMatchMenu>(480, 140) && run.TapTo<GameStateModeMenu>(480, 270) && run.TapTo<GameStateTournamentSelectionMenu>(480, 304));
            run.TapSettled(480, 89);
            Assert.True(run.TapTo<GameStateTournamentControlSelection>(880, 24));
            run.TapSettled(480, 90);   // Australia: the player's
            run.TapSettled(880, 24);
            Assert.True(run.Until(() => Game.Modal.Count > 0));
            // The squad screen: AUTO, then at the list's end SAVE into the first file.
            run.TapSettled(77, 24);
            for (int i = 0; i < 6; i++) run.Do("drag 480 500 480 60", "wait 200");
            Assert.True(run.TapTo<GameStateSquadManagement>(533, 520));
            run.TapSettled(400, 75);
            Assert.True(run.TapTo<GameStateTournamentControlSelection>(478, 520), "SAVE");
            string file = new System.IO.DirectoryInfo(Game.WriteFolder + Game.APPFOLDER + "squads/" + ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_')).GetFiles()[0].FullName;   // the first file listed
            List<string> saved = System.IO.File.ReadAllLines(file).Skip(1).ToList();
            Assert.Equal(15, saved.Count);
            run.TapSettled(300, 464);   // the last player left out
            Assert.True(run.TapTo<GameStateSquadManagement>(428, 520));
            run.TapSettled(400, 75);
            Assert.True(run.TapTo<GameStateTournamentControlSelection>(478, 520), "LOAD");
            for (int i = 0; i < 6; i++) run.Do("drag 480 100 480 540", "wait 200");
            run.TapSettled(880, 24);
            Assert.True(run.Until(() => run.Top is GameStateTournamentView));
            Assert.Equal(saved, TeamManager.Instance.TeamList["Australia"].Squad);

            // The first match, Australia's: NEXT, PLAY, the weather.
            Assert.True(run.TapTo<GameStateTournamentNextMenu>(880, 24));
            run.TapSettled(480, 244);
            Func<bool> listed = () => run.Top is GameStateLineupSelection list && list._option.Count > 0;
            Assert.True(run.Until(() => { if (!listed()) run.TapSettled(480, 70); return listed(); }));
            MenuList[] rows = run.Top._option.OfType<MenuList>().ToArray();
            string keeper = rows.First(o => o.Text.EndsWith("*") && !o.Selected).Text;
            TapRow(run, rows.First(o => !o.Text.EndsWith("*") && o.Selected && PlayerDescriptionManager.Instance.List[o.Text].OriginalSkill < 40).Text);   // a batsman out: the bowlers stay
            TapRow(run, keeper);
            keeper = keeper.TrimEnd('*');
            for (int i = 0; i < 6; i++) run.Do("drag 480 100 480 540", "wait 200");
            Assert.True(run.TapTo<GameStateBattingOrder>(880, 24));
            Assert.True(run.TapTo<GameStateSelectKeeper>(880, 24));
            TapRow(run, keeper + "*");
            Assert.True(run.TapTo<GameStateSelectBowlers>(880, 24));
            Assert.True(run.Until(() => { run.Do("back", "wait 1500"); return run.Top is GameStateSelectKeeper; }));
            TapRow(run, keeper + "*");
            Assert.True(run.TapTo<GameStateSelectBowlers>(880, 24));
            Assert.True(run.Until(() => run.Top._option.ToList().Count(o => o.Index >= 0) >= 5));
            foreach (MenuOption o in run.Top._option.Where(o => o.Index >= 0).Take(5).ToArray()) TapRow(run, o.Text);
            Assert.True(run.TapWhile<GameStateSelectBowlers>(880, 24));
            Assert.True(run.Until(() => run.Top is GameStateUmpireSelection || run.Top is GameStateToss));   // umpires picked for a tournament match

            Team australia = TeamManager.Instance.TeamList["Australia"];
            Assert.Equal(11, australia.Players.Count);
            Assert.Contains(keeper, australia.Players);
            Assert.Equal(keeper, australia.Keeper);
            Assert.Equal(5, australia.Bowlers.Count);
            Assert.All(australia.Bowlers, b => Assert.Contains(b, australia.Players));
        }
    }

    public class UmpireJobTests
    {
        /// <summary>An exhibition Twenty20, Australia the player's v India: the XI, its order and
        /// bowlers as they stand, then umpire selection: OK with no umpire chosen stays there, two
        /// chosen go on to the toss.</summary>
        [Fact]
        public void UmpiresAreChosenBeforeTheToss()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            Assert.True(run.TapOption<GameStateMainMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateMatchMenu>("NEW GAME"));
            Assert.True(run.TapOption<GameStateModeMenu>("EXHIBITION"));
            Assert.True(run.TapOption<GameStateFormatMenu>("TWENTY-20"));
            Assert.True(run.TapOption<GameStateTimeMenu>("DAY"));
            Assert.True(run.Until(() => run.Top is GameStateVenueSelection));
            run.TapSettled(480, 89);
            Assert.True(run.Until(() => { run.Do("tap 880 24", "wait 400"); return !(run.Top is GameStateVenueSelection); }));
            Assert.True(run.Until(() => { run.Do("tap 480 500", "wait 400"); return run.Top is GameStateTeamSelection; }));
            run.TapSettled(480, 89);
            run.TapSettled(480, 154);
            Assert.True(run.TapTo<GameStateControlSelection>(880, 24));
            run.TapSettled(880, 24);
            Assert.True(run.Until(() => { if (run.Top is GameStateLineupSelection l && l._option.Count > 0) run.TapSettled(880, 24); else run.SetUpSide(); return run.Top is GameStateUmpireSelection; }));
            run.TapSettled(880, 24);
            run.Do("wait 2000");
            Assert.True(run.Top is GameStateUmpireSelection);
            run.TapSettled(480, 89);
            run.TapSettled(480, 219);
            Assert.True(run.TapTo<GameStateToss>(880, 24));
        }
    }

    /// <summary>The rules behind managing a side, through the screens' own code.</summary>
    public class LineupRulesTests
    {
        readonly GameInstance game = new GameInstance(false);
        readonly string team;

        public LineupRulesTests()
        {
            // A fresh files folder and write folder, and the activity's fonts and sounds.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cricket-lineups-" + Guid.NewGuid().ToString("N"));
            Android.App.Application.Context = new Android.App.Application(dir, new System.Drawing.Size(OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT));
            TestGame.Start();
            MainActivity.Instance = new MainActivity();
            new Android.App.Instrumentation().CallActivityOnCreate(MainActivity.Instance, null);
            OpenGL.width = OpenGL.INNER_WIDTH;
            OpenGL.height = OpenGL.INNER_HEIGHT;
            TestGame.LoadRosters();
            ProfileManager.Instance.Recreate("Lineup Tester");
            game.isManager = true;
            game.BattingTeam = team = TeamManager.Instance.TeamList.Keys.First(k => TeamManager.Instance.TeamList[k].Type == Team.TeamType.International);
            game.BowlingTeam = TeamManager.Instance.TeamList.Keys.Last(k => TeamManager.Instance.TeamList[k].Type == Team.TeamType.International);
            game.Mode = GameInstance.GameMode.T20;
            game.InningNumber = 0;
            game.InningStatistics[0] = new InningStatistics(game);
            game.InningStatistics[0].Start();
        }

        // A finger down and up at a point, then one input frame of the screen on top.
        static void Tap(GameState s, float x, float y)
        {
            SDL.TouchEvent(new MotionEvent(MotionEventActions.Down, x, y));
            SDL.TouchEvent(new MotionEvent(MotionEventActions.Up, x, y));
            s.ProcessInput(16f);
        }

        static void Tap(GameState s, Cricket.Main.UI.MenuOption o) => Tap(s, (o.X1 + o.X2) / 2, (o.Y1 + o.Y2) / 2);

        /// <summary>An XI saved into a lineup file (SAVE) and read back from the list of the
        /// team's files (LOAD) is the same XI in the same order; ERASE asked NO keeps it, YES
        /// takes it off the list.</summary>
        [Fact]
        public void SavedLineupLoadsAsTheSameXI()
        {
            TeamManager.Instance.Controls[team] = TeamManager.Control.CPU;
            List<string> xi = TeamManager.Instance.TeamList[team].Players.Take(11).Reverse().ToList();
            var save = new GameStateLineupManagement(0, xi, team) { Parent = game };
            game.State.Push(save);
            Tap(save, save._list[2]);
            Tap(save, save._option.First(o => o.Text == "SAVE"));
            Assert.Empty(game.State);

            var loaded = new List<string> { "nobody" };
            var load = new GameStateLineupManagement(1, loaded, team) { Parent = game };
            game.State.Push(load);
            Assert.Single(load._list);   // only this team's lineups are offered
            Tap(load, load._list[0]);
            Tap(load, load._option.First(o => o.Text == "LOAD"));
            Assert.Equal(xi, loaded);

            // ERASE asks first: its dialog goes on top, and the frame loop runs it as the screen on
            // top; NO keeps the lineup, YES empties it.
            var erase = new GameStateLineupManagement(1, loaded, team) { Parent = game };
            game.State.Push(erase);
            Tap(erase, erase._list[0]);
            foreach (string answer in new[] { "NO", "YES" })
            {
                Tap(erase, erase._option.First(o => o.Text == "ERASE"));
                var dialog = Assert.IsType<GameStateDialog>(game.PeekIntoState);
                Tap(dialog, dialog._option.First(o => o.Text == answer));
                Assert.Same(erase, game.PeekIntoState);
                Assert.Equal(answer == "NO" ? 1 : 0, erase._list.Count);
            }
        }

        /// <summary>Scrolled down one row (the down arrow), the first row on screen is the second
        /// slot: a lineup saved there goes to that slot, not to the first.</summary>
        [Fact]
        public void ARowTappedAfterScrollingIsTheSlotSaved()
        {
            TeamManager.Instance.Controls[team] = TeamManager.Control.CPU;
            List<string> xi = TeamManager.Instance.TeamList[team].Players.Take(11).ToList();
            var save = new GameStateLineupManagement(0, xi, team) { Parent = game };
            game.State.Push(save);
            Tap(save, save._option.First(o => o.Index == 1));
            Tap(save, save._list[0]);
            Tap(save, save._option.First(o => o.Text == "SAVE"));

            var again = new GameStateLineupManagement(0, xi, team) { Parent = game };
            Assert.Equal("EMPTY", again._list[0].Text);
            Assert.StartsWith(team + " - ", again._list[1].Text);
        }

        /// <summary>A squad saved in the first squad file is kept when the squad screen tops the
        /// profile's folder up to twenty files.</summary>
        [Fact]
        public void SavedSquadIsKeptWhenTheFolderIsToppedUp()
        {
            ProfileManager.Instance.Recreate("Squad Keeper " + Guid.NewGuid().ToString("N"));
            string dir = Game.WriteFolder + Game.APPFOLDER + "squads" + Game.PATH_SEPARATOR + ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_');
            string[] squad = new[] { team + " - T20 @ 1/1/2026 - 10:00" }.Concat(TeamManager.Instance.TeamList[team].Players.Take(15)).ToArray();
            System.IO.File.WriteAllLines(dir + Game.PATH_SEPARATOR + "squad0.sv", squad);
            new GameStateSquadManagement(1, new List<string>(), team) { Parent = game };
            Assert.Equal(squad, System.IO.File.ReadAllLines(dir + Game.PATH_SEPARATOR + "squad0.sv"));
            Assert.Equal(20, System.IO.Directory.GetFiles(dir).Length);
        }

        /// <summary>Two batsmen swapped on the batting order screen and kept (OK) are written to
        /// the team's order file; the order read back from it is the order the side bats in.</summary>
        [Fact]
        public void BattingOrderFileSetsTheOrder()
        {
            var order = new GameStateBattingOrder(team) { Parent = game };
            game.State.Push(order);
            order.ProcessInput(16f);
            List<string> players = TeamManager.Instance.TeamList[team].Players, before = new List<string>(players);
            Tap(order, order._option.First(o => o.Text == before[0]));
            Tap(order, order._option.First(o => o.Text == before[3]));
            Assert.Equal(before[3], players[0]);
            Assert.Equal(before[0], players[3]);
            List<string> kept = new List<string>(players);
            order.Next();

            TestGame.LoadRosters();
            Assert.Equal(before, TeamManager.Instance.TeamList[team].Players);
            new GameStateBattingOrder(team) { Parent = game }.Preload();
            Assert.Equal(kept, TeamManager.Instance.TeamList[team].Players);
        }

        /// <summary>An XI picked after an order was kept bats in that order: its players the file
        /// names in the file's order, the two it does not name after them.</summary>
        [Fact]
        public void BattingOrderFileKeepsThePickedXI()
        {
            List<string> players = TeamManager.Instance.TeamList[team].Players, squad = new List<string>(players);
            var order = new GameStateBattingOrder(team) { Parent = game };
            game.State.Push(order);
            order.ProcessInput(16f);
            players.RemoveRange(11, players.Count - 11);
            players.Reverse();
            order.Next();
            List<string> kept = new List<string>(players);
            players.Remove(kept[0]);
            players.Remove(kept[5]);
            players.AddRange(new[] { squad[12], squad[11] });
            new GameStateBattingOrder(team) { Parent = game }.Preload();
            Assert.Equal(kept.Where(p => p != kept[0] && p != kept[5]).Concat(new[] { squad[12], squad[11] }), players);
        }

        /// <summary>Bowlers kept for a side that has since left one of them out: the bowlers screen
        /// takes only the four still in its XI (the one left out would count to the five asked for,
        /// though no one could give him the ball).</summary>
        [Fact]
        public void KeptBowlersAreTheXIsOwn()
        {
            List<string> players = TeamManager.Instance.TeamList[team].Players;
            List<string> kept = players.Where(p => PlayerDescriptionManager.Instance.List[p].OriginalSkill >= 40).Take(5).ToList();
            players.Remove(kept[4]);
            string dir = Game.WriteFolder + Game.APPFOLDER + "bowling/" + ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_');
            System.IO.Directory.CreateDirectory(dir);
            System.IO.File.WriteAllLines(dir + "/" + team + ".sv", kept);
            var bowlers = new GameStateSelectBowlers(team) { Parent = game };
            game.State.Push(bowlers);
            bowlers.ProcessInput(16f);
            bowlers.Next();
            Assert.Equal(kept.Take(4), TeamManager.Instance.TeamList[team].Bowlers);
        }

        /// <summary>The captain's bowler list offers only the bowlers chosen for his side.</summary>
        [Fact]
        public void OnlyTheChosenBowlersAreOffered()
        {
            Team side = TeamManager.Instance.TeamList[game.BowlingTeam];
            side.Players.RemoveRange(11, side.Players.Count - 11);
            side.Bowlers = side.Players.Where(p => PlayerDescriptionManager.Instance.List[p].OriginalSkill >= 40).Take(5).ToList();
            game.WicketKeeper = new Player { Name = side.Players.First(p => PlayerDescriptionManager.Instance.List[p].Keeper) };
            game.MaximumOvers = 20;
            var choose = new GameStateChooseBowler { Parent = game };
            choose.DetermineBar();
            choose.CreateMenu();
            Assert.Equal(side.Bowlers, choose._option.OfType<MenuList>().Where(o => !o.Disabled).Select(o => o.Text));
        }

        /// <summary>The management menu offers the field to a side the player bowls for; powerplays
        /// in a one-day match only with an allowance left, after the first powerplay and at an
        /// over's start; a Test batting side may declare, and offer a draw in the last innings; a
        /// Test bowling side takes the new ball at 80 overs.</summary>
        [Fact]
        public void ManagementOffersWhatTheFormatAllows()
        {
            Func<string[]> options = () =>
            {
                var m = new GameStateGameManageMenu { Parent = game };
                m.CreateMenu();
                Assert.Equal(m._option.Count, GameStateGameManageMenu.NumberOfOptions(game));
                return m._option.Select(o => o.Text).ToArray();
            };
            TeamManager.Instance.Controls[game.BattingTeam] = TeamManager.Control.CPU;
            TeamManager.Instance.Controls[game.BowlingTeam] = TeamManager.Control.CPU;
            Assert.Empty(options());
            TeamManager.Instance.Controls[game.BowlingTeam] = TeamManager.Control.HumanKeyboard;
            Assert.Equal(new[] { "FIELD SETTING" }, options());
            TeamManager.Instance.Controls[game.BattingTeam] = TeamManager.Control.HumanKeyboard;
            Assert.Equal(new[] { "FIELD SETTING" }, options());

            game.Mode = GameInstance.GameMode.OneDay;
            InningStatistics inn = game.InningStatistics[0];
            for (int i = 0; i < 15; i++) inn.Over.Add(new OverStatistics());
            Assert.Equal(new[] { "FIELD SETTING" }, options());   // no powerplay allowance in this format
            inn.BattingPowerplays = 1;
            Assert.Equal(new[] { "FIELD SETTING", "TAKE BATTING PP" }, options());
            inn.Over.RemoveAt(0);
            Assert.Equal(new[] { "FIELD SETTING" }, options());   // too soon after the first powerplay
            inn.Over.Add(new OverStatistics());
            var menu = new GameStateGameManageMenu { Parent = game };
            game.State.Push(menu);
            menu.ProcessInput(16f);
            Tap(menu, menu._option.First(o => o.Text == "TAKE BATTING PP"));
            Assert.Equal(0, inn.BattingPowerplays);
            Assert.Equal(new[] { 15, 20, 3 }, game.FieldRestrictions.Last());
            Assert.Equal(new[] { "FIELD SETTING" }, menu._option.Select(o => o.Text));

            game.Mode = GameInstance.GameMode.Test;
            Assert.Equal(new[] { "FIELD SETTING", "DECLARE" }, options());
            game.BallAge = 80;
            Assert.Equal(new[] { "FIELD SETTING", "DECLARE", "TAKE NEW BALL" }, options());
            TeamManager.Instance.Controls[game.BattingTeam] = TeamManager.Control.CPU;
            Assert.Equal(new[] { "FIELD SETTING", "TAKE NEW BALL" }, options());
            TeamManager.Instance.Controls[game.BattingTeam] = TeamManager.Control.HumanKeyboard;
            game.InningNumber = 3;
            game.InningStatistics[3] = new InningStatistics(game);
            Assert.Equal(new[] { "FIELD SETTING", "DECLARE", "OFFER DRAW", "TAKE NEW BALL" }, options());
        }
    }
}
