using System;
using System.Collections.Generic;
using Cricket.Utility;

namespace Cricket.Main.GameObject
{
    /// <summary>
    /// The career sponsors from data/sponsors.bdb, keyed by name. One value a line, one sponsor
    /// after another to the end of the file: name, type (SponsorshipType name), monthly amount,
    /// min and max skill (0 to 1), min and max duration in months.
    /// </summary>
    public class SponsorshipDescriptionManager
    {
        private static SponsorshipDescriptionManager instance = null;

        public static SponsorshipDescriptionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SponsorshipDescriptionManager();
                }
                return instance;
            }
        }

        private Dictionary<string, SponsorshipDescription> list = new Dictionary<string, SponsorshipDescription>();

        public Dictionary<string, SponsorshipDescription> List
        {
            get { return list; }
        }

        public void Load(string path)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            list = new Dictionary<string, SponsorshipDescription>();
            while (!dat.EndOfStream)
            {
                SponsorshipDescription s = new SponsorshipDescription();
                s.Name = dat.ReadLine();
                s.Type = (SponsorshipDescription.SponsorshipType)Enum.Parse(typeof(SponsorshipDescription.SponsorshipType), dat.ReadLine());
                s.Amount = float.Parse(dat.ReadLine());
                s.MinSkill = float.Parse(dat.ReadLine());
                s.MaxSkill = float.Parse(dat.ReadLine());
                s.MinDuration = int.Parse(dat.ReadLine());
                s.MaxDuration = int.Parse(dat.ReadLine());
                list[s.Name] = s;
            }
            dat.Close();
        }
    }
}
