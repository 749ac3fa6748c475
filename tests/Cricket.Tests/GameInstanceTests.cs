using System;
using System.IO;
using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using Utility.Input;
using Xunit;

namespace Cricket.Tests
{
    public class GameInstanceTests
    {
        public GameInstanceTests()
        {
            TestGame.Start();
        }

        [Fact]
        public void StateStackKeepsOrderThroughAddSwitchAndRemove()
        {
            var game = new GameInstance(false);
            var first = new GameState();
            var second = new GameState();
            var third = new GameState();

            game.AddState(first, true);
            game.AddState(second, true);
            Assert.Same(game, second.Parent);
            Assert.True(first.shouldAnimate);

            // A switch passes AddState's checks: with no innings left to play, the match is over.
            second.SwitchState(true, third);
            GameState end = game.PeekIntoState;
            Assert.IsType<GameStateEndOfMatch>(end);
            Assert.Equal(new[] { end, first }, game.State.ToArray());
            Assert.Same(second, game.PrevState);

            game.RemoveState();
            Assert.Same(first, game.PeekIntoState);
            Assert.Same(end, game.PrevState);
        }

        /// <summary>A match saved and loaded on a phone whose language writes 1,5 for 1.5.</summary>
        [Fact]
        public void StumpsSavedWhereTheDecimalSeparatorIsACommaComeBackInPlace()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var stumps = new Stumps { Position = new Cricket.Utility.Maths.Vector3D(1.5f, 2.25f, 0f) };
                var dat = new System.Text.StringBuilder();
                stumps.Serialize(dat);
                var loaded = new Stumps { Position = new Cricket.Utility.Maths.Vector3D() };   // a match's stumps stand somewhere
                loaded.Deserialize(new StringReader(dat.ToString()));
                Assert.Equal((1.5f, 2.25f, 0f), (loaded.Position.X, loaded.Position.Y, loaded.Position.Z));
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }

        /// <summary>A tournament or series loaded with no innings played has inning number -1; no
        /// powerplay is on then.</summary>
        [Fact]
        public void NoPowerplayBeforeTheFirstInnings()
        {
            var game = new GameInstance(false);
            game.Mode = GameInstance.GameMode.OneDay;
            game.InningNumber = -1;
            Assert.Equal(-1, game.IsPowerplay);
        }

        /// <summary>The end-of-match screen clears each innings' over in progress; leaving the app there
        /// autosaves the match, innings included.</summary>
        [Fact]
        public void AFinishedMatchsInningsIsSaved()
        {
            TestGame.LoadRosters();   // its batsmen are looked up in the players, whatever an earlier test left loaded
            var inn = new InningStatistics(new GameInstance(false));
            inn.Start();
            inn.CurrentOver = null;
            using var dat = new System.IO.StreamWriter(new System.IO.MemoryStream());
            inn.Save(dat);
        }

