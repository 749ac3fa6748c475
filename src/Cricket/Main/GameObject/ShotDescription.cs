/*
 * Serializable description of one shot type: public difficulty and angle-range fields, plus
 * properties for height range, minimum X, direction vector, two widths, bias, power, UI name and
 * top-edge behaviour. It holds data only. The constructor zeroes MinX and the height range and
 * gives Direction a fresh Vector3D, so that property is not null on a new instance.
 */
using System;

using Cricket.Utility.Maths;

namespace Cricket.Main.GameObject
{
    [System.Serializable]
    public class ShotDescription
    {
        /// <summary>
        /// Three top-edge outcomes; a new shot starts at None, the enum's default value, because
        /// the constructor never sets it.
        /// </summary>
        public enum TopEdgeType
        {
            None,
            Edge,
            Sky
        };

        public float difficulty;
        public float minAngle;
        public float maxAngle;

        private float minHeight;
        private float maxHeight;
        private float minX;
        private Vector3D direction;
        private float width;
        private float width2;
        private float bias;
        private TopEdgeType canTopEdge;
        private string uiName;
        private float power;

        public float Power { get { return power; } set { power = value; } }
        public string UIName { get { return uiName; } set { uiName = value; } }

        public ShotDescription()
        {
            minX = 0;
            minHeight = 0;
            maxHeight = 0;
            direction = new Vector3D();
        }

        public float Width2 { get { return width2; } set { width2 = value; } }
        public TopEdgeType CanTopEdge { get { return canTopEdge; } set { canTopEdge = value; } }
        public float Bias { get { return bias; } set { bias = value; } }
        public float MinHeight { get { return minHeight; } set { minHeight = value; } }
        public float MaxHeight { get { return maxHeight; } set { maxHeight = value; } }
        public float Width { get { return width; } set { width = value; } }
        public float MinX { get { return minX; } set { minX = value; } }
        public Vector3D Direction { get { return direction; } set { direction = value; } }
    }
}
