/*
 * Serializable named list of Vector3D positions. The constructor gives the name "Default" and an
 * empty list, so a new instance never holds a null list until the setter assigns one.
 */
using System;
using System.Collections.Generic;
using Cricket.Utility.Maths;

namespace Cricket.Main.GameObject
{
    [System.Serializable]
    public class FieldSetting
    {
        private string name;
        private List<Vector3D> position;

        public FieldSetting()
        {
            this.name = "Default";
            position = new List<Vector3D>();
        }

        // Name
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        // position
        public List<Vector3D> Position
        {
            get { return position; }
            set { position = value; }
        }
    }
}
