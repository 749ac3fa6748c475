/*
 * Holds a region's descriptive data as plain settable properties with no logic of its own, and is
 * marked Serializable so an instance can be serialized whole.
 */
using System.Collections.Generic;

namespace Cricket.Main.GameObject
{
    [System.Serializable]
    public class RegionalDescription
    {
        private string country;
        public string Animation { get; set; }
        public string Sheet { get; set; }
        public string Homeground { get; set; }
        /// <summary>
        /// Skins and Probs start out null because the empty constructor creates no collections, so
        /// callers must assign them before use.
        /// </summary>
        public List<int> Skins { get; set; }
        public Dictionary<PlayerDescription.BowlerType, float> Probs { get; set; }
        public string Origin { get; set; }
        private string name;

        public RegionalDescription()
        {

        }
        public string Country
        {
            get { return country; }
            set { country = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
