using System;
using System.Collections.Generic;
using Cricket.Utility;
using Cricket.Utility.Maths;

namespace Cricket.Main.GameObject
{
    /// <summary>
    /// The batting shots from data/shots.bdb, keyed by the batsman animation that plays them. One
    /// value a line, one shot after another to the end of the file: animation, direction x, y, z
    /// (x below or at 0 is the off side), min x and width of the reach across the crease, min and
    /// max height of the ball, power (the speed a well-timed stroke adds to the ball's rebound).
    /// </summary>
    public class ShotDescriptionManager
    {
        private static ShotDescriptionManager instance = null;

        public static ShotDescriptionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ShotDescriptionManager();
                }
                return instance;
            }
        }

        private Dictionary<string, ShotDescription> shotList = new Dictionary<string, ShotDescription>();

        public Dictionary<string, ShotDescription> ShotList
        {
            get { return shotList; }
        }

        public void Load(string path)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            shotList = new Dictionary<string, ShotDescription>();
            while (!dat.EndOfStream)
            {
                string key = dat.ReadLine();
                ShotDescription s = new ShotDescription();
                s.Direction = new Vector3D(float.Parse(dat.ReadLine()), float.Parse(dat.ReadLine()), float.Parse(dat.ReadLine()));
                s.MinX = float.Parse(dat.ReadLine());
                s.Width = float.Parse(dat.ReadLine());
                s.MinHeight = float.Parse(dat.ReadLine());
                s.MaxHeight = float.Parse(dat.ReadLine());
                s.Power = float.Parse(dat.ReadLine());
                shotList[key] = s;
            }
            dat.Close();
        }
    }
}
