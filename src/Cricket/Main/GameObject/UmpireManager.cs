using System;
using System.Collections.Generic;
using Cricket.Utility;

namespace Cricket.Main.GameObject
{
    /// <summary>
    /// The umpires from data/umpires.bdb, keyed by name. One value a line, one umpire after
    /// another to the end of the file: name, country (a team key), wide, noball, nick and lbw
    /// tendencies (0 to 5), then skin (0 to 100), hair, eye colour, face, eyes, brows, mouth, facial hair.
    /// </summary>
    public class UmpireManager
    {
        private static UmpireManager instance = null;

        public static UmpireManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new UmpireManager();
                }
                return instance;
            }
        }

        private Dictionary<string, Umpire> umpireList = new Dictionary<string, Umpire>();

        public Dictionary<string, Umpire> UmpireList
        {
            get { return umpireList; }
        }

        public void Load(string path)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            umpireList = new Dictionary<string, Umpire>();
            while (!dat.EndOfStream)
            {
                Umpire u = new Umpire();
                u.Name = dat.ReadLine();
                u.Country = dat.ReadLine();
                u.Wide = int.Parse(dat.ReadLine());
                u.Noball = int.Parse(dat.ReadLine());
                u.Nick = int.Parse(dat.ReadLine());
                u.Lbw = int.Parse(dat.ReadLine());
                u.skin = int.Parse(dat.ReadLine());
                u.hair = int.Parse(dat.ReadLine());
                u.eyeColour = int.Parse(dat.ReadLine());
                u.face = int.Parse(dat.ReadLine());
                u.eyes = int.Parse(dat.ReadLine());
                u.brows = int.Parse(dat.ReadLine());
                u.mouth = int.Parse(dat.ReadLine());
                u.facialHair = int.Parse(dat.ReadLine());
                umpireList[u.Name] = u;
            }
            dat.Close();
        }
    }
}
