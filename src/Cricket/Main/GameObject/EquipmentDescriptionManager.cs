/*
 * Loads equipment descriptions from a line-based asset into a two-level dictionary, first by
 * equipment type and then by name. Save writes every item back to the write folder as the same
 * five lines in the same order, so a later Load can read that file. GetEquipmentByName searches
 * across all types. Load replaces the shared dictionary, while the other two methods read whatever
 * the last Load built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cricket.Utility;

namespace Cricket.Main.GameObject
{
    /// <summary>
    /// Shop and sponsor equipment from equipment.bdb, by type then name. One value a line, one
    /// item after another to the end of the file: name, type (EQUIPMENT_TYPE name), cost (-1 for
    /// sponsor gear), modifier, bat texture.
    /// </summary>
    public class EquipmentDescriptionManager
    {
        private static EquipmentDescriptionManager instance = null;

        public static EquipmentDescriptionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EquipmentDescriptionManager();
                }
                return instance;
            }
        }

        private Dictionary<EquipmentDescription.EQUIPMENT_TYPE, Dictionary<string, EquipmentDescription>> list = new Dictionary<EquipmentDescription.EQUIPMENT_TYPE, Dictionary<string, EquipmentDescription>>();

        public Dictionary<EquipmentDescription.EQUIPMENT_TYPE, Dictionary<string, EquipmentDescription>> List
        {
            get { return list; }
        }

        public void Load(string path)
        {
            FastFileReader dat = new FastFileReader(Game.Asset(path));

            // The dictionary is replaced rather than cleared, so a reference taken earlier from
            // List keeps the old entries.
            list = new Dictionary<EquipmentDescription.EQUIPMENT_TYPE, Dictionary<string, EquipmentDescription>>();
            // Each pass reads exactly five lines, matching the field order that Save writes.
            while (!dat.EndOfStream)
            {
                EquipmentDescription eq = new EquipmentDescription();
                eq.Name = dat.ReadLine();
                eq.Type = (EquipmentDescription.EQUIPMENT_TYPE)Enum.Parse(typeof(EquipmentDescription.EQUIPMENT_TYPE), dat.ReadLine());
                eq.Cost = int.Parse(dat.ReadLine());
                eq.Modifier = float.Parse(dat.ReadLine());
                eq.texture = int.Parse(dat.ReadLine());

                if (!list.ContainsKey(eq.Type))
                {
                    list.Add(eq.Type, new Dictionary<string, EquipmentDescription>());
                }
                // A repeated name within one type replaces the earlier item. The same name under
                // two types keeps both.
                list[eq.Type][eq.Name] = eq;
            }
            dat.Close();
        }

        public void Save(string path)
        {
            // Only the file name of path is kept, so the file lands directly in the write folder
            // whatever directory path named.
            StreamWriter dat = new StreamWriter(Game.WriteFolder + Path.GetFileName(path));
            foreach (EquipmentDescription.EQUIPMENT_TYPE type in list.Keys)
            {
                foreach (EquipmentDescription eq in list[type].Values)
                {
                    dat.WriteLine(eq.Name);
                    // The enum is written as its name, which is the form Enum.Parse in Load
                    // expects.
                    dat.WriteLine(eq.Type);
                    dat.WriteLine(eq.Cost);
                    dat.WriteLine(eq.Modifier);
                    dat.WriteLine(eq.texture);
                }
            }
            dat.Close();
        }

        /// <summary>
        /// The item of any type with this name, or null.
        /// </summary>
        public EquipmentDescription GetEquipmentByName(string name)
        {
            // If a name exists under several types, the item from the first type enumerated is
            // returned.
            foreach (EquipmentDescription.EQUIPMENT_TYPE type in list.Keys)
            {
                if (list[type].ContainsKey(name))
                {
                    return list[type][name];
                }
            }
            return null;
        }
    }
}
