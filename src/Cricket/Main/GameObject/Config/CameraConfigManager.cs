using System;
using System.Collections.Generic;
using Cricket.Utility;

namespace Cricket.Main.GameObject.Config
{
    /// <summary>
    /// The match cameras from camera.cfg, in file order (OptionsManager.Camera indexes them). One
    /// value a line, one camera after another to the end of the file: name, key, height1, from1,
    /// height2, from2, back, zoom speed (Linear or Quadratic), dynamic (1 or 0).
    /// </summary>
    public class CameraConfigManager
    {
        private static CameraConfigManager instance = null;

        public static CameraConfigManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CameraConfigManager();
                }
                return instance;
            }
        }

        private List<CameraConfig> list = new List<CameraConfig>();

        public List<CameraConfig> List
        {
            get { return list; }
        }

        public void Load(string path)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            list = new List<CameraConfig>();
            while (!dat.EndOfStream)
            {
                CameraConfig c = new CameraConfig();
                c.Name = dat.ReadLine();
                c.Key = int.Parse(dat.ReadLine());
                c.Height1 = float.Parse(dat.ReadLine());
                c.From1 = float.Parse(dat.ReadLine());
                c.Height2 = float.Parse(dat.ReadLine());
                c.From2 = float.Parse(dat.ReadLine());
                c.Back = float.Parse(dat.ReadLine());
                c.Speed = (CameraConfig.CameraZoomSpeed)Enum.Parse(typeof(CameraConfig.CameraZoomSpeed), dat.ReadLine());
                c.Dynamic = dat.ReadLine().CompareTo("1") == 0;
                list.Add(c);
            }
            dat.Close();
        }
    }
}
