using System;
using System.Collections.Generic;
using System.IO;
using Cricket.Utility;
using Cricket.Utility.Maths;

namespace Cricket.Main.GameObject
{
    /// <summary>
    /// Named fielding positions and the field presets, both kept in data/fields.bdb, one value a
    /// line: the position count, then per position its name, angle in degrees, distance as a share
    /// of the boundary radius, limited-overs weight and Test weight; after that the presets to the
    /// end of the file, each a name, a fielder count and per fielder its angle and distance.
    /// </summary>
    public class FieldSettingManager
    {
        private static FieldSettingManager instance = null;

        public static FieldSettingManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FieldSettingManager();
                }
                return instance;
            }
        }

        private List<FieldSetting> list = new List<FieldSetting>();
        private Dictionary<string, float[]> position = new Dictionary<string, float[]>();
        private int index = 0;

        // List
        public List<FieldSetting> List
        {
            get { return list; }
        }

        // Position
        public Dictionary<string, float[]> Position
        {
            get { return position; }
        }

        // Index of the current preset
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        // Valid: Index names a preset in List
        public bool Valid
        {
            get { return index >= 0 && index < list.Count; }
        }

        public void Load(string path)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            position = new Dictionary<string, float[]>();
            int count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string name = dat.ReadLine();
                float[] val = new float[4];
                for (int j = 0; j < val.Length; j++)
                {
                    val[j] = float.Parse(dat.ReadLine());
                }
                position[name] = val;
            }

            list = new List<FieldSetting>();
            while (!dat.EndOfStream)
            {
                list.Add(ReadSetting(dat));
            }
            dat.Close();
        }

        /// <summary>
        /// Puts back the preset called name as the file has it, leaving the other presets as they
        /// are.
        /// </summary>
        public void Load(string path, string name)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            int count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count * 5; i++)
            {
                dat.ReadLine();
            }

            while (!dat.EndOfStream)
            {
                FieldSetting fs = ReadSetting(dat);
                if (fs.Name.CompareTo(name) == 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].Name.CompareTo(name) == 0)
                        {
                            list[i] = fs;
                        }
                    }
                    break;
                }
            }
            dat.Close();
        }

        private static FieldSetting ReadSetting(FastFileReader dat)
        {
            FieldSetting fs = new FieldSetting();
            fs.Name = dat.ReadLine();
            int fielders = int.Parse(dat.ReadLine());
            for (int i = 0; i < fielders; i++)
            {
                float angle = float.Parse(dat.ReadLine());
                float distance = float.Parse(dat.ReadLine());
                fs.Position.Add(new Vector3D(angle, distance, 0));
            }
            return fs;
        }

        public void Save(string path)
        {
            StreamWriter dat = new StreamWriter(Game.WriteFolder + Path.GetFileName(path));

            dat.WriteLine(position.Count);
            foreach (string name in position.Keys)
            {
                dat.WriteLine(name);
                for (int j = 0; j < position[name].Length; j++)
                {
                    dat.WriteLine(position[name][j]);
                }
            }

            for (int i = 0; i < list.Count; i++)
            {
                dat.WriteLine(list[i].Name);
                dat.WriteLine(list[i].Position.Count);
                for (int j = 0; j < list[i].Position.Count; j++)
                {
                    dat.WriteLine(list[i].Position[j].X);
                    dat.WriteLine(list[i].Position[j].Y);
                }
            }
            dat.Close();
        }
    }
}
