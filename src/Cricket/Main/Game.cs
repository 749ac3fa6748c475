/*
 * Drives the app's startup and its per-frame loop on Android. The constructor loads core options
 * and descriptions, Init opens the OpenGL window, and window_Load sets GL state and starts a
 * remote asset version check. Each update tick calls LoadNext, which first downloads any files
 * named in the server's asset list into the write folder. It then loads sprite sheets, data and
 * models one step per tick, and finally Load, Setup and Start create and run the game instance.
 * Each render frame runs the head of the tutorial, loader or modal queue in that priority, or
 * otherwise advances the game and draws sliding toast messages.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Cricket.Main.GameObject;
using Cricket.Main.GameObject.Config;
using Cricket.Main.UI;
using Cricket.Utility;
using OpenTK;
using OpenTK.Graphics.ES11;
using Resources.Fonts;
using Resources.Sprites;
using Utility.Graphics;
using Utility.Input;
using static Android.App.ActionBar;

namespace Cricket.Main
{
  [Serializable]
  public class Game
  {
    public static string VERSION = "3.018";
    /// <summary>
    /// Holds the same version as VERSION, written as an integer with the dot removed.
    /// </summary>
    public static int IVERSION = 3018;
    /// <summary>
    /// Prefix joined to the data paths that the constructor and LoadNext load; SetURL replaces it.
    /// </summary>
    public static String APPFOLDER = "";
    public static bool ChargeForSim = false;
    public static int MIN_TIMING_BAR_WIDTH = 20;

    /// <summary>
    /// Career tiers as GameInstance.careerStage counts them (1 to 4); national selection is made
    /// from the top one.
    /// </summary>
    public enum CareerStage { STATE = 4 }

    /// <summary>
    /// The running game, created by Setup and null until local loading finishes; Running and both
    /// toast checks test for null before using it.
    /// </summary>
    public GameInstance instance;

    /// <summary>
    /// Entries still to fetch from the downloaded asset list, one per line after its first;
    /// LoadNext downloads and removes the head entry on each tick.
    /// </summary>
    public List<string> resourceList = new List<string>() { };
    /// <summary>
    /// Index of the next local loading step in LoadNext's switch; RenderLoading also uses it to
    /// pick the label shown under the progress bar.
    /// </summary>
    public int countResourcesLoaded = 0;
    /// <summary>
    /// Step total for the progress bar and for the end check in LoadNext; LoadResources replaces it
    /// with 14 or 32, and a received asset list replaces it with the list's entry count.
    /// </summary>
    public int resourcesToLoad = 31;
    /// <summary>
    /// Last frame's loader and swipe flags, copied at the start of window_Render before those flags
    /// are reset; a suppressed frame uses them to decide whether it still redraws.
    /// </summary>
    public bool didShowLoader = false, didShowSwipe = false;
    /// <summary>
    /// True only while the head loader or modal action is running inside window_Render.
    /// </summary>
    public bool inLoader = false, inModal = false;

    public bool HasLoaded = false;
    /// <summary>
    /// AssetIndex picks the ASSETS entry to request, and ProcessingVersion keeps the version read
    /// from the first list so it can be stored after the downloads finish.
    /// </summary>
    public int AssetIndex = 0, ProcessingVersion = -1;
    /// <summary>
    /// Entry 0 is requested first, and its first line is parsed as the server's asset version;
    /// entry 1 is requested instead when the stored version is more than one behind.
    /// </summary>
    public string[] ASSETS = {
      "asset.version.log",
      "asset.all.log"
    };
    /// <summary>
    /// Message drawn over the loading screen; it is never cleared, and while it is set
    /// MarkAssetVersion stores nothing, so a later launch tries the downloads again.
    /// </summary>
    private string StartupError = null;
    /// <summary>
    /// Failed version-check requests so far; the fourth failure gives up and falls back to local
    /// loading.
    /// </summary>
    private int StartupRetries = 0;
    /// <summary>
    /// 0 means the list request is not yet sent, 1 means the request is awaiting its reply, and 2
    /// means the list was received, which switches the loading label from checking to downloading.
    /// </summary>
    public int CheckedVersion = 0;

    //Game file paths
    public static String PATH_SEPARATOR = "/";
    // The asset server the version check asks for ASSETS; launcher.cfg may name another.
    public static String ServerURL = "https://assets.example/";

    /// <summary>
    /// Data file paths relative to APPFOLDER; EquipmentBDB is the only one without the data folder
    /// prefix.
    /// </summary>
    public static string OptionsINI = "data" + Game.PATH_SEPARATOR + "options.ini";
    public static string SpecialCFG = "data" + Game.PATH_SEPARATOR + "special.cfg";
    public static string BackgroundsBDB = "data" + Game.PATH_SEPARATOR + "backgrounds.bdb";
    public static string SponsorsBDB = "data" + Game.PATH_SEPARATOR + "sponsors.bdb";
    public static string NamesBDB = "data" + Game.PATH_SEPARATOR + "names.bdb";
    public static string SurnamesBDB = "data" + Game.PATH_SEPARATOR + "surnames.bdb";
    public static string SelectionPolicyBDB = "data" + Game.PATH_SEPARATOR + "policy.bdb";
    public static string PitchesBDB = "data" + Game.PATH_SEPARATOR + "pitches.bdb";
    public static string PlayerBDB = "data" + Game.PATH_SEPARATOR + "players.bdb";
    public static string UmpiresBDB = "data" + Game.PATH_SEPARATOR + "umpires.bdb";
    public static string TeamBDB = "data" + Game.PATH_SEPARATOR + "teams.bdb";
    public static string EquipmentBDB = "equipment.bdb";
    public static string InjuriesBDB = "data" + Game.PATH_SEPARATOR + "injuries.bdb";
    public static string ShotsBDB = "data" + Game.PATH_SEPARATOR + "shots.bdb";
    public static string FieldsBDB = "data" + Game.PATH_SEPARATOR + "fields.bdb";
    public static string SeriesBDB = "data" + Game.PATH_SEPARATOR + "series.bdb";
    public static string DomesticBDB = "data" + Game.PATH_SEPARATOR + "domestic.bdb";
    public static string RegionalBDB = "data" + Game.PATH_SEPARATOR + "regional.bdb";
    public static string StatsSQL = "data" + Game.PATH_SEPARATOR + "stats.sql";

    public static string DefaultUser = "fenlabex";

    /// <summary>
    /// Loading makes window_Update call LoadNext on each tick and makes window_Render show the
    /// loading screen; LoadingFromRemote selects the download branch in both LoadNext and
    /// RenderLoading.
    /// </summary>
    public static bool Loading = false;
    public static bool LoadingFromRemote = false;

    /// <summary>
    /// Render actions shown over the game; window_Render invokes only the first entry, so each
    /// action stays on screen until it removes itself.
    /// </summary>
    public static List<Action> Modal = new List<Action>();
    /// <summary>
    /// TutorialState and TutorialTimestamp are parallel to Tutorial, and window_Render removes
    /// index 0 from all three together to keep them aligned.
    /// </summary>
    public static List<GameState> TutorialState = new List<GameState>();
    public static List<Action> Tutorial = new List<Action>();
    public static List<DateTime> TutorialTimestamp = new List<DateTime>();

    /// <summary>
    /// When set, the end of the current frame clears Game.shouldRender, so the frame is only posted
    /// if a loader or swipe was shown outside an in-game state; every queue change sets it.
    /// </summary>
    public static bool suppressNextRender = false;
    /// <summary>
    /// Static request to post the frame; window_Render declares a local of the same name, so this
    /// field must be written as Game.shouldRender there.
    /// </summary>
    public static bool shouldRender = true, showedSwipe = false;
    /// <summary>
    /// A message that slides in at the bottom of the screen, holds, then slides out, animated by
    /// ShowToast. Dir is -1 while entering, 0 while holding and 1 while leaving. Len counts the
    /// characters revealed so far for toasts with a speaker image.
    /// </summary>
    public class Toast
    {
      public bool PlayedSound = false;
      public string Text;
      public float Y;
      public int Dir, Len;
      public float Speed, Timer;
      public string Sound;
      public string ImagePath, SpeakerImage;

      public Toast(string text, string imagePath, string sound, string speaker = null)
      {
        Text = text;
        // Speaker toasts draw their image from Y - 50, so they start 50 further past the edge to
        // keep that image out of view as well.
        Y = speaker != null ? OpenGL.INNER_HEIGHT + 50 : OpenGL.INNER_HEIGHT;
        Dir = -1;
        Len = 0;
        Speed = 1;
        Timer = 0;
        Sound = sound;
        ImagePath = imagePath;
        SpeakerImage = speaker;
      }
    }
    /// <summary>
    /// Pending toasts; only the first one is drawn and animated.
    /// </summary>
    public static List<Toast> Toasts = new List<Toast>();
    public static List<Action> Loader = new List<Action>();

    public static Android.Content.Context Context { get { return Android.App.Application.Context; } }

    /// <summary>
    /// Reads a whole file into lines, preferring a write-folder file with the same last path
    /// segment; for data/teams.bdb it checks WriteFolder + teams.bdb before falling back to Asset.
    /// </summary>
    public static string[] AssetToLines(string filename)
    {
      string path = (filename.IndexOf(PATH_SEPARATOR) != -1) ? filename.Substring(filename.LastIndexOf(PATH_SEPARATOR) + 1) : filename;

      FastFileReader f = new FastFileReader((File.Exists(Game.WriteFolder + path)) ? new FileStream(Game.WriteFolder + path, FileMode.Open) : Asset(filename));
      List<string> result = new List<string>();
      while (!f.EndOfStream)
      {
        result.Add(f.ReadLine());
      }

      return result.ToArray();
    }

    /// <summary>
    /// Creates each directory prefix of the path and treats the last element as a file name; for
    /// a/b/c.bdb it creates a/ and then a/b/, and a trailing separator leaves an empty last
    /// element, so every folder is created.
    /// </summary>
    public static void EnsureFolderExists(string path)
    {
      string[] elements = path.Split(new[] { PATH_SEPARATOR }, StringSplitOptions.None);
      string current = "";
      for (int i = 0; i < elements.Length - 1; i++)
      {
        string el = elements[i];
        current += el + PATH_SEPARATOR;
        if (!Directory.Exists(current))
        {
          Directory.CreateDirectory(current);
        }
      }
    }

    /// <summary>
    /// The app data folder with a separator appended, so callers can concatenate file names onto it
    /// directly.
    /// </summary>
    public static string WriteFolder
    {
      get
      {
        string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
        return path + PATH_SEPARATOR;
      }
    }

    /// <summary>
    /// Listing returns the names under a packaged folder, so an empty folder reports false just as
    /// a missing one does.
    /// </summary>
    public static bool AssetFolderExists(string path)
    {
      AssetManager assets = Android.App.Application.Context.Assets;

      return assets.List(path).Length > 0;
    }

    /// <summary>
    /// Regex.IsMatch finds the pattern anywhere in a name unless it is anchored; a pattern such as
    /// .ss matches set_field.ss and also any name containing a character followed by ss.
    /// </summary>
    public static string[] Assets(string path, string pattern)
    {
      AssetManager assets = Android.App.Application.Context.Assets;
      string[] files = assets.List(path);
      List<string> matching = new List<string> { };

      foreach (string file in files)
      {
        if (Regex.IsMatch(file, pattern))
        {
          matching.Add(file);
        }
      }

      return matching.ToArray();
    }

    /// <summary>
    /// Probes by opening the file through Asset, which throws when no source has it; any exception
    /// yields false, and the stream is closed on every path.
    /// </summary>
    public static bool DoesAssetExist(string filename)
    {
      AssetManager assets = Android.App.Application.Context.Assets;
      Stream str = null;
      try
      {
        str = Asset(filename);

        if (str != null)
        {
          str.Close();
          return true;
        }
      }
      catch (Exception)
      {

      }
      finally
      {
        try
        {
          if (str != null)
            str.Close();
        }
        catch (Exception)
        {

        }
      }

      return false;
    }

    /// <summary>
    /// Lookup order: the write folder by last path segment, then the path as given on the file
    /// system, then the packaged assets. A file stream is opened with FileMode.Open, and a missing
    /// packaged asset throws from assets.Open.
    /// </summary>
    public static Stream Asset(string filename)
    {
      string path = (filename.IndexOf(PATH_SEPARATOR) != -1) ? filename.Substring(filename.LastIndexOf(PATH_SEPARATOR) + 1) : filename;
      if (File.Exists(Game.WriteFolder + path))
      {
        return new FileStream(Game.WriteFolder + path, FileMode.Open);
      }
      if (File.Exists(filename))
      {
        return new FileStream(filename, FileMode.Open);
      }

      AssetManager assets = Android.App.Application.Context.Assets;

      // Packaged asset names cannot start with ./ or /, so one leading prefix is stripped.
      if (filename.StartsWith("." + PATH_SEPARATOR))
      {
        filename = filename.Substring(filename.IndexOf(PATH_SEPARATOR) + PATH_SEPARATOR.Length);
      }
      if (filename.StartsWith(PATH_SEPARATOR))
      {
        filename = filename.Substring(filename.IndexOf(PATH_SEPARATOR) + PATH_SEPARATOR.Length);
      }
      // Only the directory part is lower-cased; ./Data/Teams.bdb becomes data/Teams.bdb.
      string fn = filename.Substring(filename.LastIndexOf(PATH_SEPARATOR) + 1);
      string dir = filename.Substring(0, filename.LastIndexOf(PATH_SEPARATOR) + 1).ToLower();
      return assets.Open(dir + fn);
    }

    public static void SetURL(string url)
    {
      Game.APPFOLDER = url;
    }

    /// <summary>
    /// Fixes the main thread's culture to en-GB, so number parsing and formatting do not depend on
    /// the device locale.
    /// </summary>
    public Game()
    {
      CultureInfo ci = new CultureInfo("en-GB");
      Thread.CurrentThread.CurrentCulture = ci;

      Thread.CurrentThread.CurrentUICulture = ci;

      GameEngine.Resources.Sound.SoundManager.Disable = false;

      // One catch covers every load in this block, so the first failure skips the loads after it;
      // the resolution change below still runs.
      try
      {
        SelectionPolicyManager.Instance.Load(Game.APPFOLDER + Game.SelectionPolicyBDB);
        EquipmentDescriptionManager.Instance.Load(Game.APPFOLDER + Game.EquipmentBDB);
        NameManager.Instance.Load(Game.APPFOLDER + Game.NamesBDB);
        RegionalDescriptionManager.Instance.Load(Game.APPFOLDER + Game.RegionalBDB);
        OptionsManager.Instance.Load(Game.APPFOLDER + Game.OptionsINI);
        BackgroundManager.Instance.Load(Game.APPFOLDER + Game.BackgroundsBDB);
        ProfileManager.Instance.CreateSaves();
        Cricket.Main.GameObject.Config.LauncherConfig.Load();
        OptionsManager.Instance.Load(Game.APPFOLDER + Game.OptionsINI);
      }
      catch (Exception) { }

      Startup.ChangeResolution();
    }

    /// <summary>
    /// Call after the constructor. window_Load becomes the window's load callback, and from then on
    /// the render and update handlers drive both loading and drawing.
    /// </summary>
    public void Init()
    {
      OpenGL.Start(this, OptionsManager.Instance.Width, OptionsManager.Instance.Height, 32, true, OptionsManager.Instance.Fullscreen, window_Load);
      OpenGL.window.RenderFrame += window_Render;
      OpenGL.window.UpdateFrame += window_Update;
    }

    public bool Running
    {
      get { return instance != null && !instance.Done; }
    }

    /// <summary>
    /// Runs one loading step per update tick, but only while no loader action is queued, so a
    /// queued loader holds up the loading sequence.
    /// </summary>
    public void window_Update(object sender, EventArgs e)
    {
      if (Loader.Count == 0 && Loading)
      {
        LoadNext();
        return;
      }
    }

    public static void Immediate()
    {
    }

    /// <summary>
    /// Returns true once the loader queue is empty; calling it on an empty queue unpauses the UI
    /// instead of removing anything.
    /// </summary>
    public static bool RemoveLoader(Action callback)
    {
      suppressNextRender = true;

      if (Loader.Count > 0)
        Loader.Remove(callback);
      else
        UICore.Paused = false;

      bool result = Loader.Count == 0;
      if (!result)
        suppressNextRender = true;

      return result;
    }

    /// <summary>
    /// Null when there is no active instance or when its state stack is empty; otherwise returns
    /// the top state.
    /// </summary>
    public static GameState FirstState
    {
      get
      {
        if (GameInstance.ActiveInstance == null || GameInstance.ActiveInstance.State.Count == 0)
          return null;

        return GameInstance.ActiveInstance.PeekIntoState;
      }
    }

    /// <summary>
    /// Queues a loader action and returns it so the caller can later pass it to RemoveLoader.
    /// Unless ignoreModals is set, every queued modal is discarded.
    /// </summary>
    public static Action AddLoader(Action callback, bool ignoreModals = false, bool atStart = false)
    {
      suppressNextRender = true;

      if (atStart)
        Loader.Insert(0, callback);
      else
        Loader.Add(callback);

      if (!ignoreModals && Modal.Count > 0)
      {
        Modal.Clear();
      }
      return callback;
    }

    /// <summary>
    /// Returns true when no modal remains after the removal.
    /// </summary>
    public static bool RemoveModal(Action callback)
    {
      suppressNextRender = true;

      if (Modal.Count > 0)
        Modal.Remove(callback);
      bool result = Modal.Count == 0;
      if (!result)
        suppressNextRender = true;

      return result;
    }

    public static Action AddModal(Action callback, bool atStart = false)
    {
      suppressNextRender = true;

      if (atStart)
        Modal.Insert(0, callback);
      else
        Modal.Add(callback);
      return callback;
    }

    public static void ClearToasts()
    {
      Toasts.Clear();
    }

    /// <summary>
    /// A toast whose text matches a queued one is ignored. A plain toast is inserted before the
    /// first toast with a speaker image, and the sound defaults to notify.
    /// </summary>
    public static void AddToast(string text, string emoji = null, string sound = null, string speaker = null)
    {
      for (int i = 0; i < Toasts.Count; i++)
      {
        if (text.CompareTo(Toasts[i].Text) == 0) return;
      }
      bool done = false;

      //Try insert before any with a speaker
      for (int i = 0; i < Toasts.Count; i++)
      {
        // With a speaker, every entry is skipped, so speaker toasts always go to the end of the
        // queue and keep their order.
        if (speaker != null) continue;

        if (Toasts[i].SpeakerImage != null)
        {
          Toasts.Insert(i, new Toast(text, emoji, sound != null ? sound : "notify", speaker));
          return;
        }
      }

      if (!done)
        Toasts.Add(new Toast(text, emoji, sound != null ? sound : "notify", speaker));
    }

    /// <summary>
    /// Handles a tap on the front toast while it is entering or holding; the tap area is the bottom
    /// 40, or 100 for speaker toasts.
    /// </summary>
    public void CheckToast()
    {
      if (Toasts.Count > 0)
      {
        Toast t = Toasts[0];
        if (t != null && t.Dir < 1 && SDL.LeftButton)
        {
          if (SDL.MouseY >= OpenGL.INNER_HEIGHT - (t.SpeakerImage != null ? 100 : 40))
          {
            // In a chain of speaker toasts, the next toast takes over the current position and
            // timing and starts holding with no text shown, so a tap advances the dialogue without
            // a slide.
            if (Toasts.Count > 1 && Toasts[1].SpeakerImage != null && t.SpeakerImage != null)
            {
              Toasts[1].Dir = 0;
              Toasts[1].Y = t.Y;
              Toasts[1].Len = 0;
              Toasts[1].Timer = t.Timer;
              Toasts[1].Speed = t.Speed;
              Toasts.RemoveAt(0);
              t = null;
            }

            if (t != null)
            {
              t.Dir = 1;
              t.Speed = 1;
              t.Timer = 0;
            }
            SDL.Clear(true, 300);
          }
        }
      }
    }

    /// <summary>
    /// Draws the front toast and advances its animation by ms, the last frame's delta. It plays the
    /// toast's sound once, moves it by Speed * Dir * ms, and steps the state machine from entering
    /// to holding to leaving.
    /// </summary>
    public void ShowToast(float ms)
    {
      if (Toasts.Count > 0)
      {
        Toast t = Toasts[0];
        if (!t.PlayedSound)
        {
          SDL.PlaySound(t.Sound, 1.0f, 0, -1, 1.0f);
          t.PlayedSound = true;
        }
        OpenGL.Init2D();

        OpenGL.SetColour(Color.White);
        OpenGL.DrawBox(0, t.Y, OpenGL.INNER_WIDTH, t.Y + (t.SpeakerImage != null ? 102 : 42), Theme.Darkest);
        global::Resources.Fonts.Font f = Theme.DefaultFont;

        Size size = f.Measure(t.Text);
        OpenGL.SetColour(Colour.White);
        int x = OpenGL.INNER_WIDTH / 2 - size.Width / 2;
        int y = (int)(t.Y + 20 - size.Height / 2);
        // Plain toasts draw one centred line; speaker toasts draw only the first Len characters as
        // wrapped text, and only once they are 20 or more above the bottom.
        if (t.SpeakerImage == null)
          f.Render(x, t.Y + 20 + size.Height / 2, t.Text);
        else
        if (t.Y < OpenGL.INNER_HEIGHT - 20)
          UICore.RenderMultilineText(0, t.Y, OpenGL.INNER_WIDTH - 10 - 105, OpenGL.INNER_HEIGHT, t.Text.Substring(0, t.Len), f);
        if (t.ImagePath != null)
          OpenGL.RenderPointSprite(x - 26, y + 5 + 6, 0, 32, t.ImagePath);
        if (t.SpeakerImage != null)
          UICore.RenderTexture(OpenGL.INNER_WIDTH - 10 - 95, t.Y - 50, OpenGL.INNER_WIDTH - 10, t.Y + 100, t.SpeakerImage, false);

        OpenGL.Stop2D();
        shouldRender = true;
        t.Timer += ms;
        // Speed grows each frame, so at 16 ms per frame an entering toast moves 16, then 20, then
        // 25; it passes 40 on the third frame and is snapped back to the resting position.
        t.Y += t.Speed * t.Dir * ms;
        t.Speed *= (t.Dir < 0) ? 1.25f : 1.5f;
        // One more character is revealed each frame, and Timer is reset, so the hold time only
        // starts counting once the whole text is shown.
        if (t.SpeakerImage != null && t.Len < t.Text.Length)
        {
          t.Len++;
          t.Timer = 0;
        }
        // A toast holds 300 ms, or 1200 ms with a speaker, then starts leaving.
        if (t.Dir == 0 && t.Timer > ((t.SpeakerImage != null) ? 1200 : 300))
        {
          t.Dir = 1;
          t.Speed = 1;
          t.Timer = 0;
        }
        else
        if (t.Dir < 0 && t.Y < OpenGL.INNER_HEIGHT - (t.SpeakerImage != null ? 100 : 40))
        {
          t.Dir = 0;
          t.Speed = 0;
          t.Timer = 0;
          t.Y = OpenGL.INNER_HEIGHT - (t.SpeakerImage != null ? 100 : 40);
        }
        else
        if (t.Dir > 0 && t.Y >= (t.SpeakerImage != null ? OpenGL.INNER_HEIGHT + 50 : OpenGL.INNER_HEIGHT))
        {
          Toasts.RemoveAt(0);
          t = null;
        }
        else
        if (t.Dir > 0 && Toasts.Count > 1 && Toasts[1].SpeakerImage != null && t.SpeakerImage != null)
        {
          Toasts[1].Dir = 0;
          Toasts[1].Y = t.Y;
          Toasts[1].Len = 0;
          Toasts[1].Timer = t.Timer;
          Toasts[1].Speed = t.Speed;
          Toasts.RemoveAt(0);
          t = null;
        }
      }
    }

    /// <summary>
    /// Per-frame render handler, wrapped so that failures are reported. It draws exactly one of:
    /// the head tutorial, the head loader, the head modal, or a game step. It then handles the
    /// loading screen, the swipe overlay, toasts, suppression and finally posting the frame.
    /// </summary>
    public void window_Render(object sender, EventArgs e)
    {
      Teardown.FailWithReport(() =>
      {
      // Delayed sounds and queued jobs are processed every frame before any drawing, even while a
      // queue is shown.
      if (GameInstance.ActiveInstance != null)
      {
        GameInstance.ProcessDelayedSounds();
        GameInstance.ActiveInstance.ProcessJobs();
      }
      didShowLoader = UICore.ShowedLoader;
      didShowSwipe = showedSwipe;
      UICore.ShowedLoader = false;
      UICore.ProgressMsg = null;
      // Local flag for whether this frame drew something; it shadows the static field of the same
      // name.
      bool shouldRender = false;
      showedSwipe = false;
      GameState ps = null;
      bool hasLoader = Loader.Count > 0, hasTutorial = Tutorial.Count > 0, hasModal = Modal.Count > 0;
      // Toasts only take taps when nothing is queued; any tutorial, modal or loader clears every
      // pending toast.
      if (instance != null && !hasTutorial && !hasModal && !hasLoader && Tutorial.Count == 0 && Modal.Count == 0 && Loader.Count == 0)
        CheckToast();
      else
        ClearToasts();
      if (Tutorial.Count > 0)
      {
        SDL.ClearIdle();
        // The top state's faded-out flag is cleared only while the tutorial draws, then restored.
        bool prevFade = instance.PeekIntoState.fadedOut;
        instance.PeekIntoState.fadedOut = false;
        Tutorial[0].Invoke();
        instance.PeekIntoState.fadedOut = prevFade;
        OpenGL.Post();
        Game.shouldRender = false;

        if (SDL.LeftButton)
        {
          SDL.Clear(false, 300);
          // With states present, TutorialState and TutorialTimestamp are only removed in the
          // fade-in callback, after Tutorial itself is removed; with no states they are removed at
          // once.
          if (instance.state.Count > 0)
          {
            Tutorial.RemoveAt(0);
            instance.PeekIntoState.ModalRenderFadeIn(() =>
            {
              instance.PeekIntoState.fadedOut = false;
              Game.TutorialState[0].fadedOut = false;
              Game.TutorialState.RemoveAt(0);
              Game.TutorialTimestamp.RemoveAt(0);
              GameState.StartShowingModalTutorial = false;
            });
          }
          else
          {
            Tutorial.RemoveAt(0);
            Game.TutorialState[0].fadedOut = false;
            Game.TutorialState.RemoveAt(0);
            Game.TutorialTimestamp.RemoveAt(0);
          }
        }
        shouldRender = true;
        SDL.ClearIdle();
      }
      else
      if (Loader.Count > 0)
      {
        inLoader = true;
        SDL.ClearIdle();
        Game.shouldRender = true;
        Loader[0].Invoke();
        shouldRender = true;
        SDL.ClearIdle();
        inLoader = false;
      }
      else
      if (Modal.Count > 0)
      {
        inModal = true;
        SDL.ClearIdle();
        Game.shouldRender = true;
        Modal[0].Invoke();
        shouldRender = true;
        SDL.ClearIdle();
        inModal = false;
      }
      else
      if (Running && !GameStateResumeMenu.Loading && !GameStateFileMenu.Loading && !GameStateFileMenu.Saving)
      {
        Game.shouldRender = false;
        ps = instance.PeekIntoState;
        shouldRender = instance.NextStep();
        if (!showedSwipe)
          GameState.SwipedIn = false;
      }
      // The loading screen is drawn only when nothing else was drawn this frame.
      if (Loading && !shouldRender)
      {
        SDL.ClearIdle();
        RenderLoading();
        shouldRender = true;
        Game.shouldRender = true;
      }

      // Suppression is ignored while loading, so the loading screen is always posted.
      if (Loading) suppressNextRender = false;
      // If nothing was drawn but a render was requested, the swipe overlay alone is drawn so the
      // posted frame is not empty.
      if (!shouldRender && Game.shouldRender)
      {
        OpenGL.Init2D();
        GameState.RenderSwiped(null);
        OpenGL.Stop2D();
        Game.shouldRender = true;
        shouldRender = true;
      }

      if (Game.shouldRender) {
        if (instance != null && !hasTutorial && !hasModal && !hasLoader && Tutorial.Count == 0 && Modal.Count == 0 && Loader.Count == 0)
          ShowToast(instance.lastDelta);
      }

      // A suppressed frame is still posted when a loader or swipe was shown last frame and the top
      // state is not in game, by redrawing the swipe overlay.
      if (suppressNextRender)
      {
          Game.shouldRender = false;
          suppressNextRender = false;
          if (didShowLoader || didShowSwipe)
          if (instance == null || instance.State == null || instance.State.Count == 0 || !OpenGL.IsIngame(instance.PeekIntoState))
          {
            OpenGL.Init2D();
            GameState.RenderSwiped(null);
            OpenGL.Stop2D();
            Game.shouldRender = true;
            shouldRender = true;
          }
        }

      if (shouldRender && Game.shouldRender)
      OpenGL.Post();
      });
    }

    /// <summary>
    /// While downloading, progress counts fetched entries; with 20 entries and 5 left it shows 15
    /// of 20 and 75%. Local loading labels steps 0 to 13 as textures, 14 to 25 as data, 26 to 30 as
    /// models, and 31 onward as database setup.
    /// </summary>
    public void RenderLoading()
    {
      GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

      if (LoadingFromRemote)
      {
        if (CheckedVersion < 2)
          UICore.ShowProgress(resourcesToLoad - resourceList.Count, resourcesToLoad, "Checking version", true, false);
        else
        {
          float amount = (resourcesToLoad - resourceList.Count) / (float)resourcesToLoad;
          UICore.ShowProgress(resourcesToLoad - resourceList.Count, resourcesToLoad, "Downloading assets (" + Math.Round(amount * 100) + "%)", true, false);
        }
      }
      else
      {
        if (countResourcesLoaded < 14)
          UICore.ShowProgress(countResourcesLoaded, resourcesToLoad, "Loading textures", true, false);
        else
        if (countResourcesLoaded < 26)
          UICore.ShowProgress(countResourcesLoaded, resourcesToLoad, "Loading data", true, false);
        else
        if (countResourcesLoaded < 31)
          UICore.ShowProgress(countResourcesLoaded, resourcesToLoad, "Loading models", true, false);
        else
          UICore.ShowProgress(countResourcesLoaded, resourcesToLoad, "Setting up database", true, false);
      }

      if (StartupError != null)
      {
        GameState.SwipedIn = false;
        UICore.ShowMessage(StartupError, Color.Orange);
      }
    }

    /// <summary>
    /// Performs one loading step. The remote branch starts the version request once, then downloads
    /// one list entry per call. The local branch runs the switch case for countResourcesLoaded and
    /// hands over to Load, Setup and Start after the last step.
    /// </summary>
    public void LoadNext()
    {
      if (LoadingFromRemote)
      {
        if (CheckedVersion == 0)
        {
          WebClient wc = new WebClient();
          wc.DownloadStringCompleted += Wc_DownloadStringCompleted;
          // The reply arrives in Wc_DownloadStringCompleted; until then the asset list is empty,
          // so these calls do nothing more.
          wc.DownloadStringAsync(new Uri(ServerURL + ASSETS[AssetIndex]));
          CheckedVersion = 1;
        }
        if (resourceList.Count > 0)
        {
          // Empty entries, such as one left by a trailing newline in the list, are skipped but
          // still removed.
          if (!string.IsNullOrEmpty(resourceList[0]))
          for (int i = 0; i < 5; i++)
          {
            try
            {
              using (var webClient = new WebClient())
              {
                // For an entry ending in shots.bdb@data\extra, filename is shots.bdb, path is
                // data/extra, and the download address is everything before the @.
                String[] parts = resourceList[0].Split('/');
                String f = parts[parts.Length - 1];
                String filename = f.Split('@')[0];
                String path = f.Split('@')[1].Replace('\\', '/').Trim();
                // An entry whose target resolves outside the write folder is not downloaded, and
                // the retry loop ends for it.
                if (!IsInsideWriteFolder(Game.WriteFolder + path + PATH_SEPARATOR + filename))
                {
                  StartupError = "We couldn't download some assets. Some functions might not work.";
                  break;
                }
                byte[] dataFile = webClient.DownloadData(resourceList[0].Split('@')[0]);
                EnsureFolderExists(Game.WriteFolder + path + PATH_SEPARATOR);
                using (BinaryWriter binWriter = new BinaryWriter(new FileStream(Game.WriteFolder + path + PATH_SEPARATOR + filename, FileMode.Create)))
                {
                  binWriter.Write(dataFile);
                  binWriter.Close();
                }
              }
              // Leaves the retry loop after the first success; a failure sets StartupError and
              // retries, up to five attempts, and the message stays set even if a later attempt
              // succeeds.
              break;
            }
            catch (Exception)
            {
              StartupError = "We couldn't download some assets. Some functions might not work.";
            }
          }
          resourceList.RemoveAt(0);
          // After the last entry, the version is recorded (unless StartupError is set) and local
          // loading starts.
          if (resourceList.Count == 0)
          {
            MarkAssetVersion(ProcessingVersion);
            LoadResources();
          }
          return;
        }
      }
      else
      {
        try
        {
          // Counts with no case, such as 1, 2 and 6 to 9, only advance the counter.
          switch (countResourcesLoaded)
          {
            case 0:
              SDL.PreloadSounds();
              break;
            case 3:
              SpritesheetManager.Instance.AddSpriteSheet(Game.APPFOLDER + "textures" + PATH_SEPARATOR + "set_field.ss");
              break;
            case 4:
              SpritesheetManager.Instance.AddSpriteSheet(Game.APPFOLDER + "textures" + PATH_SEPARATOR + "set_adboards.ss");
              break;
            case 5:
              SpritesheetManager.Instance.AddSpriteSheet(Game.APPFOLDER + "textures" + PATH_SEPARATOR + "set_ads_1.ss");
              break;
            case 10:
              SpritesheetManager.Instance.AddSpriteSheet(Game.APPFOLDER + "textures" + PATH_SEPARATOR + "set_pitch.ss");
              break;
            case 11:
              SpritesheetManager.Instance.AddSpriteSheet(Game.APPFOLDER + "textures" + PATH_SEPARATOR + "set_ball.ss");
              break;
            case 12:
              SpritesheetManager.Instance.AddSpriteSheet(Game.APPFOLDER + "textures" + PATH_SEPARATOR + "set_flags.ss");
              break;
            case 13:
              SpritesheetManager.Instance.AddSpriteSheet(Game.APPFOLDER + "textures" + PATH_SEPARATOR + "set_shadow.ss");
              break;
            case 14:
              SeriesDescriptionManager.Instance.Load(Game.APPFOLDER + Game.SeriesBDB);
              break;
            case 15:
              PlayerDescriptionManager.Instance.Load(Game.APPFOLDER + Game.PlayerBDB);
              break;
            case 16:
              PitchDescriptionManager.Instance.Load(Game.APPFOLDER + Game.PitchesBDB);
              break;
            case 17:
              TeamManager.Instance.Load(Game.APPFOLDER + Game.TeamBDB);
              break;
            case 18:
              ShotDescriptionManager.Instance.Load(Game.APPFOLDER + Game.ShotsBDB);
              break;
            case 19:
              FieldSettingManager.Instance.Load(Game.APPFOLDER + Game.FieldsBDB);
              break;
            case 20:
              UmpireManager.Instance.Load(Game.APPFOLDER + Game.UmpiresBDB);
              break;
            case 21:
              Cricket.Main.GameObject.DomesticManager.Instance.Load(Game.APPFOLDER + Game.DomesticBDB);
              break;
            case 22:
              EquipmentDescriptionManager.Instance.Load(Game.APPFOLDER + Game.EquipmentBDB);
              break;
            case 23:
              SponsorshipDescriptionManager.Instance.Load(Game.APPFOLDER + Game.SponsorsBDB);
              break;
            case 24:
              NameManager.Instance.Load(Game.APPFOLDER + Game.NamesBDB);
              break;
            case 25:
              SurnameManager.Instance.Load(Game.APPFOLDER + Game.SurnamesBDB);
              break;
            case 26:
              Startup.LoadFielder();
              break;
            case 27:
              Startup.LoadBatsman();
              break;
            case 28:
              Startup.LoadKeeper();
              break;
            case 29:
              Startup.LoadBowler();
              break;
            case 30:
              Startup.LoadUmpire();
              break;
            case 31:
              GameObject.Config.SettingsManager.Instance.Load("settings.cfg");
              // The upgrade steps reload statistics through the "main" connection that SetupDB
              // opens, so the database is set up first.
              Startup.SetupDB();
              Startup.CheckVersionUpgradeAndDeleteOldFiles();
              break;
          }
        }
        catch (Exception)
        {
          global::Resources.Models.ModelCache.Clear();
          LoadFromRemote();
          return;
        }

        countResourcesLoaded++;

        // With 32 steps, cases 0 to 31 run; with 14, only the texture cases up to 13 run before
        // the game is created.
        if (countResourcesLoaded >= resourcesToLoad)
        {
          CricketHeroesAndroid.MainActivity.initialising = false;
          HasLoaded = true;
          Loading = false;

          Load();

          Setup();

          Start();
        }
      }
    }

    /// <summary>
    /// Resolves both paths and requires the target to be strictly inside the write folder; a path
    /// containing ../ that climbs out of the folder, or the folder itself, returns false.
    /// </summary>
    private static bool IsInsideWriteFolder(string target)
    {
      string baseDir = Path.GetFullPath(Game.WriteFolder);
      if (!baseDir.EndsWith(PATH_SEPARATOR))
        baseDir += PATH_SEPARATOR;
      string full = Path.GetFullPath(target);
      return full.StartsWith(baseDir, StringComparison.Ordinal) && full.Length > baseDir.Length;
    }

    /// <summary>
    /// Handles the asset list reply. Errors resend the same request until the fourth failure, which
    /// switches to local loading. A success parses the version and decides between up-to-date,
    /// full-list and incremental-list handling.
    /// </summary>
    private void Wc_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
    {
      if (e.Error != null)
      {
        StartupRetries++;
        if (StartupRetries > 3)
        {
          StartupRetries = 0;
          StartupError = "We couldn't download the latest assets. Some functions might not work.";
          LoadingFromRemote = false;
          LoadResources();
        }
        else
        {
          WebClient wc = new WebClient();
          wc.DownloadStringCompleted += Wc_DownloadStringCompleted;
          wc.DownloadStringAsync(new Uri(ServerURL + ASSETS[AssetIndex]));
        }
        return;
      }

      string content = e.Result;
      if (content != null)
      {
        string[] lines = content.Split('\n');
        if (lines.Length > 0)
        {
          // Only the first list carries a version number on its first line; for the full list, the
          // version parsed earlier is reused, and its first line is skipped all the same.
          int version = AssetIndex == 0 ? int.Parse(lines[0].Trim()) : ProcessingVersion;
          ProcessingVersion = version;
          global::Android.Content.ISharedPreferences prefs = CricketHeroesAndroid.MainActivity.Prefs;
          int assetVersion = prefs.GetInt("assetVersion", 0);
          // Stored 6 and server 6 means up to date, so nothing is downloaded.
          if (assetVersion >= version && AssetIndex == 0)
          {
            MarkAssetVersion(version);
            LoadingFromRemote = false;
            LoadResources();
            return;
          }
          else
          if (version - assetVersion > 1 && AssetIndex == 0)
          {
            AssetIndex++;
            CheckedVersion = 0;
            return;
          }
          resourcesToLoad = lines.Length - 1;
          resourceList = new List<string>();
          for (int i = 1; i < lines.Length; i++)
            resourceList.Add(lines[i]);
        }
      }
      // Set even when the content is null, which leaves the list empty and moves the loading label
      // to downloading.
      CheckedVersion = 2;
    }

    /// <summary>
    /// Stores the version in shared preferences as assetVersion, which later version checks compare
    /// against; nothing is stored once StartupError is set.
    /// </summary>
    public void MarkAssetVersion(int version)
    {
      if (StartupError != null)
        return;

      global::Android.Content.ISharedPreferences prefs = CricketHeroesAndroid.MainActivity.Prefs;
      ISharedPreferencesEditor editor = prefs.Edit();
      editor.PutInt("assetVersion", version);
      editor.Commit();
    }

    /// <summary>
    /// Resets the request state so the next update tick sends the version check again.
    /// </summary>
    public void LoadFromRemote()
    {
      CheckedVersion = 0;
      LoadingFromRemote = true;
      Loading = true;
    }

    /// <summary>
    /// Switches to local loading; 14 covers the texture steps only, 32 covers every step.
    /// countResourcesLoaded is left unchanged.
    /// </summary>
    public void LoadResources(bool onlyTextures = false)
    {
      LoadingFromRemote = false;
      if (onlyTextures)
        resourcesToLoad = 14;
      else
        resourcesToLoad = 32;

      Loading = true;
    }

    public void Load()
    {
      OptionsManager.Instance.Load(Game.APPFOLDER + Game.OptionsINI);
      OptionsManager.LoadSpecial(Game.APPFOLDER + Game.SpecialCFG);
      ProfileManager.Instance.Load();

      GameEngine.Resources.Sound.SoundManager.Instance.Update(1.0f);

      IsoModel.CreateDefaultLight();
    }

    /// <summary>
    /// Creates the game instance and makes it the active one, with default teams unless initTeams
    /// is false, then loads the camera config.
    /// </summary>
    public void Setup(bool initTeams = true)
    {
      instance = new GameInstance(true);
      GameInstance.ActiveInstance = instance;
      if (initTeams)
      {
        instance.BowlingTeam = "Pakistan";
        instance.BattingTeam = "India";
      }

      CameraConfigManager.Instance.Load("camera.cfg");

      new GameStateDeliver(0);
      new GameStateChooseBatsman(false);
      new GameStateChooseBowler();
    }

    /// <summary>
    /// Pushes the title state and sets the clock from StartTime read as hhmm, so 1430 gives 14 and
    /// 30, before starting the loop.
    /// </summary>
    public void Start()
    {
      instance.AddState(new GameStateTitle(), false);
      TimeManager.Instance.SetTime(instance, instance.StartTime / 100, instance.StartTime % 100);

      InjuryDescriptionManager.Instance.Load("data" + PATH_SEPARATOR + "injuries.bdb");

      instance.StartLoop();
    }

    /// <summary>
    /// Loads the interface and logo sprite sheets needed to draw the loading screen before any
    /// other resources.
    /// </summary>
    public void PreloadResources()
    {
      SpritesheetManager.Instance.AddSpriteSheet("textures" + PATH_SEPARATOR + "set_gui_default.ss");
      SpritesheetManager.Instance.AddSpriteSheet("textures" + PATH_SEPARATOR + "set_logo.ss");
      SpritesheetManager.Instance.AddSpriteSheet("textures" + PATH_SEPARATOR + "set_powered_by.ss");
      SpritesheetManager.Instance.AddSpriteSheet("textures" + PATH_SEPARATOR + "set_powered_by_gamesparks.ss");
    }

    /// <summary>
    /// Busy-waits for ms milliseconds on the calling thread, then runs the callback if there is
    /// one.
    /// </summary>
    public static void Sleep(int ms, Action callback = null)
    {
      DateTime t0 = DateTime.Now;
      while ((DateTime.Now.Subtract(t0)).TotalMilliseconds < ms) { }
      if (callback != null) callback();
    }

    public bool windowLoaded = false;

    /// <summary>
    /// Runs once per window: it records the window size, sets the fixed GL state, starts sound and
    /// input, loads the loading-screen sprites, and begins the remote version check that
    /// window_Update then drives.
    /// </summary>
    public void window_Load(object sender, EventArgs e)
    {
      if (!windowLoaded)
        Teardown.FailWithReport(() => {
          windowLoaded = true;
          OpenGL.width = OpenGL.window.Size.Width;
          OpenGL.height = OpenGL.window.Size.Height;

          GL.ShadeModel(All.Smooth);										// Enable Smooth Shading
          GL.Hint(All.PerspectiveCorrectionHint, All.Nicest);  // Really Nice Perspective Calculations
          GL.Enable(All.DepthTest);									// Enables Depth Testing
          GL.ClearColor(0, 0, 0, 1.0f);										// Black Background
          GL.Disable(All.CullFace);
          GL.ClearDepth(1.0f);										// Depth Buffer Setup
          SDL.Start();
          PreloadResources();

          LoadFromRemote();
    });
    }
  }
}