        /// <summary>
        /// A T20 innings in quick sim, ball by ball through AddBall as the delivery state does.
        /// </summary>
        [Fact]
        public void InningCountsRunsWicketsAndOvers()
        {
            PlayerDescriptionManager.Instance.Load(TestGame.Shipped("data/players.bdb"));
            TeamManager.Instance.Load(TestGame.Shipped("data/teams.bdb"), null, true);
            FieldSettingManager.Instance.Load(TestGame.Shipped("data/fields.bdb"));
            PitchDescriptionManager.Instance.Load(TestGame.Shipped("data/pitches.bdb"));

            var game = new GameInstance(false);
            game.isManager = true;
            game.QuickSim = true;
            game.QuickSimInn = 2;
            foreach (string key in TeamManager.Instance.TeamList.Keys)
            {
                if (TeamManager.Instance.TeamList[key].Type != Team.TeamType.International) continue;
                if (game.BattingTeam == null || game.BattingTeam.Length == 0 || game.BattingTeam == game.BowlingTeam) game.BattingTeam = key;
                else if (game.BowlingTeam == null || game.BowlingTeam.Length == 0 || game.BowlingTeam == game.BattingTeam) game.BowlingTeam = key;
            }
            game.Mode = GameInstance.GameMode.T20;
            game.PitchDescription = PitchDescriptionManager.Instance.PitchList[PitchDescriptionManager.Instance.GetAllVenues()[0]];
            game.InningNumber = 0;
            // What NewInning sets up, without the models and textures that need the GL view.
            InningStatistics inn = game.InningStatistics[0] = new InningStatistics(game);
            game.Batsman = new Player[] { new Player(), new Player() };
            game.Bowler = new Player();
            inn.Start();

            Team batting = TeamManager.Instance.TeamList[game.BattingTeam];
            Team bowling = TeamManager.Instance.TeamList[game.BowlingTeam];
            game.Batsman[0].Name = inn.Batter1 = batting.Players[0];
            game.Batsman[1].Name = inn.Batter2 = batting.Players[1];
            game.Bowler.Name = inn.Bowler1 = bowling.Players[10];

            // 4, wide, dot, 1 (strike changes), wicket, dot, 2: six legal balls, 8 runs, 1 wicket.
            Ball(game, inn, BallStatistics.BallResult.Default, 4);
            Ball(game, inn, BallStatistics.BallResult.Wide, 0);
            Ball(game, inn, BallStatistics.BallResult.Dot, 0);
            Ball(game, inn, BallStatistics.BallResult.Default, 1);
            Assert.Equal(1, inn.Facing);
            string striker = inn.Batter2;
            Ball(game, inn, BallStatistics.BallResult.Wicket, 0, "bowled");
            Assert.Equal(1, inn.Wickets);
            Assert.Equal("bowled", inn.Batsman[striker].HowOut);
            inn.Batter2 = batting.Players[2];
            Ball(game, inn, BallStatistics.BallResult.Dot, 0);
            Assert.Equal(0, inn.Over.Count);

            Ball(game, inn, BallStatistics.BallResult.Default, 2);
            Assert.Equal(8, inn.Runs);
            Assert.Equal(1, inn.Over.Count);
            Assert.Equal(8, inn.CountRuns(1));
            Assert.Equal(1, inn.CountWickets(1));
            Assert.Equal("1", inn.Summary());
            Assert.Equal(5, inn.Batsman[batting.Players[0]].Runs);
        }

        /// <summary>A T20 chase of 5 won in the over's third ball (4, bowled, 2): the innings' end closes
        /// that part-over into the bowler's figures too, so the bowling card adds up to the innings (it
        /// lost the part-over's balls, runs and wicket).</summary>
        [Fact]
        public void AChaseWonMidOverKeepsItsPartOverOnTheBowlingCard()
        {
            TestGame.LoadRosters();
            FieldSettingManager.Instance.Load(TestGame.Shipped("data/fields.bdb"));
            PitchDescriptionManager.Instance.Load(TestGame.Shipped("data/pitches.bdb"));
            var game = new GameInstance(false) { isManager = true, QuickSim = true, Mode = GameInstance.GameMode.T20, BattingTeam = "India", BowlingTeam = "Australia" };
            game.PitchDescription = PitchDescriptionManager.Instance.PitchList[PitchDescriptionManager.Instance.GetAllVenues()[0]];
            game.InningStatistics[0] = new InningStatistics(game) { Runs = 5 };
            game.InningNumber = 1;
            InningStatistics inn = game.InningStatistics[1] = new InningStatistics(game);
            game.Batsman = new Player[] { new Player(), new Player() };
            game.Bowler = new Player();
            inn.Start();
            game.Batsman[0].Name = inn.Batter1 = TeamManager.Instance.TeamList["India"].Players[0];
            game.Batsman[1].Name = inn.Batter2 = TeamManager.Instance.TeamList["India"].Players[1];
            game.Bowler.Name = inn.Bowler1 = TeamManager.Instance.TeamList["Australia"].Players[10];

            Ball(game, inn, BallStatistics.BallResult.Default, 4);
            Ball(game, inn, BallStatistics.BallResult.Wicket, 0, "bowled");
            inn.Batter1 = TeamManager.Instance.TeamList["India"].Players[2];
            Ball(game, inn, BallStatistics.BallResult.Default, 2);
            game.AddState(new GameState());

            Assert.IsType<GameStateEndOfMatch>(game.PeekIntoState);
            Assert.Equal(3, inn.CountValidBalls);
            Assert.Equal(inn.CountValidBalls, inn.Bowler.Values.Sum(b => b.Balls));
            Assert.Equal(inn.Runs, inn.Bowler.Values.Sum(b => b.Runs) + inn.Extras);
            Assert.Equal(inn.Wickets, inn.Bowler.Values.Sum(b => b.Wickets));
        }

