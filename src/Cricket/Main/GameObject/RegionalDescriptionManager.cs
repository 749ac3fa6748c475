using System;
using System.Collections.Generic;
using Cricket.Utility;

namespace Cricket.Main.GameObject
{
    /// <summary>
    /// Career regions per country from data/regional.bdb, one value a line: the currency count,
    /// per country its name, symbol and rate; then the regions to the end of the file, each a
    /// country, tier, name ("Region $ Nick,Nick..."), origin, home ground, animation, sheet, skin
    /// count, the skins, and one probability per bowler type.
    /// </summary>
    public class RegionalDescriptionManager
    {
        private static RegionalDescriptionManager instance = null;

        public static RegionalDescriptionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RegionalDescriptionManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// country => tier => regions
        /// </summary>
        public Dictionary<string, List<List<RegionalDescription>>> list = new Dictionary<string, List<List<RegionalDescription>>>();

        /// <summary>
        /// country => { symbol (string), rate (float) }
        /// </summary>
        public Dictionary<string, object[]> currency = new Dictionary<string, object[]>();

        private Dictionary<string, RegionalDescription> namedList = new Dictionary<string, RegionalDescription>();

        /// <summary>
        /// Regions keyed by their short name, the part of Name before "$".
        /// </summary>
        public Dictionary<string, RegionalDescription> NamedList
        {
            get { return namedList; }
        }

        public void Load(string path)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            currency = new Dictionary<string, object[]>();
            int count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string country = dat.ReadLine();
                string symbol = dat.ReadLine();
                float rate = float.Parse(dat.ReadLine());
                currency[country] = new object[] { symbol, rate };
            }

            list = new Dictionary<string, List<List<RegionalDescription>>>();
            namedList = new Dictionary<string, RegionalDescription>();
            while (!dat.EndOfStream)
            {
                RegionalDescription rd = new RegionalDescription();
                rd.Country = dat.ReadLine();
                int tier = int.Parse(dat.ReadLine());
                rd.Name = dat.ReadLine();
                rd.Origin = dat.ReadLine();
                rd.Homeground = dat.ReadLine();
                rd.Animation = dat.ReadLine();
                rd.Sheet = dat.ReadLine();
                rd.Skins = new List<int>();
                int skins = int.Parse(dat.ReadLine());
                for (int i = 0; i < skins; i++)
                {
                    rd.Skins.Add(int.Parse(dat.ReadLine()));
                }
                rd.Probs = new Dictionary<PlayerDescription.BowlerType, float>();
                foreach (PlayerDescription.BowlerType type in Enum.GetValues(typeof(PlayerDescription.BowlerType)))
                {
                    rd.Probs[type] = float.Parse(dat.ReadLine());
                }

                if (!list.ContainsKey(rd.Country))
                {
                    list.Add(rd.Country, new List<List<RegionalDescription>>());
                }
                while (list[rd.Country].Count <= tier)
                {
                    list[rd.Country].Add(new List<RegionalDescription>());
                }
                list[rd.Country][tier].Add(rd);
                namedList[ShortName(rd)] = rd;
            }
            dat.Close();
        }

        private static string ShortName(RegionalDescription rd)
        {
            return rd.Name.Substring(0, rd.Name.IndexOf("$")).Trim();
        }

        /// <summary>
        /// Number of teams the country fields at a tier (0 when it has none there).
        /// </summary>
        public int GetTeamsForRegion(string country, int tier)
        {
            if (!list.ContainsKey(country) || tier >= list[country].Count)
            {
                return 0;
            }
            return list[country][tier].Count;
        }

        /// <summary>
        /// Short name => team name for every region of the country at the tier (the highest tier
        /// the country has when asked for more). The team name is the short name, the origin and
        /// one of the nicknames after "$", picked by a generator seeded with seed.
        /// </summary>
        public Dictionary<string, string> GenerateTeamNames(string country, int tier, int seed)
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            if (!list.ContainsKey(country) || list[country].Count == 0)
            {
                return names;
            }

            System.Random random = new System.Random(seed);
            foreach (RegionalDescription rd in list[country][Math.Min(tier, list[country].Count - 1)])
            {
                string[] nicks = rd.Name.Substring(rd.Name.IndexOf("$") + 1).Split(',');
                names[ShortName(rd)] = ShortName(rd) + " " + rd.Origin + " " + nicks[random.Next(nicks.Length)].Trim();
            }
            return names;
        }
    }
}
