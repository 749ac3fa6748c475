/*
 * Describes a series setup (name, mode, pool and game counts, team names, location and two flags)
 * and round-trips it through a line-based text format. Read consumes lines in exactly the order
 * Save writes them: name, mode, pools, games, team count, each team, location, lockable, isSeries.
 * Flags are written as 1 or 0 and read back as true only when the line compares equal to "1".
 */
using System.Collections.Generic;

using Cricket.Utility;

namespace Cricket.Main.GameObject
{
    [System.Serializable]
    public class SeriesDescription
    {
        private string name;
        private int mode;
        private int pools;
        private int games;
        private List<string> teams;
        private string location;
        private bool lockable;
        private bool isSeries;
        public bool IsSeries { get { return isSeries; } set { isSeries = value; } }
        public List<string> Teams { get { return teams; } set { teams = value; } }
        public int Games { get { return games; } set { games = value; } }
        public int Pools { get { return pools; } set { pools = value; } }
        public int Mode { get { return mode; } set { mode = value; } }
        public bool Lockable { get { return lockable; } set { lockable = value; } }
        public string Location { get { return location; } set { location = value; } }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public SeriesDescription()
        {
            // teams starts as an empty list so that Save and Teams work before any Read; Read then
            // replaces the list rather than appending to it.
            teams = new List<string>();
        }

        public void Read(FastFileReader dat)
        {
            name = dat.ReadLine();
            mode = int.Parse(dat.ReadLine());
            pools = int.Parse(dat.ReadLine());
            games = int.Parse(dat.ReadLine());
            // The count line says how many of the following lines are team names; a non-numeric
            // line makes int.Parse throw, and any fields already read stay overwritten.
            int count = int.Parse(dat.ReadLine());
            teams = new List<string>();
            for (int i = 0; i < count; i++)
            {
                teams.Add(dat.ReadLine());
            }
            location = dat.ReadLine();
            lockable = dat.ReadLine().CompareTo("1") == 0;
            isSeries = dat.ReadLine().CompareTo("1") == 0;
        }

        public void Save(System.IO.StreamWriter dat)
        {
            dat.WriteLine(name);
            dat.WriteLine(mode);
            dat.WriteLine(pools);
            dat.WriteLine(games);
            dat.WriteLine(teams.Count);
            for (int i = 0; i < teams.Count; i++)
            {
                dat.WriteLine(teams[i]);
            }
            dat.WriteLine(location);
            dat.WriteLine(lockable ? 1 : 0);
            dat.WriteLine(isSeries ? 1 : 0);
        }
    }
}
