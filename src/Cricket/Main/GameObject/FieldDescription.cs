/*
 * Serializable pair of a spritesheet name and a friction value, exposed as unchecked properties.
 * There is no explicit constructor, so they start as null and 0.
 */
using System;

namespace Cricket.Main.GameObject
{
    // field descriptor
    [System.Serializable]
    public class FieldDescription
    {
        private string spritesheet;
        private float friction;

        // Spritesheet
        public string Spritesheet
        {
            get { return spritesheet; }
            set { spritesheet = value; }
        }

        // Friction
        public float Friction
        {
            get { return friction; }
            set { friction = value; }
        }
    }
}
