using System.Linq;
using System.Threading.Tasks;
using Cricket.Main;
using Cricket.Main.GameObject;
using Xunit;
using MT = Cricket.Resources.Maths;

namespace Cricket.Tests
{
    /// <summary>The fast simulation of a whole match, as a tournament's SIMULATE runs it.</summary>
    public class SimulationTests
    {
        public SimulationTests()
        {
            TestGame.Start();
            TestGame.LoadRosters();
            PitchDescriptionManager.Instance.Load(TestGame.Shipped("data/pitches.bdb"));
            if (CricketHeroesAndroid.MainActivity.Instance == null)
                CricketHeroesAndroid.MainActivity.Instance = new CricketHeroesAndroid.MainActivity();
        }

        [Fact]
        public async Task LopsidedMatchIsSimulatedToAResultWhoseScorecardsAddUp()
        {
            MT.MersenneTwister keep = MT.Random.Rand;
            try
            {
                // The strongest national side against the weakest domestic one; with these draws
                // the limited-overs model once never finished (runs nobody could take, a chase
                // with fewer than no wickets, balls that could never be shared out). A Slog match
                // simulated to its end was left with no end-of-match screen.
                foreach (GameInstance.GameMode mode in new[] { GameInstance.GameMode.Slog, GameInstance.GameMode.T20, GameInstance.GameMode.OneDay, GameInstance.GameMode.Test })
                    foreach (int seed in new[] { 2, 7 })
                    {
                        MT.Random.Rand = new MT.MersenneTwister(seed);
                        var g = new GameInstance(false) { IsTournament = true };
                        g.Mode = mode;
                        g.BattingTeam = "Australia";
                        g.BowlingTeam = "Northern Harbour Hawks";
                        g.PitchDescription = PitchDescriptionManager.Instance.List.Values.ElementAt(MT.Random.Rand.Next() % PitchDescriptionManager.Instance.List.Count);
                        Pitch.Instance(g).Description = g.PitchDescription;
                        CricketHeroesAndroid.MainActivity.skippedAds = 0;
                        Task sim = Task.Run(() => g.SuperFastSim(-1));
                        Assert.Same(sim, await Task.WhenAny(sim, Task.Delay(10000)));
                        await sim;

                        Assert.IsType<GameStateEndOfMatch>(g.PeekIntoState);
                        string result = GameStateEndOfMatch.GetWinner(g);
                        Assert.Matches(mode == GameInstance.GameMode.Test ? "wins by|drawn|tied" : "wins by", result);
                        foreach (InningStatistics inn in g.InningStatistics.Where(i => i != null && i.Batsman.Count > 0))
                        {
                            Assert.InRange(inn.Wickets, 0, 10);
                            Assert.Equal(inn.Runs, inn.Batsman.Values.Sum(b => b.Runs) + inn.Extras);
                            // A bowler's runs hold his wides.
                            Assert.Equal(inn.Runs, inn.Bowler.Values.Sum(b => b.Runs) + inn.Extras - inn.Wides);
                            Assert.Equal(inn.Wickets, inn.Batsman.Values.Count(b => !string.IsNullOrEmpty(b.HowOut)));
                            Assert.Equal(inn.Wickets, inn.Bowler.Values.Sum(b => b.Wickets));
                            // One fall of wicket a wicket: an all-out innings has ten, not eleven.
                            Assert.InRange(inn.FallOfWicket.Count, 0, inn.Wickets);
                            Assert.Equal(inn.Batsman.Values.Sum(b => b.Balls), inn.Bowler.Values.Sum(b => b.Balls));
                            // A limited-overs innings ends at ten wickets, at the last over or when the chase is won.
                            if (mode != GameInstance.GameMode.Test)
                                Assert.True(inn.Bowler.Values.Sum(b => b.Balls) <= g.MaximumOvers * 6 && (inn.Wickets == 10 || inn.Bowler.Values.Sum(b => b.Balls) == g.MaximumOvers * 6 ||
                                    inn == g.InningStatistics[1] && inn.Runs > g.InningStatistics[0].Runs));
                        }
                    }
            }
            finally
            {
                MT.Random.Rand = keep;
            }
        }

        /// <summary>A wide that runs to the boundary is charged to the bowler as a plain wide is: its
        /// five runs go to his runs as well as his wides (his runs left it out).</summary>
        [Fact]
        public void AWideToTheBoundaryIsChargedToTheBowlersRuns()
        {
            var over = new OverStatistics();
            over.Ball.Add(new BallStatistics { Result = BallStatistics.BallResult.Wide });
            over.Ball.Add(new BallStatistics { Result = BallStatistics.BallResult.FourWides });
            over.Ball.Add(new BallStatistics { Result = BallStatistics.BallResult.Default, Runs = 4 });
            var bowler = new BowlerStatistics();
            bowler.Over.Add(over);
            bowler.Recalculate();

            Assert.Equal(6, bowler.Wides);
            Assert.Equal(over.Runs, bowler.Runs);
        }
    }
}
