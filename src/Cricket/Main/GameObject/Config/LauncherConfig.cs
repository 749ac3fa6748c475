/*
 * Reads display settings line by line from the launcher.cfg asset into the OptionsManager
 * singleton. If reading or parsing fails, it falls back to hard-coded defaults and logs the
 * exception. It then sets fixed resolution, aspect and pixel values and copies them into the
 * OpenGL globals, so those globals hold these values only after Load has run.
 */
using System;
using Cricket.Utility;
using Utility.Graphics;

namespace Cricket.Main.GameObject.Config
{
  class LauncherConfig
  {
    public static void Load()
    {
      try
      {
        FastFileReader r = new FastFileReader(Game.Asset("launcher.cfg"));
        bool skippedFlag;
        skippedFlag = r.ReadLine().CompareTo("1") == 0;
        skippedFlag = r.ReadLine().CompareTo("1") == 0;
        skippedFlag = r.ReadLine().CompareTo("1") == 0;
        skippedFlag = r.ReadLine().CompareTo("1") == 0;
        skippedFlag = r.ReadLine().CompareTo("1") == 0;
        // The file is positional: five flag lines and one further line are consumed before the
        // numeric fields, so adding or removing a line shifts every later value.
        r.ReadLine();
        // int.Parse and float.Parse throw on a missing or malformed line, which sends control to
        // the defaults in the catch block.
        OptionsManager.Instance.InternalWidth = int.Parse(r.ReadLine());
        OptionsManager.Instance.InternalHeight = int.Parse(r.ReadLine());
        OptionsManager.Instance.AspectWidth = int.Parse(r.ReadLine());
        OptionsManager.Instance.AspectHeight = int.Parse(r.ReadLine());
        OptionsManager.Instance.PixelWidth = float.Parse(r.ReadLine());
        OptionsManager.Instance.PixelHeight = float.Parse(r.ReadLine());
        OptionsManager.Instance.MinFrameRate = int.Parse(r.ReadLine());
        // The asset server of the version check; without this line the built-in one stays.
        Game.ServerURL = r.ReadLine() ?? Game.ServerURL;
        r.Close();
      }
      catch (Exception e)
      {
        OptionsManager.Instance.AspectWidth = 16;
        OptionsManager.Instance.AspectHeight = 9;
        OptionsManager.Instance.InternalWidth = 800;
        OptionsManager.Instance.InternalHeight = 600;
        OptionsManager.Instance.PixelWidth = 1.0f;
        OptionsManager.Instance.PixelHeight = 1.0f;
        OptionsManager.Instance.MinFrameRate = 30;
        global::Resources.Logs.LogManager.Instance.AddMessage(global::Resources.Logs.LOG_TYPE.USER_ERROR, "Error parsing launcher config file");
        global::Resources.Logs.LogManager.Instance.AddException(e);
      }

      OptionsManager.Instance.InternalWidth = 960;
      OptionsManager.Instance.InternalHeight = 540;

      OptionsManager.Instance.AspectWidth = 16;
      OptionsManager.Instance.AspectHeight = 9;
      OptionsManager.Instance.PixelWidth = 1.0f;
      OptionsManager.Instance.PixelHeight = 1.0f;

      OpenGL.INNER_WIDTH = OptionsManager.Instance.InternalWidth;
      OpenGL.INNER_HEIGHT = OptionsManager.Instance.InternalHeight;
      // With both pixel values at 1.0, the ratio is 1.0 / 1.0 = 1.
      OpenGL.PIXEL_RATIO = OptionsManager.Instance.PixelWidth / OptionsManager.Instance.PixelHeight;
    }
  }
}
