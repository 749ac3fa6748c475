/*
 * Holds one frame of an animated model: vertex positions, a projected copy of them, colours, face
 * and vertex normals, and the bounding boxes and matrices derived from them. PrepareVertices
 * copies the vertices into projectedList once, and PrepareMatrices builds rot_matrix (rotation and
 * mirroring) and matrix (the same plus translation) on the fixed-function modelview stack.
 * BeginRender3D then multiplies matrix onto the stack and points the client arrays at this frame's
 * data, and StopCache disables those arrays again. The bounding-box methods write into shared
 * fields (bounds, sbounds, rbounds, tmpBounds), so each call overwrites the arrays returned by the
 * one before. Face normals must exist before vertex normals or CheckWinding read them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OpenTK.Graphics.ES11;
using Cricket.Utility.Maths;
using Cricket.Main;
using System.IO;
using Utility.Graphics;

namespace Resources.Models
{
	[System.Serializable()]
    public class ModelFrame
    {
        /// <summary>
        /// Vertex positions, one row per vertex with X, Y, Z in columns 0 to 2; VertexCount is
        /// derived from its length.
        /// </summary>
        public float[,] vertexList;
        public float[,] rotatedList;
        /// <summary>
        /// Starts as a copy of the vertex data, made by PrepareVertices or IsVisible; every
        /// bounding-box scan reads this array, not vertexList.
        /// </summary>
        public float[,] projectedList;
        /// <summary>
        /// RGBA per vertex (four columns), matching the four-component ColorPointer call in
        /// BeginRender3D.
        /// </summary>
        public float[,] colourList;
        /// <summary>
        /// Four columns per face: the plane normal in 0 to 2 and the plane distance in 3, as filled
        /// by CalculateFaceNormals.
        /// </summary>
        public float[,] faceNormalList;
        public float[,] vertexNormalList;

        public bool[] visible;
        public AnimatedModel model;

        public Vector3D center;
        public float radius;
        private bool ignoreLighting = false;

        public List<Vector3D> cachedTransform = null;
        public Vector3D CachedCenter = null;
        public bool CalculatedFaceNormals = false;
        public bool CalculatedVertexNormals = false;

        /// <summary>
        /// Rotated-vertex snapshots, keyed first by the flip flag and then by the rotation id from
        /// GetID.
        /// </summary>
        private Dictionary<bool, Dictionary<int, float[,]>> cache = new Dictionary<bool, Dictionary<int, float[,]>>();
        /// <summary>
        /// Integer-rounded min/max boxes for the same keys as cache: row 0 holds the minimum
        /// corner, row 1 the maximum.
        /// </summary>
        private Dictionary<bool, Dictionary<int, float[,]>> cacheBounds = new Dictionary<bool, Dictionary<int, float[,]>>();

        public float scaleZ = 1.0f;

        public Vector3D[] bounds2 = new Vector3D[2];

        /// <summary>
        /// Full transform (translation, rotation, mirroring), filled by PrepareMatrices and
        /// multiplied onto the stack by BeginRender3D.
        /// </summary>
        public float[] matrix = new float[16];
        public float[] gmatrix = new float[16];
        /// <summary>
        /// Rotation and mirroring without translation, filled by PrepareMatrices and used by
        /// GetTransformedVertices.
        /// </summary>
        public float[] rot_matrix = new float[16];

        /// <summary>
        /// True until PrepareVertices has copied vertices into projectedList; GetBoundingBox only
        /// caches its box once this is false.
        /// </summary>
        public bool NOT_SET = true;
        /// <summary>
        /// Set once a box scanned from projectedList has been stored in cachedBB; later
        /// GetBoundingBox calls copy from cachedBB instead of rescanning.
        /// </summary>
        public bool HasBB = false;

        /// <summary>
        /// Per-region boxes keyed by the names in model.region, rebuilt by GetRegionsBoundingBox.
        /// </summary>
        public Dictionary<string, Vector3D[]> rbounds = new Dictionary<string, Vector3D[]>();
        public Vector3D[] bounds = new Vector3D[2];
        public Vector3D[] sbounds = new Vector3D[2];
        /// <summary>
        /// Scratch for the two transformed corners, shared by all three TransformBoundingBox
        /// variants.
        /// </summary>
        public Vector3D[] tmpBounds = new Vector3D[2];
        public Vector3D[] cachedBB = new Vector3D[2];

        /// <summary>
        /// Number of buckets per rotation axis in GetID; each bucket spans 360 / DETAIL whole
        /// degrees.
        /// </summary>
        public static int DETAIL = 32;
        public static int pushed = 0;

        /// <summary>
        /// Shared by every frame: each push made by GetTransform, PrepareMatrices and BeginRender3D
        /// adds one, and each pop in the first two subtracts one.
        /// </summary>
        public static int Pushed
        {
            get
            {
                return pushed;
            }
            set
            {
                pushed = value;
            }
        }

        /// <summary>
        /// Sets center to the mean of all vertices and radius to the distance from that mean to the
        /// furthest vertex. With no vertices the sums are divided by zero and center becomes NaN.
        /// Example: vertices (0,0,0) and (2,0,0) give center (1,0,0) and radius 1.
        /// </summary>
        public void CalculateBoundingSphere()
        {

            center = new Vector3D();
            for (int i = 0; i < this.vertexList.Length / 3; i++)
            {
                center.X += vertexList[i, 0];
                center.Y += vertexList[i, 1];
                center.Z += vertexList[i, 2];
            }

            center.X /= vertexList.Length / 3;
            center.Y /= vertexList.Length / 3;
            center.Z /= vertexList.Length / 3;

            // Reset before the scan so the radius only grows to the largest distance found.
            this.radius = 0;

            // Find the furthest vertex
            for (int i = 0; i < this.vertexList.Length / 3; i++)
            {
                Vector3D vertex = new Vector3D(vertexList[i, 0], vertexList[i, 1], vertexList[i, 2]);
                float dist = vertex.Sub(center).Length();
                if (dist > this.radius)
                {
                    this.radius = dist;
                }
            }
        }

        /// <summary>
        /// Builds a new frame that shares model but holds its own arrays, each sized from this
        /// frame and filled value by value. Arrays that are null here stay null in the copy.
        /// Matrices, caches, bounds and flags such as NOT_SET are not carried over, so the copy
        /// starts with fresh field defaults.
        /// </summary>
        public ModelFrame Copy()
        {

            ModelFrame frame = new ModelFrame();
            frame.model = this.model;
            frame.vertexList = new float[this.VertexCount, 3];
            frame.projectedList = this.projectedList != null ? new float[this.VertexCount, 3] : null;
            if (colourList != null)
            {
                frame.colourList = new float[this.ColourCount, 4];
            }

            if (this.faceNormalList != null)
            {
                // Both dimensions are read from the source array instead of assuming four columns.
                frame.faceNormalList = new float[this.faceNormalList.GetLength(0), this.faceNormalList.GetLength(1)];
            }

            if (this.vertexNormalList != null)
            {
                frame.vertexNormalList = new float[this.VertexNormalCount, 3];
            }

            for (int i = 0; i < this.VertexCount; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    frame.vertexList[i, j] = this.vertexList[i, j];
                    if (this.projectedList != null)
                    {
                        frame.projectedList[i, j] = this.projectedList[i, j];
                    }
                }
            }

            if (colourList != null)
            {
                for (int i = 0; i < this.ColourCount; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        frame.colourList[i, j] = this.colourList[i, j];
                    }
                }
            }

            for (int i = 0; this.faceNormalList != null && i < this.faceNormalList.GetLength(0); i++)
            {
                for (int j = 0; j < this.faceNormalList.GetLength(1); j++)
                {
                    frame.faceNormalList[i, j] = this.faceNormalList[i, j];
                }
            }

            if (this.vertexNormalList != null)
            {
                for (int i = 0; i < this.VertexNormalCount; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        frame.vertexNormalList[i, j] = this.vertexNormalList[i, j];
                    }
                }
            }

            return frame;
        }

        /// <summary>
        /// Lifts or lowers every vertex so the lowest Z becomes 0. With onlyShiftFromBelow, a model
        /// already wholly above 0 is left alone. Example: a lowest Z of -3 adds 3 to every Z; a
        /// lowest Z of 2 subtracts 2 unless onlyShiftFromBelow is set.
        /// </summary>
        public void Ground(bool onlyShiftFromBelow = false)
        {
            float minZ = float.MaxValue;

            // Find the lowest vertex
            for (int i = 0; i < this.vertexList.Length / 3; i++)
            {
                if (vertexList[i, 2] < minZ)
                {
                    minZ = vertexList[i, 2];
                }
            }

            // Shift the model onto the ground
            if ((!onlyShiftFromBelow || minZ < 0))
                for (int i = 0; i < this.vertexList.Length / 3; i++)
                {
                    vertexList[i, 2] -= minZ;
                }
        }

        /// <summary>
        /// Packs a radian rotation into one integer by bucketing each axis into whole-degree steps
        /// of 360 / DETAIL (11 with DETAIL 32). X is the low digit, Y is multiplied by DETAIL and Z
        /// by DETAIL squared. Example: X = π/2 gives 90 degrees, 90 / 11 = 8; Y = π gives 180 / 11
        /// = 16, times 32 is 512; with Z = 0 the id is 520.
        /// </summary>
        private int GetID(Vector3D rotate)
        {
            int divided = 360 / ModelFrame.DETAIL;

            // The degree value is truncated to int before the integer division, so angles within
            // the same step share an id, and negative angles give negative parts.
            int x = (int)(((rotate.X) / ((float)Math.PI * 2)) * 360) / divided;
            int y = (((int)(((rotate.Y) / ((float)Math.PI * 2)) * 360) / divided)) * DETAIL;
            int z = (((int)(((rotate.Z) / ((float)Math.PI * 2)) * 360) / divided)) * DETAIL * DETAIL;

            return x + y + z;
        }

        /// <summary>
        /// Returns the rotatedList snapshot stored by UpdateCache for this rotation bucket and flip
        /// flag, or null when either key has not been stored yet.
        /// </summary>
        private float[,] GetCachedValue(Vector3D rotate, bool flip)
        {
            int id = GetID(rotate);

            if (!cache.ContainsKey(flip))
            {
                return null;
            }

            if (!cache[flip].ContainsKey(id))
            {
                return null;
            }

            return cache[flip][id];
        }

        /// <summary>
        /// Stores a clone of rotatedList under the rotation id, so later edits to rotatedList do
        /// not alter it. It then records the integer box of rotatedList in cacheBounds. An entry
        /// that already exists keeps its old snapshot, but its bounds are recomputed from the
        /// current rotatedList.
        /// </summary>
        private void UpdateCache(Vector3D rotate, bool flip)
        {

            int id = GetID(rotate);

            if (!cache.ContainsKey(flip))
            {
                cache.Add(flip, new Dictionary<int, float[,]>());
            }

            if (!cache[flip].ContainsKey(id))
            {
                cache[flip].Add(id, (float[,])(this.rotatedList.Clone()));
            }

            if (!cacheBounds.ContainsKey(flip))
            {
                cacheBounds.Add(flip, new Dictionary<int, float[,]>());
            }

            if (!cacheBounds[flip].ContainsKey(id))
            {
                cacheBounds[flip].Add(id, new float[2, 3]);
            }

            // The extremes are ints: minima are floored and maxima ceiled, so the stored box
            // encloses every vertex. Example: X values -1.2 and 3.1 store -2 and 4.
            int minX = int.MaxValue;
            int minY = int.MaxValue;
            int maxX = int.MinValue;
            int maxY = int.MinValue;

            int minZ = int.MaxValue;
            int maxZ = int.MinValue;

            for (int i = 0; i < this.VertexCount; i++)
            {

                if (this.rotatedList[i, 0] < minX)
                {
                    minX = (int)Math.Floor(this.rotatedList[i, 0]);
                }

                if (this.rotatedList[i, 1] < minY)
                {
                    minY = (int)Math.Floor(this.rotatedList[i, 1]);
                }

                if (this.rotatedList[i, 2] < minZ)
                {
                    minZ = (int)Math.Floor(this.rotatedList[i, 2]);
                }


                if (this.rotatedList[i, 0] > maxX)
                {
                    maxX = (int)Math.Ceiling(this.rotatedList[i, 0]);
                }

                if (this.rotatedList[i, 1] > maxY)
                {
                    maxY = (int)Math.Ceiling(this.rotatedList[i, 1]);
                }

                if (this.rotatedList[i, 2] > maxZ)
                {
                    maxZ = (int)Math.Ceiling(this.rotatedList[i, 2]);
                }

            }

            cacheBounds[flip][id][0, 0] = minX;
            cacheBounds[flip][id][0, 1] = minY;
            cacheBounds[flip][id][0, 2] = minZ;

            cacheBounds[flip][id][1, 0] = maxX;
            cacheBounds[flip][id][1, 1] = maxY;
            cacheBounds[flip][id][1, 2] = maxZ;
        }

        /// <summary>
        /// Reads the box written by UpdateCache for the same rotation bucket and flip flag; returns
        /// null when none has been stored.
        /// </summary>
        public float[,] GetCachedBounds(Vector3D rotate, bool flipX)
        {
            if (!cacheBounds.ContainsKey(flipX))
            {
                return null;
            }

            int id = GetID(rotate);

            if (!cacheBounds[flipX].ContainsKey(id))
            {
                return null;
            }

            return cacheBounds[flipX][id];
        }

        /// <summary>
        /// Builds the model's world transform from rotation, flip and position, and returns the box
        /// after that transform is applied. The array returned is the shared bounds field.
        /// </summary>
        public Vector3D[] GetTempBoundingBox(Vector3D rotate, bool flipX, Vector3D position)
        {
            Vector3D[] temBoundingBox = GetBoundingBox(GetTransform(rotate, position, flipX));

            return temBoundingBox;
        }

        /// <summary>
        /// Checks whether the transformed box of this frame lies in the view frustum, and counts
        /// every call in GameInstance.Total and every rejection in GameInstance.Skipped.
        /// </summary>
        public bool IsVisible(Vector3D rotate, bool flipX, Vector3D position)
        {

            GameInstance.Total++;

            // Fills projectedList from vertexList when it is missing, so GetBoundingBox has data
            // to scan. NOT_SET is left unchanged, so the box is not cached on this path.
            if (projectedList == null)
            {

                projectedList = new float[this.VertexCount, 3];

                for (int i = 0; i < this.VertexCount; i++)
                {
                    projectedList[i, 0] = vertexList[i, 0];
                    projectedList[i, 1] = vertexList[i, 1];
                    projectedList[i, 2] = vertexList[i, 2];
                }
            }

            Vector3D[] boundingBox = GetBoundingBox(GetTransform(rotate, position, flipX));

            bool ret = OpenGL.IsBoxInFrustum(boundingBox);

            if (!ret)
            {
                GameInstance.Skipped++;
            }

            return ret;
        }

        public bool IgnoreLighting
        {
            get
            {
                return ignoreLighting;
            }
            set
            {
                ignoreLighting = value;
            }
        }

        /// <summary>
        /// The frame's own box in model space (no transform), as new corners on every call, since
        /// callers move them to where the model stands.
        /// </summary>
        public Vector3D[] GetBoundingBox()
        {
            bounds2 = new Vector3D[] { new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue), new Vector3D(float.MinValue, float.MinValue, float.MinValue) };
            // With no vertices the corners stay at MaxValue and MinValue, an inverted box.
            for (int i = 0; i < VertexCount; i++)
            {
                bounds2[0] = new Vector3D(Math.Min(bounds2[0].X, vertexList[i, 0]), Math.Min(bounds2[0].Y, vertexList[i, 1]), Math.Min(bounds2[0].Z, vertexList[i, 2]));
                bounds2[1] = new Vector3D(Math.Max(bounds2[1].X, vertexList[i, 0]), Math.Max(bounds2[1].Y, vertexList[i, 1]), Math.Max(bounds2[1].Z, vertexList[i, 2]));
            }
            return bounds2;
        }

        /// <summary>
        /// Returns the modelview matrix for translate, then rotations about X, Y and Z, then a
        /// mirror scale, read back from GL. The stack is pushed and popped around this, so the
        /// current modelview is restored. Rotation is given in radians and converted to degrees for
        /// GL.Rotate, so π/2 becomes 90. Because GL multiplies each call onto the right, a vertex
        /// is scaled first, then rotated about Z, Y, X, then translated.
        /// </summary>
        public float[] GetTransform(Vector3D rotate, Vector3D translate, bool flipX)
        {

            float degreesX = rotate.X;
            float degreesY = rotate.Y;
            float degreesZ = rotate.Z;

            degreesX = (degreesX / ((float)Math.PI) * 180);
            degreesY = (degreesY / ((float)Math.PI) * 180);
            degreesZ = (degreesZ / ((float)Math.PI) * 180);

            float[] matrix = new float[16];
            Utility.Graphics.OpenGL.SetMatrixMode(All.Modelview);
            Utility.Graphics.OpenGL.PushMatrix(); ModelFrame.Pushed++;
            OpenTK.Graphics.ES11.GL.LoadIdentity();
            OpenTK.Graphics.ES11.GL.Translate(translate.X, translate.Y, translate.Z);
            OpenTK.Graphics.ES11.GL.Rotate(degreesX, 1f, 0f, 0f);
            OpenTK.Graphics.ES11.GL.Rotate(degreesY, 0f, 1f, 0f);
            OpenTK.Graphics.ES11.GL.Rotate(degreesZ, 0f, 0f, 1f);
            // Y is always negated. X is negated only when flipX is false; flipX true leaves X as
            // it is.
            OpenTK.Graphics.ES11.GL.Scale(flipX ? 1 : -1, -1, 1.0f);
            OpenTK.Graphics.ES11.GL.GetFloat(All.ModelviewMatrix, matrix);
            Utility.Graphics.OpenGL.PopMatrix(); ModelFrame.Pushed--;
            return matrix;
        }

        /// <summary>
        /// Drops the cached list without touching it, so any caller still holding the old list
        /// keeps its contents.
        /// </summary>
        public void ClearTransformedVertices()
        {
            cachedTransform = null;
        }

        /// <summary>
        /// Also empties the old list, so any caller still holding it sees it cleared.
        /// </summary>
        public void ClearTransformed()
        {
            if (this.cachedTransform != null)
            {
                this.cachedTransform.Clear();
            }
            this.cachedTransform = null;
        }

        /// <summary>
        /// Returns each vertex multiplied by rot_matrix, computed once and then reused until one of
        /// the Clear methods runs. rot_matrix must already have been filled by PrepareMatrices.
        /// Later changes to rot_matrix or vertexList are not seen until the cache is cleared.
        /// </summary>
        public List<Vector3D> GetTransformedVertices()
        {
            if (cachedTransform != null)
            {
                return cachedTransform;
            }

            List<Vector3D> vertices = new List<Vector3D>();

            Vector3D tmp = new Vector3D();

            for (int i = 0; i < this.VertexCount; i++)
            {
                tmp.X = this.vertexList[i, 0];
                tmp.Y = this.vertexList[i, 1];
                tmp.Z = this.vertexList[i, 2];
                vertices.Add(tmp.Multiply(this.rot_matrix));
            }

            this.cachedTransform = vertices;

            return vertices;
        }

        /// <summary>
        /// Returns the indices of every face in model.triangleList that uses the given vertex
        /// index, found by a linear scan over all faces.
        /// </summary>
        public List<int> GetTriangles(int vertex)
        {
            List<int> tris = new List<int>();

            for (int i = 0; i < this.model.FaceCount; i++)
            {
                if (this.model.triangleList[i, 0] == vertex || this.model.triangleList[i, 1] == vertex || this.model.triangleList[i, 2] == vertex)
                {
                    tris.Add(i);
                }
            }

            return tris;
        }

        /// <summary>
        /// Copies the given vertex array into projectedList only on the first call, then clears
        /// NOT_SET; later calls do nothing even if the data has changed. The parameter shadows the
        /// field of the same name, and VertexCount is still taken from the field, so the given
        /// array needs at least that many rows.
        /// </summary>
        public void PrepareVertices(float[,] vertexList, bool flipX)
        {
            if (NOT_SET)
            {
                if (projectedList == null)
                {
                    projectedList = new float[this.VertexCount, 3];
                }

                for (int i = 0; i < this.VertexCount; i++)
                {
                    projectedList[i, 0] = vertexList[i, 0];
                    projectedList[i, 1] = vertexList[i, 1];
                    projectedList[i, 2] = vertexList[i, 2];
                }

                NOT_SET = false;
            }
        }

        /// <summary>
        /// Builds the two matrices that rendering needs, using the same order as GetTransform.
        /// rot_matrix receives rotation and mirror only, and matrix receives translation as well.
        /// Both are read from GL inside one push/pop, so the caller's modelview is unchanged
        /// afterwards.
        /// </summary>
        public void PrepareMatrices(Vector3D rotate, Vector3D translate, bool flipX)
        {
            float degreesX = rotate.X;
            float degreesY = rotate.Y;
            float degreesZ = rotate.Z;

            degreesX = (degreesX / ((float)Math.PI) * 180);
            degreesY = (degreesY / ((float)Math.PI) * 180);
            degreesZ = (degreesZ / ((float)Math.PI) * 180);

            OpenGL.SetMatrixMode(All.Modelview);
            OpenGL.PushMatrix();
            ModelFrame.Pushed++;
            OpenTK.Graphics.ES11.GL.LoadIdentity();

            OpenTK.Graphics.ES11.GL.Rotate(degreesX, 1f, 0f, 0f);
            OpenTK.Graphics.ES11.GL.Rotate(degreesY, 0f, 1f, 0f);
            OpenTK.Graphics.ES11.GL.Rotate(degreesZ, 0f, 0f, 1f);
            OpenTK.Graphics.ES11.GL.Scale(flipX ? 1 : -1, -1, 1.0f);

            OpenTK.Graphics.ES11.GL.GetFloat(All.ModelviewMatrix, this.rot_matrix);
            
            // Translate
            OpenTK.Graphics.ES11.GL.LoadIdentity();

            OpenTK.Graphics.ES11.GL.Translate(translate.X, translate.Y, translate.Z);
            OpenTK.Graphics.ES11.GL.Rotate(degreesX, 1f, 0f, 0f);
            OpenTK.Graphics.ES11.GL.Rotate(degreesY, 0f, 1f, 0f);
            OpenTK.Graphics.ES11.GL.Rotate(degreesZ, 0f, 0f, 1f);
            OpenTK.Graphics.ES11.GL.Scale(flipX ? 1 : -1, -1, 1.0f);

            OpenTK.Graphics.ES11.GL.GetFloat(All.ModelviewMatrix, this.matrix);

            OpenGL.PopMatrix();
            ModelFrame.Pushed--;
        }

        /// <summary>
        /// Enables the vertex array, plus the colour and normal arrays only when this frame has
        /// that data.
        /// </summary>
        public void StartCache()
        {

            if (colourList != null)
            {
                OpenTK.Graphics.ES11.GL.EnableClientState(All.ColorArray);
            }

            OpenTK.Graphics.ES11.GL.EnableClientState(All.VertexArray);


            if (vertexNormalList != null)
            {
                OpenTK.Graphics.ES11.GL.EnableClientState(All.NormalArray);
            }
        }

        /// <summary>
        /// Prepares GL state to draw this frame and returns matrix. It copies vertices once, builds
        /// the matrices, then pushes the modelview and multiplies matrix onto it. That push is not
        /// popped here; only Pushed records it. A null instance returns null before any GL work
        /// unless allowNull is set.
        /// </summary>
        public float[] BeginRender3D(GameInstance instance, float[,] vertexList, Vector3D rotate, Vector3D translate, bool flipX,
            bool startCache = false, bool cache = false, bool allowNull = false)
        {

            if (instance == null && !allowNull)
            {
                return null;
            }

            PrepareVertices(vertexList, flipX);

            PrepareMatrices(rotate, translate, flipX);

            OpenGL.SetMatrixMode(All.Modelview);

            OpenGL.PushMatrix(); ModelFrame.Pushed++;

            OpenTK.Graphics.ES11.GL.MultMatrix(this.matrix);

            // Client states are enabled unless cache is set without startCache. A batch of cached
            // draws can therefore enable them once, on the call that passes startCache.
            if (!cache || startCache)
            {
                StartCache();
            }

            // Array pointers are reset only when the model, frame or animation differs from the
            // last one drawn, or when either model is unknown. StopCache clears LastModel, which
            // forces the next call to set them again. The vertex pointer uses the vertexList
            // parameter, not the field.
            if (AnimatedModel.LastModel == null || AnimatedModel.CurrModel == null || AnimatedModel.LastModel != AnimatedModel.CurrModel
                || AnimatedModel.LastFrame != AnimatedModel.CurrFrame || AnimatedModel.LastAnimation != AnimatedModel.CurrAnimation)
            {

                OpenTK.Graphics.ES11.GL.VertexPointer(3, All.Float, 0, vertexList);

                if (colourList != null)
                {
                    OpenTK.Graphics.ES11.GL.ColorPointer(4, All.Float, 0, colourList);
                }

                if (vertexNormalList != null)
                {
                    OpenTK.Graphics.ES11.GL.NormalPointer(All.Float, 0, vertexNormalList);
                }
            }

            return this.matrix;
        }

        public void Close()
        {
        }

        /// <summary>
        /// Clears LastModel so the next BeginRender3D sets its array pointers again, then disables
        /// the client states that StartCache enabled.
        /// </summary>
        public void StopCache()
        {

            AnimatedModel.LastModel = null;

            if (colourList != null)
            {
                OpenTK.Graphics.ES11.GL.DisableClientState(All.ColorArray);
            }

            if (vertexNormalList != null)
            {
                OpenTK.Graphics.ES11.GL.DisableClientState(All.NormalArray);
            }

            OpenTK.Graphics.ES11.GL.DisableClientState(All.VertexArray);
        }

        /// <summary>
        /// Only the stopCache flag has an effect; the other two parameters are not read.
        /// </summary>
        public void EndRender3D(bool startCache = false, bool cache = false, bool stopCache = false)
        {
            if (stopCache)
            {
                StopCache();
            }
        }

        public int VertexCount
        {
            get
            {
                return this.vertexList.Length / 3;
            }
        }

        /// <summary>
        /// Divides by four because faceNormalList keeps the plane distance next to the three normal
        /// components.
        /// </summary>
        public int FaceNormalCount
        {
            get
            {
                return this.faceNormalList.Length / 4;
            }
        }

        public int VertexNormalCount
        {
            get
            {
                return this.vertexNormalList.Length / 3;
            }
        }

        public int ColourCount
        {
            get
            {
                return this.colourList.Length / 4;
            }
        }

        /// <summary>
        /// Exchanges two coordinate columns for every vertex; for example Swap(1, 2) exchanges Y
        /// and Z.
        /// </summary>
        public void Swap(int axis0, int axis1)
        {
            for (int i = 0; i < VertexCount; i++)
            {
                float temp = vertexList[i, axis0];
                vertexList[i, axis0] = vertexList[i, axis1];
                vertexList[i, axis1] = temp;
            }
        }

        public void Flip(int axis)
        {
            for (int i = 0; i < VertexCount; i++)
            {
                vertexList[i, axis] *= -1;
            }
        }

        /// <summary>
        /// Shifts X so the smallest negative X becomes 0. minX starts at 0, so a model with no
        /// negative X is not moved. Example: a minimum X of -2 adds 2 to every X.
        /// </summary>
        public void RightAlign()
        {
            float minX = 0;
            for (int i = 0; i < VertexCount; i++)
            {
                if (vertexList[i, 0] < minX)
                {
                    minX = vertexList[i, 0];
                }
            }

            for (int i = 0; i < VertexCount; i++)
            {
                vertexList[i, 0] -= minX;
            }
        }

        /// <summary>
        /// Same rule as RightAlign, applied to Y.
        /// </summary>
        public void TopAlign()
        {
            float minY = 0;
            for (int i = 0; i < VertexCount; i++)
            {
                if (vertexList[i, 1] < minY)
                {
                    minY = vertexList[i, 1];
                }
            }

            for (int i = 0; i < VertexCount; i++)
            {
                vertexList[i, 1] -= minY;
            }
        }

        /// <summary>
        /// Moves the vertices so their mean sits at the origin. It does not update center or
        /// CachedCenter.
        /// </summary>
        public void Center()
        {

            Vector3D center = new Vector3D();

            for (int i = 0; i < VertexCount; i++)
            {
                center.X += vertexList[i, 0];
                center.Y += vertexList[i, 1];
                center.Z += vertexList[i, 2];
            }

            center.X /= VertexCount;
            center.Y /= VertexCount;
            center.Z /= VertexCount;

            for (int i = 0; i < VertexCount; i++)
            {
                vertexList[i, 0] -= center.X;
                vertexList[i, 1] -= center.Y;
                vertexList[i, 2] -= center.Z;
            }
        }

        /// <summary>
        /// Returns the mean of the vertices. Without force the result is cached in CachedCenter and
        /// reused. With force it is always recomputed and the cache is left as it was, so vertex
        /// edits need force to be seen.
        /// </summary>
        public Vector3D GetCenter(bool force = false)
        {

            if (!force && this.CachedCenter != null)
            {
                return this.CachedCenter;
            }

            Vector3D center = new Vector3D();

            for (int i = 0; i < VertexCount; i++)
            {
                center.X += vertexList[i, 0];
                center.Y += vertexList[i, 1];
                center.Z += vertexList[i, 2];
            }

            center.X /= VertexCount;
            center.Y /= VertexCount;
            center.Z /= VertexCount;

            if (!force)
            {
                this.CachedCenter = center;
            }

            return center;
        }

        /// <summary>
        /// Writes every normal component, in row order X, Y, Z, as four bytes from BitConverter in
        /// the machine's byte order. LoadNormals reads that same layout back.
        /// </summary>
        public void SaveNormals(System.IO.BinaryWriter norm)
        {

            float[] normalValues = new float[this.vertexNormalList.Length];

            for (int i = 0; i < this.vertexNormalList.Length / 3; i++)
            {
                normalValues[i * 3] = this.vertexNormalList[i, 0];
                normalValues[i * 3 + 1] = this.vertexNormalList[i, 1];
                normalValues[i * 3 + 2] = this.vertexNormalList[i, 2];
            }

            for (int i = 0; i < normalValues.Length; i++)
            {
                byte[] buffer = BitConverter.GetBytes(normalValues[i]);
                norm.Write(buffer);
            }
        }

        /// <summary>
        /// Reads VertexCount times 3 floats of 4 bytes each in the layout SaveNormals writes, and
        /// replaces vertexNormalList. vertexList must already be set because the count comes from
        /// it.
        /// </summary>
        public void LoadNormals(System.IO.BinaryReader norm)
        {

            byte[] buffer = new byte[this.VertexCount * 3 * 4];
            norm.Read(buffer, 0, this.VertexCount * 3 * 4);

            float[] normalValues = new float[buffer.Length / 4];
            for (int i = 0; i < buffer.Length; i += 4)
            {
                normalValues[i / 4] = BitConverter.ToSingle(buffer, i);
            }

            this.vertexNormalList = new float[this.VertexCount, 3];

            for (int i = 0; i < this.VertexCount * 3; i += 3)
            {
                vertexNormalList[i / 3, 0] = normalValues[i];
                vertexNormalList[i / 3, 1] = normalValues[i + 1];
                vertexNormalList[i / 3, 2] = normalValues[i + 2];
            }
        }

        /// <summary>
        /// Flags each face whose stored normal points toward the model's centre instead of away
        /// from it, judged by the sign of the dot product between the face normal and the direction
        /// from the centre to the triangle's centre. With fix, a flagged face has its first and
        /// last vertex indices swapped, which reverses its winding. Face normals are then
        /// recomputed once at the end. faceNormalList must exist before the call.
        /// </summary>
        public void CheckWinding(bool fix = false)
        {

            bool invalid = false;

            // Forced so the centre reflects the current vertices and does not replace
            // CachedCenter.
            Vector3D center = this.GetCenter(true);

            GameInstance.NOPLn(this.GetHashCode());

            for (int i = 0; i < this.model.FaceCount; i++)
            {

                int triangle0 = model.triangleList[i, 0];
                int triangle1 = model.triangleList[i, 1];
                int triangle2 = model.triangleList[i, 2];

                Vector3D vertex0 = new Vector3D(this.vertexList[triangle0, 0], this.vertexList[triangle0, 1], this.vertexList[triangle0, 2]);
                Vector3D vertex1 = new Vector3D(this.vertexList[triangle1, 0], this.vertexList[triangle1, 1], this.vertexList[triangle1, 2]);
                Vector3D vertex2 = new Vector3D(this.vertexList[triangle2, 0], this.vertexList[triangle2, 1], this.vertexList[triangle2, 2]);

                Vector3D triangleCenter = vertex0.Add(vertex1).Add(vertex2).Multiply(1 / 3f);

                Vector3D centerNormal = triangleCenter.Sub(center).Normalize();

                Vector3D faceNormal = new Vector3D(this.faceNormalList[i, 0], this.faceNormalList[i, 1], this.faceNormalList[i, 2]);

                float dot = Vector3D.Dot(centerNormal, faceNormal);

                if (dot < 0)
                {

                    GameInstance.NOPLn("Invalid: " + i);

                    if (fix)
                    {
                        // Index 1 stays in place; swapping 0 and 2 alone reverses the vertex
                        // order.
                        this.model.triangleList[i, 0] = (ushort)triangle2;
                        this.model.triangleList[i, 2] = (ushort)triangle0;
                    }

                    invalid = true;
                }
            }

            if ((invalid & fix))
            {
                // Cleared first, because CalculateFaceNormals returns at once while the flag is
                // set.
                this.CalculatedFaceNormals = false;
                this.CalculateFaceNormals(this.model);
            }
        }

        /// <summary>
        /// Sets every vertex to c with alpha 1. When c2 is given, vertices with Y above -0.5 take
        /// c2's RGB instead, and alpha stays 1.
        /// </summary>
        public void SetColour(Colour c, Colour c2 = null)
        {

            for (int i = 0; i < colourList.Length / 4; i++)
            {
                colourList[i, 0] = c.Red;
                colourList[i, 1] = c.Green;
                colourList[i, 2] = c.Blue;
                colourList[i, 3] = 1f;

                if (c2 != null && vertexList[i, 1] > -0.5f)
                {
                    colourList[i, 0] = c2.Red;
                    colourList[i, 1] = c2.Green;
                    colourList[i, 2] = c2.Blue;
                }
            }
        }

        /// <summary>
        /// Computes one plane per face from its three vertices and stores its normal and distance.
        /// Runs only once while CalculatedFaceNormals is set, so vertex edits need the flag cleared
        /// first. flip negates the normal but leaves the distance column as computed.
        /// </summary>
        public void CalculateFaceNormals(AnimatedModel model, bool flip = false)
        {

            if (this.CalculatedFaceNormals) return;
            // Set before the work so any later call returns at once, even with a different model
            // or flip.
            this.CalculatedFaceNormals = true;

            this.faceNormalList = new float[model.FaceCount, 4];
            for (int i = 0; i < model.FaceCount; i++)
            {
                int triangle0 = model.triangleList[i, 0];
                int triangle1 = model.triangleList[i, 1];
                int triangle2 = model.triangleList[i, 2];

                Vector3D vertex0 = new Vector3D(vertexList[triangle0, 0], vertexList[triangle0, 1], vertexList[triangle0, 2]);
                Vector3D vertex1 = new Vector3D(vertexList[triangle1, 0], vertexList[triangle1, 1], vertexList[triangle1, 2]);
                Vector3D vertex2 = new Vector3D(vertexList[triangle2, 0], vertexList[triangle2, 1], vertexList[triangle2, 2]);

                Plane p = new Plane(vertex0, vertex1, vertex2);

                faceNormalList[i, 0] = p.Normal.X * (flip ? -1 : 1);
                faceNormalList[i, 1] = p.Normal.Y * (flip ? -1 : 1);
                faceNormalList[i, 2] = p.Normal.Z * (flip ? -1 : 1);
                faceNormalList[i, 3] = p.Distance;
            }
        }

        /// <summary>
        /// Returns the signed angle from v1 to v2 in radians, between -π and π. The magnitude comes
        /// from atan2 of the cross product's length and the dot product. The sign comes from the
        /// cross product's Z, so the turn is measured as seen along +Z. Example: (1,0,0) to (0,1,0)
        /// gives π/2; the reverse gives -π/2.
        /// </summary>
        public float CalculateAngle(Vector3D v1, Vector3D v2)
        {

            Vector3D axis = new Vector3D(0, 0, 1);

            Vector3D cross = Vector3D.Cross(v1, v2);

            float dot = Vector3D.Dot(v1, v2);

            double angle = Math.Atan2(cross.Length(), dot);

            float sign = Vector3D.Dot(axis, cross);

            if (sign < 0)
            {
                angle = -angle;
            }

            return (float)angle;
        }

        /// <summary>
        /// Sets each vertex normal to the normalized average of the face normals of the faces that
        /// use it. faceNormalList must already hold these faces. Runs only once while
        /// CalculatedVertexNormals is set. A vertex used by no face divides zero by zero, so its
        /// normal becomes NaN.
        /// </summary>
        public void CalculateVertexNormals(AnimatedModel model)
        {

            if (this.CalculatedVertexNormals) return;
            this.CalculatedVertexNormals = true;

            this.vertexNormalList = new float[this.VertexCount, 3];
            // Counts how many faces touch each vertex; this is the divisor for the average below.
            float[] sameValue = new float[this.VertexCount];
            Vector3D[] normalValue = new Vector3D[this.VertexCount];

            for (int i = 0; i < this.VertexCount; i++)
            {
                sameValue[i] = 0;
                normalValue[i] = new Vector3D();
            }

            for (int i = 0; i < model.FaceCount; i++)
            {

                int triangle0 = model.triangleList[i, 0];
                int triangle1 = model.triangleList[i, 1];
                int triangle2 = model.triangleList[i, 2];

                Vector3D normal = new Vector3D(this.faceNormalList[i, 0], this.faceNormalList[i, 1], this.faceNormalList[i, 2]);

                normalValue[triangle0] = normalValue[triangle0].Add(normal);
                normalValue[triangle1] = normalValue[triangle1].Add(normal);
                normalValue[triangle2] = normalValue[triangle2].Add(normal);

                sameValue[triangle0]++;
                sameValue[triangle1]++;
                sameValue[triangle2]++;
            }

            for (int i = 0; i < this.VertexCount; i++)
            {

                normalValue[i].X /= sameValue[i];
                normalValue[i].Y /= sameValue[i];
                normalValue[i].Z /= sameValue[i];

                normalValue[i] = normalValue[i].Normalize();

                this.vertexNormalList[i, 0] = normalValue[i].X;
                this.vertexNormalList[i, 1] = normalValue[i].Y;
                this.vertexNormalList[i, 2] = normalValue[i].Z;
            }
        }

        /// <summary>
        /// Transforms the two stored corners of bounds by matrix, then rebuilds bounds as the
        /// per-axis min and max of the two results. Only these two corners are transformed.
        /// Example: corners (0,0,0) and (1,1,1) under an X mirror become (0,0,0) and (-1,1,1),
        /// giving a minimum X of -1 and a maximum X of 0.
        /// </summary>
        public void TransformBoundingBox(float[] matrix)
        {

            this.tmpBounds[0] = this.bounds[0].Multiply(matrix);
            this.tmpBounds[1] = this.bounds[1].Multiply(matrix);

            // The corners are reset to opposite extremes so the loop below can only narrow them
            // toward the transformed values.
            if (bounds[0] == null)
            {
                bounds[0] = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);
            }
            else
            {
                bounds[0].X = bounds[0].Y = bounds[0].Z = float.MaxValue;
            }

            if (bounds[1] == null)
            {
                bounds[1] = new Vector3D(float.MinValue, float.MinValue, float.MinValue);
            }
            else
            {
                bounds[1].X = bounds[1].Y = bounds[1].Z = float.MinValue;
            }

            for (int i = 0; i < 2; i++)
            {

                if (tmpBounds[i].X < bounds[0].X)
                {
                    bounds[0].X = tmpBounds[i].X;
                }

                if (tmpBounds[i].Y < bounds[0].Y)
                {
                    bounds[0].Y = tmpBounds[i].Y;
                }

                if (tmpBounds[i].Z < bounds[0].Z)
                {
                    bounds[0].Z = tmpBounds[i].Z;
                }

                if (tmpBounds[i].X > bounds[1].X)
                {
                    bounds[1].X = tmpBounds[i].X;
                }

                if (tmpBounds[i].Y > bounds[1].Y)
                {
                    bounds[1].Y = tmpBounds[i].Y;
                }

                if (tmpBounds[i].Z > bounds[1].Z)
                {
                    bounds[1].Z = tmpBounds[i].Z;
                }

            }
        }

        /// <summary>
        /// Same min/max rebuild as TransformBoundingBox, applied to one named region in rbounds.
        /// The region must already be present, which GetRegionsBoundingBox ensures before calling.
        /// </summary>
        public void TransformRegionBoundingBox(float[] matrix, string region)
        {

            this.tmpBounds[0] = this.rbounds[region][0].Multiply(matrix);
            this.tmpBounds[1] = this.rbounds[region][1].Multiply(matrix);

            rbounds[region][0] = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);
            rbounds[region][1] = new Vector3D(float.MinValue, float.MinValue, float.MinValue);

            for (int i = 0; i < 2; i++)
            {

                if (tmpBounds[i].X < rbounds[region][0].X)
                {
                    rbounds[region][0].X = tmpBounds[i].X;
                }

                if (tmpBounds[i].Y < rbounds[region][0].Y)
                {
                    rbounds[region][0].Y = tmpBounds[i].Y;
                }

                if (tmpBounds[i].Z < rbounds[region][0].Z)
                {
                    rbounds[region][0].Z = tmpBounds[i].Z;
                }

                if (tmpBounds[i].X > rbounds[region][1].X)
                {
                    rbounds[region][1].X = tmpBounds[i].X;
                }

                if (tmpBounds[i].Y > rbounds[region][1].Y)
                {
                    rbounds[region][1].Y = tmpBounds[i].Y;
                }

                if (tmpBounds[i].Z > rbounds[region][1].Z)
                {
                    rbounds[region][1].Z = tmpBounds[i].Z;
                }

            }
        }

        /// <summary>
        /// Double-matrix variant that works on sbounds, the box that GetBoundingBoxd builds.
        /// </summary>
        public void TransformBoundingBox(double[] matrix)
        {


            this.tmpBounds[0] = this.sbounds[0].Multiply(matrix);
            this.tmpBounds[1] = this.sbounds[1].Multiply(matrix);

            sbounds[0] = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);
            sbounds[1] = new Vector3D(float.MinValue, float.MinValue, float.MinValue);

            for (int i = 0; i < 2; i++)
            {

                if (tmpBounds[i].X < sbounds[0].X)
                {
                    sbounds[0].X = tmpBounds[i].X;
                }

                if (tmpBounds[i].Y < sbounds[0].Y)
                {
                    sbounds[0].Y = tmpBounds[i].Y;
                }

                if (tmpBounds[i].Z < sbounds[0].Z)
                {
                    sbounds[0].Z = tmpBounds[i].Z;
                }

                if (tmpBounds[i].X > sbounds[1].X)
                {
                    sbounds[1].X = tmpBounds[i].X;
                }

                if (tmpBounds[i].Y > sbounds[1].Y)
                {
                    sbounds[1].Y = tmpBounds[i].Y;
                }

                if (tmpBounds[i].Z > sbounds[1].Z)
                {
                    sbounds[1].Z = tmpBounds[i].Z;
                }

            }
        }

        /**
         * Creates a Bounding Box, Assuming the Projected Matrix has been translated before
         */
        public Vector3D[] GetBoundingBox(float[] matrix)
        {

            // bounds is reset on every call, so the array returned by an earlier call is
            // overwritten.
            if (bounds[0] == null)
            {
                bounds[0] = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);
            }
            else
            {
                bounds[0].X = bounds[0].Y = bounds[0].Z = float.MaxValue;
            }

            if (bounds[1] == null)
            {
                bounds[1] = new Vector3D(float.MinValue, float.MinValue, float.MinValue);
            }
            else
            {
                bounds[1].X = bounds[1].Y = bounds[1].Z = float.MinValue;
            }

            // Without projected data this returns the inverted MaxValue/MinValue box, and the
            // matrix is not applied.
            if (projectedList == null)
            {
                return bounds;
            }

            if (!HasBB)
            {
                // The loop bound comes from vertexList, so projectedList needs at least as many
                // rows.
                for (int i = 0, size = vertexList.Length / 3; i < size; i++)
                {

                    if (projectedList[i, 0] < bounds[0].X)
                    {
                        bounds[0].X = projectedList[i, 0];
                    }

                    if (projectedList[i, 1] < bounds[0].Y)
                    {
                        bounds[0].Y = projectedList[i, 1];
                    }

                    if (projectedList[i, 2] < bounds[0].Z)
                    {
                        bounds[0].Z = projectedList[i, 2];
                    }

                    if (projectedList[i, 0] > bounds[1].X)
                    {
                        bounds[1].X = projectedList[i, 0];
                    }

                    if (projectedList[i, 1] > bounds[1].Y)
                    {
                        bounds[1].Y = projectedList[i, 1];
                    }

                    if (projectedList[i, 2] > bounds[1].Z)
                    {
                        bounds[1].Z = projectedList[i, 2];
                    }

                }

                // Copies are stored so later transforms of bounds leave the cached model-space box
                // intact.
                cachedBB[0] = bounds[0].Copy();
                cachedBB[1] = bounds[1].Copy();
                // The box is only reused once PrepareVertices has run; boxes built from
                // IsVisible's copy are rescanned each time.
                HasBB = !NOT_SET;
            }
            else
            {
                bounds[0] = cachedBB[0].Copy();
                bounds[1] = cachedBB[1].Copy();
            }

            bounds[0].W = 0;
            bounds[1].W = 0;

            // A null matrix returns the untransformed model-space box.
            if (matrix != null)
                TransformBoundingBox(matrix);

            return bounds;
        }


        /**
         * Creates a Bounding Box, Assuming the Projected Matrix has been translated before
         */
        public Dictionary<string, Vector3D[]> GetRegionsBoundingBox(float[] matrix)
        {

            // For each region in model.region, scans only that region's vertex indices in
            // projectedList and then transforms the box with matrix. projectedList and matrix must
            // both be non-null. The returned dictionary is the shared rbounds field.
            foreach (string key in model.region.Keys)
            {

                if (!rbounds.ContainsKey(key))
                {
                    rbounds.Add(key, new Vector3D[2]);
                }

                // New corner vectors on each call replace, rather than edit, any array handed out
                // earlier.
                rbounds[key][0] = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);
                rbounds[key][1] = new Vector3D(float.MinValue, float.MinValue, float.MinValue);

                for (int i = 0; i < model.region[key].Count; i++)
                {

                    int pos = model.region[key][i];

                    if (projectedList[pos, 0] < rbounds[key][0].X)
                    {
                        rbounds[key][0].X = projectedList[pos, 0];
                    }

                    if (projectedList[pos, 1] < rbounds[key][0].Y)
                    {
                        rbounds[key][0].Y = projectedList[pos, 1];
                    }

                    if (projectedList[pos, 2] < rbounds[key][0].Z)
                    {
                        rbounds[key][0].Z = projectedList[pos, 2];
                    }

                    if (projectedList[pos, 0] > rbounds[key][1].X)
                    {
                        rbounds[key][1].X = projectedList[pos, 0];
                    }

                    if (projectedList[pos, 1] > rbounds[key][1].Y)
                    {
                        rbounds[key][1].Y = projectedList[pos, 1];
                    }

                    if (projectedList[pos, 2] > rbounds[key][1].Z)
                    {
                        rbounds[key][1].Z = projectedList[pos, 2];
                    }

                }

                TransformRegionBoundingBox(matrix, key);
            }

            return rbounds;
        }


        /**
         * Creates a Bounding Box, Assuming the Projected Matrix has been translated before
         */
        public Vector3D[] GetBoundingBoxd(double[] matrix)
        {

            // Scans every row of projectedList into sbounds and then transforms it with the double
            // matrix. Unlike GetBoundingBox, nothing is cached and projectedList must not be null.
            sbounds[0] = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);
            sbounds[1] = new Vector3D(float.MinValue, float.MinValue, float.MinValue);

            for (int i = 0; i < projectedList.Length / 3; i++)
            {

                if (projectedList[i, 0] < sbounds[0].X)
                {
                    sbounds[0].X = projectedList[i, 0];
                }

                if (projectedList[i, 1] < sbounds[0].Y)
                {
                    sbounds[0].Y = projectedList[i, 1];
                }

                if (projectedList[i, 2] < sbounds[0].Z)
                {
                    sbounds[0].Z = projectedList[i, 2];
                }

                if (projectedList[i, 0] > sbounds[1].X)
                {
                    sbounds[1].X = projectedList[i, 0];
                }

                if (projectedList[i, 1] > sbounds[1].Y)
                {
                    sbounds[1].Y = projectedList[i, 1];
                }

                if (projectedList[i, 2] > sbounds[1].Z)
                {
                    sbounds[1].Z = projectedList[i, 2];
                }

            }

            TransformBoundingBox(matrix);

            return sbounds;
        }
    }
}
