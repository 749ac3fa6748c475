using System;
using System.Collections.Generic;
using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using CricketHeroesAndroid;
using CricketHeroesAndroid.Main.States.UI.Menus;
using GameSparks.Core;
using Xunit;

namespace Cricket.Tests
{
    public class CareerJobTests
    {
        // Runs the commands until the condition holds; a tap on empty space first puts away a hint.
        static void Until(GameRun run, Func<bool> condition, string what, params string[] commands)
        {
            Assert.True(run.Until(() => { run.Do("tap 480 525", "wait 250"); run.Do(commands); return condition(); }), what + ", on " + run.Top?.GetType().Name);
        }

        // Taps, each given a few frames to be read.
        static void Taps(GameRun run, params string[] points)
        {
            foreach (string xy in points)
                run.Do("tap " + xy, "wait 300");
        }

        [Fact]
        public void CareerIsMadeThroughItsScreensOnceConnected()
        {
            using var run = new GameRun();
            Assert.True(run.Until(() => run.Top is GameStateTitle), "title, not " + run.Top);
            Assert.True(run.Until(() => { run.Do("tap 900 500", "wait 400"); return run.Top is GameStateMainMenu; }));
            var menu = (GameStateMainMenu)run.Top;
            Assert.True(run.Until(() => { run.Do("wait 500", menu.showPullout ? "tap 200 89" : "tap 78 24", "wait 800"); return MainActivity.Instance.IsConnected; }), "CONNECT signs in");

            Until(run, () => run.Top is GameStateMatchMenu, "MATCH", "tap 480 140", "wait 400");
            Until(run, () => run.Top is GameStateModeMenu, "NEW GAME", "tap 480 270", "wait 400");
            Until(run, () => run.Top is GameStateCareerMenu, "CAREER", "tap 480 375", "wait 400");
            var career = (GameStateCareerMenu)run.Top;
            run.Do("wait 500", "tap 480 90", "wait 300", "text Ravi");
            Taps(run, "870 160", "870 230", "870 230");   // India; bowling all-rounder
            Assert.True(run.Until(() => career.type == 2, 30000));
            run.Do("tap 880 24", "wait 1500");
            Assert.True(run.Until(() => career.screen == 1 && !GameState.AnimatingOut, 30000));
            Taps(run, "870 90", "870 230", "870 405", "870 405");   // left-handed; measured; finisher
            run.Do("tap 880 24", "wait 1500");
            Assert.True(run.Until(() => career.screen == 2 && !GameState.AnimatingOut, 30000));
            Taps(run, "870 230", "870 300", "870 300", "870 475", "870 475", "870 475");   // seam; fast-medium; maverick
            run.Do("tap 880 24");
            Assert.True(run.Until(() => run.Top is GameStateCharacterCreate), "the career is made, then the face");
            Until(run, () => run.Top is GameStateKitCreate, "face done", "tap 880 24", "wait 600");
            Until(run, () => run.Top is GameStateTournamentView, "kit done", "tap 880 24", "wait 600");

            GameInstance game = MainActivity.game.instance;
            PlayerDescription p = PlayerDescriptionManager.Instance.List["Ravi"];
            Assert.True(p.IsCareerPlayer);
            Assert.Equal("Ravi", game.FindCareerPlayer());
            Assert.Equal("India", p.Nationality);
            Assert.Equal(PlayerDescription.HandType.Left, p.BattingHand);
            Assert.Equal(PlayerDescription.BowlerType.FastMedium, p.Type);
            Assert.Equal(new[] { "finisher", "maverick_bowler" }, p.Attributes);
            // He plays for a side of India's league, which is the series the hub shows.
            string team = game.FindPlayerTeam();
            Assert.Equal(Team.TeamType.Domestic, TeamManager.Instance.TeamList[team].Type);
            Assert.Equal("India", TeamManager.Instance.FindCareerCountry(team));
            Assert.Contains(team, game.TeamList["A"].Keys);
            Assert.Contains("COACH", p.Relationship.Keys);
            Assert.True(game.IsCareer && game.careerStage == 1);

            // His first match, simulated from the hub (NEXT, then SIMULATE, paid with a hero buck
            // the test gives the account once SIMULATE is refused on the account's none).
            long Bucks() => System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(Android.App.Application.Context.FilesDir, "backend.json"))).RootElement.GetProperty("Currencies").GetProperty("hero_bucks").GetInt64();
            List<int> wear = p.Durability.ToList();
            bool simulated = false, granted = false;
            Assert.True(run.Until(() =>
            {
                if (Game.Modal.Any(m => m.Method.Name.Contains("OfferSponsorship")))
                    run.Do("wait 500", "tap 275 299");   // YES to a sponsor
                else if (run.Top is GameStateTournamentNextMenu next)
                {
                    if (!granted)
                    {
                        // The spend fails: nothing is simulated, and the menu takes taps again.
                        run.Do("wait 700", "tap 480 315", "wait 700", "tap 480 315", "wait 700");
                        Assert.True(run.Until(() => !next.Busy && next._option.All(o => !o.Disabled)), "SIMULATE refused, the menu back");
                        Assert.Same(next, run.Top);
                        GSLocalBackend.GrantCurrency("hero_bucks", 2);
                        granted = true;
                    }
                    run.Do("wait 700", "tap 480 315", "wait 500");
                    simulated = true;
                }
                else if (run.Top is GameStateTournamentView && Game.Modal.Count == 0 && !game.SimulateUntilGame)
                    run.Do("wait 700", "tap 880 24", "wait 500");
                run.Do("wait 300");
                return simulated && run.Top is GameStateEndOfMatch && Game.Modal.Count == 0;
            }, 180000), "the match is simulated to its end, on " + run.Top?.GetType().Name);

