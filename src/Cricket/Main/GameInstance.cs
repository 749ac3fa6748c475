/*
 * Holds the state of one simulated cricket match or competition in a serializable partial class,
 * along with static helpers for delayed commentary sounds, autosave files and saved default
 * selections. Delayed sounds use a static queue. EnqueueSound chains each new entry's delay onto
 * the head entry's delay, ProcessDelayedSounds plays and removes the head once it is due, and
 * CancelDelayedSounds filters the queue by sound type. DeepClone copies an instance through
 * BinaryFormatter, so fields marked NonSerialized (work queues, threads, the pitch bitmap, the
 * last delivery) are not carried into the copy. Instances form a tree through Parent and Child,
 * and Dispose unlinks an instance from that tree after releasing its players, stumps and inning
 * statistics.
 */
using System;
using SkiaSharp;
using Utility.Graphics;
using Cricket.Main.GameObject;
using Cricket.Main.GameObject.Config;
using System.Collections.Generic;
using Cricket.Main.UI;
using Cricket.Utility.Maths;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Utility.Input;
using GameEngine.Resources.Sound;
using OpenTK;
using Resources.Logs;

namespace Cricket.Main
{
    /// <summary>
    /// A GameInstance contains most of the state information required for a simulation.
    /// </summary>
    [Serializable]
    public partial class GameInstance
    {
        /// <summary>
        /// NonSerialized, so a copy made by DeepClone gets null here rather than a new
        /// LastDelivery. BinaryFormatter does not run field initializers when it rebuilds an
        /// object.
        /// </summary>
        [NonSerialized]
        public LastDelivery LastBall = new LastDelivery();

        /// <summary>
        /// Tuning values for frame skipping, kept as public fields so they travel with the
        /// instance.
        /// </summary>
        public bool USE_FRAMESKIP = true;
        public float SKIP_UP_CURVE = 20;
        public float SKIP_DOWN_CURVE = 2;

        public int missedShots = 0;

        public float hudY = 0;
        public float hudSpeed = 0;
        public int StartTime = 0;

        public bool inModal = false;
        public bool IsSpectating = false;
        public bool HasStarted = false;

        public string matchResult = null;
        /// <summary>
        /// Index and ChildResult are plain public state with no logic in this part of the class.
        /// </summary>
        public int Index = -1;
        public List<string> ChildResult = new List<string>();

        /// <summary>
        /// These three queues are NonSerialized like LastBall, so a deserialized or cloned instance
        /// has them as null and must recreate them before use.
        /// </summary>
        [NonSerialized]
        public ConcurrentQueue<WorkBundle> WorkerQueue = new ConcurrentQueue<WorkBundle>();

        [NonSerialized]
        public ConcurrentQueue<WorkBundle> JobQueue = new ConcurrentQueue<WorkBundle>();
        [NonSerialized]
        public ConcurrentQueue<GameInstance> BackgroundQueue = new ConcurrentQueue<GameInstance>();

        /// <summary>
        /// Child and Parent are serialized normally, so DeepClone also copies every instance
        /// reachable through them. Dispose removes this instance from its parent's Child list.
        /// </summary>
        public List<GameInstance> Child = new List<GameInstance>();
        public GameInstance Parent = null;

        public string battingTeam;
        public string bowlingTeam;
        public string wonToss;
        public string decision;
        public TeamManager.Choice choice;
        public Ball.LengthState length;
        public Ball.LineState line;
        /// <summary>
        /// The message, colour and time queues are separate. Only messageQueue is created here;
        /// colourQueue and timeQueue start as null.
        /// </summary>
        public Queue<string> messageQueue = new Queue<string>();
        public Queue<Colour> colourQueue;
        public Queue<int> timeQueue;
        public int slideDir = 0;
        public float slide = 0;
        public float slideSpeed = 10f;
        public string currentMessage = null;
        public Colour currentColour = Colour.BlackA;
        public int currentTime = 0;
        public int[] dimMessage;

        public float totalTime;

        public float commentaryHeight = 0;
        public float commentaryDir = 0;
        public float commentarySpeed = 10f;
        float cameraTime = 0;
        int cameraDir = 0;
        List<int> changes = new List<int>();
        public float barsTimer = 0f;
        public IsoModel[] Poles;

        public bool liveAction = false;

        public float deteriorate = 0;
        protected int ballAge;

        /// <summary>
        /// Fills whichever partnership slot is empty with the current batsman not already named in
        /// the other slot. Example: Batter1 is empty, Batter2 is "A" and Batsman[0] is "A", so
        /// Batter1 becomes Batsman[1].Name. Nothing happens if there is no current partnership or
        /// both slots are filled.
        /// </summary>
        public void FixCurrentPartnership()
        {
            if (this.InningStatistics[this.InningNumber].CurrentPartnership != null)
            {
                // Only one empty slot is filled per call. If Batter1 is empty, Batter2 is not
                // examined even when it is empty too.
                if (string.IsNullOrEmpty(this.InningStatistics[this.InningNumber].CurrentPartnership.Batter1))
                {
                    if (this.InningStatistics[this.InningNumber].CurrentPartnership.Batter2 != this.Batsman[0].Name)
                        this.InningStatistics[this.InningNumber].CurrentPartnership.Batter1 = this.Batsman[0].Name;
                    else
                        this.InningStatistics[this.InningNumber].CurrentPartnership.Batter1 = this.Batsman[1].Name;
                }
                else if (string.IsNullOrEmpty(this.InningStatistics[this.InningNumber].CurrentPartnership.Batter2))
                {
                    if (this.InningStatistics[this.InningNumber].CurrentPartnership.Batter1 != this.Batsman[0].Name)
                        this.InningStatistics[this.InningNumber].CurrentPartnership.Batter2 = this.Batsman[0].Name;
                    else
                        this.InningStatistics[this.InningNumber].CurrentPartnership.Batter2 = this.Batsman[1].Name;
                }
            }
        }

