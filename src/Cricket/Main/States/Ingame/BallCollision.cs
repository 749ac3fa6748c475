/*
 * Holds one ball contact: a 3D point, an integer index that starts at -1 and a caught flag. Copy
 * builds a separate instance with the same index and flag, and gets its point through
 * Vector3D.Copy.
 */
using System;
using Cricket.Utility.Maths;

namespace Cricket.Main.States.Ingame
{
    [Serializable]
    public class BallCollision
    {
        Vector3D point;
        int index;
        bool caught;

        /// <summary>
        /// Point is read through point.Copy(), so Point must be assigned before Copy is called.
        /// </summary>
        public BallCollision Copy()
        {
            BallCollision collision = new BallCollision();
            collision.point = point.Copy();
            collision.Index = index;
            collision.Caught = caught;
            return collision;
        }

        /// <summary>
        /// A new collision has Index -1, while Point and Caught keep their defaults (null and
        /// false) until set.
        /// </summary>
        public BallCollision()
        {
            index = -1;
        }

        public Vector3D Point
        {
            get
            {
                return point;
            }
            set
            {
                point = value;
            }
        }

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        public bool Caught
        {
            get
            {
                return caught;
            }
            set
            {
                caught = value;
            }
        }
    }
}
