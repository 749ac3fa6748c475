/*
 * Wraps OpenGL ES 1.1 fixed-function calls for an Android game view in static helpers: managed
 * matrix stacks, 2D and 3D projection setup, frustum culling, colour state and drawing of lines,
 * polygons, circles and point sprites. Init2D or Init3D push both the projection and modelview
 * matrices and bump StackCount. The matching Stop2D, ForceStop2D or Stop3D pop them in reverse
 * order, so calls must pair up. The line, point and polygon helpers send their index data through
 * the shared polygonList, which InitLists resets to 0,1,2,... before each draw. Setup, teardown,
 * state and Clear methods return early off the main thread once GameInstance.mainThreadId is set.
 */
using System;
using System.Collections.Generic;
using Cricket.Main;
using Resources.Logs;
using Resources.Textures;
using Cricket.Utility.Maths;
using OpenTK;
using OpenTK.Graphics.ES11;
using OpenTK.Platform.Android;

namespace Utility.Graphics
{
	/// <summary>
	/// All members are static, so the class holds one global GL state for the whole process.
	/// </summary>
	[Serializable]
	public class OpenGL
	{
		/// <summary>
		/// Holds the last matrix built by LookAt; only LookAt writes it.
		/// </summary>
		public static Matrix4d lookat;

		private static IntPtr surfacePtr = IntPtr.Zero;
		/// <summary>
		/// Viewport size in pixels. UnProject, Init2D, Init3D and InitOrtho map onto or divide by
		/// these, so they must be set before any of those run.
		/// </summary>
		public static int width, height;
		private static int bpp;
		private static bool vsync, fullscreen;
		/// <summary>
		/// Must be assigned before Start, which hooks its Load event and runs it; Post swaps its
		/// buffers.
		/// </summary>
		public static AndroidGameView window;
		public static Matrix4d perspective;

        /// <summary>
        /// Counts open Init2D/Init3D scopes. The Stop methods pop matrices only while it is above
        /// zero, so an extra Stop does not pop an empty stack.
        /// </summary>
        public static int stackCount = 0;

		public static bool Started = false;
        public static int StackCount { get => stackCount; set => stackCount = value; }

		public static float[,] texCoordList = null;
		/// <summary>
		/// Row 0 of polygonList is the index buffer handed to DrawElements, filled with
		/// 0..MAX_LEN-1 by InitLists. Both lists are created on the first draw, so changing MAX_LEN
		/// afterwards does not resize them.
		/// </summary>
		public static ushort[,] polygonList = null;
		public static int MAX_LEN = 256;

