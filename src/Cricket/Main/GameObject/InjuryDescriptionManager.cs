using System;
using System.Collections.Generic;
using Cricket.Utility;

namespace Cricket.Main.GameObject
{
    /// <summary>
    /// One kind of injury: it can start once a player's injury level reaches probability, lasts
    /// from min to max days, and recovery is the share of the injury level taken off when it
    /// heals.
    /// </summary>
    [Serializable]
    public class InjuryDescription
    {
        public float probability;
        public float min;
        public float max;
        public float recovery;
    }

    /// <summary>
    /// The injuries from data/injuries.bdb, keyed by name. One value a line, one injury after
    /// another to the end of the file: name, probability, min, max, recovery.
    /// </summary>
    public class InjuryDescriptionManager
    {
        private static InjuryDescriptionManager instance = null;

        public static InjuryDescriptionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new InjuryDescriptionManager();
                }
                return instance;
            }
        }

        private Dictionary<string, InjuryDescription> list = new Dictionary<string, InjuryDescription>();

        public Dictionary<string, InjuryDescription> List
        {
            get { return list; }
        }

        public void Load(string path)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            list = new Dictionary<string, InjuryDescription>();
            while (!dat.EndOfStream)
            {
                string name = dat.ReadLine();
                InjuryDescription injury = new InjuryDescription();
                injury.probability = float.Parse(dat.ReadLine());
                injury.min = float.Parse(dat.ReadLine());
                injury.max = float.Parse(dat.ReadLine());
                injury.recovery = float.Parse(dat.ReadLine());
                list[name] = injury;
            }
            dat.Close();
        }
    }
}
