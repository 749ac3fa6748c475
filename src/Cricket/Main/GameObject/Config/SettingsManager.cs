using System;
using System.Collections.Generic;
using System.IO;
using Cricket.Utility;

namespace Cricket.Main.GameObject.Config
{
    /// <summary>
    /// Flags that outlive a session (tutorials seen, database steps done), kept in settings.cfg as
    /// a key line and a value line each. A changed flag is written back at once to the write
    /// folder copy of the file last loaded, which then shadows the packaged one.
    /// </summary>
    public class SettingsManager
    {
        private static SettingsManager instance = null;

        public static SettingsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SettingsManager();
                }
                return instance;
            }
        }

        private Dictionary<string, string> settings = new Dictionary<string, string>();
        private string file = "settings.cfg";

        public void Load(string path)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            file = path;
            settings = new Dictionary<string, string>();
            while (!dat.EndOfStream)
            {
                string key = dat.ReadLine();
                settings[key] = dat.ReadLine();
            }
            dat.Close();
        }

        public void Save(string path)
        {
            StreamWriter dat = new StreamWriter(Game.WriteFolder + Path.GetFileName(path));
            foreach (string key in settings.Keys)
            {
                dat.WriteLine(key);
                dat.WriteLine(settings[key]);
            }
            dat.Close();
        }

        public bool SettingIs(string key, string value)
        {
            return settings.ContainsKey(key) && settings[key].CompareTo(value) == 0;
        }

        public void UpdateSetting(string key, string value)
        {
            settings[key] = value;
            Save(file);
        }

        /// <summary>
        /// Forgets the tutorials seen (the "tutorial-" flags and the speed tip's), so they show
        /// again; the database steps done stay, or the next start would run them again.
        /// </summary>
        public void Clear()
        {
            foreach (string key in new List<string>(settings.Keys))
                if (key.StartsWith("tutorial-") || key == "delivery-speed")
                    settings.Remove(key);
            Save(file);
        }
    }
}
