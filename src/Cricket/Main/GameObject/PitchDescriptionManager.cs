using System;
using System.Collections.Generic;
using Cricket.Utility;

namespace Cricket.Main.GameObject
{
    /// <summary>
    /// The venues from data/pitches.bdb, keyed by name. One value a line, one venue after another
    /// to the end of the file: name, location, type, layout, spritesheet, bounce, friction, seam,
    /// spin, swing, pace, deteriorate, min/max temperature, min/max humidity, min/max wind,
    /// boundary width, boundary height (world units), lockable (1 or 0).
    /// </summary>
    public class PitchDescriptionManager
    {
        /// <summary>
        /// World units per half metre: a boundary radius divided by 2 * SIZE_RATIO is in metres.
        /// </summary>
        public static float SIZE_RATIO = 5f;

        private static PitchDescriptionManager instance = null;

        public static PitchDescriptionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PitchDescriptionManager();
                }
                return instance;
            }
        }

        private Dictionary<string, PitchDescription> list = new Dictionary<string, PitchDescription>();

        public Dictionary<string, PitchDescription> List
        {
            get { return list; }
        }

        public Dictionary<string, PitchDescription> PitchList
        {
            get { return list; }
        }

        public void Load(string path)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            list = new Dictionary<string, PitchDescription>();
            while (!dat.EndOfStream)
            {
                PitchDescription p = new PitchDescription();
                p.Name = dat.ReadLine();
                p.Location = dat.ReadLine();
                p.Type = int.Parse(dat.ReadLine());
                p.Layout = int.Parse(dat.ReadLine());
                p.Spritesheet = dat.ReadLine();
                p.Bounce = float.Parse(dat.ReadLine());
                p.Friction = float.Parse(dat.ReadLine());
                p.Seam = float.Parse(dat.ReadLine());
                p.Spin = float.Parse(dat.ReadLine());
                p.Swing = float.Parse(dat.ReadLine());
                p.pace = float.Parse(dat.ReadLine());
                p.Deteriorate = float.Parse(dat.ReadLine());
                p.MinTemperature = float.Parse(dat.ReadLine());
                p.MaxTemperature = float.Parse(dat.ReadLine());
                p.MinHumidity = float.Parse(dat.ReadLine());
                p.MaxHumidity = float.Parse(dat.ReadLine());
                p.MinWind = float.Parse(dat.ReadLine());
                p.MaxWind = float.Parse(dat.ReadLine());
                p.BoundarySizeW = float.Parse(dat.ReadLine());
                p.BoundarySizeH = float.Parse(dat.ReadLine());
                p.Lockable = dat.ReadLine().CompareTo("1") == 0;
                list[p.Name] = p;
            }
            dat.Close();
        }

        /// <summary>
        /// Venues whose location matches, ignoring case; null when there are none.
        /// </summary>
        public List<string> GetVenuesByTeam(string location)
        {
            List<string> venues = new List<string>();
            foreach (string key in list.Keys)
            {
                if (list[key].Location.ToLower() == location.ToLower())
                {
                    venues.Add(key);
                }
            }
            return venues.Count > 0 ? venues : null;
        }

        public List<string> GetAllVenues()
        {
            return new List<string>(list.Keys);
        }
    }
}