            // Each ball he faced wore every item by one and a half, truncated in each innings (a tie's
            // super over is one more; seen once the end screen is done).
            int worn = game.InningStatistics.Where(i => i != null && i.Batsman.ContainsKey("Ravi")).Sum(i => (int)(i.Batsman["Ravi"].Balls * 1.5f));
            Assert.True(run.Until(() =>
            {
                // A sponsor's offer can also come up on the way back: YES.
                bool offer = Game.Modal.Any(m => m.Method.Name.Contains("OfferSponsorship"));
                run.Do(offer ? "tap 275 299" : run.Top is GameStateEndOfMatch ? "tap 880 24" : "wait 300", "wait 500");
                return run.Top is GameStateTournamentView && Game.Modal.Count == 0;
            }), "back at the hub");
            var hub = (GameStateTournamentView)run.Top;
            Assert.Equal(1, Bucks());
            Assert.Equal(wear.Select(d => d - worn), p.Durability);
            // Past his next level's mark he moves up a level, and the hub shows the new mark.
            Assert.True(run.Until(() => hub._option.Any(o => o.Text == "Experience||" + (int)p.Experience + " / " + (int)p.NextExperience)), "the hub shows " + p.Experience);
            Assert.Contains(hub._option, o => o.Text == "Money||Rs" + Cricket.Resources.Strings.Strings.FormatMoney(p.Money * 83));
        }
    }


    public class CareerPlayTests
    {
        /// <summary>A lower-order batsman's career from the program's start: on the hub NEXT simulates the other
        /// sides' fixtures before his (YES to a sponsor), then NEXT, PLAY starts his own match with him
        /// in his side's XI. It goes on as the career allows: the next delivery called for while he is on
        /// strike, and a swing at it, the rest simulated from the in-match menu (each live ball takes real time), to the end-of-match screen, whose NEXT
        /// brings the hub back with his side's result in the standings; the
        /// hub's pause menu then offers nothing that needs an innings.</summary>
        [Fact]
        public void HisOwnMatchIsPlayedFromPlayToTheHub()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            run.RainOff();
            var menu = (GameStateMainMenu)run.Top;
            Assert.True(run.Until(() => { run.Do("wait 500", menu.showPullout ? "tap 200 89" : "tap 78 24", "wait 800"); return MainActivity.Instance.IsConnected; }), "CONNECT signs in");
            Assert.True(run.TapOption<GameStateMainMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateMatchMenu>("NEW GAME"));
            Assert.True(run.TapOption<GameStateModeMenu>("CAREER"));
            var career = (GameStateCareerMenu)run.Top;
            run.Do("wait 500", "tap 480 90", "wait 300", "text Arjun", "tap 870 160", "wait 300", "tap 880 24", "wait 1500");   // India
            Assert.True(run.Until(() => career.screen == 1 && !GameState.AnimatingOut, 30000));
            Assert.True(run.Until(() => { run.Do("tap 870 160", "wait 500"); return career.order == 3; }, 30000), "ORDER: LOWER");
            run.Do("tap 880 24");
            Assert.True(run.Until(() => run.Top is GameStateCharacterCreate), "the career is made, then the face");
            Assert.True(run.TapWhile<GameStateCharacterCreate>(880, 24));
            Assert.True(run.TapWhile<GameStateKitCreate>(880, 24));
            Assert.True(run.Until(() => run.Top is GameStateTournamentView));

            GameInstance game = MainActivity.game.instance;
            PlayerDescription p = PlayerDescriptionManager.Instance.List["Arjun"];
            string team = game.FindPlayerTeam();
            TournamentTeam side = game.TeamList.Values.First(pool => pool.ContainsKey(team))[team];
            bool selected = false, ended = false;
            GameStateDeliver swung = null;
            Assert.True(run.Until(() =>
            {
                GameState top = run.Top;
                if (side.Played > 0 && top is GameStateTournamentView && Game.Modal.Count == 0 && !GameState.AnimatingOut)
                    return true;
                if (Game.Modal.Any(m => m.Method.Name.Contains("OfferSponsorship"))) run.Do("wait 500", "tap 275 299");
                else if (Game.Tutorial.Count > 0 || Game.Modal.Any(m => m.Method.Name.Contains("Show") || m.Method.Name.Contains("ModalMessage"))) run.Do("tap 900 500");
                else if (top is GameStateTournamentView && Game.Modal.Count == 0 && !game.SimulateUntilGame && !GameState.AnimatingOut) run.Do("wait 700", "tap 880 24");
                else if (top is GameStateTournamentNextMenu) run.Do("wait 700", "tap 480 244");   // PLAY
                else if (top is GameStateShowWeather || top is GameStateToss || top is GameStateVersus) run.Do("tap 900 500");
                else if (top is GameStateRunUp) { selected |= game.WasSelected; run.Do(game.ShouldBat || game.ShouldBowl ? "tap 700 300" : "back", "wait 1000"); }
                else if (top is GameStateDeliver d && d != swung && game.ShouldBat && d.atRelease != null && Ball.Instance(game).State == Ball.BallState.Bowled)
                {
                    // He swings at each ball he faces (the shot stick's top row) as it reaches him.
                    swung = d;
                    run.Until(() => Ball.Instance(game).Position.Y < 5 || Ball.Instance(game).State != Ball.BallState.Bowled, 5000);
                    run.Do("tap 200 360");
                }
                else if (top is GameStateReplay r && r.prevNames.Count > 0 || top is GameStateMatchState) run.Do("tap 77 24");
                else if (top is GameStateGameMenu) run.TapOption<GameStateGameMenu>("MATCH");
                else if (top is GameStateGameMatchMenu m) { if (m._option.Any(o => o.Text == "SIMULATION")) run.TapOption<GameStateGameMatchMenu>("SIMULATION"); else run.Do("back"); }
                else if (top is GameStateSimulationMenu) run.TapOption<GameStateSimulationMenu>("INNING");
                else if (top is GameStateEndOfMatch) { ended = true; run.Do("tap 880 24"); }
                run.Do("wait 500");
                return false;
            }, 2700000), "his match is played back to the hub, on " + run.Top?.GetType().Name);
            Assert.True(selected, "he plays in his own match");
            Assert.Equal(1, side.Played);
            Assert.True(ended, "the end-of-match screen");

            // The hub's pause menu: no MATCH or STATISTICS without an innings.
            // A tutorial or modal that comes up at the hub is closed first, and Back waits for the
            // other fixtures' simulation to end, as the loop above does before tapping. Back is pressed
            // between frames: pressed mid-frame, after the frame's check for the pause menu, the hub's
            // own escape to the main menu would take it.
            Assert.True(run.Until(() =>
            {
                if (Game.Modal.Any(m => m.Method.Name.Contains("OfferSponsorship"))) run.Do("wait 500", "tap 275 299");
                else if (Game.Tutorial.Count > 0 || Game.Modal.Count > 0) run.Do("tap 900 500");
                else if (!game.SimulateUntilGame && !GameState.AnimatingOut) OpenTK.Platform.Android.AndroidGameView.Post(() => run.Do("back"));
                run.Do("wait 700");
                return run.Top is GameStateGameMenu;
            }, 300000), "the hub's pause menu, on " + run.Top?.GetType().Name + " modal " + string.Join(",", Game.Modal.Select(m => m.Method.Name)) + " tutorial " + Game.Tutorial.Count + " loaders " + Game.Loader.Count + " simulating " + game.SimulateUntilGame + " animating " + GameState.AnimatingOut);
            Assert.True(run.Until(() => run.Top._option != null));
            Assert.Equal(new[] { "OPTIONS", "FILE", "QUIT" }, run.Top._option.Select(o => o.Text));
        }
    }


    public class CareerRulesTests
    {
        // The first of Australia's squad made the career player, as career creation leaves him.
        private static PlayerDescription CareerPlayer()
        {
            TestGame.Start();
            TestGame.LoadRosters();
            EquipmentDescriptionManager.Instance.Load(TestGame.Shipped("equipment.bdb"));
            SponsorshipDescriptionManager.Instance.Load(TestGame.Shipped("data/sponsors.bdb"));
            RegionalDescriptionManager.Instance.Load(TestGame.Shipped("data/regional.bdb"));
            PlayerDescription p = PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList["Australia"].Players[0]];
            p.IsCareerPlayer = p.IsPlayer = true;
            PlayerDescriptionManager.Instance.FixCareerPlayer();
            return p;
        }

        [Fact]
        public void TheToursProgrammeHoldsOnlyDatedFixtures()
        {
            PlayerDescription p = CareerPlayer();
            var g = new GameInstance(false) { isCareer = true, calendarYear = 2026, calendarMonth = 4, calendarDay = 1 };
            g.GenerateNextFTP();
            // The tours the visitors cannot fit in are dropped; what is left is dated, and his
            // country's tours are found on their dates and not after the last.
            Assert.All(g.careerFTPYear, y => Assert.True(y >= 2026));
            int last = g.careerFTPTeams.FindLastIndex(t => t.Split(',').Contains(p.Nationality));
            g.calendarYear = g.careerFTPYear[last]; g.calendarMonth = g.careerFTPMonth[last]; g.calendarDay = g.careerFTPDay[last];
            Assert.True(g.HasFTPGame());
            g.calendarYear++;
            Assert.False(g.HasFTPGame());
        }

        [Fact]
        public void AtTheSeasonsEndTheOfferedPlayersMove()
        {
            PlayerDescription p = CareerPlayer();
            TeamManager.Instance.TeamList["Australia"].Players.Remove(p.Name);
            NameManager.Instance.Load(TestGame.Shipped("data/names.bdb"));
            SurnameManager.Instance.Load(TestGame.Shipped("data/surnames.bdb"));
            TeamManager.Instance.GenerateCareer(null, null, "India", 0, 0.6f, 0.05f, p, p.Name, 18, 12, null, null);
            var g = new GameInstance(false) { isCareer = true, careerStage = 1, calendarYear = 2026, calendarMonth = 6, calendarDay = 2 };
            // The sides above want the popular players past their mark (not him): they move, and
            // the career goes on to its next series.
            foreach (PlayerDescription o in PlayerDescriptionManager.Instance.List.Values)
                o.Popularity = o == p ? 0 : 1;
            bool next = false;
            Assert.Equal(0, g.OfferVerticalTransfer(() => next = true));
            Assert.True(next);
            // Past the mark and popular himself, he is the one asked, with the offer screen.
            p.OriginalTiming = p.OriginalSkill = 100;
            p.Popularity = 1;
            Assert.Equal(1, g.OfferVerticalTransfer(() => { }));
            Assert.Single(Game.Modal);
            Game.Modal.Clear();
            TeamManager.ToMove.Clear();
        }

        [Fact]
        public void HisLeagueSidesFieldHimShareTheirOversAndAreToldApart()
        {
            // India's sides are made for the career; Australia's are shipped, each naming five bowlers.
            foreach (string country in new[] { "India", "Australia" })
            {
                PlayerDescription p = CareerPlayer();
                TeamManager.Instance.TeamList["Australia"].Players.Remove(p.Name);
                NameManager.Instance.Load(TestGame.Shipped("data/names.bdb"));
                SurnameManager.Instance.Load(TestGame.Shipped("data/surnames.bdb"));
                TeamManager.Instance.GenerateCareer(null, null, country, 0, 0.6f, 0.05f, p, p.Name, 18, 12, null, null);
                List<Team> league = TeamManager.Instance.TeamList.Values.Where(t => t.Type == Team.TeamType.Domestic).ToList();
                // He is in his side's first XI; every XI keeps its keeper and has five who may bowl
                // (twenty overs, four each at most); a result names its sides by flag, so no two share one.
                Assert.Contains(p.Name, TeamManager.Instance.TeamList[TeamManager.Instance.FindTeam(p.Name)].StartingLineup);
                Assert.All(league, t => Assert.True(t.StartingLineup.Contains(t.Keeper) && PlayerDescriptionManager.Instance.List.ContainsKey(t.Keeper), t.Abbrev));
                Assert.All(league, t => Assert.True(t.StartingLineup.Count(n => t.Bowlers?.Count > 0 ? t.Bowlers.Contains(n) : PlayerDescriptionManager.Instance.List[n].Role != PlayerDescription.PlayerRole.Batsman) >= 5, t.Abbrev));
                Assert.Equal(league.Count, league.Select(t => t.Animation).Distinct().Count());
            }
        }

        [Fact]
        public void TrainingShopAndSponsorsFollowTheCareerRules()
        {
            PlayerDescription p = CareerPlayer();
            var g = new GameInstance(false) { isCareer = true, calendarYear = 2026, calendarMonth = 5, calendarDay = 20, careerSponsorship = new List<CareerSponsorship>() };

            // The player's own plan is kept: batting sessions beyond the first raise his batting,
            // a plan without any lowers it.
            p.TrainTime = 8;
            p.TrainBatting = 3; p.TrainBowling = 1; p.TrainWeights = 1; p.TrainCardio = 1; p.TrainStretch = 1; p.TrainFielding = 1;
            float timing = p.OriginalTiming;
            p.Train();
            Assert.True(p.OriginalTiming > timing);
            Assert.Equal(3, p.TrainBatting);
            p.TrainBatting = 0;
            timing = p.OriginalTiming;
            p.Train();
            Assert.True(p.OriginalTiming < timing);

            // The shop sells bats that cost something; a bought bat is in his hand, new, and its
            // cost leaves his savings.
            p.AddEquipment("Koukaborra Kahuna Prodigy 40 Junior", EquipmentDescription.EQUIPMENT_TYPE.bat);
            p.Money = 1000;
            if (CricketHeroesAndroid.MainActivity.Instance == null)
                CricketHeroesAndroid.MainActivity.Instance = new CricketHeroesAndroid.MainActivity();
            var shop = new GameStateShop(0) { Parent = g };
            shop.CreateMenu();
            Assert.DoesNotContain(shop._option, o => o.Text == "Koukaborra Kahuna Prodigy 40 Junior");
            var tile = shop._option.Single(o => o.Text == "Gonn & Moare Slayer 300");
            Assert.True(shop._option.Single(o => o.Text == "Groy Legend Max").Disabled);   // 1200 is beyond his 1000
            shop.selected = tile.Index - 10;
            shop.Buy();
            Assert.Equal("Gonn & Moare Slayer 300", p.Equipment[0]);
            Assert.Equal(750, p.Money);
            Assert.Equal(p.MaxDurability[0], p.Durability[0]);

            // Rated at the top of the batting and bowling sponsors' band, he is offered one deal
            // at a time, kept only if he says yes.
            p.OriginalTiming = 100;
            p.OriginalSkill = 100;
            g.OfferSponsorship();
            CareerSponsorship deal = g.careerSponsorship.Single();
            Assert.Contains(deal.Name, new[] { "Blue Ridge Bats", "Swift Seam Co" });
            Assert.Equal(new DateTime(2026, 5, 20), deal.Start);
            g.ProcessNone();
            Assert.Empty(g.careerSponsorship);
            Game.Modal.Clear();
        }

        [Fact]
        public void HisSkillPointsAreKeptByTheSave()
        {
            // The save game writes each player's record and a career load reads it back.
            PlayerDescription p = CareerPlayer();
            p.Points = 4;
            var w = new System.IO.StringWriter();
            PlayerDescriptionManager.Instance.Save(w, p.Name, null);
            var f = new Cricket.Utility.FastFileReader(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(w.ToString())));
            Assert.Equal(4, PlayerDescriptionManager.Instance.LoadSingle(f, null).Points);
        }
    }
}