        /// <summary>A Test's first innings declared after three balls of an over (4, bowled, 2): the
        /// declaration closes that part-over into the bowler's figures too, so the bowling card adds
        /// up to the innings (his line lost the part-over's balls, runs and wicket).</summary>
        [Fact]
        public void ADeclarationMidOverKeepsItsPartOverOnTheBowlingCard()
        {
            TestGame.LoadRosters();
            FieldSettingManager.Instance.Load(TestGame.Shipped("data/fields.bdb"));
            PitchDescriptionManager.Instance.Load(TestGame.Shipped("data/pitches.bdb"));
            var game = new GameInstance(false) { isManager = true, QuickSim = true, Mode = GameInstance.GameMode.Test, BattingTeam = "India", BowlingTeam = "Australia" };
            game.PitchDescription = PitchDescriptionManager.Instance.PitchList[PitchDescriptionManager.Instance.GetAllVenues()[0]];
            InningStatistics inn = game.InningStatistics[0] = new InningStatistics(game);
            game.Batsman = new Player[] { new Player(), new Player() };
            game.Bowler = new Player();
            inn.Start();
            game.Batsman[0].Name = inn.Batter1 = TeamManager.Instance.TeamList["India"].Players[0];
            game.Batsman[1].Name = inn.Batter2 = TeamManager.Instance.TeamList["India"].Players[1];
            game.Bowler.Name = inn.Bowler1 = TeamManager.Instance.TeamList["Australia"].Players[10];

            Ball(game, inn, BallStatistics.BallResult.Default, 4);
            Ball(game, inn, BallStatistics.BallResult.Wicket, 0, "bowled");
            inn.Batter1 = TeamManager.Instance.TeamList["India"].Players[2];
            Ball(game, inn, BallStatistics.BallResult.Default, 2);
            // The next innings' fielders take their poses from the fielder's model (the GL view's
            // start loads it); it and its texture are let go again, as a finished run lets them go.
            var model = global::Resources.Models.ModelCache.LoadModel("models/fielder/fielder.cc3d", "fielder", new[] { 0.175f, 0.175f, 0.175f }, true, true);
            game.Declare();
            global::Resources.Models.ModelCache.UnloadModel("fielder");
            global::Resources.Textures.TextureManager.Instance.RemoveTexture(model.textureName);

            Assert.Equal(1, game.InningNumber);
            Assert.Equal(3, inn.CountValidBalls);
            Assert.Equal(inn.CountValidBalls, inn.Bowler.Values.Sum(b => b.Balls));
            Assert.Equal(inn.Runs, inn.Bowler.Values.Sum(b => b.Runs) + inn.Extras);
            Assert.Equal(inn.Wickets, inn.Bowler.Values.Sum(b => b.Wickets));
        }

