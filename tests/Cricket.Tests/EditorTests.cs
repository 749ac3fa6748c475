/*
 * Tests the editors in two ways. EditorJobTests starts the whole app through GameRun, taps screen
 * coordinates through the menus, CONNECT and EDITORS, saves an edit, then loads the written table
 * into a fresh manager the way a new start would. EditorTests builds a MainActivity through
 * Instrumentation and a GameInstance for each test, pushes editor states directly and taps options
 * by index with TestGame.Tap. Its Dispose deletes players.bdb and teams.bdb from the write folder
 * and reloads the rosters. Both classes share the manager singletons, so a test's edits are undone
 * before the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Android.Views;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid;
using CricketHeroesAndroid.Main.States.UI.Menus;
using Utility.Graphics;
using Utility.Input;
using Xunit;

namespace Cricket.Tests
{
    public class EditorJobTests
    {
        [Fact]
        public void KitEditedAfterConnectingIsReadBackFromTheWriteFolder()
        {
            // The using declaration disposes the run when the method exits, including when an
            // assert fails.
            using var run = new GameRun();
            Assert.True(run.Until(() => run.Top is GameStateTitle));
            // Until reruns the lambda until it returns true, so the tap repeats until the main
            // menu is on top.
            Assert.True(run.Until(() => { run.Do("tap 900 500", "wait 400"); return run.Top is GameStateMainMenu; }));
            var menu = (GameStateMainMenu)run.Top;
            // CONNECT is in a different place when the menu's pullout is open, so showPullout
            // picks the tap point on each retry.
            Assert.True(run.Until(() => { run.Do("wait 500", menu.showPullout ? "tap 200 89" : "tap 78 24", "wait 800"); return MainActivity.Instance.IsConnected; }), "CONNECT signs in");

            // EDITORS (its first visit shows a hint, which a tap closes), then KIT.
            run.Do("wait 1000");
            Assert.True(run.TapTo<GameStateEditorsMenu>(480, 349), "EDITORS");
            // The first visit's hint takes a tap, so the KIT tap repeats until the kit editor is
            // on top.
            Assert.True(run.Until(() => { run.Do("wait 600", "tap 480 129"); return run.Top is GameStateEditorKit; }));
            // Kept as a function so each check reads the shirt's current value rather than one
            // captured at the start.
            Func<string> shirt = () => TeamManager.Instance.TeamList["Australia"].Shirt.ToString();
            string before = shirt();
            run.Do("wait 1000");
            // The shirt's next colour, then SAVE.
            Assert.True(run.Until(() => { if (shirt() == before) run.Do("tap 530 161", "wait 500"); return shirt() != before; }), "the shirt's next colour");
            // Keeps tapping SAVE for as long as the kit editor stays on top.
            Assert.True(run.TapWhile<GameStateEditorKit>(881, 24), "SAVE");
            Assert.True(run.Until(() => run.Top is GameStateEditorsMenu), "SAVE leaves the kit editor");

            string edited = TeamManager.Instance.TeamList["Australia"].Shirt.ToString();
            Assert.NotEqual(before, edited);
            // As at the next start: the write folder's teams.bdb stands in for the packaged one.
            var teams = new TeamManager();
            teams.Load(Game.TeamBDB);
            Assert.Equal(edited, teams.TeamList["Australia"].Shirt.ToString());
        }

        [Fact]
        public void PlayersEditorOpensTheFirstPlayerOnHisStoredBuildAndASaveOfHisLooksKeepsIt()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            var menu = (GameStateMainMenu)run.Top;
            Assert.True(run.Until(() => { run.Do("wait 500", menu.showPullout ? "tap 200 89" : "tap 78 24", "wait 800"); return MainActivity.Instance.IsConnected; }), "CONNECT signs in");
            run.Do("wait 1000");
            Assert.True(run.TapTo<GameStateEditorsMenu>(480, 349), "EDITORS");
            Assert.True(run.Until(() => { run.Do("wait 600", "tap 480 199"); return run.Top is GameStateEditorTeamSelect; }));
            // The team row and OK are retried together until the player editor opens.
            Assert.True(run.Until(() => { run.Do("wait 600", "tap 480 219", "wait 300", "tap 881 24"); return run.Top is GameStatePlayerEditor; }));   // Pakistan, OK
            string name = TeamManager.Instance.TeamList["Pakistan"].Players[0];   // shipped at 194 cm: lanky
            // Waits up to 5000 for BUILD to show LANKY. The ?. covers the time before the option
            // list holds that row.
            Assert.True(run.Until(() => run.Top._option.Find(o => o.Text == "BUILD")?.Value == "LANKY", 5000));
            run.Do("wait 1000", "tap 530 299", "wait 500");   // hair colour only, SAVE
            Assert.True(run.TapWhile<GameStatePlayerEditor>(881, 24), "SAVE");
            Assert.True(run.Until(() => run.Top is GameStateEditorTeamSelect), "SAVE leaves the editor");
            var players = new PlayerDescriptionManager();
            players.Load(Game.PlayerBDB);
            // The saved height is still at least the 185 cm value, so saving only the hair colour
            // kept the stored build.
            Assert.True(players.List[name].Height >= PlayerDescription.ConvertHeight(185));
        }
    }

    public class EditorTests : IDisposable
    {
        private readonly GameInstance game;

        public EditorTests()
        {
            TestGame.Start();
            TestGame.LoadRosters();
            MainActivity.Instance = new MainActivity();
            // Instrumentation runs OnCreate on the new activity, so MainActivity.Instance is set
            // up before any editor uses it.
            new Android.App.Instrumentation().CallActivityOnCreate(MainActivity.Instance, null);
            // Fixes the screen size at the inner dimensions before the game instance is built.
            OpenGL.width = OpenGL.INNER_WIDTH;
            OpenGL.height = OpenGL.INNER_HEIGHT;
            game = new GameInstance(false);
        }

        public void Dispose()
        {
            // The saved tables would stand in for the packaged ones in the tests after this one.
            File.Delete(Game.WriteFolder + "players.bdb");
            // Both tables are removed because the editors' saves write them into the write folder.
            File.Delete(Game.WriteFolder + "teams.bdb");
            TestGame.LoadRosters();
            Game.Modal.Clear();
            // Clears any dialog or animating-out flag this test left behind, so the next test
            // starts without them.
            GameState.AnimatingOut = false;
        }

        [Fact]
        public void ATeamChosenAgainAfterItsEditorOpensItAndEachStatCanBeChangedBothWays()
        {
            var select = new GameStateEditorTeamSelect(1) { Parent = game };
            game.State.Push(select);
            // Input is processed for one frame before any tap.
            select.ProcessInput(16f);
            TestGame.Tap(select, 0);   // Australia chosen
            TestGame.Tap(select, 0);   // chosen row: its stats editor
            Assert.IsType<GameStateStatsEditor>(game.PeekIntoState);
            // Popping the editor returns to the team selection. The two taps below then show the
            // team is still chosen, so tapping it again opens its editor again.
            game.State.Pop();          // SAVE or BACK
            TestGame.Tap(select, 0);
            TestGame.Tap(select, 0);
            var editor = Assert.IsType<GameStateStatsEditor>(game.PeekIntoState);

            PlayerDescription pd = PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList["Australia"].Players[0]];
            // Both hands are set to Right so that each arrow's effect is known: 14 turns the
            // batting hand Left and 15 turns it back.
            pd.BattingHand = pd.BowlingHand = PlayerDescription.HandType.Right;
            editor.ProcessInput(16f);
            TestGame.Tap(editor, 14);   // batting hand: the left arrow
            Assert.Equal(PlayerDescription.HandType.Left, pd.BattingHand);
            TestGame.Tap(editor, 15);
            Assert.Equal(PlayerDescription.HandType.Right, pd.BattingHand);
            // Option 103 moves to the next stat page: BOWLING first, then FIELDING.
            TestGame.Tap(editor, 103);  // BOWLING
            TestGame.Tap(editor, 12);
            Assert.Equal(PlayerDescription.HandType.Left, pd.BowlingHand);
            TestGame.Tap(editor, 103);  // FIELDING
            float accuracy = pd.Accuracy;
            TestGame.Tap(editor, 2);
            // Option 2 lowers accuracy by exactly one.
            Assert.Equal(accuracy - 1, pd.Accuracy);
        }

        [Fact]
        public void AKeyMovingToATeamKeepsOneRowPerTeam()
        {
            var select = new GameStateEditorTeamSelect(1) { Parent = game };
            game.State.Push(select);
            select.ProcessInput(16f);
            int rows = select._option.Count;
            // The right key is held for a single frame. Moving the highlight onto an option must
            // not add rows.
            SDL.SetKey(SDL.SDLK_RIGHT, true);   // the first option gets the key's highlight
            select.ProcessInput(16f);
            SDL.SetKey(SDL.SDLK_RIGHT, false);
            Assert.Equal(rows, select._option.Count);
        }

        [Fact]
        public void CopyAddsADeletablePlayerToBothTablesAndDeleteTakesItOut()
        {
            Team team = TeamManager.Instance.TeamList["Australia"];
            PlayerDescription source = PlayerDescriptionManager.Instance.List[team.Players[0]];
            var editor = new GameStateStatsEditor("Australia") { Parent = game };
            game.State.Push(editor);
            editor.ProcessInput(16f);
            // Index 104 is DELETE, and it is disabled for a packaged player.
            Assert.True(editor._option.Find(o => o.Index == 104).Disabled, "a packaged player cannot be deleted");

            TestGame.Tap(editor, 105);   // COPY: "Player 1", selected
            TestGame.Tap(editor, 3);     // its batting skill +1
            TestGame.Tap(editor, 105);   // COPY again: "Player 2"
            foreach (var list in new[] { team.Players, team.Squad, team.StartingLineup })
                Assert.Contains("Player 2", list);
            TestGame.Tap(editor, 104);   // DELETE the selected copy
            Assert.False(PlayerDescriptionManager.Instance.List.ContainsKey("Player 2"));
            foreach (var list in new[] { team.Players, team.Squad, team.StartingLineup })
                Assert.DoesNotContain("Player 2", list);

            editor.Next();   // SAVE writes both tables; a new start reads them back
            PlayerDescriptionManager.Instance.Load(Game.PlayerBDB);
            TeamManager.Instance.Load(Game.TeamBDB);
            // The copy's timing is the source's plus one, from the batting +1 tapped before the
            // second COPY, so the copy kept its edit through SAVE.
            Assert.Equal(source.OriginalTiming + 1, PlayerDescriptionManager.Instance.List["Player 1"].OriginalTiming);
            Assert.False(PlayerDescriptionManager.Instance.List.ContainsKey("Player 2"));
            Assert.Contains("Player 1", TeamManager.Instance.TeamList["Australia"].Players);
            Assert.DoesNotContain("Player 2", TeamManager.Instance.TeamList["Australia"].Players);
            PlayerDescription copy = PlayerDescriptionManager.Instance.List["Player 1"];
            // The copy takes the source's nationality and weight and is marked as deletable.
            Assert.Equal((source.Nationality, source.Weight, true), (copy.Nationality, copy.Weight, copy.CanDelete));
            PlayerDescription shipped = PlayerDescriptionManager.Instance.List[source.Name];   // the match multiplies by form and divides by fitness
            // Skill, form and fitness are compared with the shipped player as read from the
            // reloaded table.
            Assert.Equal((shipped.Skill, shipped.BattingForm, shipped.Fitness), (copy.Skill, copy.BattingForm, copy.Fitness));

            // PLAYERS → Australia → the copy; the first frame makes the preview from the bowler's
            // model, RANDOM takes skins from the regions: the game's start loads both.
            RegionalDescriptionManager.Instance.Load(TestGame.Shipped("data/regional.bdb"));
            var looks = new GameStatePlayerEditor("Australia") { Parent = game };
            game.State.Push(looks);
            looks.ProcessInput(16f);
            // The model is kept in a local variable so that its texture can be removed at the end.
            var model = global::Resources.Models.ModelCache.LoadModel("models/bowler/bowler.cc3d", "bowler", new[] { 0.175f, 0.175f, 0.175f }, true, true);
            looks.RenderPlayer(16f);
            // The copy comes last in the list, so the next-player arrow (101) is tapped Count-1
            // times to reach it from the first player.
            for (int n = 1; n < TeamManager.Instance.TeamList["Australia"].Players.Count; n++)
                TestGame.Tap(looks, 101);
            Assert.Equal("Player 1", looks._option.Find(o => o.Text == "PLAYER").Value);
            foreach (var (action, y) in new[] { (MotionEventActions.Down, 500), (MotionEventActions.Move, 400), (MotionEventActions.Move, 60), (MotionEventActions.Up, 60) })
            {   // a drag up to the list's end
                SDL.TouchEvent(new MotionEvent(action, 300, y));
                looks.ProcessInput(16f);
            }
            int randomY = OpenGL.INNER_HEIGHT - 35;   // RANDOM, the last row, at the list's end (415 on an 800x450 screen)
            SDL.TouchEvent(new MotionEvent(MotionEventActions.Down, 300, randomY));
            SDL.TouchEvent(new MotionEvent(MotionEventActions.Up, 300, randomY));
            looks.ProcessInput(16f);
            Assert.NotEqual(0, copy.Face + copy.Eye + copy.EyeColour + copy.Hair + copy.Brows + copy.Mouth + copy.FacialHair);   // RANDOM gave looks to the copy, made with none
            global::Resources.Models.ModelCache.UnloadModel("bowler");
            // Unloads the model and its texture so that later tests do not find them loaded.
            global::Resources.Textures.TextureManager.Instance.RemoveTexture(model.textureName);
        }

        [Fact]
        public void ARenameUnderFourLettersIsNotSavedAndLeavesThePlayerArrowsFree()
        {
            var editor = new GameStateStatsEditor("Australia") { Parent = game };
            game.State.Push(editor);
            editor.ProcessInput(16f);
            string name = TeamManager.Instance.TeamList["Australia"].Players[0];
            GameView shown = MainActivity.view;
            // The original view is put back in the finally block, so a failure does not leave the
            // test's view installed.
            MainActivity.view = new GameView(MainActivity.Instance);   // the keyboard's keys reach the game through it
            try
            {
                TestGame.Tap(editor, 107);   // the PLAYER name: the keyboard opens on it
                // One Del for each character clears the current name completely.
                for (int i = 0; i < name.Length; i++)
                    MainActivity.view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Del));
                // Two letters, which is under the four that a rename needs.
                foreach (char c in "Al")
                    MainActivity.view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, 0, c));
                MainActivity.view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Enter));
            }
            finally { MainActivity.view = shown; }

            // The player keeps his old name and no "Al" entry is created.
            Assert.True(PlayerDescriptionManager.Instance.List.ContainsKey(name));
            Assert.False(PlayerDescriptionManager.Instance.List.ContainsKey("Al"));
            Assert.False(editor._option.Find(o => o.Index == 101).Disabled, "the next player can be reached");
        }

        [Fact]
        public void ATrainingRoundReportsTheChangesItMakes()
        {
            // Each shown stat: its raw field and the scale the report shows it in.
            var shown = new Dictionary<string, (string field, float scale)> {
                ["PITCH SPEED"] = ("pitchSpeed", 1), ["FIELD SPEED"] = ("fieldSpeed", 1 / 0.4f), ["THROWING"] = ("throwStrength", 1 / 3.5f),
                ["STRENGTH"] = ("strength", 1 / 1.2f), ["BATTING"] = ("timing", 2), ["PLACEMENT"] = ("placement", 4), ["BATTING FORM"] = ("battingForm", 1),
                ["BOWLING"] = ("skill", 2), ["BOWLING FORM"] = ("bowlingForm", 1), ["OFFIE"] = ("maxSpinOff", 1), ["LEGGIE"] = ("maxSpinLeg", 1), ["GOOGLY"] = ("maxSpinOff", 1) };
            // Reads a stat's field by reflection, public or not, so the raw value can be compared
            // before and after Train.
            Func<PlayerDescription, string, float> raw = (p, f) => (float)typeof(PlayerDescription).GetField(f, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(p);
            // The loop runs once for an off-spinner and once for a leg-spinner.
            foreach (var type in new[] { PlayerDescription.BowlerType.OffSpin, PlayerDescription.BowlerType.LegSpin })
            {
                // The same player is used on each pass. Every field below is reset, so both passes
                // start from the same values.
                PlayerDescription pd = PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList["Pakistan"].Players[0]];
                pd.IsPlayer = true;   // his own plan, bowling most
                (pd.TrainTime, pd.TrainCardio, pd.TrainWeights, pd.TrainBatting, pd.TrainBowling, pd.TrainStretch, pd.TrainFielding) = (12, 3, 3, 3, 9, 0, 0);
                (pd.Type, pd.PitchSpeed, pd.FieldSpeed, pd.ThrowStrength, pd.Strength, pd._Timing, pd.Placement) = (type, 0.2f, 0.5f, 2f, 60f, 50f, 20f);
                (pd.BattingForm, pd._Skill, pd.BowlingForm, pd.MaxSpinOff, pd.MaxSpinLeg) = (1f, 50f, 1f, 10f, 10f);
                var before = new Dictionary<string, float>();
                foreach (var s in shown)
                    before[s.Key] = raw(pd, s.Value.field) * s.Value.scale;
                // Train returns the shown changes keyed by label. A label it leaves out counts as
                // 0 through GetValueOrDefault.
                Dictionary<string, float> changes = pd.Train();
                foreach (var s in shown)
                {
                    if (s.Key == (type == PlayerDescription.BowlerType.OffSpin ? "GOOGLY" : "OFFIE"))
                        continue;   // the other spinner's name for the same field
                    // The change is converted into the shown scale. For example, BATTING has a
                    // scale of 2, so a timing rise from 50 to 51 should be reported as 2.
                    float made = raw(pd, s.Value.field) * s.Value.scale - before[s.Key];
                    Assert.True(Math.Abs(changes.GetValueOrDefault(s.Key) - made) < 0.001f, s.Key + " shows " + changes.GetValueOrDefault(s.Key) + ", made " + made);
                }
            }
        }

        /// <summary>The versus screen's ratings (the field named: t1v for the batting side, t2v for
        /// the bowling side) for Pakistan batting against South Africa.</summary>
        List<float> VersusRatings(string field)
        {
            // Adds the flags sprite sheet that the versus screen uses.
            global::Resources.Sprites.SpritesheetManager.Instance.AddSpriteSheet("textures/set_flags.ss");
            game.BattingTeam = "Pakistan";
            game.BowlingTeam = "South Africa";
            var versus = new GameStateVersus { Parent = game };
            game.State.Push(versus);
            // One visual frame fills the rating lists. The state is then popped, so each call
            // starts from the same stack.
            versus.ProcessVisual(16f, 16f);
            game.State.Pop();
            // The private list is read by reflection and rounded to four places before it is
            // compared.
            return ((List<float>)typeof(GameStateVersus).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(versus)).ConvertAll(v => (float)Math.Round(v, 4));
        }

        [Fact]
        public void TheVersusBowlingRatingTakesTheBestBowlersWhereverTheyStandInTheXI()
        {
            // The ratings are taken with the lineup as it was shipped, for comparison with the
            // reordered lineup below.
            List<float> shipped = VersusRatings("t1v");
            List<string> xi = TeamManager.Instance.TeamList["Pakistan"].Players;
            xi.Add(xi[0]);   // the first man put last, as a lineup's pick of a new man (a STATS copy) stands
            xi.RemoveAt(0);
            // Moving the first player to the end must leave the bowling ratings unchanged.
            Assert.Equal(shipped, VersusRatings("t1v"));
        }

        [Fact]
        public void TheVersusRatingsOfABowlingSideWithMorePlayersThanTheBattingSideAreWorkedOut()
        {
            List<string> xi = TeamManager.Instance.TeamList["Pakistan"].Players;
            // Removes players from the end until Pakistan has fewer players than South Africa.
            while (xi.Count >= TeamManager.Instance.TeamList["South Africa"].Players.Count)
                xi.RemoveAt(xi.Count - 1);   // the batting side has fewer players than the bowling side
            List<float> rated = VersusRatings("t2v");
            // Every rating must lie between 0.01 and 1.
            Assert.All(rated, v => Assert.InRange(v, 0.01f, 1f));
        }
    }
}
