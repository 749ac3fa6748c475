using System;
using System.Collections.Generic;
using Cricket.Utility;

namespace Cricket.Main.GameObject
{
    /// <summary>
    /// The domestic leagues from data/domestic.bdb, keyed by name. One value a line, one league
    /// after another to the end of the file: name, location, mode (GameMode name), pitch ads,
    /// points for a win, draw, tie and abandon; the team count and teams; the rule count and points
    /// rules; the stage count, and per stage (in play order) its name, the count of qualifier
    /// entries with a pool and a team count each, the pool count, and per pool its name, the game
    /// count and two teams a game (a later stage may name "A0" for pool A's top team).
    /// </summary>
    public class DomesticManager
    {
        private static DomesticManager instance = null;

        public static DomesticManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DomesticManager();
                }
                return instance;
            }
        }

        private Dictionary<string, Domestic> domesticList = new Dictionary<string, Domestic>();

        public Dictionary<string, Domestic> DomesticList
        {
            get { return domesticList; }
        }

        public void Load(string path)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            domesticList = new Dictionary<string, Domestic>();
            while (!dat.EndOfStream)
            {
                Domestic d = new Domestic();
                d.Name = dat.ReadLine();
                d.Location = dat.ReadLine();
                d.Type = (GameInstance.GameMode)Enum.Parse(typeof(GameInstance.GameMode), dat.ReadLine());
                d.PitchAds = dat.ReadLine();
                d.PointsForWin = int.Parse(dat.ReadLine());
                d.PointsForDraw = int.Parse(dat.ReadLine());
                d.PointsForTie = int.Parse(dat.ReadLine());
                d.PointsForAbandon = int.Parse(dat.ReadLine());

                d.Teams = ReadList(dat);
                d.PointsRules = ReadList(dat);

                d.StageSequence = new List<string>();
                d.StageTop = new Dictionary<string, List<Dictionary<string, int>>>();
                d.Games = new Dictionary<string, Dictionary<string, List<string[]>>>();
                int stages = int.Parse(dat.ReadLine());
                for (int i = 0; i < stages; i++)
                {
                    string stage = dat.ReadLine();
                    d.StageSequence.Add(stage);

                    d.StageTop.Add(stage, new List<Dictionary<string, int>>());
                    int tops = int.Parse(dat.ReadLine());
                    for (int j = 0; j < tops; j++)
                    {
                        string pool = dat.ReadLine();
                        d.StageTop[stage].Add(new Dictionary<string, int>() { { pool, int.Parse(dat.ReadLine()) } });
                    }

                    d.Games.Add(stage, new Dictionary<string, List<string[]>>());
                    int pools = int.Parse(dat.ReadLine());
                    for (int j = 0; j < pools; j++)
                    {
                        string pool = dat.ReadLine();
                        d.Games[stage].Add(pool, new List<string[]>());
                        int games = int.Parse(dat.ReadLine());
                        for (int k = 0; k < games; k++)
                        {
                            d.Games[stage][pool].Add(new string[] { dat.ReadLine(), dat.ReadLine() });
                        }
                    }
                }

                domesticList[d.Name] = d;
            }
            dat.Close();
        }

        private static List<string> ReadList(FastFileReader dat)
        {
            List<string> result = new List<string>();
            int count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                result.Add(dat.ReadLine());
            }
            return result;
        }
    }
}
