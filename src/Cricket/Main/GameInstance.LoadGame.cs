/*
 * Restores a saved match into this GameInstance from a line-based save file, reading it in eight
 * ordered stages. Each stage runs on one call of a loader registered with Game, so the progress
 * bar can update between stages. The stages share one FastFileReader and a few captured locals:
 * the parsed format version, a reused count, and two keeper names that are read in one stage and
 * applied two stages later, once the team names are known. Every stage reads lines strictly in the
 * order they were written, and version thresholds decide which optional fields are present. A
 * stage that reads one line too many or too few therefore shifts every field after it. If a stage
 * throws, the loader is removed, the file is closed, and the error callback runs, or the exception
 * is rethrown when no callback is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Utility;
using Microsoft.AppCenter.Analytics;

namespace Cricket.Main
{
    public partial class GameInstance
    {
        /// <summary>
        /// Returns at once after registering the loader; the reading happens later, stage by stage.
        /// When test is true, DidJustLoad is not set and the pitch rebuild tied to a resumed
        /// innings is skipped. When pmode is not None, cloud setup is skipped and the regenerated
        /// field keeps its fresh water. callback runs after the last stage succeeds, while error
        /// runs in place of a rethrow; at most one of them runs per load.
        /// </summary>
        public void LoadGame(string filename, bool test, PracticeMode pmode = PracticeMode.None, Action callback = null, Action error = null)
        {
            // LastLoad keeps the argument exactly as given, before the first stage adds the
            // write-folder prefix.
            LastLoad = filename;
            // Every stage delegate captures these locals, so a value set in one stage is seen by
            // the later ones. dat stays null until the first stage opens the file, which is why
            // the error path checks it before closing.
            FastFileReader dat = null;
            // ver stays -1 for saves whose first line has no VER prefix. Every "ver > N" or "ver
            // >= N" check below is then false, so such saves carry none of the optional fields.
            int ver = -1;
            int count = -1;
            // batKeeper and bowlKeeper hold the keeper names read in the third stage until the
            // fifth stage, which sets BattingTeam and BowlingTeam from the file.
            string batKeeper = "";
            string bowlKeeper = "";
            // The order of these entries must match the save layout exactly; step in the loader
            // below walks them from first to last.
            Action[] Chunks = new Action[]
            {
                (Action)delegate () 
                {
                    // The first stage reads nothing from the file. It clears cached player lookups
                    // and the simulation, challenge, tournament and network state, so these values
                    // from a match already in memory do not carry into the loaded one.
                    cachedPlayerTeam = null;
                    cachedPlayer = null;
                    cachedPlayerTeamList = new Dictionary<string, string>();
                    // Adds the write folder only when the path does not already contain it; for
                    // example "game.sv" becomes Game.WriteFolder + "game.sv". Because filename is
                    // captured, later stages such as the cloud-file lookup see the prefixed path.
                    filename = filename.IndexOf(Game.WriteFolder) == -1 ? Game.WriteFolder + filename : filename;
                    SimulateUntilGame = false;
                    SimulateUntilNextFormat = false;
                    QuickSim = false;
                    QuickSimEnd = -1;
                    ManagementSim = false;
                    if (clouds != null)
                    {
                        clouds.Stop();
                    }

                    NeedsUpdate = true;
                    if (!test)
                    {
                        DidJustLoad = true;
                    }
                    if (clouds != null)
                    {
                        clouds.Stop();
                    }
                    // Each child's clouds are stopped before Child is replaced with an empty list,
                    // since after that this instance no longer holds references to those children.
                    if (Child.Count > 0)
                    {
                        for (int i = 0; i < Child.Count; i++)
                        {
                            if (Child[i].clouds != null)
                            {
                                Child[i].clouds.Stop();
                            }
                        }
                    }
                    Child = new List<GameInstance>();
                    quickSim = false;
                    quickSimEnd = -1;
                    quickSimInn = -1;
                    IsChallenge = false;
                    SimulateUntilNextFormat = false;
                    SimulateUntilGame = false;
                    DomesticLeague = null;
                    TeamManager.Instance.ResetSquads();
                    isTournamentDone = false;

                    isNetworked = false;
                    isHosting = false;

                    // Pitch descriptions come from the application folder and do not depend on the
                    // save, so they are loaded before the save file is opened.
                    PitchDescriptionManager.Instance.Load(APPFOLDER + Game.PitchesBDB);
                    // The reader is opened as the last step of this stage. If an earlier reset
                    // throws, dat is still null and the error path has nothing to close.
                    dat = new FastFileReader(filename);

                    UICore.ShowProgress(1, 7, "Resuming game");
                    Game.shouldRender = true;
                },
                (Action)delegate () {
                    // The second stage reads the header. Its first line is either "VER" followed
                    // by a dotted version, or, in older saves, the UniqueID itself.
                    string versionLine = dat.ReadLine();

                    // This parses the version only when the line has the VER prefix, taking
                    // everything after the first three characters with dots removed. For example,
                    // "VER30.11" becomes 3011. For an older save without the prefix, the whole
                    // first line is the UniqueID (see the else branch).
                    ver = versionLine.StartsWith("VER") ? int.Parse(versionLine.Substring(3).Replace(".", "")) : -1;

                    // Inside the VER branch the lines follow this order: four wetness floats when
                    // ver > 2702, a light level when ver > 2724, then the UniqueID. For example,
                    // version 2710 reads four wet lines, no light line, then the id.
                    if (versionLine.StartsWith("VER"))
                    {
                        if (ver > 2702) //added wet/humidity
                        {
                            wet = float.Parse(dat.ReadLine());
                            aveWet = float.Parse(dat.ReadLine());
                            minWet = float.Parse(dat.ReadLine());
                            maxWet = float.Parse(dat.ReadLine());

                            if (ver > 2724) //added light
                            {
                                LightLevel = float.Parse(dat.ReadLine());
                            }
                        }

                        UniqueID = long.Parse(dat.ReadLine());
                    }
                    else
                    {
                        UniqueID = long.Parse(versionLine);
                    }

                    // The tournament name is read raw here and trimmed further down, once IsCareer
                    // is known.
                    tournamentName = dat.ReadLine();

                    if (ver >= 3000) // added start time
                    {
                        StartTime = int.Parse(dat.ReadLine());
                    }

                    // Pending player moves are stored as a team count, then for each team its id,
                    // a player count and that many player records.
                    if (ver >= 2881) //have to save teams that need to be assigned players
                    {
                        count = int.Parse(dat.ReadLine());

                        // ToMove is rebuilt whenever this section exists, and Dictionary.Add
                        // throws on a repeated key, so each team id may appear only once in the
                        // section.
                        TeamManager.ToMove = new Dictionary<string, List<string>>();

                        for (int i = 0; i < count; i++)
                        {
                            var ident = dat.ReadLine();

                            TeamManager.ToMove.Add(ident, new List<string>());

                            int count2 = int.Parse(dat.ReadLine());

                            for (int j = 0; j < count2; j++)
                            {
                                // Each pending player is parsed with no instance passed and then
                                // written straight back to text through Save, called with the
                                // player's name. ToMove therefore holds the text that Save
                                // produces, not the raw lines from the file.
                                var pd = PlayerDescriptionManager.Instance.LoadSingle(dat, null);

                                string output = "";
                                using (StringWriter textWriter = new StringWriter())
                                {
                                    PlayerDescriptionManager.Instance.Save(textWriter, pd.Name, this);
                                    output = textWriter.GetStringBuilder().ToString();
                                }

                                TeamManager.ToMove[ident].Add(output);

                                // One more line follows each player record in this section; it is
                                // read and not used, which keeps the reader aligned for the next
                                // record.
                                dat.ReadLine();
                            }
                        }
                    }

                    if (ver >= 2864)
                    {
                        // Flags in this format are stored as "1" for true. Any other text,
                        // including "0" or an empty line, reads as false.
                        isManager = dat.ReadLine().CompareTo("1") == 0;
                        managerTeam = dat.ReadLine();
                        managerName = dat.ReadLine();
                    }

                    // The ball's models are cleared before a new Ball replaces this instance's
                    // ball.
                    Ball.Instance(this).Model = null;
                    Ball.Instance(this).Model2 = null;
                    Ball.Set(this, new Ball(false, (ver < 2882))); // teams are no longe reloaded - in 2882+ saves they are loaded here, for 28XX-2882 they are kept, and all others reloaded

                    // IsCareer has to be read before the name trimming and the career block below,
                    // because both branch on it.
                    IsCareer = dat.ReadLine().CompareTo("1") == 0;
                    IsSuperOver = dat.ReadLine().CompareTo("1") == 0;

                    // Saves older than 3011 have no fast-sim line, so UsedFastSim is set to false
                    // explicitly instead of keeping the previous match's value.
                    if (ver >= 3011)
                    {
                        UsedFastSim = dat.ReadLine().CompareTo("1") == 0;
                    }
                    else
                    {
                        UsedFastSim = false;
                    }

                    // In a career match the action camera is switched off on load.
                    if (IsCareer)
                    {
                        actionCam = false;
                    }

                    // A career name is cut to the part between the first '-' and the '@', then
                    // trimmed. For example, "Player - Cup @ Venue" becomes "Cup". Other names are
                    // cut at the last " -" before any " @" ("CUSTOM - ODI - AUS @ ..." keeps "CUSTOM -
                    // ODI"). Both forms depend on those markers being present in the saved name.
                    if (IsCareer)
                    {
                        // Split('-')[1] takes the text between the first and second '-', or up to
                        // the end of the name when there is only one '-'.
                        tournamentName = tournamentName.Split('-')[1];
                        tournamentName = tournamentName.Remove(tournamentName.IndexOf("@")).Trim();
                    }
                    else
                    {
                        tournamentName = tournamentName.Remove(tournamentName.Split(" @")[0].LastIndexOf(" -"));
                    }

                    // The career block holds fixed scalar fields, then three counted lists (FTP
                    // entries, sponsorships, items), then every player and team record, then an
                    // optional backup. Each count line is followed by exactly that many records.
                    if (IsCareer)
                    {
                        careerDifficulty = int.Parse(dat.ReadLine());
                        ftpIndex = int.Parse(dat.ReadLine());
                        toNational = dat.ReadLine().CompareTo("1") == 0;
                        tournamentMode = (GameMode)int.Parse(dat.ReadLine());
                        careerGame = int.Parse(dat.ReadLine());
                        careerStage = int.Parse(dat.ReadLine());
                        careerDay = int.Parse(dat.ReadLine());
                        prevCareerDay = int.Parse(dat.ReadLine());
                        calendarDay = int.Parse(dat.ReadLine());
                        calendarMonth = int.Parse(dat.ReadLine());
                        calendarYear = int.Parse(dat.ReadLine());
                        calendarDay2 = int.Parse(dat.ReadLine());
                        calendarMonth2 = int.Parse(dat.ReadLine());
                        calendarYear2 = int.Parse(dat.ReadLine());

                        // The five careerFTP lists run in parallel: index i in each list belongs
                        // to the same entry. Each entry takes five lines, in the order team, mode,
                        // day, month, year.
                        careerFTPTeams = new List<string>();
                        careerFTPMode = new List<GameMode>();
                        careerFTPDay = new List<int>();
                        careerFTPMonth = new List<int>();
                        careerFTPYear = new List<int>();
                        int tmpftpcount = int.Parse(dat.ReadLine());
                        for (int i = 0; i < tmpftpcount; i++)
                        {
                            careerFTPTeams.Add(dat.ReadLine());
                            careerFTPMode.Add((GameMode)int.Parse(dat.ReadLine()));
                            careerFTPDay.Add(int.Parse(dat.ReadLine()));
                            careerFTPMonth.Add(int.Parse(dat.ReadLine()));
                            careerFTPYear.Add(int.Parse(dat.ReadLine()));
                        }

                        int sponsorshipCount = int.Parse(dat.ReadLine());
                        careerSponsorship = new List<CareerSponsorship>();
                        for (int i = 0; i < sponsorshipCount; i++)
                        {
                            CareerSponsorship sp = new CareerSponsorship();
                            // DateTime.Parse here, like int.Parse and float.Parse throughout,
                            // parses with the current culture.
                            sp.Start = DateTime.Parse(dat.ReadLine());
                            sp.Duration = int.Parse(dat.ReadLine());
                            sp.Amount = int.Parse(dat.ReadLine());
                            sp.Name = dat.ReadLine();
                            careerSponsorship.Add(sp);
                        }

                        int itemCount = int.Parse(dat.ReadLine());
                        careerItem = new List<CareerItem>();
                        for (int i = 0; i < itemCount; i++)
                        {
                            CareerItem it = new CareerItem();
                            it.Name = dat.ReadLine();
                            it.Cost = int.Parse(dat.ReadLine());
                            it.Paid = int.Parse(dat.ReadLine());
                            it.Interest = float.Parse(dat.ReadLine());
                            it.Purchased = DateTime.Parse(dat.ReadLine());
                            careerItem.Add(it);
                        }

                        // In a career save the player and team dictionaries are replaced with
                        // empty ones before loading. The loaded game then holds only the players
                        // and teams written in the file. Outside a career, the lists already in
                        // memory stay, and later stages look names up in them.
                        PlayerDescriptionManager.Instance.List = new Dictionary<string, PlayerDescription>();
                        TeamManager.Instance.TeamList = new Dictionary<string, Team>();

                        count = int.Parse(dat.ReadLine());

                        for (int i = 0; i < count; i++)
                        {
                            // Unlike the pending-move records above, these records are loaded with
                            // this instance passed, and the return value is not kept.
                            PlayerDescriptionManager.Instance.LoadSingle(dat, this);
                        }

                        count = int.Parse(dat.ReadLine());

                        for (int i = 0; i < count; i++)
                        {
                            TeamManager.Instance.LoadSingle(dat);
                        }

                        // Saves before 3017 carry no relationship data, so base relationships are
                        // generated here, after all players and teams are present.
                        if (ver < 3017)
                        {
                            GenerateBaseRelationships();
                        }

                        if (toNational)
                        {
                            // Only a call-up to the national side has a tournament backup section.
                            // Its reader is given ver as well.
                            backup = new TournamentBackup();
                            backup.Load(dat, ver);
                        }

                        // FixCareerPlayer runs before the lookup below. If FindCareerPlayer
                        // returns a name that is not in List, the indexer throws
                        // KeyNotFoundException, and the loader's catch turns that into the error
                        // path.
                        PlayerDescriptionManager.Instance.FixCareerPlayer();

                        PlayerDescription pd = PlayerDescriptionManager.Instance.List[FindCareerPlayer()];

                        // A stage below 1 is derived from the better of timing and skill, each
                        // divided by 100. Example: Timing 78 and Skill 72 give a max of 0.78,
                        // which is under 0.8 but at least 0.75, so the stage is 3. A max under 0.7
                        // gives stage 1.
                        if (careerStage < 1)
                        {
                            float max = Math.Max(pd.Timing / 100f, pd.Skill / 100f);
                            if (max >= 0.8f)
                            {
                                careerStage = 4;
                            }
                            else if (max >= 0.75f)
                            {
                                careerStage = 3;
                            }
                            else if (max >= 0.7f)
                            {
                                careerStage = 2;
                            }
                            else
                            {
                                careerStage = 1;
                            }
                        }

                        // Batting orders are assigned only after every player and team is loaded
                        // and the career stage is settled.
                        PlayerDescriptionManager.Instance.AssignPreferredBattingOrders();
                    }
                    UICore.ShowProgress(2, 7, "Resuming game");
                    Game.shouldRender = true;
                },
                (Action)delegate () {

                    // The third stage reads match conditions, the two umpires, the simulation and
                    // split flags, the optional progress block and the keeper names.
                    coneAngle = float.Parse(dat.ReadLine());
                    officiatingUmpires[0] = dat.ReadLine();
                    officiatingUmpires[1] = dat.ReadLine();
                    usedSim = dat.ReadLine().CompareTo("1") == 0;

                    isSplit = dat.ReadLine().CompareTo("1") == 0;
                    splitCount = int.Parse(dat.ReadLine());

                    // This flag line decides whether the day, over and rough-grid data follows.
                    // When it is not "1", none of those lines exist in the file, and these fields
                    // keep their current values.
                    bool a = dat.ReadLine().CompareTo("1") == 0;
                    if (a)
                    {
                        dayStart = int.Parse(dat.ReadLine());
                        inningNumberStart = int.Parse(dat.ReadLine());
                        overStart = int.Parse(dat.ReadLine());

                        day = int.Parse(dat.ReadLine());
                        maxDays = int.Parse(dat.ReadLine());
                        over = int.Parse(dat.ReadLine());
                        ballAge = int.Parse(dat.ReadLine());
                        inningBreak = int.Parse(dat.ReadLine());
                        lastInningBreak = int.Parse(dat.ReadLine());
                        deteriorate = float.Parse(dat.ReadLine());

                        // The rough grid is stored with i in the outer loop, four lines per cell:
                        // value, image index and two offsets. The grid therefore takes 4 × ROUGH_W
                        // × ROUGH_H lines, so changing either dimension changes the file layout.
                        for (int i = 0; i < ROUGH_W; i++)
                        {
                            for (int j = 0; j < ROUGH_H; j++)
                            {
                                rough[i, j] = float.Parse(dat.ReadLine());
                                roughImg[i, j] = int.Parse(dat.ReadLine());
                                roughOfs[i, j, 0] = int.Parse(dat.ReadLine());
                                roughOfs[i, j, 1] = int.Parse(dat.ReadLine());
                            }
                        }
                    }

                    // The keeper names are only held in the captured locals for now. The fifth
                    // stage applies them once the batting and bowling team names have been read.
                    batKeeper = dat.ReadLine();
                    bowlKeeper = dat.ReadLine();

                    UICore.ShowProgress(3, 7, "Resuming game");
                    Game.shouldRender = true;
                },
                (Action)delegate () {

                    // The fourth stage passes the reader and the parsed version to Read. Read must
                    // consume exactly its own section, because the fifth stage continues from the
                    // next line.
                    Read(dat, ver);

                    UICore.ShowProgress(4, 7, "Resuming game");
                    Game.shouldRender = true;
                },
                (Action)delegate () {

                    // The fifth stage reads each side as a flag line, then the team name, then
                    // exactly Expected player ids, which replace that team's player list. The team
                    // must already be in TeamList, or the indexer throws. When the flag is not
                    // "1", BattingTeam or BowlingTeam keeps its current value.
                    if (dat.ReadLine().CompareTo("1") == 0)
                    {
                        BattingTeam = dat.ReadLine();
                        TeamManager.Instance.TeamList[BattingTeam].Players.Clear();
                        for (int i = 0; i < Expected; i++)
                        {
                            TeamManager.Instance.TeamList[BattingTeam].Players.Add(dat.ReadLine());
                        }
                    }
                    if (dat.ReadLine().CompareTo("1") == 0)
                    {
                        BowlingTeam = dat.ReadLine();
                        TeamManager.Instance.TeamList[BowlingTeam].Players.Clear();
                        for (int i = 0; i < Expected; i++)
                        {
                            TeamManager.Instance.TeamList[BowlingTeam].Players.Add(dat.ReadLine());
                        }
                    }

                    // A keeper is set only when the team name is present in TeamList, so an
                    // unknown name skips the assignment instead of throwing.
                    if (TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
                    {
                        TeamManager.Instance.TeamList[BowlingTeam].Keeper = bowlKeeper;
                    }
                    if (TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
                    {
                        TeamManager.Instance.TeamList[BattingTeam].Keeper = batKeeper;
                    }

                    // One line encodes the competition type: "1" means tournament, "2" means
                    // series, and anything else means neither. In that last case both flags are
                    // false, and the sixth stage reads no lines.
                    string isTourney = dat.ReadLine();
                    isTournament = isTourney.CompareTo("1") == 0;
                    isSeries = isTourney.CompareTo("2") == 0;

                    // Stamina follows as Expected*2 lines of the form "id,value", covering both
                    // sides. For example, "p12,7.5" sets that player's stamina to 7.5. An id not
                    // in List is skipped, but its line is still consumed, so the reader stays
                    // aligned.
                    for (int i = 0; i < Expected * 2; i++)
                    {
                        string line = dat.ReadLine();
                        string[] tmp = line.Split(',');

                        if (PlayerDescriptionManager.Instance.List.ContainsKey(tmp[0]))
                        {
                            PlayerDescriptionManager.Instance.List[tmp[0]].Stamina = float.Parse(tmp[1]);
                        }
                    }

                    // Clouds are set up only for a plain resume: no practice mode, none of the
                    // simulate flags, and a pitch description present.
                    if (pmode == PracticeMode.None && !SimulateUntilGame && !SimulateUntilNextFormat && !SimulateFromStart && Pitch.Instance(this).Description != null)
                    {
                        // && binds tighter than ||. The condition is therefore true either when no
                        // clouds exist and an innings has started, or for a non-test load whose
                        // current innings has statistics.
                        if (clouds == null && InningNumber > -1 || (!test && InningNumber > -1 && InningStatistics != null && InningStatistics[InningNumber] != null))
                        {
                            if (clouds != null)
                            {
                                clouds.Stop();
                            }

                            clouds = new Clouds();
                            clouds._instance = this;

                            // The cloud file sits beside the save, with ".sv" replaced by
                            // ".cloud". Since the first stage already put the write folder into
                            // filename, the prefix added here is normally empty.
                            if (File.Exists((filename.IndexOf(Game.WriteFolder) == -1 ? Game.WriteFolder : "") + filename.Replace(".sv", ".cloud")))
                            {
                                clouds.Load(filename.Replace(".sv", ".cloud"));
                            }
                            else
                            {
                                // Without a saved cloud file, clouds are generated from the
                                // pitch's weather. Both factors grow as Temperature falls below 40
                                // and as Humidity rises. At Temperature 30 and Humidity 60, the
                                // first factor is 10/20 + 0.6 = 1.1 and the second is 10/25 + 0.6
                                // = 1.0. At 40 or above, the temperature term is 0. The last
                                // argument is true when this instance has an Index or has
                                // children.
                                clouds.Generate(50000, 256, 256, ((Math.Max(0f, 40f - Pitch.Instance(this).Description.Temperature) / 20f) + (Pitch.Instance(this).Description.Humidity / 100f)) * 1f, ((Math.Max(0f, 40f - Pitch.Instance(this).Description.Temperature) / 25f) + (Pitch.Instance(this).Description.Humidity / 100f)) * 1f, Index > -1 || Child.Count > 0);
                            }
                        }
                    }
                    UICore.ShowProgress(5, 7, "Resuming game");
                    Game.shouldRender = true;
                },
                (Action)delegate () {

                    // The sixth stage reads nothing unless the match belongs to a tournament or a
                    // series. The series game count line is present only for a series.
                    if (isTournament || isSeries)
                    {
                        if (isSeries)
                        {
                            seriesGames = int.Parse(dat.ReadLine());
                        }

                        tournamentLocation = dat.ReadLine();
                        knockoutStage = int.Parse(dat.ReadLine());
                        bestOf = int.Parse(dat.ReadLine());
                        SquadSize = int.Parse(dat.ReadLine());

                        count = int.Parse(dat.ReadLine());
                        // prevTeams nests three levels: stage name, then pool name, then team id.
                        // Each level is preceded by its own count line.
                        prevTeams = new SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>>();

                        for (int i = 0; i < count; i++)
                        {
                            string name = dat.ReadLine();
                            int poolCount = int.Parse(dat.ReadLine());
                            prevTeams.Add(name, new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>());

                            for (int j = 0; j < poolCount; j++)
                            {
                                string pname = dat.ReadLine();
                                int teamCount = int.Parse(dat.ReadLine());

                                prevTeams[name].Add(pname, new SortedDictionary<string, TournamentTeam>());

                                for (int k = 0; k < teamCount; k++)
                                {
                                    string id = dat.ReadLine();
                                    // The control value is stored as an integer and cast back to
                                    // TeamManager.Control. A team record holds id, control,
                                    // points, BP, wins, losses, draws, then its counted results.
                                    TournamentTeam tt = new TournamentTeam(id, (TeamManager.Control)int.Parse(dat.ReadLine()));
                                    tt._Points = float.Parse(dat.ReadLine());
                                    tt.BP = float.Parse(dat.ReadLine());
                                    tt.Wins = int.Parse(dat.ReadLine());
                                    tt.Losses = int.Parse(dat.ReadLine());
                                    tt.Draws = int.Parse(dat.ReadLine());
                                    int resultCount = int.Parse(dat.ReadLine());
                                    for (int l = 0; l < resultCount; l++)
                                    {
                                        int resultTeamCount = int.Parse(dat.ReadLine());
                                        TournamentResult tr = new TournamentResult();
                                        for (int m = 0; m < resultTeamCount; m++)
                                        {
                                            string resultTeam = dat.ReadLine();
                                            // Each result lists, per team, the name, runs, wickets
                                            // and overs. A team name repeated within one result
                                            // makes these Add calls throw.
                                            tr.Runs.Add(resultTeam, int.Parse(dat.ReadLine()));
                                            tr.Wickets.Add(resultTeam, int.Parse(dat.ReadLine()));
                                            tr.Overs.Add(resultTeam, float.Parse(dat.ReadLine()));
                                        }
                                        // Saves after 2860 append extra result data, which
                                        // TournamentResult.Read consumes right after the per-team
                                        // entries.
                                        if (ver > 2860)
                                        {
                                            tr.Read(dat);
                                        }
                                        tt.Result.Add(tr);
                                    }
                                    prevTeams[name][pname].Add(id, tt);
                                }
                            }
                        }

                        count = int.Parse(dat.ReadLine());
                        // Current pools have two levels, pool name then team id. Unlike prevTeams,
                        // each team record here also carries its squad, written before the control
                        // value.
                        teams = new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>();
                        for (int i = 0; i < count; i++)
                        {
                            string name = dat.ReadLine();
                            int teamCount = int.Parse(dat.ReadLine());
                            teams.Add(name, new SortedDictionary<string, TournamentTeam>());
                            for (int j = 0; j < teamCount; j++)
                            {
                                string id = dat.ReadLine();
                                List<string> squad = new List<string>();
                                var squadcount = int.Parse(dat.ReadLine());
                                for (int k = 0; k < squadcount; k++)
                                {
                                    squad.Add(dat.ReadLine());
                                }
                                TournamentTeam tt = new TournamentTeam(id, (TeamManager.Control)int.Parse(dat.ReadLine()));
                                // The squad is written onto the existing TeamManager team, so
                                // every team id in this section must already be in TeamList.
                                TeamManager.Instance.TeamList[id].Squad = squad;
                                tt._Points = float.Parse(dat.ReadLine());
                                tt.BP = float.Parse(dat.ReadLine());
                                tt.Wins = int.Parse(dat.ReadLine());
                                tt.Losses = int.Parse(dat.ReadLine());
                                tt.Draws = int.Parse(dat.ReadLine());

                                int resultCount = int.Parse(dat.ReadLine());
                                for (int k = 0; k < resultCount; k++)
                                {
                                    int resultTeamCount = int.Parse(dat.ReadLine());
                                    TournamentResult tr = new TournamentResult();
                                    for (int l = 0; l < resultTeamCount; l++)
                                    {
                                        // Each loop pass reads up to two team entries. The size
                                        // checks stop once resultTeamCount distinct teams are stored, so
                                        // at most resultTeamCount entries are read per result.
                                        if (tr.Runs.Keys.Count == resultTeamCount) break;
                                        string resultTeam = dat.ReadLine();
                                        tr.Runs.Add(resultTeam, int.Parse(dat.ReadLine()));
                                        tr.Wickets.Add(resultTeam, int.Parse(dat.ReadLine()));
                                        tr.Overs.Add(resultTeam, float.Parse(dat.ReadLine()));
                                        if (tr.Runs.Keys.Count == resultTeamCount) break;
                                        resultTeam = dat.ReadLine();
                                        tr.Runs.Add(resultTeam, int.Parse(dat.ReadLine()));
                                        tr.Wickets.Add(resultTeam, int.Parse(dat.ReadLine()));
                                        tr.Overs.Add(resultTeam, float.Parse(dat.ReadLine()));
                                    }
                                    if (ver > 2860)
                                    {
                                        tr.Read(dat);
                                    }
                                    tt.Result.Add(tr);
                                }
                                teams[name].Add(id, tt);
                            }
                        }

                        count = int.Parse(dat.ReadLine());
                        // Fixtures are grouped by name. Each fixture has team1, team2, time and
                        // venue lines, and from version 3010 onward also result and winner lines,
                        // where empty text becomes null.
                        fixture = new Dictionary<string, List<TournamentFixture>>();
                        for (int i = 0; i < count; i++)
                        {
                            string name = dat.ReadLine();
                            int fixtureCount = int.Parse(dat.ReadLine());
                            fixture.Add(name, new List<TournamentFixture>());
                            for (int j = 0; j < fixtureCount; j++)
                            {
                                string team1 = dat.ReadLine();
                                string team2 = dat.ReadLine();
                                int time = int.Parse(dat.ReadLine());
                                string venue = dat.ReadLine();
                                string result = null;
                                string winner = null;
                                if (ver > 3009)
                                {
                                    result = dat.ReadLine();
                                    result = string.IsNullOrEmpty(result) ? null : result;
                                    winner = dat.ReadLine();
                                    winner = string.IsNullOrEmpty(winner) ? null : winner;
                                }
                                var tf = new TournamentFixture(name, team1, team2, this);
                                tf.Time = time;
                                tf.Venue = venue;
                                tf.result = result;
                                tf.Winner = winner;
                                fixture[name].Add(tf);
                            }
                        }

                        count = int.Parse(dat.ReadLine());
                        gameNumber = new Dictionary<string, int>();
                        for (int i = 0; i < count; i++)
                        {
                            string name = dat.ReadLine();
                            gameNumber.Add(name, int.Parse(dat.ReadLine()));
                        }

                        // TournamentKnockout is true only when the line parses to exactly 1.
                        TournamentKnockout = int.Parse(dat.ReadLine()) == 1;
                        tournamentTeams = int.Parse(dat.ReadLine());
                        pools = int.Parse(dat.ReadLine());
                        TournamentTop = int.Parse(dat.ReadLine());

                        // An empty fixture name means no current fixture was saved, and no further
                        // fixture lines follow.
                        string fixtureName = dat.ReadLine();
                        if (fixtureName.Length > 0)
                        {
                            // C# evaluates arguments left to right, so the first line read here
                            // becomes team1 and the second becomes team2.
                            currentFixture = new TournamentFixture(fixtureName, dat.ReadLine(), dat.ReadLine(), this);
                            currentFixture.Time = int.Parse(dat.ReadLine());
                            currentFixture.Venue = dat.ReadLine();
                            if (ver > 3009)
                            {
                                // Unlike the stored fixtures, the current fixture has a result
                                // line but no winner line, and an empty result stays an empty
                                // string rather than becoming null.
                                currentFixture.result = dat.ReadLine();
                            }
                        }

                        tournamentWinner = dat.ReadLine();
                        isTournamentDone = dat.ReadLine().CompareTo("1") == 0;

                        domesticLeague = dat.ReadLine();
                        domesticStage = dat.ReadLine();
                        domesticPool = int.Parse(dat.ReadLine());

                        tournamentStage = (TournamentStages)int.Parse(dat.ReadLine());
                        count = int.Parse(dat.ReadLine());
                        tournamentResult = new List<string>();
                        for (int i = 0; i < count; i++)
                        {
                            tournamentResult.Add(dat.ReadLine());
                        }

                        // The progress step 6 is shown only when this stage actually reads
                        // tournament data.
                        UICore.ShowProgress(6, 7, "Resuming game");
                        Game.shouldRender = true;
                    }
                },
                (Action)delegate () {
                    // The seventh stage reads per-player career totals. Each record is a name, 23
                    // stat lines, a season count, and that many CareerDescription records.
                    count = int.Parse(dat.ReadLine());

                    for (int i = 0; i < count; i++)
                    {
                        string name = dat.ReadLine();
                        if (PlayerDescriptionManager.Instance.List.ContainsKey(name))
                        {
                            PlayerDescriptionManager.Instance.List[name].Runs = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].BallsFaced = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].Fours = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].Sixes = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].Hundreds = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].Fifties = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].NotOuts = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].HighestScore = int.Parse(dat.ReadLine());
                            // Trim allows surrounding whitespace on this line; only the value 1
                            // marks the highest score as not out.
                            PlayerDescriptionManager.Instance.List[name].HighestNotOut = int.Parse(dat.ReadLine().Trim()) == 1;
                            PlayerDescriptionManager.Instance.List[name].Innings = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].RunsConceded = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].Wickets = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].Balls = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].MostWickets = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].MostRuns = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].FourWicketHauls = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].FiveWicketHauls = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].TenWicketHauls = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].Catches = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].Runouts = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].Stumpings = int.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].BattingForm = float.Parse(dat.ReadLine());
                            PlayerDescriptionManager.Instance.List[name].BowlingForm = float.Parse(dat.ReadLine());
                            // History for the current mode is replaced only when the save has
                            // seasons for it. With a count of zero, any existing history for this
                            // mode stays as it is.
                            int seasons = int.Parse(dat.ReadLine());
                            if (seasons > 0)
                                PlayerDescriptionManager.Instance.List[name].careerHistory[mode] = new List<CareerDescription>();
                            for (int j = 0; j < seasons; j++)
                            {
                                CareerDescription c = new CareerDescription();
                                c.Load(dat);
                                PlayerDescriptionManager.Instance.List[name].careerHistory[mode].Add(c);
                            }
                        }
                        else
                        {
                            // For a name not in List, the same 23 stat lines are skipped, and each
                            // season is loaded into a throwaway CareerDescription to advance the
                            // reader. This 23 must equal the number of stat fields read in the
                            // branch above.
                            for (int skip = 0; skip < 23; skip++)
                                dat.ReadLine();
                            int seasons = int.Parse(dat.ReadLine());
                            for (int j = 0; j < seasons; j++)
                                new CareerDescription().Load(dat);
                        }
                    }

                    UICore.ShowProgress(7, 7, "Resuming game");
                    Game.shouldRender = true;
                },
                (Action)delegate () {
                    // The eighth stage starts with three trailing lines read under a catch. Any
                    // exception here sets simmedCareer to false. LastHour and DeclinedDraw keep
                    // whatever was assigned before the failing line.
                    try
                    {
                        simmedCareer = (dat.ReadLine().CompareTo("1") == 0);
                        LastHour = float.Parse(dat.ReadLine());
                        DeclinedDraw = dat.ReadLine().CompareTo("1") == 0;
                    }catch(Exception) {
                        simmedCareer = false;
                    }

                    // OverEnd is cleared on the first innings in every case, and on the second
                    // innings only when inningNumber is above 0.
                    inningStatistics[0].OverEnd = false;
                    if (inningNumber > 0)
                    {
                        inningStatistics[1].OverEnd = false;
                    }

                    // The file is closed once every read is done; nothing after this line reads
                    // from dat.
                    dat.Close();

                    // After loading, the pitch description is pointed back at this instance as its
                    // parent.
                    if (PitchDescription != null)
                    {
                        PitchDescription.Parent = this;
                    }

                    // The pitch spritesheet is reloaded only for a non-test resume into an innings
                    // with statistics. The field is set up for the pitch again (a program started anew has no
                    // stadium for it, and the match screen then only swiped in); it keeps the water saved with it.
                    if (!test && InningNumber > -1 && InningStatistics != null && InningStatistics[InningNumber] != null)
                    {
                        global::Resources.Sprites.SpritesheetManager.Instance.ReloadSpritesheet(APPFOLDER + "textures" + Game.PATH_SEPARATOR + "set_pitch.ss");
                        // In practice modes the water that Generate produces is kept instead of
                        // the captured array.
                        float[,] water = Field.Instance(this).water;
                        Field.Instance(this).Generate(PitchDescription, Index > -1 || Child.Count > 0, Mode);
                        Field.Instance(this).SetInstance(this);
                        if (pmode == PracticeMode.None)
                            Field.Instance(this).water = water;
                    }

                    started = true;
                    FieldSet.Clear();

                    // Every fielder that exists, both batsmen, the bowler and the keeper get Test
                    // set to whether the mode is Test; null entries are skipped.
                    if (mode == GameMode.Test)
                    {
                        for (int i = 0; i < Fielders; i++)
                        {
                            if (fielder != null && fielder[i] != null)
                            {
                                fielder[i].Test = true;
                            }
                        }
                        if (batsman != null && batsman[0] != null)
                        {
                            batsman[0].Test = true;
                        }
                        if (batsman != null && batsman[1] != null)
                        {
                            batsman[1].Test = true;
                        }
                        if (bowler != null)
                        {
                            bowler.Test = true;
                        }
                        if (wicketKeeper != null)
                        {
                            wicketKeeper.Test = true;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < Fielders; i++)
                        {
                            if (fielder != null && fielder[i] != null)
                            {
                                fielder[i].Test = false;
                            }
                        }
                        if (batsman != null && batsman[0] != null)
                        {
                            batsman[0].Test = false;
                        }
                        if (batsman != null && batsman[1] != null)
                        {
                            batsman[1].Test = false;
                        }
                        if (bowler != null)
                        {
                            bowler.Test = false;
                        }
                        if (wicketKeeper != null)
                        {
                            wicketKeeper.Test = false;
                        }
                    }


                    // The steps below run only when an innings is under way.
                    if (inningNumber > -1)
                    {
                        // An innings with no completed overs and no balls in its current over is
                        // treated as fresh: reviews are refilled and players' rash and stamina are
                        // reset.
                        if (inningStatistics[inningNumber].Over.Count == 0 && inningStatistics[inningNumber].CurrentOver.Ball.Count == 0)
                        {
                            // Reviews are refilled for five-day Tests, for one-day games over 45
                            // overs, or whenever the Reviews option is on. Each side gets 1 in
                            // one-day mode and 2 otherwise. For example, a 50-over one-day game
                            // gives each side 1, and any other mode with the option on gives 2
                            // each.
                            if ((mode == GameMode.Test && maxDays == 5) || (mode == GameMode.OneDay && maximumOvers > 45) || OptionsManager.Instance.Reviews)
                            {
                                for (int i = 0; i < 2; i++)
                                {
                                    inningStatistics[inningNumber].ReferralsLeft[i] = (mode == GameMode.OneDay) ? 1 : 2;
                                    inningStatistics[inningNumber].ReferralsSuccessful[i] = 0;
                                    inningStatistics[inningNumber].ReferralsFailed[i] = 0;
                                    inningStatistics[inningNumber].Appeals[i] = 0;
                                }
                            }

                            if (TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
                            {
                                // Only the first Expected players are reset, or fewer when the
                                // list is shorter, and ids not in List are skipped.
                                for (int i = 0; i < Math.Min(Expected, TeamManager.Instance.TeamList[BattingTeam].Players.Count); i++)
                                {
                                    if (PlayerDescriptionManager.Instance.List.ContainsKey(TeamManager.Instance.TeamList[BattingTeam].Players[i]))
                                    {
                                        PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[BattingTeam].Players[i]].Rash = 0;
                                    }
                                    if (PlayerDescriptionManager.Instance.List.ContainsKey(TeamManager.Instance.TeamList[BattingTeam].Players[i]))
                                    {
                                        PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[BattingTeam].Players[i]].Stamina = 10;
                                    }
                                }
                            }
                            if (TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
                            {
                                for (int i = 0; i < Math.Min(Expected, TeamManager.Instance.TeamList[BowlingTeam].Players.Count); i++)
                                {
                                    if (PlayerDescriptionManager.Instance.List.ContainsKey(TeamManager.Instance.TeamList[BowlingTeam].Players[i]))
                                    {
                                        PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[BowlingTeam].Players[i]].Stamina = 10;
                                    }
                                    if (PlayerDescriptionManager.Instance.List.ContainsKey(TeamManager.Instance.TeamList[BowlingTeam].Players[i]))
                                    {
                                        PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[BowlingTeam].Players[i]].Rash = 0;
                                    }
                                }
                            }
                        }

                        // The scene reset sequence runs only when both team names are set and both
                        // teams are present in TeamList.
                        if (BowlingTeam != null && BattingTeam != null && TeamManager.Instance.TeamList.ContainsKey(BowlingTeam) && TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
                        {
                            ResetStumps();
                            ResetField();
                            ResetBowler();
                            ResetBall(false);
                            ResetKeeper();
                            ResetFielder(true);
                            ResetUmpires();
                            ResetCamera();
                            ResetBatsman();
                        }
                    }

                    // dlTargetRuns is set to -1 on every load instead of being read from the save.
                    dlTargetRuns = -1;

                    UICore.ShowProgress(7, 7, "Almost ready!");
                    Game.shouldRender = true;
                }
            };

            // step indexes the next stage to run and advances only after a stage returns without
            // throwing.
            int step = 0;
            Action loader = null;
            // loader is declared before it is assigned from AddLoader's return value, so the
            // lambda can pass itself to RemoveLoader. Each call of the lambda runs one stage.
            loader = Game.AddLoader(() =>
            {
                try
                {
                    Chunks[step]();
                }
                catch (Exception e)
                {
                    // On failure the loader removes itself and clears suppressNextRender, as the
                    // success path also does. The reader is closed if the first stage got far
                    // enough to open it.
                    Game.RemoveLoader(loader);
                    Game.suppressNextRender = false;
                    if (dat != null)
                    {
                        dat.Close();
                    }
                    // With an error callback, the exception is dropped once the callback has run,
                    // and the success callback is not called. Without one, the exception is
                    // rethrown from inside the loader.
                    if (error != null)
                    {
                        error();
                        return;
                    }
                    else
                    {
                        throw e;
                    }
                }

                // After the eighth stage, at index 7, ++step reaches 8, which exceeds Length - 1.
                // The loader then removes itself and the success callback runs once.
                if (++step > Chunks.Length - 1)
                {
                    Game.RemoveLoader(loader);
                    Game.suppressNextRender = false;
                    if (callback != null)
                    {
                        callback();
                    }
                }
            }, false, false);
        }
    }
}
