/*
 * Holds one serializable equipment or service entry: its name, an integer cost, a float modifier,
 * a kind taken from the seven-member EQUIPMENT_TYPE enum, and a public texture number. A shared
 * static table of base durability values sits beside them.
 */
using System;

namespace Cricket.Main.GameObject
{
    // improvement descriptor
    [System.Serializable]
    public class EquipmentDescription
    {
        private string name;
        private int cost;
        private float modifier;
        private EQUIPMENT_TYPE type;

        public enum EQUIPMENT_TYPE
        {
            bat,
            pad,
            gloves,
            helmet,
            spa,
            biokineticist,
            training
        };

        /// <summary>
        /// This holds four values. Because it is static and not readonly, one array is shared by
        /// all code and its entries can be changed at run time.
        /// </summary>
        public static int[] BASE_DURABILITY = { 1600, 1000, 1000, 500 };
        public int texture;

        public EquipmentDescription()
        {
        }

        // Name
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        // Cost
        public int Cost
        {
            get { return cost; }
            set { cost = value; }
        }

        // Modifier (Reduce Time / Score Bias)
        public float Modifier
        {
            get { return modifier; }
            set { modifier = value; }
        }

        public EQUIPMENT_TYPE Type
        {
            get { return type; }
            set { type = value; }
        }
    }
}
