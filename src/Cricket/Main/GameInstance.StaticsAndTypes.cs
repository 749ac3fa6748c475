/*
 * Holds the static state shared by every GameInstance, together with small data types. That state
 * covers stick input, camera vectors, screen shake, sound flags and volumes, and lookup tables
 * indexed by the GameMode values. BallStatistics records one delivery: its result, runs, text
 * fields and flight path. It has two line-per-field text formats. Save and Read cover every stored
 * field plus the path. Serialize and Deserialize cover an eight-line subset. Each writer must stay
 * in step, line for line, with its reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Utility.Input;
using Cricket.Main.UI;
using SkiaSharp;
using Cricket.Utility;
using Cricket.Utility.Maths;
using Utility.Graphics;
using Cricket.Resources.Maths;
using System.Collections.Concurrent;
using Microsoft.AppCenter.Crashes;
using Plugin.InAppBilling;
using System.Xml.Serialization;


namespace Cricket.Main
{
  public partial class GameInstance
  {
    /// <summary>
    /// Three string fields with no behaviour of their own.
    /// </summary>
    public class LastDelivery
    {
      public string Bat0;
      public string Bat1;
      public string Bowl;
    }
    /// <summary>
    /// Clears this instance's render flag, clears Game.shouldRender and raises
    /// Game.suppressNextRender in one call, so callers set all three together.
    /// </summary>
    public void SkipRender()
    {
      render = false;
      Game.shouldRender = false;
      Game.suppressNextRender = true;
    }
    public void SlowDown(float time)
    {
    }


    /// <summary>
    /// Entry type for soundQueue, holding the queued timestamp alongside a delay, volume, sound
    /// type and key.
    /// </summary>
    public class DelayedSound
    {
      public int type;
      public string key;
      public DateTime queued;
      public int delay;
      public float volume;
    }

    [Serializable()]
    public class WorkBundle
    {
      public System.Exception Exception;
      public GameState State; // The current state, whether that's a sim or career mode
      public Action Callback; // The callback to fire when this has finished
      public int Retries;       // Retry this command it fails
      public string Tag;          // So that it can be identified on retry
      public bool Critical; // Critical errors stop the game
      /// <summary>
      /// Every parameter is optional, so new WorkBundle() has a null state, callback and tag, is
      /// not critical and has zero retries; Exception is always left null here.
      /// </summary>
      public WorkBundle(GameState _state = null, Action _callback = null, string _tag = null, bool _critical = false)
      {
        State = _state;
        Callback = _callback;
        Retries = 0;
        Tag = _tag;
        Critical = _critical;
      }
    };

    /// <summary>
    /// Stick arrays start null and stay null until assigned, so readers must check before indexing.
    /// </summary>
    public static float[] PrevLeftStick = null;
    public static float[] LeftStick = null;
    public static float[] RightStick = null;

    public static int StateVersion = 0;

    [NonSerialized]
    public static ConcurrentQueue<DelayedSound> soundQueue = new ConcurrentQueue<DelayedSound>();
    public static int MIN_FPS = 1;

    [NonSerialized]
    public static GameInstance ActiveInstance = null;
    public static bool paused = false;
    public static string APPFOLDER = "";
    public static bool Ignore = false;
    public static bool VERBOSE = false;

    /// <summary>
    /// Each mode's integer value indexes GAME_MODE_ID, VALID_MODE_ID and REGISTERED_MODE, which all
    /// have 15 entries. For example, OneDay = 2 gives "ODI", valid and registered, while Beach = 13
    /// gives "Beach", valid but not registered. A new mode needs an entry at the same index in all
    /// three arrays.
    /// </summary>
    public enum GameMode { Slog = 0, T20 = 1, OneDay = 2, Test = 3, Tournament = 4, Career = 5, None = 6, Pro40 = 7, Pro45 = 8, Split = 9, Tag10 = 10, Tag11 = 11, Tag12 = 12, Beach = 13, HongKongSixes = 14 };
    public enum PracticeBallLength { Full = 0, Good = 1, Short = 2 };
    public enum PracticeBallSpeed { Slow = 0, Medium = 1, Fast = 2 };
    public enum PracticeBallType { Normal = 0, OffSpin = 1, LegSpin = 2, ArmBall = 3, TopSpin = 4, Flipper = 5, SeamLeg = 6, SeamOff = 7, SwingOff = 8, SwingLeg = 9 };
    public enum PracticeMode { Batting = 0, Bowling = 1, None = 2 };
    public enum TournamentStages { Pool = 0, Quarters = 1, Semis = 2, Finals = 3 };
    /// <summary>
    /// Some display names differ from the enum names: Pro45 shows as "List A" and Tag10 to Tag12 as
    /// "2-Day" to "4-Day". Tournament, Career and None use underscore-wrapped names.
    /// </summary>
    public static string[] GAME_MODE_ID = new string[] { "Slog", "T20", "ODI", "Test", "_TOURNAMENT_", "_CAREER_", "_NONE_", "Pro40", "List A", "Split", "2-Day", "3-Day", "4-Day", "Beach", "Hong Kong 6's" };
    public static bool[] VALID_MODE_ID = new bool[] { true, true, true, true, false, false, false, false, false, false, false, false, false, true, true };
    public static bool[] REGISTERED_MODE = new bool[] { true, true, true, false, false, false, false, false, false, false, false, false, false, false, false };
    public static string[] TEAM_TYPE_ID = new string[] { "International", "IPL", "Domestic" };
    public static string[] TIME_ID = new string[] { "Day", "Day/Night" };
    /// <summary>
    /// Holds each value from 0 to 7 exactly once, so it maps an index in 0..7 to another index in
    /// the same range.
    /// </summary>
    public static char[] WIND_DIR = { (char)1, (char)5, (char)3, (char)4, (char)0, (char)6, (char)2, (char)7 };

    public static int tutorialIndex = -1;

    public static float revTime = 0;
    public static float TIME_UPDATE = 1.05f;
    public static float TIME_UPDATE2 = 86;
    public static int ROUGH_W = 20;
    public static int ROUGH_H = 40;

    public static bool StopNext = false;
    public static bool IsDemo = false;
    public static bool LimitedVALROLIX = false;
    public static bool LimitedCaldaVik = false;
    public static bool _isRegistered = true;



    public static int crowdSample = -1;

    public static int CROWD_SOUNDS = 5;
    public static int CHEER_SOUNDS = 2;
    public static int BOO_SOUNDS = 2;
    public static int OH_SOUNDS = 1;

    /// <summary>
    /// Shared generator taken from Random.Rand, so every user of rnd draws from one sequence.
    /// </summary>
    static Resources.Maths.MersenneTwister rnd = Cricket.Resources.Maths.Random.Rand;

    public static string LastLoad = null;

    /// <summary>
    /// Objects used only as lock targets; drawLock, further down, is a second one.
    /// </summary>
    public static object locker = new object();

    /// <summary>
    /// Nested lookup from a string key, then two integer keys, to a float. It is null until
    /// something creates it.
    /// </summary>
    public static Dictionary<string, Dictionary<int, Dictionary<int, float>>> CacheVZ = null;
    public static int Skipped = 0;
    public static int Total = 0;




    public static Vector3D prevEye = new Vector3D();
    public static Vector3D eye = new Vector3D();
    public static Vector3D target = new Vector3D();
    public static Vector3D up = new Vector3D();
    public static bool USE_SCREENSHAKE = false;
    public static float ScreenShakeTime = 0f;
    public static float ScreenShake = 0f;
    public static float SHAKE_FORCE = 10f;
    /// <summary>
    /// The tick count is cast to int, which keeps only its low 32 bits as the seed.
    /// </summary>
    public static System.Random r = new System.Random((int)DateTime.Now.Ticks);
    public static bool Wireframe = false;

    public static bool autoSave = false;
    public static bool checkLBW = false;
    public static bool checkCatch = false;
    public static bool throwup = false;
    public static int celebrate = -1;
    public static bool checkNoBall = false;
    public static bool onfield = false;
    public static object drawLock = new object();

    /// <summary>
    /// Stays -1 until some code records the main thread's id.
    /// </summary>
    public static int mainThreadId = -1;

    public static bool IsPlayingMenu = false;
    public static int SoundMenuID = -1;
    public static float SoundMenuVol = 1f;

    public static bool IsPlayingCrowd = false;
    public static int SoundCrowdID = -1;
    public static float SoundCrowdVol = 1f;

    public static float DEFAULT_CROWD_VOL = 0.125f;
    public static float DEFAULT_MENU_VOL = 0.33f;
  }

  [Serializable()]
  public class CareerItem
  {
    public int Cost;
    public int Paid;
    public float Interest;
    public string Name;
    public DateTime Purchased;
    /// <summary>
    /// Counts whole days since Purchased by the local clock, truncated toward zero. For example, a
    /// purchase 36 hours ago gives 1. A Purchased time in the future gives 0 or less.
    /// </summary>
    public int Age { get { return (int)DateTime.Now.Subtract(Purchased).TotalDays; } }
  }


  [Serializable()]
  public class CareerSponsorship
  {
    public DateTime Start;
    public int Duration;
    public int Amount;
    public string Name;
  }

  /// <summary>
  /// One delivery's record. Its fields are filled through properties, then written out with Save or
  /// Serialize.
  /// </summary>
  [Serializable()]
  public class BallStatistics
  {
    protected List<Vector3D> path;
    public enum BallResult { Default = 0, Dot = 1, Wide = 2, FourWides = 3, NoBall = 4, FourNoBalls = 5, Wicket = 6, Bye = 7, LegBye = 8, WideLegBye = 9, WideBye = 10, NoBallLegBye = 11, NoBallBye = 12 };
    protected BallResult result;
    protected int runs;
    protected string id;
    protected string aux;
    protected string shot;
    protected string field;
    protected bool noball;
    protected float speed;
    protected string intro;
    protected string batsman;
    protected string fielder;
    protected bool dived;
    public enum BatResult { None = 0, Edged = 1, InsideEdged = 2, BottomEdged = 3, TopEdged = 4, LeadingEdged = 5, MissedStumping = 6, DroppedCatch = 7 };
    protected BatResult batResult;
    /// <summary>
    /// Ball colour numbers as OptionsManager.BallColour stores them.
    /// </summary>
    public static class Colour { public const int White = 0, CherryRed = 1, Pink = 2, Yellow = 3; }
    private float speedOffBat;
    /// <summary>
    /// These two flags are not written by Save or Serialize, so they are lost on reload.
    /// </summary>
    public bool wasRunningBack = false;
    public bool wasRunning = false;

    /// <summary>
    /// False for every wide and no-ball variant; Dot, Default, Wicket, Bye and LegBye count as
    /// valid. Only Result is checked, not the noball flag, but setting IsNoBall to true already
    /// moves Result to a no-ball value.
    /// </summary>
    public bool Valid { get { return Result != BallResult.Wide && Result != BallResult.FourWides && Result != BallResult.NoBall && Result != BallResult.FourNoBalls && Result != BallResult.WideBye && Result != BallResult.WideLegBye && Result != BallResult.NoBallLegBye && Result != BallResult.NoBallBye; } }
    /// <summary>
    /// Walks back from the last point in steps of detail, prepending each one, so order is kept and
    /// the last point always survives. For example, with 10 points and detail 3 it keeps indexes 0,
    /// 3, 6 and 9; with 11 points it keeps 1, 4, 7 and 10. The detail value must be at least 1, or
    /// i never drops below zero. A null path becomes an empty list.
    /// </summary>
    public void Simplify(int detail)
    {
      List<Vector3D> vector = new List<Vector3D>();
      if (path != null)
      {
        for (int i = path.Count - 1; i >= 0;)
        {
          vector.Insert(0, path[i]);
          i -= detail;
        }
        // Empties the old list object itself, which also empties any copy made by Copy, since Copy
        // shares that list.
        path.Clear();
      }
      path = vector;
    }
    public string Fielder
    {
      get
      {
        return fielder;
      }
      set
      {
        fielder = value;
      }
    }
    public float SpeedOffBat
    {
      get
      {
        return speedOffBat;
      }
      set
      {
        speedOffBat = value;
      }
    }
    public BatResult BResult
    {
      get
      {
        return batResult;
      }
      set
      {
        batResult = value;
      }
    }
    public bool Dived
    {
      get
      {
        return dived;
      }
      set
      {
        dived = value;
      }
    }
    public string Batsman
    {
      get
      {
        return batsman;
      }
      set
      {
        batsman = value;
      }
    }
    public List<Vector3D> Path
    {
      get
      {
        return path;
      }
      set
      {
        path = value;
      }
    }
    public string Intro
    {
      get
      {
        return intro;
      }
      set
      {
        intro = value;
      }
    }
    public string Field
    {
      get
      {
        return this.field;
      }
      set
      {
        this.field = value;
      }
    }
    public float Speed
    {
      get
      {
        return speed;
      }
      set
      {
        speed = value;
      }
    }
    public bool IsNoBall
    {
      get
      {
        return noball;
      }
      set
      {
        noball = value;
        // Setting true forces Result to NoBall unless it is already one of the four no-ball
        // variants, which keeps Valid consistent. Setting false leaves Result unchanged.
        if (noball && result != BallResult.NoBall && result != BallResult.FourNoBalls && result != BallResult.NoBallBye && result != BallResult.NoBallLegBye)
        {
          result = BallResult.NoBall;
        }
      }
    }
    public string Shot
    {
      get
      {
        return shot;
      }
      set
      {
        shot = value;
      }
    }
    /// <summary>
    /// Writes eight lines in the order Deserialize reads them; noball, dived, batResult,
    /// speedOffBat, fielder, batsman and the path are not included.
    /// </summary>
    public void Serialize(StringBuilder dat)
    {
      dat.AppendLine(((int)result).ToString());
      dat.AppendLine(runs.ToString());
      dat.AppendLine(id);
      dat.AppendLine(aux);
      dat.AppendLine(speed.ToString());
      dat.AppendLine(shot);
      dat.AppendLine(field);
      dat.AppendLine(intro);
    }
    /// <summary>
    /// Writes fourteen fixed lines, then a point count, then one "X;Y;Z" line per point, all in the
    /// order Read expects. Booleans are written as 1 or 0, and a null batsman as an empty line.
    /// </summary>
    public void Save(StreamWriter dat)
    {
      dat.WriteLine((int)result);
      dat.WriteLine(runs);
      dat.WriteLine(id);
      dat.WriteLine(aux);
      dat.WriteLine(speed);
      dat.WriteLine(shot);
      dat.WriteLine(field);
      dat.WriteLine(noball ? 1 : 0);
      dat.WriteLine(intro);
      dat.WriteLine(dived ? 1 : 0);
      dat.WriteLine((int)batResult);
      dat.WriteLine(speedOffBat);
      dat.WriteLine(fielder);
      dat.WriteLine(batsman != null ? batsman : "");
      dat.WriteLine(path.Count);
      for (int i = 0; i < path.Count; ++i)
      {
        dat.WriteLine(path[i].X.ToString() + ";" + path[i].Y.ToString() + ";" + path[i].Z.ToString());
      }
    }
    /// <summary>
    /// Mirrors Save line for line. A boolean line is true only when it equals "1" exactly. The path
    /// is rebuilt from the count line by splitting each point on ';'.
    /// </summary>
    public void Read(FastFileReader dat)
    {
      int res = int.Parse(dat.ReadLine());
      result = (BallResult)res;
      runs = int.Parse(dat.ReadLine());
      id = dat.ReadLine();
      aux = dat.ReadLine();
      speed = float.Parse(dat.ReadLine());
      shot = dat.ReadLine();
      field = dat.ReadLine();
      noball = dat.ReadLine().CompareTo("1") == 0;
      intro = dat.ReadLine();
      dived = dat.ReadLine().CompareTo("1") == 0;
      batResult = (BatResult)int.Parse(dat.ReadLine());
      speedOffBat = float.Parse(dat.ReadLine());
      fielder = dat.ReadLine();
      batsman = dat.ReadLine();
      int cnt = int.Parse(dat.ReadLine());
      path = new List<Vector3D>();
      for (int i = 0; i < cnt; ++i)
      {
        string[] v = dat.ReadLine().Split(';');
        path.Add(new Vector3D(float.Parse(v[0]), float.Parse(v[1]), float.Parse(v[2])));
      }
    }
    /// <summary>
    /// Reads only the eight lines Serialize writes; every other field keeps its current value.
    /// </summary>
    public void Deserialize(StringReader dat)
    {
      int res = int.Parse(dat.ReadLine());
      result = (BallResult)res;
      runs = int.Parse(dat.ReadLine());
      id = dat.ReadLine();
      aux = dat.ReadLine();
      speed = float.Parse(dat.ReadLine());
      shot = dat.ReadLine();
      field = dat.ReadLine();
      intro = dat.ReadLine();
    }
    /// <summary>
    /// A new delivery starts as a Dot with zero runs, empty id and aux, and an empty path, while
    /// the other string fields stay null.
    /// </summary>
    public BallStatistics()
    {
      result = BallResult.Dot;
      runs = 0;
      id = "";
      aux = "";
      speed = 0;
      path = new List<Vector3D>();
    }
    /// <summary>
    /// Copies only Result, Runs and Path. Path is the same list object, not a new list, and every
    /// other field keeps the constructor defaults.
    /// </summary>
    public BallStatistics Copy()
    {
      BallStatistics res = new BallStatistics();
      res.Result = this.Result;
      res.Runs = this.Runs;
      res.Path = this.Path;
      return res;
    }
    public BallResult Result
    {
      get
      {
        return result;
      }
      set
      {
        result = value;
      }
    }
    public int Runs
    {
      get
      {
        return runs;
      }
      set
      {
        runs = value;
      }
    }
    public string ID
    {
      get
      {
        return id;
      }
      set
      {
        id = value;
      }
    }
    public string Aux
    {
      get
      {
        return aux;
      }
      set
      {
        aux = value;
      }
    }

    /// <summary>
    /// Builds a scoring code from runs plus result suffixes. For example, 1 run as a Bye gives
    /// "1B", 2 runs as a WideBye gives "WD+2B", and 0 runs as a Wicket goes from "0W" to "W". The
    /// noball flag adds "NB" even when Result itself is not NoBall.
    /// </summary>
    public string ToString()
    {
      string res = runs.ToString();

      if (result == BallResult.Bye)
        res += "B";
      if (result == BallResult.LegBye)
        res += "LB";
      if (result == BallResult.Wide)
        res += "WD";
      if (result == BallResult.WideBye)
        res = "WD+" + res + "B";
      if (result == BallResult.WideLegBye)
        res = "WD+" + res + "LB";
      if (result == BallResult.NoBallBye)
        res = "NB+" + res + "B";
      if (result == BallResult.NoBallLegBye)
        res = "NB+" + res + "LB";
      if (result == BallResult.NoBall || noball)
        res += "NB";
      if (result == BallResult.Wicket)
        res += "W";
      if (result == BallResult.FourNoBalls)
        res += "4NB";
      if (result == BallResult.FourWides)
        res += "4WD";
      // Strips leading zeros but always keeps one character, so a Dot with 0 runs stays "0" while
      // "0WD" becomes "WD".
      while (res.Length > 1 && res[0] == '0')
      {
        res = res.Remove(0, 1);
      }
      return res;
    }
  }
}
