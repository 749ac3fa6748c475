/*
 * Loads series and tournament presets from an asset file into a lookup by name, plus separate
 * series and tournament lists that keep file order. Instance lazily creates one shared manager.
 * Each Load starts fresh collections, so the getters return only what the last Load built. A
 * duplicate name overwrites its dictionary entry, but both records stay in the split lists.
 */
using System;
using System.Collections.Generic;
using Cricket.Utility;

namespace Cricket.Main.GameObject
{
    /// <summary>
    /// Series and tournament presets from data/series.bdb: SeriesDescription records
    /// (SeriesDescription.Read) one after another to the end of the file, listed by name and split
    /// into Series and Tournaments in file order by IsSeries.
    /// </summary>
    public class SeriesDescriptionManager
    {
        private static SeriesDescriptionManager instance = null;

        public static SeriesDescriptionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SeriesDescriptionManager();
                }
                return instance;
            }
        }

        private Dictionary<string, SeriesDescription> list = new Dictionary<string, SeriesDescription>();
        private List<SeriesDescription> series = new List<SeriesDescription>();
        private List<SeriesDescription> tournaments = new List<SeriesDescription>();

        public Dictionary<string, SeriesDescription> List
        {
            get { return list; }
        }

        public List<SeriesDescription> Series
        {
            get { return series; }
        }

        public List<SeriesDescription> Tournaments
        {
            get { return tournaments; }
        }

        public void Load(string path)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            // Fresh objects rather than clearing the old ones, so a caller still holding a list
            // from an earlier Load keeps that earlier data.
            list = new Dictionary<string, SeriesDescription>();
            series = new List<SeriesDescription>();
            tournaments = new List<SeriesDescription>();
            while (!dat.EndOfStream)
            {
                SeriesDescription sd = new SeriesDescription();
                // Read consumes one whole record from the stream, so the loop ends once the stream
                // is exhausted.
                sd.Read(dat);
                list[sd.Name] = sd;
                if (sd.IsSeries)
                {
                    series.Add(sd);
                }
                else
                {
                    tournaments.Add(sd);
                }
            }
            dat.Close();
        }
    }
}
