/*
 * Holds a named sequence of model frames and edits their vertex data in place: Copy builds a new
 * animation from per-frame copies, Swap exchanges two coordinate columns, and Flip mirrors one
 * axis around each frame's center.
 */
using System;
using System.Collections.Generic;

using Cricket.Utility.Maths;

namespace Resources.Models {
    [System.Serializable]
    public class ModelAnimation {
        /// <summary>
        /// Indexes the list directly, so an animation with no frames throws here.
        /// </summary>
        public ModelFrame First {
            get { return Frames[0]; }
        }
        public string Name;
        public List<ModelFrame> Frames = new List<ModelFrame>();
        public Vector3D DefaultRotation = new Vector3D();

        /// <summary>
        /// A null name keeps this animation's name; DefaultRotation is not carried over and stays
        /// at a fresh default vector.
        /// </summary>
        public ModelAnimation Copy(string newName) {
            ModelAnimation animation = new ModelAnimation();
            animation.Name = (newName != null) ? newName : this.Name;
            animation.Frames = new List<ModelFrame>();
            foreach (ModelFrame frame in this.Frames) {
                animation.Frames.Add(frame.Copy());
            }
            return animation;
        }
        /// <summary>
        /// Axis numbers are column indexes into each frame's vertex table; passing the same axis
        /// twice changes nothing.
        /// </summary>
        public void Swap(int axis0, int axis1) {
            for (int f = 0; f < Frames.Count; f++) {
                for (int v = 0; v < Frames [f].VertexCount; v++) {
                    float temp = Frames [f].vertexList [v, axis0];
                    Frames [f].vertexList [v, axis0] = Frames [f].vertexList [v, axis1];
                    Frames [f].vertexList [v, axis1] = temp;
                }
            }
        }
        /// <summary>
        /// Only the lowest set bit among 1, 2 and 4 is applied, so an axis of 3 flips X alone; with
        /// center.X of 2, an X of 5 becomes -3.
        /// </summary>
        public void Flip(int axis) {
            for (int f = 0; f < Frames.Count; f++) {
                Vector3D center = Frames [f].GetCenter(false);
                for (int v = 0; v < Frames [f].VertexCount; v++) {
                    if ((axis & 1) == 1) {
                        Frames [f].vertexList [v, 0] = -(Frames [f].vertexList [v, 0] - center.X);
                    } else if ((axis & 2) == 2) {
                        Frames [f].vertexList [v, 1] = -(Frames [f].vertexList [v, 1] - center.Y);
                    } else if ((axis & 4) == 4) {
                        Frames [f].vertexList [v, 2] = -(Frames [f].vertexList [v, 2] - center.Z);
                    }
                }
            }
        }
    }

}