        /// <summary>Two balls into a chase of 20 overs: the HUD's "TO WIN n (m balls)" counts them
        /// (it read 120 balls until the over ended), and the over being bowled, which the scorecards
        /// put in the innings' overs while they draw, counts once in their OVERS line (it read 0.4).</summary>
        [Fact]
        public void TheOverBeingBowledCountsOnceInBallsLeftAndOvers()
        {
            var game = new GameInstance(false);
            game.MaximumOvers = 20;
            game.InningNumber = 1;
            InningStatistics inn = game.InningStatistics[1] = new InningStatistics(game);
            inn.CurrentOver.Ball.Add(new BallStatistics { Result = BallStatistics.BallResult.Dot });
            inn.CurrentOver.Ball.Add(new BallStatistics { Result = BallStatistics.BallResult.Default, Runs = 4 });
            Assert.Equal(118, game.BallsLeft);
            inn.Over.Add(inn.CurrentOver);
            Assert.Equal("0.2", inn.Summary(-1));
            Assert.Equal(118, game.BallsLeft);
        }

        /// <summary>A Test on day 2: a side all out in the third innings while still ahead, a
        /// follow-on side chasing in the fourth, and a fourth innings level with wickets in hand
        /// are all still going (they read "", drawn and tied).</summary>
        [Fact]
        public void TestStatusKeepsAnUnfinishedMatchOngoing()
        {
            var game = new GameInstance(false) { Mode = GameInstance.GameMode.Test, Day = 2, Over = 10 };
            void Inn(int i, string bat, string bowl, int runs, int wickets)
            {
                InningStatistics inn = game.InningStatistics[i] = new InningStatistics(game);
                inn.Team1 = bat;
                inn.Team2 = bowl;
                inn.Runs = runs;
                inn.Wickets = wickets;
                inn.CurrentOver.Ball.Add(new BallStatistics { Result = BallStatistics.BallResult.Dot });
            }
            Inn(0, "India", "Australia", 300, 10);
            Inn(1, "Australia", "India", 150, 10);
            Inn(2, "India", "Australia", 100, 10);
            Assert.Equal("Match ongoing", game.GetTestStatus());

            Inn(0, "India", "Australia", 100, 10);
            Inn(1, "Australia", "India", 150, 10);
            Inn(2, "Australia", "India", 200, 10);
            Inn(3, "India", "Australia", 50, 2);
            Assert.Equal("Match ongoing", game.GetTestStatus());

            Inn(0, "India", "Australia", 200, 10);
            Inn(1, "Australia", "India", 250, 10);
            Inn(2, "India", "Australia", 150, 10);
            Inn(3, "Australia", "India", 100, 4);
            Assert.Equal("Match ongoing", game.GetTestStatus());
        }

        /// <summary>The CSV line built for a commentary line is handed back, from the innings' place
        /// through the commentary to the day and the match time.</summary>
        [Fact]
        public void ACommentaryCsvLineIsHandedBack()
        {
            var game = new GameInstance(false) { InningNumber = 0 };
            InningStatistics inn = game.InningStatistics[0] = new InningStatistics(game);
            inn.Batter1 = "A";
            inn.Batter2 = "B";
            inn.Bowler1 = "C";
            string line = game.GenerateCSVCommentary("Left alone", null);
            Assert.StartsWith("ID,MATCH,0,0,0,0,A,B,C,\"Left alone\",0,0,0,0,0,0,", line);
            Assert.Matches(@",\d+,\d\d:\d\d:\d\d$", line);
        }

        private static void Ball(GameInstance game, InningStatistics inn, BallStatistics.BallResult result, int runs, string aux = "")
        {
            var ball = new BallStatistics();
            ball.Result = result;
            ball.Runs = runs;
            ball.Aux = aux;
            ball.Shot = "";
            ball.ID = inn.Facing == 0 ? inn.Batter1 : inn.Batter2;
            ball.Batsman = ball.ID;
            inn.AddBall(ball, -1, 0f, game, new GameStateDeliver(0));
        }
    }
}