        /// <summary>
        /// Handles at most one sound per call and only ever looks at the head of the queue. A later
        /// entry waits behind the head even if its own time has passed, so this must be called
        /// repeatedly, for example once per frame.
        /// </summary>
        public static void ProcessDelayedSounds()
        {
            DelayedSound ds = null;

            if (soundQueue.TryPeek(out ds))
            {
                // An entry is due when its queued time plus its delay in milliseconds has been
                // reached. Example: queued at t and delay 701, so it plays from t + 701 ms onward.
                if (ds != null && ds.queued.AddMilliseconds(ds.delay) <= DateTime.Now)
                {
                    // A failed playback only logs through NOPLn. The entry is still dequeued
                    // below, so a sound that cannot play is dropped instead of blocking the queue.
                    try
                    {
                        SDL.PlaySound(ds.key, ds.volume, 0, ds.type, 1.2f);
                    }
                    catch (Exception e)
                    {
                        NOPLn("Could not process sound - " + e.Message);
                    }

                    soundQueue.TryDequeue(out ds);
                }
            }
        }

        /// <summary>
        /// Treats the batsman with the smaller Y position as facing and compares that player's name
        /// with the one given.
        /// </summary>
        public bool IsFacing(string name)
        {
            // Index 0 if Batsman[0] is nearer on Y, otherwise 1. Equal Y positions select index 1.
            int sameWay = (Batsman[0].Position.Y < Batsman[1].Position.Y) ? 0 : 1;

            return batsman[sameWay].Name == name;
        }

        /// <summary>
        /// Queues a commentary sound, type 0, only when commentary volume is above 1. Otherwise the
        /// call does nothing.
        /// </summary>
        public static void EnqueueSound(string key, float volume, int delay)
        {
            if (OptionsManager.Instance.CommentaryVolume > 1)
            {
                // The new delay is measured from now but is extended by the head entry's delay, so
                // the new sound lands after the sound currently waiting to play.
                int dwell = 0;
                DelayedSound ds = null;

                if (soundQueue.TryPeek(out ds))
                {
                    dwell = ds.delay;
                }

                // Example: the head entry has delay 500 and this call asks for 200, so the new
                // delay is 500 + 1 + 200 = 701 ms. With an empty queue dwell stays 0 and the delay
                // is 201 ms.
                soundQueue.Enqueue(new DelayedSound()
                {
                    type = 0,
                    key = key,
                    volume = volume,
                    queued = DateTime.Now,
                    delay = dwell + 1 + delay
                });
            }
        }

        /// <summary>
        /// Removes and stops delayed sounds for the specified type.
        /// </summary>
        public static void CancelDelayedSounds(int type)
        {
            DelayedSound ds = null;
            int visited = 0;
            // The count is taken before any entry is moved. Entries that are put back therefore
            // are not examined a second time.
            int startCount = soundQueue.Count;

            // Rotates the queue by dequeuing each entry and re-enqueuing those of other types, so
            // survivors keep their relative order. Example: queue [0,1,0] with type 0 leaves [1]
            // after three visits.
            while (soundQueue.TryDequeue(out ds))
            {
                if (ds.type != type)
                    soundQueue.Enqueue(ds);
                else
                {
                    // Each matching entry also stops every stream that the sound history reports
                    // for this type. Removing the entry alone would not silence a sound of that
                    // type that is already playing.
                    try
                    {
                        var list = SDL.SearchSoundHistory(type);

                        foreach (var s in list)
                            SDL.StopSound(ref s.stream);
                    }
                    catch (Exception e)
                    {
                        NOPLn("Could not stop sound - " + e.Message);
                    }
                }

                visited++;

                // The loop stops after the starting number of entries has been visited. It also
                // ends early if the queue runs empty.
                if (visited >= startCount) break;
            }
        }
        public float LightLevel { get; set; } = 0;

