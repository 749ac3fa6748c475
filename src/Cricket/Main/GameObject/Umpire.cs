/*
 * Holds an umpire as serializable data: a name, a country, four integer settings exposed as Wide,
 * Noball, Nick and Lbw, and public integer fields that pick face and hair features.
 */
using System;

namespace Cricket.Main.GameObject
{
    [Serializable]
    public class Umpire
    {
        private string name;
        private string country;
        private int wide;
        private int noball;
        private int nick;
        private int lbw;
        
        /// <summary>
        /// These appearance values are public fields with no range checks, so any integer can be
        /// stored.
        /// </summary>
        public int skin, brows, hair, eyes, eyeColour, mouth, facialHair, face;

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

        /// <summary>
        /// Each of the four settings is a plain pass-through property, so reading or writing it has
        /// no side effects or validation.
        /// </summary>
        public int Wide
        {
            get
            {
                return wide;
            }
            set
            {
                wide = value;
            }
        }

        public int Noball
        {
            get
            {
                return noball;
            }
            set
            {
                noball = value;
            }
        }

        public int Nick
        {
            get
            {
                return nick;
            }
            set
            {
                nick = value;
            }
        }

        public int Lbw
        {
            get
            {
                return lbw;
            }
            set
            {
                lbw = value;
            }
        }
    }
}