		/// <summary>
		/// Passes the 16 floats in array order to the Matrix4d constructor, so m[0..3] become
		/// M11..M14; this is the reverse of FromMatrix4 apart from widening to double.
		/// </summary>
		public static Matrix4d ArrayToMatrix(float[] m)
		{
			return new Matrix4d(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
		}

		/// <summary>
		/// Saved matrices are kept here, one stack per mode, instead of on the GL matrix stack;
		/// PushMatrix and PopMatrix pick the stack from MatrixMode.
		/// </summary>
		public static Stack<float[]> MatrixProjection = new Stack<float[]>();
		public static Stack<float[]> MatrixModelview = new Stack<float[]>();
		/// <summary>
		/// Mirrors the current GL matrix mode. Only SetMatrixMode updates it, so calling
		/// GL.MatrixMode directly leaves PushMatrix and PopMatrix working on the wrong stack.
		/// </summary>
		public static All MatrixMode = 0;
		public static System.Drawing.Size vp;
		public static int[] viewport = new int[4];
		/// <summary>
		/// view and projection are filled by UpdateViewMatrix and UpdateProjectionMatrix, and
		/// projection also by Init3D's first perspective setup; UnProject and InvertModelview read
		/// them without refreshing.
		/// </summary>
		public static float[] view = new float[16];
		public static float[] projection = new float[16];
		public static float[] modelviewprojection = new float[16];
		public static float[] prevModelviewProjection = new float[16];
		public static float[] invModelview = new float[16];
		public static float[] lastColour = new float[4];
		/// <summary>
		/// Caches one Colour per System.Drawing.Color, so SetColour builds each Colour once;
		/// entries are not removed here.
		/// </summary>
		public static Dictionary<System.Drawing.Color, Colour> colourMap = new Dictionary<System.Drawing.Color, Colour>();

		public static float[] det = new float[16];
		/// <summary>
		/// Frustum planes from SetFrustum, each as a normal plus a W term, stored at the
		/// NEARP..RIGHT indices.
		/// </summary>
		public static Vector3D[] plane = new Vector3D[7];
		/// <summary>
		/// UnProject maps window depth with these values, not with the near and far passed to
		/// Init3D.
		/// </summary>
		public static float NEAR = 0.1f, FAR = 3000.0f;
		public static int NEARP = 0, FARP = 1, BOTTOM = 2, TOP = 3, LEFT = 4, RIGHT = 5;
		/// <summary>
		/// Scratch corners written by ExtractPoints; each IsBoxInFrustum call overwrites them.
		/// </summary>
		public static Vector3D[] points = new Vector3D[8];
		private static Vector3D test = new Vector3D();

		public static void SetMatrixMode(All mode)
		{
			GL.MatrixMode(mode);
			MatrixMode = mode;
		}

		/// <summary>
		/// Reads the active mode's current matrix back from GL and pushes the copy. Modes other
		/// than Modelview and Projection are ignored here and in PopMatrix.
		/// </summary>
		public static void PushMatrix()
		{
			if (MatrixMode == All.Modelview)
			{
				float[] fs = new float[16];
				GL.GetFloat((OpenTK.Graphics.ES11.All) All.ModelviewMatrix, fs);
				MatrixModelview.Push(fs);
				return;
			}
			else
			if (MatrixMode == All.Projection)
			{
				float[] fs = new float[16];
				GL.GetFloat((OpenTK.Graphics.ES11.All) All.ProjectionMatrix, fs);
				MatrixProjection.Push(fs);
			}
		}

		/// <summary>
		/// Reloads the last saved matrix of the active mode. Each call must pair with a PushMatrix
		/// made in the same mode, since Stack.Pop throws InvalidOperationException on an empty
		/// stack.
		/// </summary>
		public static void PopMatrix()
		{
			if (MatrixMode == All.Modelview)
			{
				float[] fs = MatrixModelview.Pop();
				GL.LoadMatrix(fs);
				return;
			}
			else
			if (MatrixMode == All.Projection)
			{
				float[] fs = MatrixProjection.Pop();
				GL.LoadMatrix(fs);
			}
		}

		public static int Width => width;
		public static int Height => height;
		public static int Bpp => bpp;
		public static bool VSync => vsync;
		public static bool Fullscreen => fullscreen;

		/// <summary>
		/// Turns a window position into world space with the inverse of view times projection, so
		/// UpdateViewMatrix and UpdateProjectionMatrix must have run for the current frame. X and Y
		/// go to the -1..1 range, with Y flipped because window rows grow downward: with Width 800,
		/// X 400 becomes 0 and X 0 becomes -1.
		/// </summary>
		public static Vector3D UnProject(Vector3D source)
		{
			float[] m = Invert(MultMatrix(view, projection));

			source.X = (((source.X - (float)0) / (float)Width) * 2) - 1;
			source.Y = -(((source.Y - (float)0) / (float)Height) * 2 - 1);
			// Depth is rescaled from NEAR..FAR to 0..1, so a Z equal to NEAR gives 0.
			source.Z = (source.Z - NEAR) / (FAR - NEAR);

			Vector3D wt = source.Multiply(m);

			// w is the fourth component of the transformed point. The divide is skipped when w is
			// within 0.0001 of 1, because the result would barely change.
			float w = (source.X * m[3] + source.Y * m[7] + source.Z * m[11] + m[15]);
			if (Math.Abs(w - 1) > 0.0001f)
				wt = wt.Multiply(1 / w);

			return wt;
		}

		/// <summary>
		/// Scratch matrix shared by SetFrustum and mi; it holds the last projection-times-modelview
		/// product.
		/// </summary>
		private static float[] m = new float[16];

		/// <summary>
		/// Creates the lists on first use and rewrites row 0 of polygonList to 0,1,2,... on every
		/// call. This undoes the 0,1,3,2 quad order that RenderPolygon, RenderPolygonColour and
		/// RenderQuad leave behind.
		/// </summary>
		private static void InitLists()
		{
			// Texture Coordinates: 
			if (texCoordList == null)
				texCoordList = new float[MAX_LEN, 2];

			// Polygon lists
			if (polygonList == null)
				polygonList = new ushort[MAX_LEN, MAX_LEN];

			for (int i = 0; i < MAX_LEN; ++i)
				polygonList[0, i] = (ushort) i;
		}

		/// <summary>
		/// Fixed at false, so RenderPointSprite never takes its early return.
		/// </summary>
		public static bool IsEmulator
		{
			get
			{
				return false;
			}
		}
        /// <summary>
        /// Draws one textured point of the given pixel size at (x, y, z). Coordinate replacement
        /// spreads the whole texture over the point, and the alpha test drops texels whose alpha is
        /// zero. Every state enabled here is disabled again and the point size goes back to 1, so
        /// earlier settings of these states are not kept.
        /// </summary>
        public static void RenderPointSprite(float x, float y, float z, float size, String sprite)
        {
            if (IsEmulator)
                return;
            float[,] p = new float[1, 3];
            p[0, 0] = x;
            p[0, 1] = y;
            p[0, 2] = z;

            Texture tex = TextureManager.Instance.GetTexture(sprite, true, 1f);
            GL.Enable(All.Texture2D);
            GL.Enable(All.AlphaTest);
            GL.AlphaFunc(All.Greater, 0);
            GL.ActiveTexture(All.Texture0);
            GL.BindTexture(All.Texture2D, tex.ID);
            GL.TexEnv(All.PointSpriteOes, All.CoordReplaceOes, 1);
            GL.Enable(All.PointSpriteOes);
            GL.EnableClientState(All.PointSpriteOes);
            GL.PointSize(size);
            GL.EnableClientState(All.VertexArray);
            GL.VertexPointer(3, All.Float, 0, p);
            GL.DrawArrays(All.Points, 0, 1);
            GL.DisableClientState(All.VertexArray);
            GL.DisableClientState(All.PointSpriteOes);
            GL.BindTexture(All.Texture2D, 0);
            GL.Disable(All.Texture2D);
            GL.PointSize(1f);
            GL.Disable(All.AlphaTest);
            GL.Disable(All.PointSpriteOes);
        }

		/// <summary>
		/// Draws the rows as separate segments, pairing rows 0-1, 2-3 and so on. vertices must be
		/// [n, 2], so Length / 2 gives n: a 4x2 array holds 8 floats and makes two segments. The
		/// line width is set back to 1 afterwards.
		/// </summary>
		public static void RenderLines(float width, float[,] vertices)
		{
			InitLists();

			int total = vertices.Length / 2;
			GL.LineWidth(width);
			GL.EnableClientState(All.VertexArray);

			GL.VertexPointer(2, All.Float, 0, vertices);

			GL.DrawElements(All.Lines, total, All.UnsignedShort, polygonList);

			GL.DisableClientState(All.VertexArray);

			GL.LineWidth(1.0f);
		}

		/// <summary>
		/// Uses the same [n, 2] layout as RenderLines but draws each row as a point, then resets
		/// the point size to 1.
		/// </summary>
		public static void RenderPoints(float size, float[,] vertices)
		{
			InitLists();

			int total = vertices.Length / 2;
			GL.PointSize(size);
			GL.EnableClientState(All.VertexArray);

			GL.VertexPointer(2, All.Float, 0, vertices);
			GL.DrawElements(All.Points, total, All.UnsignedShort, polygonList);

			GL.DisableClientState(All.VertexArray);

			GL.PointSize(1.0f);
		}

		/// <summary>
		/// The 3D variant: vertices must be [n, 3], so Length / 3 gives the vertex count.
		/// </summary>
		public static void RenderLines3(float width, float[,] vertices)
		{
			InitLists();

			int total = vertices.Length / 3;
			GL.LineWidth(width);
			GL.EnableClientState(All.VertexArray);

			GL.VertexPointer(3, All.Float, 0, vertices);

			GL.DrawElements(All.Lines, total, All.UnsignedShort, polygonList);

			GL.DisableClientState(All.VertexArray);

			GL.LineWidth(1.0f);
		}

		/// <summary>
		/// Keeps whatever line width is current, unlike the overload that takes a width.
		/// </summary>
		public static void RenderLines3(float[,] vertices)
		{
			InitLists();

			int total = vertices.Length / 3;
			GL.EnableClientState(All.VertexArray);
			GL.VertexPointer(3, All.Float, 0, vertices);
			GL.DrawElements(All.Lines, total, All.UnsignedShort, polygonList);

			GL.DisableClientState(All.VertexArray);
		}

		public static void RenderLines(float[,] vertices)
		{
			InitLists();

			int total = vertices.Length / 2;
			GL.EnableClientState(All.VertexArray);
			GL.VertexPointer(2, All.Float, 0, vertices);
			GL.DrawElements(All.Lines, total, All.UnsignedShort, polygonList);

			GL.DisableClientState(All.VertexArray);
		}

		/// <summary>
		/// Fills a 2D polygon with per-vertex colours that blend across the face. colours needs one
		/// row per vertex with 3 or 4 columns; a missing alpha column is filled with 1.
		/// </summary>
		public static void RenderPolygonColour(float[,] vertices, float[,] colours)
		{
			InitLists();


			int total = vertices.Length / 2;
			// Quad corners are expected in order around the shape. As a triangle strip, the order
			// 0,1,3,2 gives triangles 0-1-3 and 1-3-2, which cover the quad without crossing.
			if (total == 4) // Override quads with the best winding order
			{
				polygonList[0, 0] = 0;
				polygonList[0, 1] = 1;
				polygonList[0, 2] = 3;
				polygonList[0, 3] = 2;
			}
			GL.EnableClientState(All.ColorArray); // Turn on the color wanter
			float[,] rgba = new float[colours.GetLength(0), 4];
			for (int i = 0; i < colours.GetLength(0); ++i)
			{
				rgba[i, 0] = colours[i, 0];
				rgba[i, 1] = colours[i, 1];
				rgba[i, 2] = colours[i, 2];
				rgba[i, 3] = colours.GetLength(1) > 3 ? colours[i, 3] : 1.0f;
			}
			GL.ColorPointer(4, All.Float,0,rgba);
			GL.EnableClientState(All.VertexArray);
			GL.VertexPointer(2, All.Float, 0, vertices);
			
			// Three vertices draw one triangle and four draw the strip above. Any other count
			// draws a fan around vertex 0, which suits convex outlines or a centre point as in
			// DrawFilledCircle.
			if (total == 3)
				GL.DrawElements(All.Triangles, 3, All.UnsignedShort, polygonList);
			else
				if (total == 4)
				GL.DrawElements(All.TriangleStrip, 4, All.UnsignedShort, polygonList);
			else
				GL.DrawElements(All.TriangleFan, total, All.UnsignedShort, polygonList);
			GL.DisableClientState(All.ColorArray);
			GL.DisableClientState(All.VertexArray);
		}

		/// <summary>
		/// Makes the same triangle choice as RenderPolygonColour but uses the current GL colour for
		/// every vertex.
		/// </summary>
		public static void RenderPolygon(float[,] vertices)
		{
			InitLists();

			int total = vertices.Length / 2;
			if (total == 4) // Override quads with the best winding order
			{
				polygonList[0, 0] = 0;
				polygonList[0, 1] = 1;
				polygonList[0, 2] = 3;
				polygonList[0, 3] = 2;
			}
			GL.EnableClientState(All.VertexArray);
			GL.VertexPointer(2, All.Float, 0, vertices);
			
			if (total == 3)
				GL.DrawElements(All.Triangles, 3, All.UnsignedShort, polygonList);
			else
				if (total == 4)
				GL.DrawElements(All.TriangleStrip, 4, All.UnsignedShort, polygonList);
			else
				GL.DrawElements(All.TriangleFan, total, All.UnsignedShort, polygonList);

			GL.DisableClientState(All.VertexArray);
		}

		/// <summary>
		/// Draws a textured quad from four corners in order around it, with one (u, v) row per
		/// corner in texCoords. No texture is bound or enabled here.
		/// </summary>
		public static void RenderQuad(float[,] vertices, float[,] texCoords)
		{
			InitLists();

			polygonList[0, 0] = 0;
			polygonList[0, 1] = 1;
			polygonList[0, 2] = 3;
			polygonList[0, 3] = 2;

			GL.EnableClientState(All.TextureCoordArray);
			GL.TexCoordPointer(2, All.Float, 0, texCoords);
			GL.EnableClientState(All.VertexArray);
			GL.VertexPointer(2, All.Float, 0, vertices);

			GL.DrawElements(All.TriangleStrip, 4, All.UnsignedShort, polygonList);

			GL.DisableClientState(All.TextureCoordArray);
			GL.DisableClientState(All.VertexArray);
		}

		/// <summary>
		/// A widening copy; the input array is left unchanged.
		/// </summary>
		public static double[] ToDouble(float[] inp)
		{
			double[] v = new double[inp.Length];
			for (int q = 0; q < inp.Length; ++q)
				v[q] = inp[q];
			return v;
		}

		/// <summary>
		/// Restores the colour saved by the last SetColour call made with backup set.
		/// </summary>
		public static void ResetColour()
		{
			GL.Color4(lastColour[0], lastColour[1], lastColour[2], lastColour[3]);
		}

		public static void Color3(float r, float g, float b)
		{
			GL.Color4(r, g, b, 1.0f);
		}

		/// <summary>
		/// Looks up or creates the cached Colour for this System.Drawing.Color and applies it.
		/// </summary>
		public static void SetColour(System.Drawing.Color colour, bool backup = false)
		{
			if (!colourMap.ContainsKey(colour))
				colourMap.Add(colour, new Colour(colour));
			SetColour(colourMap[colour], backup);
		}

		public static void SetColour(Colour colour,bool backup = false)
		{
			// With backup, the GL colour in effect before the change is copied into lastColour for
			// ResetColour. A second backup before ResetColour overwrites the first.
			if (backup)
				GL.GetFloat((OpenTK.Graphics.ES11.All) OpenTK.Graphics.ES11.All.CurrentColor, OpenGL.lastColour);
			GL.Color4(colour.Red, colour.Green, colour.Blue, colour.Alpha);
		}

		/// <summary>
		/// invModelview becomes null when view is singular, since Invert returns null then.
		/// </summary>
		public static void InvertModelview()
		{
			invModelview = Invert(view);
		}

		public static void UpdateViewMatrix()
		{
			GL.GetFloat((OpenTK.Graphics.ES11.All)OpenTK.Graphics.ES11.All.ModelviewMatrix, view);
		}

		public static void UpdateProjectionMatrix()
		{
			GL.GetFloat((OpenTK.Graphics.ES11.All) OpenTK.Graphics.ES11.All.ProjectionMatrix, projection);
		}

		/// <summary>
		/// Inverts a 4x4 matrix by cofactors. Each inv entry is a signed 3x3 minor at the
		/// transposed position, and the determinant comes from the first row against the matching
		/// cofactors. All entries are then divided by that determinant. Returns null only when the
		/// determinant is exactly 0, so near-singular input still returns very large values. For
		/// the identity, each diagonal cofactor is 1 and det is 1, so the result is the identity.
		/// </summary>
		public static float[] Invert(float[] m)
		{
			float[] inv = new float[16];
			inv[0] = m[5] * m[10] * m[15] - m[5] * m[11] * m[14] - m[9] * m[6] * m[15] + m[9] * m[7] * m[14] + m[13] * m[6] * m[11] - m[13] * m[7] * m[10];
			inv[4] = -m[4] * m[10] * m[15] + m[4] * m[11] * m[14] + m[8] * m[6] * m[15] - m[8] * m[7] * m[14] - m[12] * m[6] * m[11] + m[12] * m[7] * m[10];
			inv[8] = m[4] * m[9] * m[15] - m[4] * m[11] * m[13] - m[8] * m[5] * m[15] + m[8] * m[7] * m[13] + m[12] * m[5] * m[11] - m[12] * m[7] * m[9];
			inv[12] = -m[4] * m[9] * m[14] + m[4] * m[10] * m[13] + m[8] * m[5] * m[14] - m[8] * m[6] * m[13] - m[12] * m[5] * m[10] + m[12] * m[6] * m[9];
			inv[1] = -m[1] * m[10] * m[15] + m[1] * m[11] * m[14] + m[9] * m[2] * m[15] - m[9] * m[3] * m[14] - m[13] * m[2] * m[11] + m[13] * m[3] * m[10];
			inv[5] = m[0] * m[10] * m[15] - m[0] * m[11] * m[14] - m[8] * m[2] * m[15] + m[8] * m[3] * m[14] + m[12] * m[2] * m[11] - m[12] * m[3] * m[10];
			inv[9] = -m[0] * m[9] * m[15] + m[0] * m[11] * m[13] + m[8] * m[1] * m[15] - m[8] * m[3] * m[13] - m[12] * m[1] * m[11] + m[12] * m[3] * m[9];
			inv[13] = m[0] * m[9] * m[14] - m[0] * m[10] * m[13] - m[8] * m[1] * m[14] + m[8] * m[2] * m[13] + m[12] * m[1] * m[10] - m[12] * m[2] * m[9];
			inv[2] = m[1] * m[6] * m[15] - m[1] * m[7] * m[14] - m[5] * m[2] * m[15] + m[5] * m[3] * m[14] + m[13] * m[2] * m[7] - m[13] * m[3] * m[6];
			inv[6] = -m[0] * m[6] * m[15] + m[0] * m[7] * m[14] + m[4] * m[2] * m[15] - m[4] * m[3] * m[14] - m[12] * m[2] * m[7] + m[12] * m[3] * m[6];
			inv[10] = m[0] * m[5] * m[15] - m[0] * m[7] * m[13] - m[4] * m[1] * m[15] + m[4] * m[3] * m[13] + m[12] * m[1] * m[7] - m[12] * m[3] * m[5];
			inv[14] = -m[0] * m[5] * m[14] + m[0] * m[6] * m[13] + m[4] * m[1] * m[14] - m[4] * m[2] * m[13] - m[12] * m[1] * m[6] + m[12] * m[2] * m[5];
			inv[3] = -m[1] * m[6] * m[11] + m[1] * m[7] * m[10] + m[5] * m[2] * m[11] - m[5] * m[3] * m[10] - m[9] * m[2] * m[7] + m[9] * m[3] * m[6];
			inv[7] = m[0] * m[6] * m[11] - m[0] * m[7] * m[10] - m[4] * m[2] * m[11] + m[4] * m[3] * m[10] + m[8] * m[2] * m[7] - m[8] * m[3] * m[6];
			inv[11] = -m[0] * m[5] * m[11] + m[0] * m[7] * m[9] + m[4] * m[1] * m[11] - m[4] * m[3] * m[9] - m[8] * m[1] * m[7] + m[8] * m[3] * m[5];
			inv[15] = m[0] * m[5] * m[10] - m[0] * m[6] * m[9] - m[4] * m[1] * m[10] + m[4] * m[2] * m[9] + m[8] * m[1] * m[6] - m[8] * m[2] * m[5];

			float det = m[0] * inv[0] + m[1] * inv[4] + m[2] * inv[8] + m[3] * inv[12];
			if (det == 0) return null;

			det = 1.0f / det;
			for (int i = 0; i < 16; i++)
				inv[i] = inv[i] * det;
			return inv;
		}

		/// <summary>
		/// Lets GL multiply the matrices: b is loaded into the modelview matrix, right-multiplied
		/// by a, and the product read back. The modelview matrix is saved and restored around this,
		/// but the mode is left at Modelview whatever it was before. A current GL context is
		/// required.
		/// </summary>
		public static float[] MultMatrix(float[] a, float[] b)
		{
			float[] outm = new float[16];
			SetMatrixMode(OpenTK.Graphics.ES11.All.Modelview);
			PushMatrix();
			GL.LoadMatrix(b);
			GL.MultMatrix(a);
			GL.GetFloat((OpenTK.Graphics.ES11.All)All.ModelviewMatrix, outm);
			PopMatrix();
			return outm;
		}

		/// <summary>
		/// Loads the camera matrix into whichever matrix mode is active, replacing rather than
		/// multiplying it.
		/// </summary>
		public static void LookAt(float ex, float ey, float ez, float tx, float ty, float tz, float ux, float uy, float uz)
		{
			lookat = Matrix4d.LookAt(ex, ey, ez, tx, ty, tz, ux, uy, uz);
			GL.LoadMatrix(FromMatrix4(lookat));
		}

		/// <summary>
		/// Expands an axis-aligned box (b[0] minimum corner, b[1] maximum corner) into its eight
		/// corners, near-Z face first. With b[0] (0,0,0) and b[1] (2,3,4), points[1] is (2,0,0) and
		/// points[6] is (2,3,4). W is set to 1 on each corner.
		/// </summary>
		public static void ExtractPoints(Vector3D[] b)
		{
			Vector3D min = b[0];
			Vector3D max = b[1].Sub(b[0]);
			points[0] = b[0];
			points[1] = b[0].Add(new Vector3D(max.X, 0, 0));
			points[2] = b[0].Add(new Vector3D(max.X, max.Y, 0));
			points[3] = b[0].Add(new Vector3D(0, max.Y, 0));

			points[4] = b[0].Add(new Vector3D(0, 0, max.Z));
			points[5] = b[0].Add(new Vector3D(max.X, 0, max.Z));
			points[6] = b[0].Add(new Vector3D(max.X, max.Y, max.Z));
			points[7] = b[0].Add(new Vector3D( 0, max.Y, max.Z));
			points[0].W = 1.0f;
			points[1].W = 1.0f;
			points[2].W = 1.0f;
			points[3].W = 1.0f;
			points[4].W = 1.0f;
			points[5].W = 1.0f;
			points[6].W = 1.0f;
			points[7].W = 1.0f;
		}

		/// <summary>
		/// Needs planes from SetFrustum. The sphere is rejected only when its signed value against
		/// one plane is below -radius: d of -5 with radius 3 returns false, while d of -2 keeps it.
		/// A sphere just outside near a frustum corner can still pass.
		/// </summary>
		public static bool IsSphereInFrustum(Vector3D p, float radius)
		{
			for (int pl = 0; pl < 6; ++pl)
			{
				float d = (Vector3D.Dot(plane[pl], p, false) + plane[pl].W);
				if (d < -radius)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Rejects the box only when all eight corners fall behind the same plane. A box that
		/// straddles planes, or sits outside near a corner, is reported as visible.
		/// </summary>
		public static bool IsBoxInFrustum(Vector3D[] b)
		{
			// Extract points
			ExtractPoints(b);

			// Check if all points are outside
			for (int pl = 0; pl < 6; ++pl)
			{
				int pointsOutside = 0;
				for (int q = 0; q < 8; ++q)
					pointsOutside += (Vector3D.Dot(plane[pl], points[q], true) < 0) ? 1 : 0;
				if (pointsOutside == 8)
					return false;
			}
			return true;
		}

		// Get plane locations from MV*PR matrix
		//
		private static float mi(int row, int col)
		{
			// Reads m with 1-based row and column from GL's column-major layout, at index (col -
			// 1) * 4 + (row - 1): mi(4, 1) is m[3] and mi(1, 4) is m[12].
			return m[(col) * 4 + (row) - 5];
		}

		/// <summary>
		/// Builds the six clip planes from proj times modl, which GL computes into m with the
		/// modelview saved and restored around it. Each plane is row 4 of the product plus or minus
		/// another row (row 1 for left/right, row 2 for bottom/top, row 3 for near/far), then
		/// normalised. Run it after the camera changes and before the frustum tests, which read
		/// only plane.
		/// </summary>
		public static void SetFrustum(float[] modl, float[] proj)
		{
			SetMatrixMode(OpenTK.Graphics.ES11.All.Modelview);
			PushMatrix();
			GL.LoadMatrix(proj);
			GL.MultMatrix(modl);
			GL.GetFloat((OpenTK.Graphics.ES11.All)All.ModelviewMatrix, m);
			PopMatrix();

			plane[OpenGL.LEFT] = new Vector3D(mi(1, 1) + mi(4, 1), mi(1, 2) + mi(4, 2), mi(1, 3) + mi(4, 3), mi(1, 4) + mi(4, 4));
			plane[OpenGL.LEFT] = plane[OpenGL.LEFT].Normalize();

			plane[OpenGL.RIGHT] = new Vector3D(-mi(1, 1) + mi(4, 1), -mi(1, 2) + mi(4, 2), -mi(1, 3) + mi(4, 3), -mi(1, 4) + mi(4, 4));
			plane[OpenGL.RIGHT] = plane[OpenGL.RIGHT].Normalize();

			plane[OpenGL.BOTTOM] = new Vector3D(mi(2, 1) + mi(4, 1), mi(2, 2) + mi(4, 2), mi(2, 3) + mi(4, 3), mi(2, 4) + mi(4, 4));
			plane[OpenGL.BOTTOM] = plane[OpenGL.BOTTOM].Normalize();

			plane[OpenGL.TOP] = new Vector3D(-mi(2, 1) + mi(4, 1), -mi(2, 2) + mi(4, 2), -mi(2, 3) + mi(4, 3), -mi(2, 4) + mi(4, 4));
			plane[OpenGL.TOP] = plane[OpenGL.TOP].Normalize();

			plane[OpenGL.FARP] = new Vector3D(-mi(3, 1) + mi(4, 1), -mi(3, 2) + mi(4, 2), -mi(3, 3) + mi(4, 3), -mi(3, 4) + mi(4, 4));
			plane[OpenGL.FARP] = plane[OpenGL.FARP].Normalize();

			plane[OpenGL.NEARP] = new Vector3D(mi(3, 1) + mi(4, 1), mi(3, 2) + mi(4, 2), mi(3, 3) + mi(4, 3), mi(3, 4) + mi(4, 4));
			plane[OpenGL.NEARP] = plane[OpenGL.NEARP].Normalize();
		}

		public static IntPtr Surface => surfacePtr;

		/// <summary>
		/// Records the display options, hooks window_Load on the view's Load event and starts its
		/// loop at 60 updates per second; window must already be set.
		/// </summary>
		public static bool Start(Game game, int w, int h, int b, bool v, bool f, EventHandler<EventArgs> window_Load)
		{
			Started = true;
			bpp = b;
			vsync = v;
			fullscreen = f;
			window.Load += window_Load;
			window.Run(60.0);
			LogManager.Instance.AddMessage(0, "Successfully started up!");
			return true;
		}

		/// <summary>
		/// Presents the frame by swapping the view's buffers.
		/// </summary>
		public static void Post()
		{
			window.SwapBuffers();
		}

		public static void Update()
		{
		}

		/// <summary>
		/// Stack of tags pushed by the In2D (2) and In3D (3) setters; only the top tag is read.
		/// </summary>
		public static Stack<int> InStatus = new Stack<int>();
		/// <summary>
		/// Reads false on an empty stack. Setting true pushes 3; setting false pops only when 3 is
		/// on top, so a false after a 2D push leaves the stack as it is.
		/// </summary>
		public static bool In3D
		{
			get
			{
				if (InStatus.Count == 0)
					return false;
				return InStatus.Peek() == 3;
			}
			set
			{
				if (value)
				{
					InStatus.Push(3);
				}
				else
				{
					int topStatus = InStatus.Count == 0 ? 2 : InStatus.Peek();
					if (topStatus == 3)
						InStatus.Pop();
				}
			}
		}

		/// <summary>
		/// An empty stack counts as 2D. Setting false pops only a 2 on top and does nothing on an
		/// empty stack.
		/// </summary>
		public static bool In2D
		{
			get
			{
				if (InStatus.Count == 0)
					return true;
				return InStatus.Peek() == 2;
			}
			set
			{
				if (value)
				{
					InStatus.Push(2);
				}
				else
				{
					int topStatus = InStatus.Count == 0 ? 2 : InStatus.Peek();
					if (topStatus == 2)
							if (InStatus.Count>0)
							InStatus.Pop();
				}
			}
		}

		public static int GetXOffset()
		{
			return 0;
		}

		public static int GetYOffset()
		{
			return 0;
		}

		/// <summary>
		/// The current game state, read by Init2D's scaling rule and saved by PushState.
		/// </summary>
		public static GameState state = null;
		private static Stack<GameState> stateStack = new Stack<GameState>();

		/// <summary>
		/// Saves state and replaces it when overrideState is given; a null override keeps state as
		/// it was. Calls from other threads are ignored once GameInstance.mainThreadId is not -1.
		/// </summary>
		public static void PushState(GameState overrideState = null)
		{
			if (GameInstance.mainThreadId != -1 && System.Threading.Thread.CurrentThread.ManagedThreadId != GameInstance.mainThreadId)
				return;
			stateStack.Push(state);
			if (overrideState != null)
				state = overrideState;
		}

		/// <summary>
		/// Returns the last saved state without assigning it back to state; the caller has to do
		/// that. Returns null when nothing is saved or when called off the main thread.
		/// </summary>
		public static GameState PopState()
		{
			if (GameInstance.mainThreadId != -1 && System.Threading.Thread.CurrentThread.ManagedThreadId != GameInstance.mainThreadId)
				return null;
			if (stateStack.Count == 0)
				return null;
			return stateStack.Pop();
		}

		public static bool DoScale = false;
		public static bool DidScale = false;
		/// <summary>
		/// ScaleX and ScaleY start at -1, meaning not yet computed; Init2D derives them once from
		/// the screen size against the virtual INNER_WIDTH x INNER_HEIGHT area.
		/// </summary>
		public static float ScaleX = -1f, ScaleY = -1f;
		/// <summary>
		/// INNER_HEIGHT keeps the virtual area at 16:9: 800 / 16 * 9 = 450.
		/// </summary>
		public static int INNER_WIDTH = 800, INNER_HEIGHT = (int) ((INNER_WIDTH / 16f) * 9f);
		public static float OffsX = 0, OffsY = 0;
		public static float PIXEL_RATIO = 1f;

		/// <summary>
		/// ScreenShakeTime is the time left, in the unit passed to Shake; ScreenShake is the
		/// current strength; SHAKE_FORCE scales the offset.
		/// </summary>
		public static float ScreenShakeTime = 0, ScreenShake = 0, SHAKE_FORCE = 2;
		public static Random r = new Random((int) System.DateTime.Now.Ticks);

		/// <summary>
		/// Called once per Init2D with the frame delta. While time remains, it counts down, cuts
		/// the strength by a quarter and translates the modelview by a random offset of up to half
		/// of SHAKE_FORCE * strength per axis. For example, strength 4 becomes 3 and the offset
		/// stays within ±3, so shakes fade each frame even before time runs out.
		/// </summary>
		public static void Shake(float ms)
		{
			if (ScreenShakeTime > 0)
			{
				ScreenShakeTime -= ms;
				ScreenShake *= 0.75f;
				float ox = (float) r.NextDouble() - 0.5f, oy = (float) r.NextDouble() - 0.5f;
				ox *= SHAKE_FORCE * ScreenShake;
				oy *= SHAKE_FORCE * ScreenShake;
				GL.Translate(ox, oy, 0);
			}
		}

		/// <summary>
		/// Starts or extends a shake. Taking the maximum of each value means a weaker request never
		/// shortens or softens one already running.
		/// </summary>
		public static void Shake2D(float time, float strength)
		{
			ScreenShakeTime = Math.Max(ScreenShakeTime, time);
			ScreenShake = Math.Max(ScreenShake, strength);
		}

		public static void ClearShake2D()
		{
			ScreenShakeTime = 0;
			ScreenShake = 0;
		}

		/// <summary>
		/// Sets up a 2D pass: pushes projection and modelview, loads a pixel ortho with (0, 0) at
		/// the top-left, y growing downward and depth -1000 to 1000, then turns depth testing off.
		/// Must be matched by Stop2D or ForceStop2D. Override sizes replace width and height in the
		/// ortho and skip scaling.
		/// </summary>
		public static void Init2D(bool scale = true, int overrideWidth = -1, int overrideHeight = -1)
		{
			if (GameInstance.mainThreadId != -1 && System.Threading.Thread.CurrentThread.ManagedThreadId != GameInstance.mainThreadId)
				return;
			StackCount++;
			In2D = true;
			SetMatrixMode(OpenTK.Graphics.ES11.All.Projection);
			PushMatrix();
			GL.LoadIdentity();
			GL.Ortho(0, overrideWidth > -1 ? overrideWidth : width, overrideHeight > -1 ? overrideHeight : height, 0, -1000, 1000);
			SetMatrixMode(OpenTK.Graphics.ES11.All.Modelview);
			PushMatrix();
			GL.LoadIdentity();
			// On the first scaling call, a 1600 x 900 screen gives ScaleX 1600 / 800 = 2 and
			// ScaleY 900 / 450 = 2, so virtual coordinates fill the screen. If scale is false on
			// that call, the factors stay -1 and this branch runs again next time.
			if (overrideWidth == -1 && overrideHeight == -1)
			{ // Only use the scale if in-game width and not overridden!
				if (ScaleX == -1 || ScaleY == -1)
				{
					DoScale = ShouldScreenScale(state);
					DidScale = scale;
					if (scale)
					{
						ScaleX = (width / (float) INNER_WIDTH);
						ScaleY = (height / (float) INNER_HEIGHT);
						GL.Scale(ScaleX, ScaleY, 1.0f);
					}
				}
				else
				{
					// Later calls reuse the stored factors. DoScale is also true for states where
					// ShouldScreenScale holds, but the GL scale is applied only when scale is set.
					DoScale = scale || ShouldScreenScale(state);
					DidScale = DoScale;
					if (scale)
						GL.Scale(ScaleX, ScaleY, 1.0f);
				}
			}
			// The shake translation comes after any scale, so its offset is in virtual units.
			if (GameInstance.ActiveInstance != null)
				Shake(GameInstance.ActiveInstance.lastDelta);
			GL.DepthFunc(All.Less);
			GL.Disable(All.DepthTest);
		}

		/// <summary>
		/// Compares exact runtime types, so subclasses of the listed states do not match; null
		/// counts as a menu.
		/// </summary>
		public static bool IsMenu(GameState state)
		{
			if (state == null)
				return true;
			return !(state.GetType() == typeof(GameStateChooseDelivery) || state.GetType() == typeof(GameStateRunUp)
				|| state.GetType() == typeof(GameStateDeliver) || state.GetType() == typeof(GameStateBoundary));
		}

		/// <summary>
		/// Matches exact types of the listed match-play states; null also counts as in game.
		/// </summary>
		public static bool IsIngame(GameState state)
		{
			if (state == null)
				return true;
			return (state.GetType() == typeof(GameStateReplay) || state.GetType() == typeof(GameStateNewField) || state.GetType() == typeof(GameStateNewSpell) || state.GetType() == typeof(GameStateNewBatsman) || state.GetType() == typeof(GameStateChooseDelivery) || state.GetType() == typeof(GameStateRunUp)
				|| state.GetType() == typeof(GameStateDeliver) || state.GetType() == typeof(GameStateFallOfWicket) || state.GetType() == typeof(GameStateCelebrate) || state.GetType() == typeof(GameStateUmpireAnimation) || state.GetType() == typeof(GameStateBoundary));
		}

		/// <summary>
		/// The null check comes first because IsIngame(null) is true, which would otherwise give
		/// false here.
		/// </summary>
		public static bool ShouldScreenScale(GameState state)
		{
			if (state == null)
				return true;
			return !IsIngame(state);
		}

		/// <summary>
		/// Pops one Init2D scope like Stop2D but leaves InStatus alone, so the 2D/3D tag stays.
		/// Modelview is popped before projection, the reverse of the push order, and the mode is
		/// left at Modelview.
		/// </summary>
		public static void ForceStop2D()
		{
			if (GameInstance.mainThreadId != -1 && System.Threading.Thread.CurrentThread.ManagedThreadId != GameInstance.mainThreadId)
				return;
			if (StackCount > 0)
			{
				StackCount--;
				SetMatrixMode(OpenTK.Graphics.ES11.All.Modelview);
				PopMatrix();
				SetMatrixMode(OpenTK.Graphics.ES11.All.Projection);
				PopMatrix();
			}
			SetMatrixMode(OpenTK.Graphics.ES11.All.Modelview);
		}

		/// <summary>
		/// Drops the 2D tag only if 2 is on top, then pops one scope; when StackCount is 0 only the
		/// matrix mode changes.
		/// </summary>
		public static void Stop2D()
		{
			if (GameInstance.mainThreadId != -1 && System.Threading.Thread.CurrentThread.ManagedThreadId != GameInstance.mainThreadId)
				return;
			In2D = false;
			if (StackCount > 0)
			{
				StackCount--;
				SetMatrixMode(OpenTK.Graphics.ES11.All.Modelview);
				PopMatrix();
				SetMatrixMode(OpenTK.Graphics.ES11.All.Projection);
				PopMatrix();
			}
			SetMatrixMode(OpenTK.Graphics.ES11.All.Modelview);
		}

		/// <summary>
		/// Narrows to floats in M11, M12, ..., M44 order, the array layout GL.LoadMatrix reads, so
		/// OpenTK's translation M41..M43 lands in entries 12 to 14.
		/// </summary>
		public static float[] FromMatrix4(Matrix4d m)
		{
			float[] res = new float[16];
			res[0] = (float) m.M11;
			res[1] = (float) m.M12;
			res[2] = (float) m.M13;
			res[3] = (float) m.M14;
			res[4] = (float) m.M21;
			res[5] = (float) m.M22;
			res[6] = (float) m.M23;
			res[7] = (float) m.M24;
			res[8] = (float) m.M31;
			res[9] = (float) m.M32;
			res[10] = (float) m.M33;
			res[11] = (float) m.M34;
			res[12] = (float) m.M41;
			res[13] = (float) m.M42;
			res[14] = (float) m.M43;
			res[15] = (float) m.M44;
			return res;
		}

		/// <summary>
		/// Replaces, rather than multiplies, the active mode's matrix; min and max are the near and
		/// far depths.
		/// </summary>
		public static void Ortho(float left, float right, float bottom, float top, float min = 0, float max = 10)
		{
			Matrix4d m = Matrix4d.CreateOrthographicOffCenter(left, right, bottom, top, min, max);
			GL.LoadMatrix(FromMatrix4(m));
		}

		/// <summary>
		/// Converts fov from degrees to radians, so 60 gives π / 3. The matrix is kept in
		/// perspective and loaded into the active mode.
		/// </summary>
		public static void Perspective(float fov, float ratio, float min, float max)
		{
			perspective = Matrix4d.CreatePerspectiveFieldOfView((float) (fov / 360.0f * Math.PI * 2.0), ratio, min, max);
			GL.LoadMatrix(FromMatrix4(perspective));
		}

		/// <summary>
		/// Pushes the projection and loads an ortho centred on the screen with y growing downward.
		/// Width / 2 is integer division, so an odd width drops half a pixel on each side. Leaves
		/// Projection active; StopOrtho pops it.
		/// </summary>
		public static void InitOrtho()
		{
			SetMatrixMode(OpenTK.Graphics.ES11.All.Projection);
			PushMatrix();
			Ortho(-Width / 2, Width / 2, Height / 2, -Height / 2, 0, 10);
		}

		public static void StopOrtho()
		{
			SetMatrixMode(OpenTK.Graphics.ES11.All.Projection);
			PopMatrix();
		}

		/// <summary>
		/// Cached by the first perspective Init3D; later calls load it as it is, so their fov,
		/// nearZ and farZ have no effect.
		/// </summary>
		private static float[] PERSPECTIVE = null;
		public static bool Cleared = false;
		/// <summary>
		/// Sets up a 3D pass: tags In3D, pushes projection and modelview like Init2D, clears only
		/// the depth buffer and leaves an identity modelview for the camera. Pair it with Stop3D.
		/// The orthographic option uses a fixed -10 to 10 box and ignores fov.
		/// </summary>
		public static void Init3D(float fov = 60, float nearZ = 1, float farZ = 10000, bool isOrthographic = false)
		{
			if (GameInstance.mainThreadId != -1 && System.Threading.Thread.CurrentThread.ManagedThreadId != GameInstance.mainThreadId)
				return;
			In3D = true;
			StackCount++;
			float aspect = (float)width / (float)height;
			SetMatrixMode(OpenTK.Graphics.ES11.All.Projection);
			PushMatrix();
			GL.Clear(ClearBufferMask.DepthBufferBit);
			if (isOrthographic)
				GL.Ortho(-10, 10, -10, 10, nearZ, farZ);
			else
			{
				if (PERSPECTIVE == null)
				{

					Perspective(fov, aspect, nearZ, farZ);
					PERSPECTIVE = new float[16];
					GL.GetFloat((OpenTK.Graphics.ES11.All) All.ProjectionMatrix, PERSPECTIVE);
					// The first setup also captures the viewport and copies the projection into
					// the projection array for UnProject.
					GL.GetInteger((OpenTK.Graphics.ES11.All) All.Viewport, viewport);
					UpdateProjectionMatrix();
				}
				else
					GL.LoadMatrix(PERSPECTIVE);
			}
			SetMatrixMode(OpenTK.Graphics.ES11.All.Modelview);
			PushMatrix();
			GL.LoadIdentity();
		}

		/// <summary>
		/// Mirrors Stop2D for the 3D tag: drops it only if 3 is on top, then pops one scope.
		/// </summary>
		public static void Stop3D()
		{
			if (GameInstance.mainThreadId != -1 && System.Threading.Thread.CurrentThread.ManagedThreadId != GameInstance.mainThreadId)
				return;
			In3D = false;
			if (StackCount > 0)
			{
				StackCount--;
				SetMatrixMode(OpenTK.Graphics.ES11.All.Modelview);
				PopMatrix();
				SetMatrixMode(OpenTK.Graphics.ES11.All.Projection);
				PopMatrix();
			}
			SetMatrixMode(OpenTK.Graphics.ES11.All.Modelview);
		}

		/// <summary>
		/// Clears colour and depth and sets Cleared; nothing here resets the flag.
		/// </summary>
		public static void Clear()
		{
			if (GameInstance.mainThreadId != -1 && System.Threading.Thread.CurrentThread.ManagedThreadId != GameInstance.mainThreadId)
				return;
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
			Cleared = true;
		}

		/// <summary>
		/// The colour stays set after the line is drawn; the previous one is not restored.
		/// </summary>
		public static void DrawLine(float x1, float y1, float x2, float y2, Colour c,float width = 1f)
		{
			SetColour(c);
			RenderLines(width, new[,]
			{
				{x1, y1},
				{x2, y2}
			});
		}

		/// <summary>
		/// Alpha blending is enabled only for translucent colours and is disabled afterward even if
		/// it was on before. The colour stays set.
		/// </summary>
		public static void DrawLine3D(float x1, float y1, float z1, float x2, float y2, float z2, Colour c)
		{
			if (c.Alpha < 1.0f)
			{
				GL.Enable(All.Blend);
				GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);
			}
			GL.Color4(c.Red, c.Green, c.Blue, c.Alpha);
			RenderLines3(new[,]
			{
				{x1, y1, z1},
				{x2, y2, z2}
			});
			if (c.Alpha < 1.0f)
			{
				GL.Disable(All.Blend);
			}
		}

		/// <summary>
		/// Outlines a circle with detail separate segments, each from angle th - di to th. The
		/// first segment starts at -di, the point where the last one ends, which closes the loop.
		/// The int casts truncate offsets to whole units: detail 4 and r 10 give points at (x1, y1
		/// ± 10) and (x1 ± 10, y1). detail * 2 must stay within MAX_LEN prepared indices. The
		/// colour is reset to white afterward.
		/// </summary>
		public static void DrawCircle(float x1, float y1, float r, Colour c1, int detail)
		{
			float th = 0;
			float di = (float) (2 * System.Math.PI) / detail;
			GL.Color4(c1.Red, c1.Green, c1.Blue, c1.Alpha);
			float[,] a = new float[detail*2, 2];
			for (int i = 0; i < detail; i++)
			{
				a[i * 2, 0] = x1 + (int) (System.Math.Cos(th - di) * r);
				a[i * 2, 1] = y1 + (int) (System.Math.Sin(th - di) * r);
				a[i * 2 + 1, 0] = x1 + (int) (System.Math.Cos(th) * r);
				a[i * 2 + 1, 1] = y1 + (int) (System.Math.Sin(th) * r);
				th += di;
			}
			RenderLines(a);
			SetColour(System.Drawing.Color.White);
		}

		/// <summary>
		/// Fills a pie slice from a1 to a2, in radians, with detail triangles, each sent as its own
		/// RenderPolygon call: outer edge from th + di to th, then the centre. For example, a1 0,
		/// a2 π and detail 2 give two quarter wedges.
		/// </summary>
		public static void DrawSlice(float x1, float y1, float r, float a1, float a2, Colour c1, int detail)
		{
			float th = a1;
			float di = (a2 - a1) / detail;
			GL.Color4(c1.Red, c1.Green, c1.Blue, c1.Alpha);
			for (int i = 0; i < detail; i++)
			{
				float[,] a = new float[3, 2];
				a[0, 0] = x1 + (int) (System.Math.Cos(th + di) * r);
				a[0, 1] = y1 + (int) (System.Math.Sin(th + di) * r);
				a[1, 0] = x1 + (int) (System.Math.Cos(th) * r);
				a[1, 1] = y1 + (int) (System.Math.Sin(th) * r);
				a[2, 0] = x1;
				a[2, 1] = y1;
				RenderPolygon(a);
				th += di;
			}
			SetColour(System.Drawing.Color.White);
		}

		/// <summary>
		/// Uses the same segment layout as DrawCircle with separate x and y radii and returns the
		/// built array. Passing that array back as cached skips the trig, and the position, radii
		/// and detail arguments then have no effect on the shape.
		/// </summary>
		public static float[,] DrawEllipse(float x1, float y1, float w, float h, Colour c1, int detail, float[,] cached = null)
		{
			float th = 0;
			float di = (float) (2 * Math.PI) / (float) detail;
			GL.Color4(c1.Red, c1.Green, c1.Blue, c1.Alpha);
			float[,] a = cached != null ? cached : new float[detail*2, 2];
			if (cached == null)
			{
				for (int i = 0; i < detail; i++)
				{
					a[i * 2, 0] = x1 + (int) (System.Math.Cos(th - di) * w);
					a[i * 2, 1] = y1 + (int) (System.Math.Sin(th - di) * h);
					a[i * 2 + 1, 0] = x1 + (int) (System.Math.Cos(th) * w);
					a[i * 2 + 1, 1] = y1 + (int) (System.Math.Sin(th) * h);
					th += di;
				}
			}
			RenderLines(a);
			SetColour(System.Drawing.Color.White);
			return a;
		}

		/// <summary>
		/// Fills a circle as a fan: vertex 0 is the centre and detail rim points follow. di divides
		/// 2π by detail - 1, so the last rim point lands at 2π on top of the first and closes the
		/// fan; detail 5 gives angles 0, π/2, π, 3π/2, 2π. Only x offsets are truncated to whole
		/// units. A null c1 uses and keeps the current colour.
		/// </summary>
		public static void DrawFilledCircle(float x1, float y1, float r, Colour c1, int detail)
		{
			float th = 0;
			float di = (float) (2 * Math.PI) / (float) (detail-1);
			if (c1 != null)
				GL.Color4(c1.Red, c1.Green, c1.Blue, c1.Alpha);
			float[,] a = new float[detail+1, 2];
			a[0, 0] = x1;
			a[0, 1] = y1;
			for (int i = 0; i < detail; i++)
			{
				a[i + 1, 0] = x1 + (int) (System.Math.Cos(th) * r);
				a[i + 1, 1] = y1 + (float) (System.Math.Sin(th) * r);
				th += di;
			}
			RenderPolygon(a);
			if (c1 != null)
				SetColour(System.Drawing.Color.White);
		}

		/// <summary>
		/// Builds the same fan as DrawFilledCircle with separate radii; c1 is read here without a
		/// null check.
		/// </summary>
		public static void DrawFilledEllipse(float x1, float y1, float rw, float rh, Colour c1, int detail)
		{
			float th = 0;
			float di = (float) (2 * Math.PI) / (float) (detail-1);
			GL.Color4(c1.Red, c1.Green, c1.Blue, c1.Alpha);
			float[,] a = new float[detail+1, 2];
			a[0, 0] = x1;
			a[0, 1] = y1;
			for (int i = 0; i < detail; i++)
			{
				a[i + 1, 0] = x1 + (int) (System.Math.Cos(th) * rw);
				a[i + 1, 1] = y1 + (float) (System.Math.Sin(th) * rh);
				th += di;
			}
			RenderPolygon(a);
			SetColour(System.Drawing.Color.White);
		}

		/// <summary>
		/// 180 gives π.
		/// </summary>
		public static float DegToRad(float deg)
		{
			return (deg / 360.0f) * 2.0f * (float) Math.PI;
		}

		/// <summary>
		/// Fills the axis-aligned box between (x1, y1) and (x2, y2), listing corners in order
		/// around it as RenderPolygon's quad path expects. A translucent c1 turns on One / SrcAlpha
		/// blending and turns it off afterward; a null c1 keeps the current colour.
		/// </summary>
		public static void DrawBox(float x1, float y1, float x2, float y2, Colour c1 = null)
		{
			if (c1 != null)
			{
				if (c1.Alpha != 1.0f)
				{
					GL.Enable(All.Blend);
					GL.BlendFunc(All.One, All.SrcAlpha);
				}
				GL.Color4(c1.Red, c1.Green, c1.Blue, c1.Alpha);
			}
			RenderPolygon(new[,]
			{
				{x1, y1},
				{x2, y1},
				{x2, y2},
				{x1, y2}
			});
			if (c1 != null && c1.Alpha != 1.0f)
			{
				GL.Disable(All.Blend);
			}
		}
	}
}