        /// <summary>
        /// Deletes "auto.sv", or "auto.sva" when the save came from the activity. Any exception
        /// from the delete is swallowed.
        /// </summary>
        public static void DeleteAuto(bool isFromActivity = false)
        {
            try
            {
                System.IO.File.Delete(Game.WriteFolder + Game.APPFOLDER + "auto.sv" + (isFromActivity ? "a" : ""));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reports only the activity autosave, the file with the "a" suffix.
        /// </summary>
        public static bool HasAutoSaveFromActivity()
        {
            return System.IO.File.Exists(Game.WriteFolder + Game.APPFOLDER + "auto.sva");
        }

        /// <summary>
        /// Saves to the autosave file unless a quick simulation is running. In that case it returns
        /// at once and the callback is never invoked.
        /// </summary>
        public void AutoSave(bool isFromActivity = false, Action callback = null)
        {
            if (this.QuickSim)
            {
                return;
            }

            // The autosave setting is turned on before the save is attempted, so it stays on even
            // if the save fails.
            SettingsManager.Instance.UpdateSetting("use_autosave", "true");

            // The activity path saves straight away with no loader or progress display, and its
            // file name gets the "a" suffix.
            if (isFromActivity)
            {
                try
                {
                    this.SaveGame(Game.APPFOLDER + "auto.sv" + (isFromActivity ? "a" : ""), () =>
                    {
                        callback?.Invoke();
                    });
                }
                catch (Exception ee)
                {
                    // On failure the user is told, the possibly partial autosave file is deleted,
                    // and the callback still runs so the caller is not left waiting.
                    Game.AddToast("Could not save your game.", CricketHeroesAndroid.MainActivity.Emoji("fail"), null, null);
                    DeleteAuto(isFromActivity);
                    callback?.Invoke();
                }
            }
            else
            {
                // The non-activity path always writes "auto.sv", because isFromActivity is false
                // in this branch.
                Action loader = null;

                // Two loaders are chained. The outer one shows the progress message, registers the
                // inner one and then removes itself. The inner one runs the save and removes
                // itself either from the save's completion callback or from the catch block.
                loader = Game.AddLoader(() =>
                {
                    UICore.ShowProgress(0, 1, "Autosaving game", true);

                    Action loader2 = null;
                    // loader2 is declared before it is assigned so the lambdas inside can refer to
                    // it when they remove it.
                    loader2 = Game.AddLoader(() =>
                    {
                        try
                        {
                            this.SaveGame(Game.APPFOLDER + "auto.sv" + (isFromActivity ? "a" : ""), () =>
                            {
                                Game.RemoveLoader(loader2);
                                callback?.Invoke();
                            });
                        }
                        catch (Exception ee)
                        {
                            Game.RemoveLoader(loader2);
                            callback?.Invoke();
                        }
                    }, false, false);
                    Game.RemoveLoader(loader);

                }, false, false);
            }
        }

        protected int day = 1;

        protected int dayStart = 0;

        public bool ManagementSim { get; set; } = false;

        public int careerGame = -1;
        public int calendarMonth = 1;
        public int calendarDay = 1;
        public int careerDifficulty = 10000;
        public int calendarYear = 2020;

        public int calendarYear2 = 2020;
        public int calendarMonth2 = 1;
        public int calendarDay2 = 1;

        public bool toNational = true;
        public bool simmedCareer = false;
        public MenuOption simButton;

        public int careerDay;
        public int prevCareerDay;
        public int careerStage;
        public int ftpIndex;
        public List<string> careerFTPTeams;
        public List<GameInstance.GameMode> careerFTPMode;
        public List<int> careerFTPDay;
        public List<int> careerFTPMonth;
        public List<int> careerFTPYear;
        public List<CareerSponsorship> careerSponsorship;
        public List<CareerItem> careerItem;
        public TournamentBackup backup;

        /// <summary>
        /// Clears the static pause flag and resets PauseH and PauseSpd to zero. These are static,
        /// so resuming affects every instance.
        /// </summary>
        public void Resume()
        {
            GameInstance.paused = false;
            GameInstance.PauseH = 0f;
            GameInstance.PauseSpd = 0f;
        }

        /// <summary>
        /// Reloads the player database first, then inside the load callback turns simulation off
        /// and replaces the active instance's states with a single main menu state.
        /// </summary>
        public static void Quit()
        {
            PlayerDescriptionManager.Instance.Load(Game.APPFOLDER + Game.PlayerBDB, () =>
            {
                OptionsManager.Instance.Simulate = false;

                // All states are removed before the main menu is pushed, so the menu ends up as
                // the only state on the stack.
                GameInstance.ActiveInstance.RemoveAllStates();

                GameState st = new GameStateMainMenu();
                st.Parent = GameInstance.ActiveInstance;
                GameInstance.ActiveInstance.State.Push(st);

                GameInstance.ActiveInstance.Mode = GameInstance.GameMode.None;
            });
        }

        /// <summary>
        /// Copies the calendar and tournament details of this instance to another instance.
        /// </summary>
        public void makeSame(GameInstance p)
        {
            // This instance's current calendar date is written into the other instance's second
            // calendar fields, not its first.
            p.calendarYear2 = this.calendarYear;
            p.calendarMonth2 = this.calendarMonth;
            p.calendarDay2 = this.calendarDay;
            p.Mode = this.mode;
            p.isSeries = this.isSeries;
            // The tournament flag is derived as the opposite of the series flag rather than
            // copied.
            p.isTournament = !this.isSeries;
            p.tournamentLocation = this.tournamentLocation;
            p.knockoutStage = this.knockoutStage;
            p.bestOf = this.bestOf;
            p.SquadSize = this.SquadSize;
            // The direct assignment to isTournamentDone further down writes the same field this
            // property sets. p therefore ends with this instance's value.
            p.IsTournamentDone = false;
            p.prevTeams = this.prevTeams;
            // The collections are assigned by reference, so both instances then share the same
            // teams, fixtures and previous-team dictionaries, and edits through one are seen by
            // the other.
            p.teams = this.teams;
            p.fixture = this.fixture;
            p.TournamentKnockout = this.TournamentKnockout;
            p.tournamentTeams = this.tournamentTeams;
            p.pools = this.pools;
            p.TournamentTop = this.TournamentTop;
            p.tournamentWinner = this.tournamentWinner;
            p.isTournamentDone = this.isTournamentDone;
            p.domesticLeague = this.domesticLeague;
            p.domesticStage = this.domesticStage;
            p.domesticPool = this.domesticPool;
            p.tournamentStage = this.tournamentStage;
            p.tournamentResult = this.tournamentResult;
        }

        /// <summary>
        /// Creates a full copy of an instance through serialization.
        /// </summary>
        public static GameInstance DeepClone(GameInstance obj)
        {
            // Serializes the whole object graph into memory and reads it back. Every object
            // reachable from obj, including Parent and Child instances, must be serializable,
            // otherwise BinaryFormatter throws.
            GameInstance clone = null;

            using (var ms = new System.IO.MemoryStream())
            {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(ms, obj);
                // The stream is rewound to the start so that deserialization reads what was just
                // written.
                ms.Position = 0;
                clone = (GameInstance)formatter.Deserialize(ms);
            }

            return clone;
        }

        public string BattingTeam
        {
            get
            {
                return battingTeam;
            }

            set
            {
                battingTeam = value;
            }
        }

        public string BowlingTeam
        {
            get
            {
                return bowlingTeam;
            }

            set
            {
                bowlingTeam = value;
            }
        }

        public string WonToss
        {
            get
            {
                return wonToss;
            }

            set
            {
                wonToss = value;
            }
        }

        public TeamManager.Choice Choices
        {
            get
            {
                return choice;
            }

            set
            {
                choice = value;
            }
        }

        public string Decision
        {
            get
            {
                return decision;
            }

            set
            {
                decision = value;
            }
        }

        /// <summary>
        /// The player bowling.
        /// </summary>
        protected Player bowler;

        /// <summary>
        /// The player batting.
        /// </summary>
        protected Player[] batsman;

        /// <summary>
        /// The wicket keeper.
        /// </summary>
        protected Player wicketKeeper;

        /// <summary>
        /// The fielders.
        /// </summary>
        protected Player[] fielder;

        /// <summary>
        /// The stumps.
        /// </summary>
        public Stumps[] stump;

        /// <summary>
        /// The umpires.
        /// </summary>
        protected Player[] umpire;

        /// <summary>
        /// The state machine.
        /// </summary>
        public Stack<GameState> state = new Stack<GameState>();
        /// <summary>
        /// Indexed by InningNumber. IsFlipped and the QuickSim setter check the index against its
        /// length before using an entry.
        /// </summary>
        protected InningStatistics[] inningStatistics;
        protected int maxFielders = 11;

        protected PlayerDescription.HandType lastHand = PlayerDescription.HandType.Right;

        protected int inningNumber = 0;

        protected int maximumOvers;

        public int over;
        public float wet = 0;
        public float LastHour;
        public bool DeclinedDraw;
        public GameInstance.GameMode mode;
        protected float angle;
        protected float lastWind = 0;
        protected float lastAngle;
        protected int angleDir;
        protected List<int[]> slogOver;
        protected List<int[]> fieldRestrictions;
        public int maxLegField;
        protected Dictionary<string, bool> fieldSet = new Dictionary<string, bool>();

        protected int maxBattingPP;
        protected int maxBowlingPP;
        protected int ppDuration;

        protected List<Vector2D> offset = new List<Vector2D>();

        public Clouds clouds;
        protected int maxDays = 0;

        /// <summary>
        /// The started.
        /// </summary>
        protected bool started = false;

        /// <summary>
        /// The teams.
        /// </summary>
        public SortedDictionary<string, SortedDictionary<string, TournamentTeam>> teams = new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>();

        public SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>> PrevTeams
        {
            get
            {
                return prevTeams;
            }

            set
            {
                prevTeams = value;
            }
        }

        public SortedDictionary<string, SortedDictionary<string, TournamentTeam>> Teams
        {
            get
            {
                return teams;
            }

            set
            {
                teams = value;
            }
        }

        /// <summary>
        /// Three levels of sorted keys leading to TournamentTeam, one level more than teams.
        /// makeSame passes this on by reference.
        /// </summary>
        public SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>> prevTeams = new SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>>();
        /// <summary>
        /// The tournament fixtures.
        /// </summary>
        public Dictionary<string, List<TournamentFixture>> fixture = new Dictionary<string, List<TournamentFixture>>();

        public Dictionary<string, int> gameNumber = new Dictionary<string, int>();
        public int seriesGames;
        public int tournamentTeams;
        public GameInstance.GameMode tournamentMode;
        public int pools = 0;

        public TournamentFixture currentFixture;
        public string tournamentWinner;

        public bool isTournament;
        public bool isChallenge;
        public string challengeName = null;
        public bool isSeries = false;
        public bool isTournamentDone = false;
        public GameInstance.TournamentStages tournamentStage;
        public List<string> tournamentResult;
        public string tournamentLocation;

        public bool hitPadReplay = false;
        public bool udrs = false;
        public bool runoutReplay = false;
        public int dots = 0;
        public float dotTiming = 0;
        public bool isCareer = false;
        public bool isManager = false;
        public string managerName;
        public string managerTeam;
        public List<float> netHistory = new List<float>();

        public PracticeMode isPracticing = PracticeMode.None;
        public PracticeBallSpeed practiceSpeed = PracticeBallSpeed.Medium;
        public PracticeBallLength practiceLength = PracticeBallLength.Short;
        public PracticeBallType practiceType = PracticeBallType.Normal;
        public int ballsToFace = 20;
        public bool test = false;
        public string domesticLeague = null;
        public string domesticStage = null;
        public int domesticPool = -1;
        public bool isSplit = false;
        public int splitCount = 0;
        public bool actionCam = false;
        public bool manageCam = false;
        public float commentTime = 1.0f;
        public int lastInningBreak;
        public int inningBreak;
        public int dlTargetRuns = 0;
        public int oldMaximumOvers = 0;
        public int abandonOvers = 0;

        public List<int[]> origSlogOver = null;
        public List<int[]> origFieldRestrictions = null;

        /// <summary>
        /// Grids sized ROUGH_W by ROUGH_H. roughOfs holds two values per cell, rough one float and
        /// roughImg one int.
        /// </summary>
        public float[,,] roughOfs = new float[ROUGH_W, ROUGH_H, 2];
        public float[,] rough = new float[ROUGH_W, ROUGH_H];
        public int[,] roughImg = new int[ROUGH_W, ROUGH_H];
        public int info = -1;
        public int distance = -1;
        public List<float> excitement = new List<float>();

        public bool showStats = false;
        public Sound crowd = null;

        public string[] message = null;
        public int msgIdx = 0;

        public float fade;

        public GameStateSimulate simulation = new GameStateSimulate();

        public bool fastSim;

        public bool isCustom = false;

        public bool quickSim;
        public float quickSimEnd = 0;
        public int quickSimInn = -1;
        public bool usedSim = false;
        public bool simulateFromStart = false;
        public int lastPool = -1;
        public string tournamentName;

        public bool isNetworked = false;
        public bool isHosting = false;
        public string hostName = null;
        public string hostTeam = null;

        public float lastSimTime = 0;
        public int lastSimOver = 0;

        public float concetrantion = 0;

        public Vector3D circle = null;
        public List<float> wicketsSkill = null;
        public List<int> wicketsRuns = null;
        public string[] officiatingUmpires = new string[2];
        public int inningNumberStart = 0;
        public int leftOver = 0;
        public int overStart = 0;
        public float coneAngle = 30;
        public bool wasShowBatsman = false;
        public bool wasShowBowler = false;
        public bool showBatsman = false;
        public bool showBowler = false;

        public bool SimulateUntilNextFormat;
        public bool simUntilGame = false;

        public string UmpireMessage { get; set; }
        private bool isFlipped = false;

        public bool IsFlipped
        {
            get
            {
                // True when the current inning has an even number of entries in its Over list,
                // with zero counting as even. False when InningNumber is out of range or that
                // inning has no statistics. Example: 4 entries gives true, 5 gives false.
                return this.InningNumber < this.InningStatistics.Length && this.InningStatistics[this.InningNumber] != null && this.InningStatistics[this.InningNumber].Over.Count % 2 == 0;
            }
        }

        public int knockoutStage = 0;
        public int bestOf = 0;

        public float aveWet = 1;
        public float minWet = 0;
        public float maxWet = 3;

        protected PitchDescription pitch = null;

        public bool _done = false;

        public string[] Message
        {
            get { return this.message; }
            // While the current message starts with "NO BALL", any non-null value is ignored. Only
            // null can replace it, so the no-ball notice cannot be overwritten by another message.
            set
            {
                if (this.message != null && this.message[0].CompareTo("NO BALL") == 0)
                {
                    if (value != null)
                        return;
                }

                // Every accepted assignment restarts display at the first entry of the new array.
                this.message = value;
                this.msgIdx = 0;
            }
        }

        public bool DidJustLoad = false;
        public bool UsedFastSim = false;

        private DateTime startInning;

        public bool Terminate = false;

        public GameState PrevState;

        /// <summary>
        /// Whether an update is needed.
        /// </summary>
        public bool NeedsUpdate = false;

        /// <summary>
        /// The bitmap is NonSerialized, so a saved or cloned instance must rebuild it. pitchId is
        /// serialized normally.
        /// </summary>
        [NonSerialized]
        public SKBitmap pitchBmp = null;

        public int[] pitchId = null;

        public bool waiting;

        public float waitTime;

        public int wicketIdx;

        public Vector3D follow = null;

        public int WideFrames = 0;
        public bool InWideFrame = false;
        public Vector3D WideFrameVel = null;
        public bool[] isVisible = null;

        public float[] modelview = new float[16];
        public float[] projection = new float[16];

        List<GameObject.GameObject> toRender = new List<GameObject.GameObject>();

        public DateTime lastCheck = DateTime.Now;

        public int speedDir = 1;
        public int initY = 1;
        public float lengthY = 0;
        public float ySpeed = 0.1f;
        public string cachedPlayerTeam;
        public Dictionary<string, string> cachedPlayerTeamList;
        string cachedPlayer;

        public float LastSettled = 0;
        public bool InSettled = false;
        public float LastControl = 0;
        public bool InControl = false;

        int lag = 0;

        public bool render = true;

        public bool quick = false;

        public long UniqueID { get; set; } = 0;
        public float ODiff = 1;
        public bool IsSuperOver { get; set; } = false;

        public bool running = false;
        public bool working = false;

        /// <summary>
        /// Threads cannot be serialized, so these fields and childThread are null in a cloned
        /// instance.
        /// </summary>
        [NonSerialized]
        public Thread thread, backgroundThread, workerThread;

        public float lastRatio = 1;

        [NonSerialized]
        public List<Thread> childThread = new List<Thread>();

        public bool CanProcessChildren = true;
        public bool renderedSim;

        public bool UseThreads = false;

        public Dictionary<string, int> TournamentGameNumber
        {
            get
            {
                return gameNumber;
            }
        }

        float speed = 1f;
        DateTime lastTimestamp = DateTime.Now;

        int framesRendered = 0;

        int optimized = 0;
        float skipTime = 0;
        float lastSkipTime = 0;

        public float lastDelta = 0;
        int predictedFPS = 60;

        DateTime start = DateTime.Now;

        private float total = 0;

        float skip = 0;
        float simTime = 0;
        float simTime2 = 0;

        int lvfps = 60;
        int lafps = 60;
        int vfps = 60;
        int afps = 60;

        DateTime vTime = DateTime.Now;
        DateTime last = DateTime.Now;

        List<float> hvfps = new List<float>();
        float maxDelta = 0f;
        public bool switchCrowd = false;
        public int prevCrowdID;
        public float prevCrowdVol;
        public DateTime lastLoopDue = DateTime.Now;
        public int lastLoops = 0;

        public float SLOW_DOWN_TIMER = -1;
        public float SLOW_DOWN_SPEED = 0.1f;

        public GameState lastState = null;
        public DateTime lastTime_ = DateTime.Now;

        /// <summary>
        /// The NOP and NOPLn overloads have empty bodies, so output sent through them is discarded.
        /// The caller still evaluates the arguments, such as the string concatenations in the catch
        /// blocks above.
        /// </summary>
        public static void NOP(params object[] arg)
        {
        }

        public static void NOPLn(params object[] arg)
        {
        }

        public static void NOP()
        {
        }

        public static void NOPLn()
        {
        }

        public int SquadSize { get; set; } = 0;

        /// <summary>
        /// Per-instance caches are cleared first, then owned objects are disposed. The players and
        /// stumps exist only once a match has begun (a tournament's hub disposes before its first).
        /// </summary>
        public void Dispose()
        {
            // Releases this instance's entries in the per-instance registries of Ball,
            // TimeManager, Field and Pitch before disposing the objects it holds.
            LogManager.Instance.AddMessage(LOG_TYPE.DEBUG, "Clearing instance cache.");

            Ball.ClearInstances(this);
            TimeManager.Instance.ClearInstances(this);
            Field.ClearInstances(this);
            Pitch.ClearInstances(this);

            // clouds is stopped first when present. It is not disposed here.
            if (clouds != null)
                clouds.Stop();

            Field.Instance(this).Dispose();

            if (Cricket.Main.GameObject.Pitch.Instance(this) != null && Cricket.Main.GameObject.Pitch.Instance(this).Description != null)
                Cricket.Main.GameObject.Pitch.Instance(this).Description.Dispose();

            // Each player slot is checked for null and array length separately, so an instance
            // disposed before a match has players set up is handled.
            if (Batsman != null && Batsman.Length > 0)
                Batsman[0].Dispose();

            if (Batsman != null && Batsman.Length > 1)
                Batsman[1].Dispose();

            if (Bowler != null)
                Bowler.Dispose();

            if (Umpires != null && Umpires.Length > 0)
                Umpires[0].Dispose();

            if (Umpires != null && Umpires.Length > 1)
                Umpires[1].Dispose();

            if (WicketKeeper != null)
                WicketKeeper.Dispose();

            // The loop runs up to the Fielders count but also checks the array's length and each
            // entry, so a shorter or partly filled Fielder array is tolerated.
            for (int i = 0; i < this.Fielders; i++)
            {
                if (Fielder != null && i < Fielder.Length && Fielder[i] != null)
                    Fielder[i].Dispose();
            }

            // When Stumps is non-null, both of its first two entries are disposed.
            if (Stumps != null)
            {
                Stumps[0].Dispose();
                Stumps[1].Dispose();
            }

            if (this.InningStatistics != null)
            {
                for (int i = 0; i < this.InningStatistics.Length; i++)
                {
                    if (this.InningStatistics[i] != null)
                        this.InningStatistics[i].Dispose();
                }
            }

            // Unlinking from the parent comes last, and Parent is cleared even when this instance
            // was not in the parent's Child list.
            if (Parent != null && Parent.Child.Contains(this))
            {
                Parent.Child.Remove(this);
            }

            Parent = null;
        }

        /// <summary>
        /// Static wrapper over _isRegistered, shared by all instances.
        /// </summary>
        public static bool IsRegistered
        {
            get
            {
                return _isRegistered;
            }

            set
            {
                _isRegistered = value;
            }
        }

        /// <summary>
        /// Reads a text file under Game.WriteFolder into key, then type, then a list of player
        /// names. Each block is four kinds of line: an int key, a type string, a count, then that
        /// many names. Example block: "3", "bat", "2", "A", "B".
        /// </summary>
        public Dictionary<int, Dictionary<string, List<string>>> LoadDefaults(string filename)
        {
            // A missing file is first created empty through SaveDefaults, so the read below finds
            // an empty file and returns an empty dictionary.
            if (!System.IO.File.Exists(Game.WriteFolder + filename))
                this.SaveDefaults(filename, new Dictionary<int, Dictionary<string, List<string>>>());

            var list = new Dictionary<int, Dictionary<string, List<string>>>();
            var reader = new Utility.FastFileReader(Game.WriteFolder + filename);

            while (!reader.EndOfStream)
            {
                string keyLine = reader.ReadLine();

                // An empty line ends reading, even if more data follows it.
                if (string.IsNullOrEmpty(keyLine))
                    break;

                // int.Parse throws on a malformed key or count line, and that exception reaches
                // the caller.
                int key = int.Parse(keyLine);
                string stype = reader.ReadLine();
                int len = int.Parse(reader.ReadLine());
                List<string> names = new List<string>();

                for (int i = 0; i < len; i++)
                {
                    string name = reader.ReadLine();

                    // Names not found in the player description list are skipped, but they are
                    // still read, so the block stays aligned with its count.
                    if (PlayerDescriptionManager.Instance.List.ContainsKey(name))
                        names.Add(name);
                }

                if (!list.ContainsKey(key))
                    list.Add(key, new Dictionary<string, List<string>>());

                if (!list[key].ContainsKey(stype))
                    list[key].Add(stype, new List<string>());

                // A later block with the same key and type replaces the earlier list instead of
                // adding to it.
                list[key][stype] = names;
            }

            reader.Close();

            return list;
        }

        /// <summary>
        /// Writes the format that LoadDefaults reads: one block per key and type pair, with key,
        /// type, count and then the names, each on its own line. An empty dictionary gives an empty
        /// file.
        /// </summary>
        public void SaveDefaults(string filename, Dictionary<int, Dictionary<string, List<string>>> list)
        {
            // The StreamWriter overwrites any existing file at this path.
            System.IO.StreamWriter writer = new System.IO.StreamWriter(Game.WriteFolder + filename);

            foreach (int i in list.Keys)
            {
                foreach (string st in list[i].Keys)
                {
                    writer.WriteLine(i);
                    writer.WriteLine(st);
                    writer.WriteLine(list[i][st].Count);

                    for (int j = 0; j < list[i][st].Count; j++)
                    {
                        writer.WriteLine(list[i][st][j]);
                    }
                }
            }

            writer.Close();
        }

        public int SplitCount
        {
            get
            {
                return splitCount;
            }

            set
            {
                splitCount = value;
            }
        }

        public bool IsSplit
        {
            get
            {
                return isSplit;
            }

            set
            {
                isSplit = value;
            }
        }

        public int DomesticPool
        {
            get
            {
                return domesticPool;
            }

            set
            {
                domesticPool = value;
            }
        }

        public string DomesticStage
        {
            get
            {
                return domesticStage;
            }

            set
            {
                domesticStage = value;
            }
        }

        public string DomesticLeague
        {
            get
            {
                return domesticLeague;
            }

            set
            {
                domesticLeague = value;
            }
        }

        public string[] OfficiatingUmpires
        {
            get
            {
                return officiatingUmpires;
            }

            set
            {
                officiatingUmpires = value;
            }
        }

        public bool SimulateFromStart
        {
            get
            {
                return simulateFromStart;
            }

            set
            {
                simulateFromStart = value;
            }
        }

        public float Concentration
        {
            get
            {
                return concetrantion;
            }

            set
            {
                concetrantion = value;
            }
        }

        public Vector3D Circle
        {
            get
            {
                return circle;
            }

            set
            {
                circle = value;
            }
        }

        public bool UsedSim
        {
            get
            {
                return usedSim;
            }

            set
            {
                usedSim = value;
            }
        }

        public float LastSimTime
        {
            get
            {
                return lastSimTime;
            }

            set
            {
                lastSimTime = value;
            }
        }

        public int LastSimOver
        {
            get
            {
                return lastSimOver;
            }

            set
            {
                lastSimOver = value;
            }
        }

        public string TournamentName
        {
            get
            {
                return tournamentName;
            }

            set
            {
                tournamentName = value;
            }
        }

        public int LastPool
        {
            get
            {
                return lastPool;
            }

            set
            {
                lastPool = value;
            }
        }

        public GameStateSimulate Simulation
        {
            get
            {
                return simulation;
            }
        }

        public int QuickSimInn
        {
            get
            {
                return quickSimInn;
            }

            set
            {
                quickSimInn = value;
            }
        }

        public float QuickSimEnd
        {
            get
            {
                return quickSimEnd;
            }

            set
            {
                quickSimEnd = value;
            }
        }

        public bool SimulateUntilGame
        {
            get
            {
                return simUntilGame;
            }

            set
            {
                simUntilGame = value;
            }
        }

        public bool QuickSim
        {
            get
            {
                return quickSim;
            }

            set
            {
                this.quickSim = value;

                // Turning quick simulation on marks the current inning as simulated, provided the
                // inning index is valid and its statistics exist. Turning it off does not clear
                // that mark.
                if (this.quickSim && this.InningNumber != -1 && this.InningStatistics != null && this.InningNumber < this.InningStatistics.Length && this.InningStatistics[this.InningNumber] != null)
                    this.InningStatistics[this.InningNumber].WasSimulated = 1;
            }
        }

        public bool IsNetworked
        {
            get
            {
                return isNetworked;
            }

            set
            {
                isNetworked = value;
            }
        }

        public string HostTeam
        {
            get
            {
                return hostTeam;
            }

            set
            {
                hostTeam = value;
            }
        }

        public string HostName
        {
            get
            {
                return hostName;
            }

            set
            {
                hostName = value;
            }
        }

        public bool IsHosting
        {
            get
            {
                return isHosting;
            }

            set
            {
                isHosting = value;
            }
        }

        public bool IsChallenge
        {
            get
            {
                return isChallenge;
            }

            set
            {
                isChallenge = value;
            }
        }

        public string ChallengeName
        {
            get
            {
                return challengeName;
            }

            set
            {
                challengeName = value;
            }
        }

        public int SimThreshold
        {
            get
            {
                // Test matches use a fixed threshold of 60. Other modes use a quarter of
                // OldMaximumOvers, truncated. Example: 50 overs gives 12, 20 overs gives 5.
                if (Mode == GameMode.Test)
                    return 60;

                return (int)(0.25f * OldMaximumOvers);
            }
        }

        public float Fade
        {
            get
            {
                return fade;
            }

            set
            {
                fade = value;
            }
        }

        public bool Test
        {
            get
            {
                return test;
            }

            set
            {
                test = value;
            }
        }

        public int BallsToFace
        {
            get
            {
                return ballsToFace;
            }

            set
            {
                ballsToFace = value;
            }
        }

        public PracticeBallLength PracticeLength
        {
            get
            {
                return practiceLength;
            }

            set
            {
                practiceLength = value;
            }
        }

        public PracticeBallSpeed PracticeSpeed
        {
            get
            {
                return practiceSpeed;
            }

            set
            {
                practiceSpeed = value;
            }
        }

        public PracticeBallType PracticeType
        {
            get
            {
                return practiceType;
            }

            set
            {
                practiceType = value;
            }
        }

        public bool IsCareer
        {
            get
            {
                return isCareer;
            }

            set
            {
                isCareer = value;

                // Setting this true also sets static career flags on PlayerDescriptionManager and
                // TeamManager. Setting it false leaves those flags unchanged.
                if (isCareer)
                {
                    PlayerDescriptionManager.lastWasCareer = true;
                    TeamManager.wasCareer = true;
                }
            }
        }

        public PracticeMode IsPracticing
        {
            get
            {
                return isPracticing;
            }

            set
            {
                isPracticing = value;
            }
        }

        public float Deteriorate
        {
            get
            {
                return deteriorate;
            }

            set
            {
                deteriorate = value;
            }
        }

        public Clouds Cloud
        {
            get
            {
                return clouds;
            }

            set
            {
                clouds = value;
            }
        }

        public int InningBreak
        {
            get
            {
                return inningBreak;
            }

            set
            {
                inningBreak = value;
            }
        }

        public int Over
        {
            get
            {
                return over;
            }

            set
            {
                over = value;
            }
        }

        public bool HitPadReplay
        {
            get
            {
                return hitPadReplay;
            }

            set
            {
                hitPadReplay = value;
            }
        }

        public bool RunoutReplay
        {
            get
            {
                return runoutReplay;
            }

            set
            {
                runoutReplay = value;
            }
        }

        public int Distance
        {
            get
            {
                return distance;
            }

            set
            {
                distance = value;
            }
        }

        public int Info
        {
            get
            {
                return info;
            }

            set
            {
                info = value;
            }
        }

        public float[,] Rough
        {
            get
            {
                return rough;
            }

            set
            {
                rough = value;
            }
        }

        public void AddExcitement(float v)
        {
            // Keeps only the six most recent values. Adding a seventh drops the oldest, so the
            // list never holds more than six.
            excitement.Add(v);

            while (excitement.Count > 6)
                excitement.RemoveAt(0);
        }

        public int DuckworthLewisRuns
        {
            get
            {
                return dlTargetRuns;
            }

            set
            {
                dlTargetRuns = value;
            }
        }

        public int KnockoutStage
        {
            get
            {
                return knockoutStage;
            }

            set
            {
                knockoutStage = value;
            }
        }

        public int BestOf
        {
            get
            {
                return bestOf;
            }

            set
            {
                bestOf = value;
            }
        }

        public int SeriesGames
        {
            get
            {
                return seriesGames;
            }

            set
            {
                seriesGames = value;
            }
        }

        public string TournamentLocation
        {
            get
            {
                return tournamentLocation;
            }

            set
            {
                tournamentLocation = value;
            }
        }

        public List<string> TournamentResult
        {
            get
            {
                return tournamentResult;
            }

            set
            {
                tournamentResult = value;
            }
        }

        public TournamentStages TournamentStage
        {
            get
            {
                return tournamentStage;
            }

            set
            {
                tournamentStage = value;
            }
        }

        public string TournamentWinner
        {
            get
            {
                return tournamentWinner;
            }

            set
            {
                tournamentWinner = value;
            }
        }

        public bool IsTournamentDone
        {
            get
            {
                return isTournamentDone;
            }

            set
            {
                isTournamentDone = value;
            }
        }

        public bool IsSeries
        {
            get
            {
                return isSeries;
            }

            set
            {
                isSeries = value;

                // Series and tournament are kept mutually exclusive. Setting this true clears
                // isTournament, while setting it false leaves isTournament as it was.
                if (isSeries)
                    isTournament = false;
            }
        }

        public bool IsTournament
        {
            get
            {
                return isTournament;
            }

            set
            {
                this.isTournament = value;

                // The mirror of IsSeries: setting this true clears isSeries, and setting it false
                // changes nothing else.
                if (isTournament)
                    isSeries = false;
            }
        }

        /// <summary>
        /// Returns the live fixture dictionary, so callers can change fixtures in place. makeSame
        /// shares this same dictionary with other instances.
        /// </summary>
        public Dictionary<string, List<TournamentFixture>> TournamentFixtures
        {
            get
            {
                return fixture;
            }
        }
    }
}
