/*
 * Holds a triangle mesh whose triangle and texture-coordinate lists are shared by every frame,
 * plus named animations whose frames each carry their own vertex and colour arrays. Models are
 * built from a binary stream (LoadModel), a comma-separated text C3D file, a binary CC3D file, or
 * an IsoModel. Loaders fill geometry, may blend ambient-occlusion colours from a matching .amb
 * asset, and Prepare either loads cached normals from the write folder or computes and saves them.
 * Drawing runs through BeginRender or SwitchTexture, then Render3D, then EndRender, which share
 * static GL bookkeeping (LastTexture, WasAlpha) across all models so back-to-back draws with one
 * texture skip rebinding. Static bMin/bMax collect a bounding box across models between ClearBBox
 * and UpdateBBox calls.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using OpenTK.Graphics.ES11;
using Cricket;
using Cricket.Utility.Maths;
using Cricket.Utility;
using Cricket.Main;
using Resources.Textures;
using Utility.Graphics;
using Cricket.Main.GameObject;
namespace Resources.Models
{
	[Serializable()]
	public class AnimatedModel
	{
		public static float FADE = 1;
		public static bool InvertFaces = false;

		public Dictionary<string, int> loc = new Dictionary<string, int>();

		public float[,] tweenList;
		/// <summary>
		/// Keyed by animation name. Base, GetDimensions and GetBoundingBox(position) read the
		/// "base" key and throw KeyNotFoundException if it is absent; every loader uses
		/// Dictionary.Add, so a name repeated in a file throws ArgumentException.
		/// </summary>
		public Dictionary<string, ModelAnimation> Animations = new Dictionary<string, ModelAnimation>();

		/// <summary>
		/// Shared by every frame of every animation: each row is three indices into a frame's
		/// vertexList, so every frame needs more vertices than the largest index used. Being
		/// ushort, an index can address at most 65536 vertices.
		/// </summary>
		public ushort[,] triangleList; //Triangles 
		/// <summary>
		/// One (u, v) row per vertex index, handed straight to GL.TexCoordPointer. The C3D and CC3D
		/// loaders leave it null when the file holds no coordinates, which TextureCoordinateCount
		/// reports as zero and Render3D treats as untextured.
		/// </summary>
		public float[,] textureCoordinateList; //Tex Coords

		public Texture texture;
		public string textureName;

		public string filename;
		public Vector2D[] tex;
		public Vector3D[] vert;

		public bool cullFaces = true;
		public float scaleZ = 1f;
		/// <summary>
		/// Prepare holds this lock across both the cached-normal load and the compute-and-save
		/// path, so two Prepare calls on one model cannot interleave their work on the frames.
		/// </summary>
		public object lockNormalGeneration = new object();

		public static Vector3D staticPosition = new Vector3D();
		public static Vector3D staticRotation = new Vector3D();
		public static GameInstance.GameMode mode = GameInstance.GameMode.None;

		/// <summary>
		/// Render3D writes the animation, frame index and model filename it is about to draw into
		/// the Curr fields and copies them into the Last fields after drawing; BeginRender clears
		/// LastAnimation and LastFrame.
		/// </summary>
		public static string CurrAnimation = null;
		public static int CurrFrame = -1;
		public static string CurrModel = null;
		public static string LastAnimation = null;
		public static int LastFrame = -1;
		public static string LastModel = null;


		/// <summary>
		/// Throws KeyNotFoundException when there is no "base" animation; the IsoModel constructor
		/// adds one, the file loaders only if the file names one.
		/// </summary>
		public ModelAnimation Base
		{
			get
			{
				return Animations["base"];
			}
		}

		/// <summary>
		/// Wraps the frame by modulo so a running counter can be passed directly: frame 7 of a
		/// 5-frame animation reads frame 2. A negative frame keeps its sign (-1 % 5 is -1), and an
		/// animation with zero frames raises DivideByZeroException.
		/// </summary>
		public Vector3D GetCenter(string animation, int frame)
		{
			if (!Animations.ContainsKey(animation)) { return null; }
			int frame_i = frame % Animations[animation].Frames.Count;
			return Animations[animation].Frames[frame_i].GetCenter(false);
		}



		/*
		 * Ground - Texture Region loader
		 */
		public Dictionary<string, List<int>> region = new Dictionary<string, List<int>>();

		/// <summary>
		/// Reads one integer per line into a list stored under name. A name already present makes
		/// region.Add throw before the file is opened; a line int.Parse cannot read throws a
		/// FormatException.
		/// </summary>
		public void LoadRegion(string name, string filename)
		{
			region.Add(name, new List<int>());

			FastFileReader r = new FastFileReader(Game.Asset(filename));
			while (!r.EndOfStream)
			{
				region[name].Add(int.Parse(r.ReadLine()));
			}
			r.Close();
		}
		/*
		 * Boundary box calculation routine
		 */
		public static Vector3D bMin = new Vector3D();
		/// <summary>
		/// bMin and bMax form a running box across every UpdateBBox call since the last ClearBBox;
		/// being static, they are shared by all models.
		/// </summary>
		public static Vector3D bMax = new Vector3D();

		public bool alphaTest = false;
		public bool AlphaTest 
		{
			get { return alphaTest; }
			set { alphaTest = value; }
		}

		public int TextureCoordinateCount
		{
			get
			{
				// Length of a [n,2] array counts every element, so halving it gives the row count
				// n; a null list reads as zero.
				return textureCoordinateList==null ? 0 : textureCoordinateList.Length / 2;
			}
		}

        public string Source { get; set; }

        /// <summary>
        /// Reads, in order: int32 coordinate count and that many float pairs; int32 triangle count
        /// and that many ushort triples; a 128-char NUL-terminated texture name; int32 animation
        /// count; then for each animation a 128-char name, int32 frame count, and for each frame an
        /// int32 vertex count followed by float triples. Vertices here are raw floats, not the
        /// quantised values C3D and CC3D use. Prepare is not called.
        /// </summary>
        public void LoadModel(string filename, Vector3D scale, bool ignoreTexture = false)
        {
            Source = filename;

            BinaryReader br = new BinaryReader(Game.Asset(filename));
            int texCount = br.ReadInt32();
            textureCoordinateList = new float[texCount, 2];
            // The raw bytes are block-copied into a row-major float[n,2] in machine byte order. If
            // the stream ends early, ReadBytes returns fewer bytes and the trailing rows stay
            // zero.
            byte[] arrayData = br.ReadBytes(texCount * 2 * sizeof(float));
            float[,] floatTextures = new float[texCount, 2];
            Buffer.BlockCopy(arrayData, 0, floatTextures, 0, arrayData.Length);
            for (int i = 0; i < texCount; i++)
            {
                textureCoordinateList[i, 0] = floatTextures[i, 0];
                textureCoordinateList[i, 1] = floatTextures[i, 1];
            }

            int triangleCount = br.ReadInt32();
            triangleList = new ushort[triangleCount, 3];
            arrayData = br.ReadBytes(triangleCount * 3 * sizeof(ushort));
            ushort[,] triangles = new ushort[triangleCount, 3];
            Buffer.BlockCopy(arrayData, 0, triangles, 0, arrayData.Length);
            for (int i = 0; i < triangleCount; i++)
            {
                triangleList[i, 0] = triangles[i, 0];
                triangleList[i, 1] = triangles[i, 1];
                triangleList[i, 2] = triangles[i, 2];
            }
            // The name field is a fixed 128 chars. Characters are taken up to the first NUL, so a
            // name filling all 128 has no terminator and is taken whole.
            char[] s = new char[128];
            s = br.ReadChars(128);
            textureName = "";
            for (int i = 0; i < 128; i++)
            {
                if (s[i] == '\0')
                    break;

                textureName += s[i].ToString();
            }

            // ignoreTexture skips only the texture lookup; the name bytes were already consumed
            // above, so the animation data that follows still lines up.
            if (!ignoreTexture)
            {
                // Registers a default TextureDescription under the name when none is known yet, so
                // GetTexture below finds an entry.
                if (!TextureManager.Instance.FindTexture(textureName))
                {
                    TextureManager.Instance.AddTexture(textureName, new TextureDescription());
                }
                Texture = TextureManager.Instance.GetTexture(textureName, true);

            }
            /*
			 * Animations
			 */
            int animCount = br.ReadInt32();
            for (int i = 0; i < animCount; i++)
            {
                s = br.ReadChars(128);
                string animName = "";
                for (int j = 0; j < 128; j++)
                {
                    if (s[j] == '\0')
                        break;

                    animName += s[j].ToString();
                }
                ModelAnimation animation = new ModelAnimation();
                {
                    int frameCount = br.ReadInt32();
                    for (int f = 0; f < frameCount; f++)
                    {
                        int vertexCount2 = br.ReadInt32();
                        ModelFrame frame = new ModelFrame();
                        frame.model = this;
                        frame.vertexList = new float[vertexCount2, 3];
                        frame.colourList = new float[vertexCount2, 4];
                        arrayData = br.ReadBytes(vertexCount2 * 3 * sizeof(float));

                        // Each file vertex is an (x, y, z) float triple copied in one block.
                        float[,] ushortData = new float[vertexCount2, 3];
                        Buffer.BlockCopy(arrayData, 0, ushortData, 0, arrayData.Length);
                        for (int k = 0; k < vertexCount2; k++)
                        {
                            // Colours start as opaque white; LoadAMB at the end may overwrite them
                            // with occlusion shading.
                            frame.colourList[k, 0] = 1.0f;
                            frame.colourList[k, 1] = 1.0f;
                            frame.colourList[k, 2] = 1.0f;
                            frame.colourList[k, 3] = 1.0f;
                            // The file's second and third components go into Z and Y, and the
                            // scale is applied after that reordering with X, Z, Y. For example,
                            // file vertex (1, 2, 3) with scale (2, 3, 4) becomes (1*2, 3*4, 2*3) =
                            // (2, 12, 6).
                            frame.vertexList[k, 0] = ushortData[k, 0];
                            frame.vertexList[k, 2] = ushortData[k, 1];
                            frame.vertexList[k, 1] = ushortData[k, 2];
                            frame.vertexList[k, 0] *= scale.X;
                            frame.vertexList[k, 1] *= scale.Z;
                            frame.vertexList[k, 2] *= scale.Y;
                        }
                        animation.Frames.Add(frame);
                    }
                }
                Animations.Add(animName, animation);
            }
            br.Close();
            // String.Replace swaps every "s3d" in the full path, not only the extension. LoadAMB
            // returns quietly when no such asset exists.
            LoadAMB(filename.Replace("s3d", "amb"));
        }
        /*
		 * Save the model
		 */
        public void SaveModel(string filename)
        {			
            BinaryWriter bw = new BinaryWriter(new FileStream(filename, FileMode.Create));
            bw.Write(textureCoordinateList.Length / 2);
            for (int i = 0; i < textureCoordinateList.Length / 2; i++)
            {
                bw.Write(textureCoordinateList[i, 0]);
                bw.Write(textureCoordinateList[i, 1]);
            }
            bw.Write(triangleList.Length / 3);
            for (int i = 0; i < triangleList.Length / 3; i++)
            {
                bw.Write((short)triangleList[i, 0]);
                bw.Write((short)triangleList[i, 1]);
                bw.Write((short)triangleList[i, 2]);
            }
            char[] s = new char[128];
            // Falls back to the bound texture's file name when no name was recorded.
            if (textureName == null)
                textureName = texture.Filename;

            // Unused slots stay '\0', which gives LoadModel the terminator it stops at. A name of
            // exactly 128 characters fills the field with no terminator; a longer one overruns s
            // and throws IndexOutOfRangeException.
            for (int i = 0; i < textureName.Length; i++)
            {
                s[i] = this.textureName[i];
            }
            bw.Write(s, 0, 128);
            bw.Write(this.Animations.Keys.Count);
            foreach (string key in this.Animations.Keys)
            {
                s = new char[128];
                for (int i = 0; i < key.Length; i++)
                {
                    s[i] = key[i];
                }
                bw.Write(s, 0, 128);
                bw.Write(this.Animations[key].Frames.Count);
                for (int j = 0; j < this.Animations[key].Frames.Count; j++)
                {
                    bw.Write(this.Animations[key].Frames[j].vertexList.Length / 3);
                    for (int k = 0; k < this.Animations[key].Frames[j].vertexList.Length / 3; k++)
                    {
                        bw.Write(this.Animations[key].Frames[j].vertexList[k, 0]);
                        bw.Write(this.Animations[key].Frames[j].vertexList[k, 1]);
                        bw.Write(this.Animations[key].Frames[j].vertexList[k, 2]);
                    }
                }
            }
            bw.Close();
        }


        /*
        * Saving Normals for improved Load Time
        */
        public void SaveNormals(string filename)
        {
            Game.EnsureFolderExists(filename);
            BinaryWriter bw = new BinaryWriter(new FileStream(filename, FileMode.CreateNew));
            foreach (string key in this.Animations.Keys)
            {
                for (int j = 0; j < this.Animations[key].Frames.Count; j++)
                {
                    Animations[key].Frames[j].SaveNormals(bw);
                }
            }
            bw.Close();
        }
        /*
        * Load Normals to save CPU effort
        */
        public void LoadNormals(string filename)
        {
            BinaryReader br;
            if (filename.IndexOf(Game.WriteFolder) == -1)
            {
                br = new BinaryReader(Game.Asset(filename));
            }
            else
            {
                br = new BinaryReader(new FileStream(filename, FileMode.Open));
            }
            try
            {
            foreach (string key in this.Animations.Keys)
            {
                for (int j = 0; j < Animations[key].Frames.Count; j++)
                {
                    Animations[key].Frames[j].CalculatedFaceNormals = false;
                    Animations[key].Frames[j].CalculatedVertexNormals = false;
                    Animations[key].Frames[j].LoadNormals(br);
                }
            }
            }
            finally
            {
                br.Close();
            }
        }


		/// <summary>
		/// Creates a model with empty collections, to be filled by LoadModel or LoadRegion.
		/// </summary>
		public AnimatedModel()
		{
		}

		/// <summary>
		/// Builds a single-frame "base" animation from the IsoModel's coordinates, per-vertex
		/// colours and triangles, optionally grounds it, runs Prepare and takes the IsoModel's
		/// texture.
		/// </summary>
		public AnimatedModel(Cricket.Main.GameObject.IsoModel model, bool ground = true)
		{
			filename = model.filename;

			// tex and vert have no initialiser and nothing sets them earlier in this constructor,
			// so this branch runs for every new instance.
			if (tex == null || vert == null)
            {
				model.GetCoords(ref tex, ref vert);
			}

			textureCoordinateList = new float[tex.Length, 2];
			for (int i = 0; i < tex.Length; i++)
			{
                // A missing coordinate becomes (0, 0) in the tex array itself, so no null entry
                // reaches the loop below.
                if (tex[i] == null)
                    tex[i] = new Vector2D(0, 0);
				textureCoordinateList[i, 0] = tex[i].X;
				textureCoordinateList[i, 1] = tex[i].Y;
			}
			ModelFrame frame = new ModelFrame();
			frame.model = this;
			frame.vertexList = new float[vert.Length, 3];
			frame.colourList = new float[vert.Length, 4];
			for (int i = 0; i < vert.Length; i++)
			{
				frame.vertexList[i, 0] = vert[i].X;
				frame.vertexList[i, 1] = vert[i].Y;
				frame.vertexList[i, 2] = vert[i].Z;
                // Takes a vertex's colour from baseColour when that list exists and covers the
                // index, and white otherwise; alpha is set to 1 for every vertex.
                if ((model.baseColour != null) && (i < model.baseColour.Count))
                {
                    frame.colourList[i, 0] = model.baseColour[i].Red;
                    frame.colourList[i, 1] = model.baseColour[i].Green;
                    frame.colourList[i, 2] = model.baseColour[i].Blue;
                }
                else
                {
                    frame.colourList[i, 0] = 1.0f;
                    frame.colourList[i, 1] = 1.0f;
                    frame.colourList[i, 2] = 1.0f;
                }
				frame.colourList[i, 3] = 1.0f;
			}
			triangleList = new ushort[model.Tris.Count, 3];
			for (int i = 0; i < model.Tris.Count; i++)
			{
				// Copies Tris[i].Length indices into a three-wide row: a polygon with more than
				// three indices throws IndexOutOfRangeException, and one with fewer leaves index 0
				// in the remaining slots.
				for (int j = 0; j < model.Tris[i].Length; j++)
					triangleList[i, j] = (ushort)model.Tris[i][j];
			}
			if (ground)
				frame.Ground(false);
			ModelAnimation a = new ModelAnimation();
			a.Frames.Add(frame);
			Animations.Add("base", a);
			// With default arguments this computes face and vertex normals without flipping.
			// Because filename comes from the IsoModel, a cached .norm file in the write folder
			// may be loaded instead.
			Prepare();
			this.Texture = model.Texture;
		}

		/// <summary>
		/// Multiplies every vertex of every frame component-wise by scale, with no axis reordering,
		/// unlike the scale argument of LoadModel.
		/// </summary>
		public void Scale(Vector3D scale)
		{
			foreach (string key in Animations.Keys)
			{
				for (int j = 0; j < Animations[key].Frames.Count; j++)
				{
					for (int i = 0; i < Animations[key].Frames[j].VertexCount; i++)
					{
						Animations[key].Frames[j].vertexList[i, 0] *= scale.X;
						Animations[key].Frames[j].vertexList[i, 1] *= scale.Y;
						Animations[key].Frames[j].vertexList[i, 2] *= scale.Z;
					}
				}
			}
		}

		/// <summary>
		/// filename keeps only the text after the last PATH_SEPARATOR (LastIndexOf gives -1 when
		/// there is none, so the whole string is kept). That name is the key Prepare uses for the
		/// cached .norm file. A ".c3d" extension in any case selects the text loader; every other
		/// name goes to the CC3D loader.
		/// </summary>
		public AnimatedModel(string filename, float[] scale, bool swap,bool flip)
		{
			this.filename = filename.Substring(filename.LastIndexOf(Game.PATH_SEPARATOR) + 1);
			if(filename.ToLower().EndsWith(".c3d"))
				LoadC3D(filename,scale,swap);
			else
				LoadCC3D(filename, scale, swap);
			Prepare(true, flip);
		}

		/// <summary>
		/// Maps each axis of each frame independently into [0, 1]: X values spanning 2..6 become (x
		/// - 2) / 4, so 4 maps to 0.5. An axis with zero extent is divided by 1 and collapses to 0.
		/// Proportions between axes are not kept.
		/// </summary>
		public void Normalize()
		{
			foreach (string key in Animations.Keys)
			{
				for (int j = 0; j < Animations[key].Frames.Count; j++)
				{
					Vector3D max = new Vector3D(float.MinValue, float.MinValue, float.MinValue);
					Vector3D min = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);
					for (int i = 0; i < Animations[key].Frames[j].VertexCount; i++)
					{
						max.X = Math.Max(max.X, Animations[key].Frames[j].vertexList[i, 0]);
						max.Y = Math.Max(max.Y, Animations[key].Frames[j].vertexList[i, 1]);
						max.Z = Math.Max(max.Z, Animations[key].Frames[j].vertexList[i, 2]);
						min.X = Math.Min(min.X, Animations[key].Frames[j].vertexList[i, 0]);
						min.Y = Math.Min(min.Y, Animations[key].Frames[j].vertexList[i, 1]);
						min.Z = Math.Min(min.Z, Animations[key].Frames[j].vertexList[i, 2]);
					}
					float width = (max.X - min.X);
					float height = (max.Y - min.Y);
					float depth = (max.Z - min.Z);
					for (int i = 0; i < Animations[key].Frames[j].VertexCount; i++)
					{
						Animations[key].Frames[j].vertexList[i, 0] = (Animations[key].Frames[j].vertexList[i, 0] - min.X) / (width != 0 ? max.X - min.X : 1);
						Animations[key].Frames[j].vertexList[i, 1] = (Animations[key].Frames[j].vertexList[i, 1] - min.Y) / (height != 0 ? max.Y - min.Y : 1);
						Animations[key].Frames[j].vertexList[i, 2] = (Animations[key].Frames[j].vertexList[i, 2] - min.Z) / (depth != 0 ? max.Z - min.Z : 1);
					}
				}
			}
		}

		/// <summary>
		/// Subtracts half the Y extent rather than the midpoint, so the result is centred on zero
		/// only when the minimum Y is zero: Y 0..10 becomes -5..5, but Y 2..10 becomes -3..5.
		/// </summary>
		public void CenterY()
		{
			foreach (string key in Animations.Keys)
			{
				for (int j = 0; j < Animations[key].Frames.Count; j++)
				{
					Vector3D max = new Vector3D(float.MinValue, float.MinValue, float.MinValue);
					Vector3D min = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);
					for (int i = 0; i < Animations[key].Frames[j].VertexCount; i++)
					{
						max.Y = Math.Max(max.Y, Animations[key].Frames[j].vertexList[i, 1]);
						min.Y = Math.Min(min.Y, Animations[key].Frames[j].vertexList[i, 1]);
					}
					float height = (max.Y - min.Y);
					height /= 2;
					for (int i = 0; i < Animations[key].Frames[j].VertexCount; i++)
					{
						Animations[key].Frames[j].vertexList[i, 1] = Animations[key].Frames[j].vertexList[i, 1] -height;
					}
				}
			}
		}
		/// <summary>
		/// Shifts each axis by half its extent, following the same rule as CenterY: X 0..4 becomes
		/// -2..2, while X 1..4 becomes -0.5..2.5.
		/// </summary>
		public void Center()
		{
			foreach (string key in Animations.Keys)
			{
				for (int j = 0; j < Animations[key].Frames.Count; j++)
				{
					Vector3D max = new Vector3D(float.MinValue, float.MinValue, float.MinValue);
					Vector3D min = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);
					for (int i = 0; i < Animations[key].Frames[j].VertexCount; i++)
					{
						max.X = Math.Max(max.X, Animations[key].Frames[j].vertexList[i, 0]);
						max.Y = Math.Max(max.Y, Animations[key].Frames[j].vertexList[i, 1]);
						max.Z = Math.Max(max.Z, Animations[key].Frames[j].vertexList[i, 2]);
						min.X = Math.Min(min.X, Animations[key].Frames[j].vertexList[i, 0]);
						min.Y = Math.Min(min.Y, Animations[key].Frames[j].vertexList[i, 1]);
						min.Z = Math.Min(min.Z, Animations[key].Frames[j].vertexList[i, 2]);
					}
					float width = (max.X - min.X);
					float height = (max.Y - min.Y);
					float depth = (max.Z - min.Z);

					width /= 2;
					height /= 2;
					depth /= 2;
					for (int i = 0; i < Animations[key].Frames[j].VertexCount; i++)
					{
						Animations[key].Frames[j].vertexList[i, 0] = Animations[key].Frames[j].vertexList[i, 0] - width;
						Animations[key].Frames[j].vertexList[i, 1] = Animations[key].Frames[j].vertexList[i, 1] - height;
						Animations[key].Frames[j].vertexList[i, 2] = Animations[key].Frames[j].vertexList[i, 2] - depth;
					}
				}
			}
		}
		/// <summary>
		/// Shifts each frame along Z so its lowest vertex lands at -z. For example, a minimum Z of
		/// 3 with z = 1 moves every vertex down by 4, putting that lowest vertex at -1.
		/// </summary>
		public void Ground(float z = 0)
		{
			foreach (string key in Animations.Keys)
			{
				for (int j = 0; j < Animations[key].Frames.Count; j++)
				{
					Vector3D mins = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);
					for (int i = 0; i < Animations[key].Frames[j].VertexCount; i++)
					{
						mins.X = Math.Min(mins.X, Animations[key].Frames[j].vertexList[i, 0]);
						mins.Y = Math.Min(mins.Y, Animations[key].Frames[j].vertexList[i, 1]);
						mins.Z = Math.Min(mins.Z, Animations[key].Frames[j].vertexList[i, 2]);
					}
					for (int i = 0; i < Animations[key].Frames[j].VertexCount; i++)
					{
						Animations[key].Frames[j].vertexList[i, 2] = Animations[key].Frames[j].vertexList[i, 2] - mins.Z - z;
					}
				}
			}
		}

		/// <summary>
		/// Text layout, one item per line: triangle count, comma-separated triangles, coordinate
		/// count, texture name, coordinate pairs, animation count, then for each animation its
		/// name, frame count, and for each frame a vertex count, a min triple, a range triple and
		/// quantised vertex triples. The coordinate count is read before the texture name line, but
		/// the coordinates themselves come after it.
		/// </summary>
		private void LoadC3D(string filename, float[] scale, bool swap)
		{
			using (FastFileReader reader = new FastFileReader(Game.Asset(filename)))
			{
				int triangleCount = int.Parse(reader.ReadLine());
				triangleList = new ushort[triangleCount, 3];
				for (int i = 0; i < triangleCount; i++)
				{
					string[] data = reader.ReadLine().Split(',');
					for (int j = 0; j < data.Length; j++)
					{
						// A line with more than three fields throws IndexOutOfRangeException on
						// the three-wide row.
						triangleList[i, j] = ushort.Parse(data[j]);
					}
				}
				int texCount = int.Parse(reader.ReadLine());
				textureName = reader.ReadLine();
				string path;
				// The directory here is split on a backslash, whereas LoadCC3D splits on
				// PATH_SEPARATOR. With no backslash, path is null and concatenates as empty,
				// giving a texture name of "\name".
				if (filename.LastIndexOf("\\") != -1)
					path = filename.Substring(0, filename.LastIndexOf("\\"));
				else
					path = null;

				// The path is joined with a backslash here to form the texture name, and the
				// texture file path below joins the path and file name with PATH_SEPARATOR.
				string textureFile = textureName;
				textureName = path + "\\" + textureName;
				// With an active GameInstance, texture registration is queued on its JobQueue, so
				// Texture stays null until that job runs. Until then Render3D takes its
				// TurnOffTexture path for this model.
				if (GameInstance.ActiveInstance != null)
				{
					GameInstance.ActiveInstance.JobQueue.Enqueue(new GameInstance.WorkBundle(null, delegate
					{
						TextureManager.Instance.AddTexture(textureName, path + Game.PATH_SEPARATOR + textureFile);
						Texture = TextureManager.Instance.GetTexture(textureName, true);
					}, "AnimatedModel.LoadC3D"));
				}
				else
				{
					TextureManager.Instance.AddTexture(textureName, path + Game.PATH_SEPARATOR + textureFile);
					Texture = TextureManager.Instance.GetTexture(textureName, true);
				}
				// A zero count leaves textureCoordinateList null, so the coordinate lines are not
				// read.
				if (texCount == 0)
				{
					textureCoordinateList = null;
				}
				else
				{
					textureCoordinateList = new float[texCount, 2];
					for (int i = 0; i < texCount; i++)
					{
						string[] data = reader.ReadLine().Split(',');
						for (int j = 0; j < data.Length; j++)
						{
							textureCoordinateList[i, j] = float.Parse(data[j]);
						}
					}
				}
				int animCount = int.Parse(reader.ReadLine());
				for (int i = 0; i < animCount; i++)
				{
					string name = reader.ReadLine();
					ModelAnimation animation = new ModelAnimation();
					animation.Name = name;
					Animations.Add(name, animation);
					int frameCount = int.Parse(reader.ReadLine());
					for (int j = 0; j < frameCount; j++)
					{
						int vertexCount = int.Parse(reader.ReadLine());
						ModelFrame frame = new ModelFrame();
						animation.Frames.Add(frame);
						frame.vertexList = new float[vertexCount, 3];
						frame.projectedList = new float[vertexCount, 3];
						frame.vertexNormalList = new float[vertexCount, 3];
						// Face normals are sized by the shared triangle count, while vertex-sized
						// arrays use this frame's vertex count.
						frame.faceNormalList = new float[triangleCount, 3];
						string[] data = reader.ReadLine().Split(',');
						float[] min = new float[] { float.Parse(data[0]), float.Parse(data[1]), float.Parse(data[2]) };
						data = reader.ReadLine().Split(',');
						float[] max = new float[] { float.Parse(data[0]), float.Parse(data[1]), float.Parse(data[2]) };
						for (int k = 0; k < vertexCount; k++)
						{
							data = reader.ReadLine().Split(',');
							for (int l = 0; l < data.Length; l++)
							{
								// Each field is a 0..65535 integer, mapped to (q / 65535) * max +
								// min, so the second triple acts as a span added to min: with min
								// -1 and max 4, q = 0 gives -1 and q = 65535 gives 3. The per-axis
								// scale is applied afterwards.
								frame.vertexList[k, l] = (float.Parse(data[l]) / 65535.0f) * max[l] + min[l];
								frame.vertexList[k, l] *= scale[l];
							}
						}
						// Colours here are allocated but not filled in this loader, so they start
						// at zero unless LoadAMB or SetColour sets them.
						frame.colourList = new float[vertexCount, 4];
						if (swap)
						{
							frame.Swap(1, 2);
						}
						frame.Ground(false);
					}
				}
			}
		}
		/// <summary>
		/// Blend settings used by LoadAMB: the strength caps how far a vertex moves from the base
		/// colour toward the occlusion colour.
		/// </summary>
		static float AMBIENT_STRENGTH = 0.4f;
		static float[] AMBIENT_OCCLUSION_COLOUR = new float[3] { 0f, 0.21960784f, 0.3764706f };
		static float[] AMBIENT_BASE_COLOUR = new float[3] {1,1,1};
		/// <summary>
		/// Writes an int16 animation count, then for each name a 128-char NUL-padded name, an int16
		/// frame count, and for each frame an int16 colour count followed by RGB floats. A name of
		/// 128 or more characters makes namec[name.Length] throw.
		/// </summary>
		private void SaveAMB(string filename, List<string> anim)
		{
			BinaryWriter bw = new BinaryWriter(new FileStream(filename, FileMode.CreateNew));
			bw.Write((short)anim.Count);
			foreach (string name in anim)
			{
				char[] namec = new char[128];
				for (int i = 0; i < name.Length; i++)
				{
					namec[i] = name[i];
				}
				namec[name.Length] = '\0';
				bw.Write(namec);
				bw.Write((short)Animations[name].Frames.Count);
				for (int i = 0; i < Animations[name].Frames.Count; i++)
				{
					bw.Write((short)Animations[name].Frames[i].ColourCount);
					for (int j = 0; j < Animations[name].Frames[i].ColourCount; j++)
					{
						bw.Write(Animations[name].Frames[i].colourList[j, 0]);
						bw.Write(Animations[name].Frames[i].colourList[j, 1]);
						bw.Write(Animations[name].Frames[i].colourList[j, 2]);
					}
				}
			}
			bw.Close();
		}
		/// <summary>
		/// Returns quietly when the asset is missing. For each named animation and frame it reads
		/// one float per colour slot, where 1 means unoccluded, and blends toward
		/// AMBIENT_OCCLUSION_COLOUR by (1 - value) * AMBIENT_STRENGTH: value 0 gives 0.6 * base +
		/// 0.4 * occlusion, and value 1 leaves the base colour. A name absent from Animations
		/// throws KeyNotFoundException.
		/// </summary>
		private void LoadAMB(string filename)
		{
			if (!Game.DoesAssetExist(filename))
				return;
			BinaryReader br = new BinaryReader(Game.Asset(filename));
			short animCount = br.ReadInt16();
			for (int k = 0; k < animCount; k++)
			{
				char[] c = new char[128];
				br.Read(c, 0, 128);
				string name = "";
				for (int j = 0; j < c.Length; j++)
				{
					if (c[j] == '\0')
						break;
					name += c[j];
				}
				short frameCount = br.ReadInt16();
				for (int i = 0; i < frameCount; i++)
				{
					// The stored count is read to stay aligned, but the byte count comes from the
					// frame's own ColourCount, so the two must agree or later reads drift.
					short colourCount = br.ReadInt16();
					byte[] rawData = br.ReadBytes(Animations[name].Frames[i].ColourCount * sizeof(float));
					// A [n,1] shape lets BlockCopy place exactly one float in each row.
					float[,] floatData = new float[Animations[name].Frames[i].ColourCount, 1];
					Buffer.BlockCopy(rawData, 0, floatData, 0, rawData.Length);
					for (int fd = 0; fd < Animations[name].Frames[i].ColourCount; fd++)
					{
						float ambval = (1 - floatData[fd, 0]);
						ambval *= AMBIENT_STRENGTH;
						float baseval = 1 - ambval;
						Animations[name].Frames[i].colourList[fd, 0] = baseval * AMBIENT_BASE_COLOUR[0] + ambval * AMBIENT_OCCLUSION_COLOUR[0];
						Animations[name].Frames[i].colourList[fd, 1] = baseval * AMBIENT_BASE_COLOUR[1] + ambval * AMBIENT_OCCLUSION_COLOUR[1];
						Animations[name].Frames[i].colourList[fd, 2] = baseval * AMBIENT_BASE_COLOUR[2] + ambval * AMBIENT_OCCLUSION_COLOUR[2];
						Animations[name].Frames[i].colourList[fd, 3] = 1;
					}
				}
			}
			br.Close();
		}

		/// <summary>
		/// Reports the first frame of whichever animation the dictionary enumerates first, and zero
		/// when there are no animations.
		/// </summary>
		public int VertexCount
		{
			get
			{
				foreach (string key in Animations.Keys)
				{
					return Animations[key].Frames[0].VertexCount;
				}
				return 0;
			}
		}

		/// <summary>
		/// Moller-Trumbore ray/triangle test. It returns t such that the hit is o + t * d, or -1
		/// when the determinant w is exactly zero (ray parallel to the plane), the barycentric
		/// coordinates fall outside the triangle, or the hit lies behind o. With d set to a
		/// segment's full length, t in (0, 1] means the hit lies on the segment.
		/// </summary>
		public static float Intersect(Vector3D o, Vector3D d, Vector3D v0, Vector3D v1, Vector3D v2)
		{
			Vector3D p = o.Sub(v0);
			Vector3D t1 = v1.Sub(v0);
			Vector3D t2 = v2.Sub(v0);
			Vector3D v = Vector3D.Cross(d, t2);
			Vector3D q = Vector3D.Cross(p, t1);
			float w = Vector3D.Dot(v, t1, false);
			if (w == 0)
			{
				return -1;
			}
			float x = Vector3D.Dot(v, p, false)/w;
			if (x < 0 || x > 1)
			{
				return -1;
			}
			float y = Vector3D.Dot(q, d, false) / w;
			if (y < 0 || x + y > 1)
			{
				return -1;
			}
			float result = Vector3D.Dot(q, t2, false) / w;
			if (result < 0)
			{
				return -1;
			}
			return result;
		}

		/// <summary>
		/// Multiplies the ray's start and end points by the inverse of matrix and tests the frame's
		/// triangles against that segment. It returns the first triangle in list order with 0 &lt;
		/// t &lt;= 1, not necessarily the nearest, or -1 when none is hit. Each triangle is tried
		/// in both windings so either side can register a hit.
		/// </summary>
		public int FindIntersection(float[] matrix, string animation, int frame, Vector3D p, Vector3D d, int start = 0, int end = -1)
		{
			float[] invMatrix = matrix==null?null:OpenGL.Invert(matrix);
			if (end == -1)
				end = FaceCount;
			float minDistance = float.MaxValue;
			int index = -1;
			Vector3D v0 = new Vector3D();
			Vector3D v1 = new Vector3D();
			Vector3D v2 = new Vector3D();
			Vector3D o = p.Copy();
			// The direction is rebuilt from two transformed points so it is expressed in the same
			// space as the transformed origin o.
			Vector3D oPrime = o.Add(d);
			if (matrix != null)
			{
                o = o.Multiply(invMatrix);
                oPrime = oPrime.Multiply(invMatrix);
			}
			Vector3D dirVector = oPrime.Sub(o);
			for (int i = 0; i < FaceCount; i++)
			{
				int index3 = triangleList[i, 0];
				v0.X = Animations[animation].Frames[frame].vertexList[index3, 0];
				v0.Y = Animations[animation].Frames[frame].vertexList[index3, 1];
				v0.Z = Animations[animation].Frames[frame].vertexList[index3, 2];
				index3 = triangleList[i, 1];
				v1.X = Animations[animation].Frames[frame].vertexList[index3, 0];
				v1.Y = Animations[animation].Frames[frame].vertexList[index3, 1];
				v1.Z = Animations[animation].Frames[frame].vertexList[index3, 2];
				index3 = triangleList[i, 2];
				v2.X = Animations[animation].Frames[frame].vertexList[index3, 0];
				v2.Y = Animations[animation].Frames[frame].vertexList[index3, 1];
				v2.Z = Animations[animation].Frames[frame].vertexList[index3, 2];
				float dist = Intersect(o, dirVector, v0, v1, v2);
				if (dist < minDistance && dist > 0 && dist <= 1)
				{
					index = i;
					minDistance = dist;
					break;
				}
				// The reversed vertex order flips the sign of the determinant, catching hits on
				// the triangle's other side.
				dist = Intersect(o, dirVector, v2, v1, v0);
				if (dist < minDistance && dist > 0 && dist <= 1)
				{
					index = i;
					minDistance = dist;
					break;
				}
			}
			return index;
		}

		/// <summary>
		/// Reads from the write-folder copy when one exists on disk and from the asset otherwise.
		/// Binary layout: int32 triangle count and uint32 triples; int32 coordinate count; a
		/// 128-char texture name; float coordinate pairs; int32 animation count; then for each
		/// animation a 128-char name, an int32 frame count, and for each frame an int32 vertex
		/// count, min and span float triples, and ushort vertex triples.
		/// </summary>
		private void LoadCC3D(string filename, float[] scale, bool swap)
		{
			string baseName = filename;
			string writeLoc = Game.WriteFolder + filename;

            if (File.Exists(writeLoc))
				filename = writeLoc;
			bool hasAMB = File.Exists(filename.Replace(".cc3d", ".amb"));
			List<string> animations = new List<string>();
			using (BinaryReader reader = new BinaryReader(Game.Asset(filename)))
			{
				int triangleCount = reader.ReadInt32();
				triangleList = new ushort[triangleCount, 3];

				byte[] rawData = reader.ReadBytes(triangleCount * 3 * sizeof(uint));
				uint[,] uintData = new uint[triangleCount, 3];
				Buffer.BlockCopy(rawData, 0, uintData, 0, rawData.Length);
				for (int i = 0; i < triangleCount; i++)
				{
					// The unchecked cast keeps the low 16 bits, so a stored index of 70000 becomes
					// 4464.
					triangleList[i, 0] = (ushort)uintData[i, 0];
					triangleList[i, 1] = (ushort)uintData[i, 1];
					triangleList[i, 2] = (ushort)uintData[i, 2];
				}
				int texCount = reader.ReadInt32();
				// Trim removes only whitespace, so the NUL padding survives and Remove cuts at the
				// first NUL. A name filling all 128 chars with no NUL makes IndexOf return -1 and
				// Remove throw ArgumentOutOfRangeException.
				textureName = new string(reader.ReadChars(128)).Trim();
				textureName = textureName.Remove(textureName.IndexOf('\0'));
				// The directory comes from baseName, so the texture is looked up beside the
				// requested asset path even when the geometry came from the write folder.
				string path = baseName.LastIndexOf(Game.PATH_SEPARATOR) != -1 ? baseName.Substring(0, baseName.LastIndexOf(Game.PATH_SEPARATOR)) : null;

				if (GameInstance.ActiveInstance != null)
				{
					GameInstance.ActiveInstance.JobQueue.Enqueue(new GameInstance.WorkBundle(null, delegate
					{
						TextureManager.Instance.AddTexture(textureName,
							                                 path + Game.PATH_SEPARATOR + textureName);
						Texture = TextureManager.Instance.GetTexture(textureName,true);
					}, "AnimatedModel.LoadCC3D"));
				}
				else
				{
					TextureManager.Instance.AddTexture(textureName,
						path + Game.PATH_SEPARATOR + textureName);
					Texture = TextureManager.Instance.GetTexture(textureName, true);
				}
				if (texCount == 0)
				{
					textureCoordinateList = null;
				}
				else
				{
					textureCoordinateList = new float[texCount, 2];

					rawData = reader.ReadBytes(texCount * 2 * sizeof(float));
					float[,] floatData = new float[texCount, 2];
					Buffer.BlockCopy(rawData, 0, floatData, 0, rawData.Length);
					for (int i = 0; i < texCount; i++)
					{
						textureCoordinateList[i, 0] = floatData[i, 0];
						textureCoordinateList[i, 1] = floatData[i, 1];

					}
				}
				int animCount = reader.ReadInt32();
				for (int i = 0; i < animCount; i++)
				{
					string name = new string(reader.ReadChars(128)).Trim();
					name = name.Remove(name.IndexOf('\0'));
					ModelAnimation animation = new ModelAnimation();
					animation.Name = name;
					animations.Add(name);
					Animations.Add(name, animation);
					int frameCount = reader.ReadInt32();
					for (int j = 0; j < frameCount; j++)
					{
						int vertexCount = reader.ReadInt32();
						ModelFrame frame = new ModelFrame();
						frame.model = this;
						animation.Frames.Add(frame);
						frame.vertexList = new float[vertexCount, 3];
						frame.projectedList = new float[vertexCount, 3];
						frame.vertexNormalList = new float[vertexCount, 3];
						frame.faceNormalList = new float[triangleCount, 3];
						frame.colourList = new float[vertexCount, 4];

						float[] min = new float[] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() };
						float[] max = new float[] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() };

						rawData = reader.ReadBytes(vertexCount * 3 * sizeof(ushort));
						ushort[,] ushortData = new ushort[vertexCount, 3];
						Buffer.BlockCopy(rawData, 0, ushortData, 0, rawData.Length);
						for (int k = 0; k < vertexCount; k++)
						{
							// Same dequantisation as C3D: with min 0 and span 10, a stored 65535
							// gives 10 before scaling and 0 gives 0.
							frame.vertexList[k, 0] = (ushortData[k, 0] / 65535.0f) * max[0] + min[0];
							frame.vertexList[k, 1] = (ushortData[k, 1] / 65535.0f) * max[1] + min[1];
							frame.vertexList[k, 2] = (ushortData[k, 2] / 65535.0f) * max[2] + min[2];
							frame.vertexList[k, 0] *= scale[0];
							frame.vertexList[k, 1] *= scale[1];
							frame.vertexList[k, 2] *= scale[2];
							// Opaque white defaults, which the LoadAMB call at the end may replace
							// with occlusion shading.
							frame.colourList[k, 0] = 1;
							frame.colourList[k, 1] = 1;
							frame.colourList[k, 2] = 1;
							frame.colourList[k, 3] = 1;
						}
						if (swap)
						{
							frame.Swap(1, 2);
						}
						frame.Ground(onlyShiftFromBelow: true);
					}
				}
			}

            string normFile = baseName.Replace(".cc3d", ".norm");
                // The .amb path follows whichever file was actually read, so a write-folder copy
                // is looked for first.
                LoadAMB(filename.Replace(".cc3d", ".amb"));
		}

	    public Texture Texture
	    {
	        get
	        {
	            return this.texture;
	        }
	        set
	        {
	            this.texture = value;
	        }
	    }

		/// <summary>
		/// A [n,3] Length divided by 3 gives the triangle count n; a null triangleList throws
		/// NullReferenceException.
		/// </summary>
		public int FaceCount
		{
			get { return triangleList.Length / 3; }
		}

        /// <summary>
        /// Shared by every model: LastTexture is the GL texture ID these methods last bound, and -1
        /// forces the next bind. WasAlpha records that one of them enabled alpha testing, so a
        /// later call knows to disable it.
        /// </summary>
        static public int LastTexture = -1;
        static public bool WasAlpha = false;
        /// <summary>
        /// Meant for draws in the middle of a batch. It re-points the coordinate array at this
        /// model's coordinates on every call, but rebinds and re-decides alpha testing only when
        /// the texture ID differs from LastTexture. Alpha testing (pass when alpha &gt; 0) is
        /// turned on for a bpp of 4 when the file name contains "Crowd" or "light"
        /// (case-sensitive); otherwise an alpha test left on by an earlier call is turned off.
        /// </summary>
        public void SwitchTexture()
        {
            GL.TexCoordPointer<float>(2, All.Float, 0, textureCoordinateList);
            if (texture.ID == LastTexture)
                return;
            GL.BindTexture(All.Texture2D, texture.ID);
            LastTexture = texture.ID;
            if (texture.Filename != null)
            {
                if ((texture.Filename.IndexOf("Crowd") != -1) || (texture.Filename.IndexOf("light") != -1))
                {
                    if (texture.bpp == 4)
                    {
                        GL.Enable(All.AlphaTest);
                        GL.AlphaFunc(All.Greater, 0);
                        WasAlpha = true;
                        return;
                    }
                }
            }
            if (WasAlpha)
            {
                GL.Disable(All.AlphaTest);
                WasAlpha = false;
            }
        }

        /// <summary>
        /// Does the same texture and alpha choice as SwitchTexture, but always enables the texture
        /// state and binds, and does not set the coordinate pointer.
        /// </summary>
        public void StartTexture()
        {
            GL.Enable(All.DepthTest);
            GL.ActiveTexture(All.Texture0);
            GL.Enable(All.Texture2D);
            GL.EnableClientState(All.TextureCoordArray);
            GL.BindTexture(All.Texture2D, texture.ID);
            LastTexture = texture.ID;
            if (texture.Filename != null)
            {
                if ((texture.Filename.IndexOf("Crowd") != -1) || (texture.Filename.IndexOf("light") != -1))
                {
                    if (texture.bpp == 4)
                    {
                        GL.Enable(All.AlphaTest);
                        GL.AlphaFunc(All.Greater, 0);
                        WasAlpha = true;
                        return;
                    }
                }
            }
            if (WasAlpha)
            {
                WasAlpha = false;
                GL.Disable(All.AlphaTest);
            }
        }

		/// <summary>
		/// Full texture setup for the first draw of a batch: it clears LastAnimation and LastFrame,
		/// enables depth testing and, when texturing, binds and points at this model's coordinates.
		/// Only the "Crowd" name check applies here. It returns true on every path.
		/// </summary>
		public bool BeginRender(bool texturize = true)
		{
            LastAnimation = null;
            LastFrame = -1;
            GL.Enable(All.DepthTest);

            if (texture != null && texturize)
            {
				GL.ActiveTexture(All.Texture0);
				GL.Enable(All.Texture2D);
				GL.EnableClientState(All.TextureCoordArray);
				GL.BindTexture(All.Texture2D, texture.ID);
                LastTexture = texture.ID;
                GL.TexCoordPointer<float>(2, All.Float, 0, textureCoordinateList);
                if (texture.Filename != null && (texture.Filename.IndexOf("Crowd") != -1) && (texture.bpp == 4))
                {
                    GL.Enable(All.AlphaTest);
                    GL.AlphaFunc(All.Greater, 0);
                    WasAlpha = true;
                }
            }
            return true;
		}

        /// <summary>
        /// Setting LastTexture to -1 makes the next SwitchTexture rebind even if the texture ID
        /// matches.
        /// </summary>
        public void TurnOffTexture()
        {
            GL.Enable(All.DepthTest);
            LastTexture = -1;
            GL.BindTexture(All.Texture2D, 0);
            GL.Disable(All.Texture2D);
            GL.DisableClientState(All.TextureCoordArray);
        }
		/// <summary>
		/// Undoes BeginRender's texture state. Alpha testing is turned off when WasAlpha is set or
		/// this texture meets the "Crowd" 4-bpp rule. Nothing happens when the model has no
		/// texture.
		/// </summary>
		public void EndRender()
		{
			if (texture != null)
			{
				GL.ActiveTexture(All.Texture0);
				GL.BindTexture(All.Texture2D, 0);
				LastTexture = -1;
				GL.Disable(All.Texture2D);
				GL.DisableClientState(All.TextureCoordArray);

                if (WasAlpha || ((texture.Filename != null) && (texture.Filename.IndexOf("Crowd") != -1) && (texture.bpp == 4)))
                {
                    GL.Disable(All.AlphaTest);
                    WasAlpha = false;
                }
			}
		}

		/// <summary>
		/// Unless forceRegen is set, a cached normals file at WriteFolder + filename + ".norm" is
		/// loaded and vertex and flip are ignored. Otherwise it computes face normals for each
		/// frame (passing flip) and, when vertex is set, vertex normals, then writes the cache. A
		/// forced regeneration never writes the cache, and a model with no filename neither reads
		/// nor writes one.
		/// </summary>
		public void Prepare(bool vertex = true, bool flip = false, bool forceRegen = false)
		{
			lock (lockNormalGeneration)
			{
				if (!forceRegen && filename != null && File.Exists(Game.WriteFolder + filename + ".norm"))
				{
					LoadNormals(Game.WriteFolder + filename + ".norm");
					return;
				}
				foreach (string key in this.Animations.Keys)
				{
					for (int i = 0; i < Animations[key].Frames.Count; i++)
					{
						Animations[key].Frames[i].CalculateFaceNormals(this, flip);
						if (vertex)
						{
							Animations[key].Frames[i].CalculateVertexNormals(this);
						}
					}
				}
				if (!forceRegen && filename != null)
				{
					SaveNormals(Game.WriteFolder + filename + ".norm");
				}
			}
		}

		/// <summary>
		/// Converts the Color once and applies it to every frame with no second colour.
		/// </summary>
		public void SetColour(Color c)
		{
			Colour c2 = new Colour(c);
			foreach (string key in Animations.Keys)
			{
				for (int j = 0; j < Animations[key].Frames.Count; j++)
				{
					Animations[key].Frames[j].SetColour(c2, null);
				}
			}
		}

		public void SetColour(Colour c, Colour c2=null)
		{
			foreach (string key in Animations.Keys)
			{
				for (int j = 0; j < Animations[key].Frames.Count; j++)
				{
					Animations[key].Frames[j].SetColour(c, c2);
				}
			}
		}

		/// <summary>
		/// Measures only the first frame of "base", as the difference between the two corners
		/// returned by the frame.
		/// </summary>
		public Vector3D GetDimensions()
		{
			Vector3D[] bbox = Animations["base"].Frames[0].GetBoundingBox();
			return bbox[1].Sub(bbox[0]);
		}

		/// <summary>
		/// Offsets both corners of the first "base" frame's box by position.
		/// </summary>
		public Vector3D[] GetBoundingBox(Vector3D position)
		{
			Vector3D[] bbox = Animations["base"].Frames[0].GetBoundingBox();
			bbox[0] = bbox[0].Add(position);
			bbox[1] = bbox[1].Add(position);
			return bbox;
		}

		/// <summary>
		/// Clamps a frame past the end to the last frame; a negative frame is passed through
		/// unchanged.
		/// </summary>
		public Vector3D[] GetBoundingBox(string animation, int frame, float[] matrix)
		{
			if (frame > Animations[animation].Frames.Count - 1)
			{
				frame = Animations[animation].Frames.Count - 1;
			}
			return Animations[animation].Frames[frame].GetBoundingBox(matrix);
		}

        /// <summary>
        /// The frame is used as given, with no clamping.
        /// </summary>
        public Dictionary<string,Vector3D[]> GetRegionsBoundingBox(string animation, int frame, float[] matrix)
        {
            return Animations[animation].Frames[frame].GetRegionsBoundingBox(matrix);
        }

		public void Close()
		{
			foreach (string key in Animations.Keys)
			{
				for (int j = 0; j < Animations[key].Frames.Count; j++)
				{
					Animations[key].Frames[j].Close();
				}
			}
		}

		/// <summary>
		/// Static scale applied around the draw in Render3D and reset to 1 afterwards, so a
		/// SetScale call affects only the next Render3D by any model.
		/// </summary>
		public static Vector3D _scale = new Vector3D(1, 1, 1);
		/// <summary>
		/// The y and z arguments are stored crosswise, and a zero becomes 1: SetScale(2, 3, 0)
		/// gives X 2, Y 1, Z 3.
		/// </summary>
		static public void SetScale(float x, float y, float z)
		{
			_scale.X = x == 0 ? 1 : x;
			_scale.Y = z == 0 ? 1 : z;
			_scale.Z = y == 0 ? 1 : y;
		}
		static public void ResetScale()
		{
			_scale.X = 1.0f;
			_scale.Y = 1.0f;
			_scale.Z = 1.0f;
		}

		/// <summary>
		/// Filled by UpdateBoundingBox and returned by reference, so each call overwrites the array
		/// an earlier caller holds.
		/// </summary>
		public float[] matrix = new float[16];
		public double[] gmatrix = new double[16];
		static Vector3D up = new Vector3D(0,0,1);
        /// <summary>
        /// Builds a translate, then X, Y, Z rotation matrix on GL's modelview stack from radians
        /// converted to degrees (pi gives 180), reads it into this.matrix and pops the stack back.
        /// It needs a current GL context.
        /// </summary>
        public float[] UpdateBoundingBox(Vector3D rotate, Vector3D translate, Camera camera, string animation, float frame, bool flipX,  string prevAnimation = null, int prevFrame = 0, float tweenTime = 0)
        {
            float xrot = rotate.X;
            float yrot = rotate.Y;
            float zrot = rotate.Z;
            xrot = (xrot / (float)Math.PI) * 180.0f;
            yrot = (yrot / (float)Math.PI) * 180.0f;
            zrot = (zrot / (float)Math.PI) * 180.0f;
            OpenGL.SetMatrixMode(All.Modelview);
            OpenGL.PushMatrix();
            GL.LoadIdentity();
            GL.Translate(translate.X, translate.Y, translate.Z);
            GL.Rotate(xrot, 1, 0, 0);
            GL.Rotate(yrot, 0, 1, 0);
            GL.Rotate(zrot, 0, 0, 1);
            GL.GetFloat(All.ModelviewMatrix, this.matrix);
            OpenGL.PopMatrix();
            return matrix;
        }

        /// <summary>
        /// Sets the corners to opposite extremes so the first UpdateBBox call sets both bMin and
        /// bMax.
        /// </summary>
        static public void ClearBBox()
        {
            bMin.X = float.MaxValue;
            bMin.Y = float.MaxValue;
            bMin.Z = float.MaxValue;
            bMax.X = float.MinValue;
            bMax.Y = float.MinValue;
            bMax.Z = float.MinValue;
        }
        /// <summary>
        /// Grows the shared box to cover each given corner. A null array or null first entry is
        /// skipped; a null later entry throws NullReferenceException.
        /// </summary>
        static public void UpdateBBox(Vector3D[] bbox)
        {
            if (bbox == null || bbox[0] == null)
                return;
            for (int i = 0; i < bbox.Length; i++)
            {
                if (bbox[i].X < bMin.X)
                    bMin.X = bbox[i].X;
                if (bbox[i].Y < bMin.Y)
                    bMin.Y = bbox[i].Y;
                if (bbox[i].Z < bMin.Z)
                    bMin.Z = bbox[i].Z;
                if (bbox[i].X > bMax.X)
                    bMax.X = bbox[i].X;
                if (bbox[i].Y > bMax.Y)
                    bMax.Y = bbox[i].Y;
                if (bbox[i].Z > bMax.Z)
                    bMax.Z = bbox[i].Z;
            }
        }

		/// <summary>
		/// Clamps the float frame to the valid range and truncates it, so 2.7 in a 5-frame
		/// animation uses frame 2 and 9 uses frame 4. It returns null for an animation with no
		/// frames. The returned array is the frame's own matrix field after PrepareMatrices.
		/// </summary>
		public float[] GetMatrix(GameInstance instance, Vector3D rotate, Vector3D translate, string animation, float frame, bool flipX, bool startCache = false, bool cache = false, bool stopCache = true, bool allowNull = false)
		{
	        if(frame < 0)
	            frame = 0;
	        else if(frame > Animations[animation].Frames.Count-1)
	            frame = Animations[animation].Frames.Count-1; 
			if (Animations[animation].Frames.Count == 0)
				return null;
			int frameIndex = (int)frame;
			if (frameIndex > Animations[animation].Frames.Count - 1)
				frameIndex = Animations[animation].Frames.Count - 1;
			else
			if (frameIndex < 0)
				frameIndex = 0;
			Animations[animation].Frames[frameIndex].PrepareMatrices(rotate,translate,flipX);
			float[] matrix = Animations[animation].Frames[frameIndex].matrix;
			return matrix;
		}

		/// <summary>
		/// Draw order: clamp the frame as in GetMatrix, add the animation's default rotation,
		/// record the Curr fields, choose the texture setup, let the frame set up its transform,
		/// draw the shared triangles under _scale, undo the scale, record the Last fields, and
		/// finish with the frame's EndRender3D and, when stopCache is set, EndRender. A null
		/// instance returns null unless allowNull is set.
		/// </summary>
		public float[] Render3D(GameInstance instance, Vector3D rotate, Vector3D translate, string animation, float frame, bool flipX, bool startCache = false, bool cache = false, bool stopCache = true, bool allowNull = false)
		{
			if (instance == null && !allowNull)
				return null;
			if (frame < 0)
				frame = 0;
			else if (frame > Animations[animation].Frames.Count - 1)
				frame = Animations[animation].Frames.Count - 1;
			if (Animations[animation].Frames.Count == 0)
				return null;
			int frameIndex = (int)frame;
			if (frameIndex > Animations[animation].Frames.Count - 1)
				frameIndex = Animations[animation].Frames.Count - 1;
			else
			if (frameIndex < 0)
				frameIndex = 0;

            GL.DepthFunc(All.Lequal);

			if (Animations[animation].DefaultRotation != null)
			{
				// The default rotation is added for drawing and subtracted again before returning,
				// with rotate.Y first restored to the value captured just after the addition.
				rotate = rotate.Add(Animations[animation].DefaultRotation);
			}

			float originalYaw = rotate.Y;
			CurrAnimation = animation;
			CurrFrame = frameIndex;
			CurrModel = filename;
			Animations[animation].Frames[frameIndex].scaleZ = 1;
			// A model without a texture (for example before a queued texture job has run) or
			// without coordinates draws untextured.
			if (Texture == null || TextureCoordinateCount == 0)
			{
				TurnOffTexture();
			}
			else
			if ((!cache && startCache) || (!cache && !startCache))
			{
				BeginRender();
			}
			else
			{
				SwitchTexture();
			}
			float[] matrix = Animations[animation].Frames[frameIndex].BeginRender3D(instance, Animations[animation].Frames[frameIndex].vertexList, rotate, translate, flipX, startCache, cache, allowNull);
            GL.Scale(_scale.X,_scale.Y,_scale.Z);
            GL.DrawElements<ushort>(All.Triangles, FaceCount * 3, All.UnsignedShort, triangleList);
			// SetScale never stores zero, so this inverse is defined when _scale was set through
			// it; it restores the modelview before the frame's EndRender3D.
			GL.Scale(1.0f/_scale.X,1.0f/_scale.Y,1.0f/_scale.Z);
            ResetScale();
			LastAnimation = animation;
			LastFrame = frameIndex;
			LastModel = filename;
			Animations[animation].Frames[frameIndex].EndRender3D(startCache, cache, stopCache);
			if (stopCache)
			{
				EndRender();
			}
			// A non-null matrix from BeginRender3D is paired with a modelview PopMatrix here.
			if (matrix != null)
			{
				OpenGL.SetMatrixMode(All.Modelview);
				OpenGL.PopMatrix();
			}
			rotate.Y = originalYaw;
			if (Animations[animation].DefaultRotation != null)
			{
				rotate = rotate.Sub(Animations[animation].DefaultRotation);
			}
			return matrix;
		}
	}
}
