/*
 * IsoModel keeps an indexed mesh: a vertex list, a tris list of 3- or 4-entry index arrays, and a
 * texCoord list whose entry i holds the UVs for face i. The text loaders and the builders fill
 * these lists, mostly through AddVertex and AddPolygon, which return existing indices for
 * duplicates. The shaping and moving methods then edit vertex positions in place. Prepare derives
 * face normals and then vertex normals from the current tris. GetBoundingBox caches its result in
 * lastBounds, and Backup and Restore snapshot vertex into originalVertex.
 */
using System;
using System.Collections.Generic;

using Cricket.Main;

using Cricket.Utility;

using Cricket.Utility.Maths;

using Resources.Textures;

using Utility.Graphics;

using OpenTK.Graphics.ES11;

namespace Cricket.Main.GameObject
{
  /* IsoModel is used for in-game objects, for collision detection and 3D rendering of iso-objects. Cylinder, ellipse and sphere shapes can be quickly defined.*/
[Serializable]
public class IsoModel
{
	/// <summary>
	/// Indexed like vertex: GetTransformedDimensions and GetTransformedCenter read transform[i] for
	/// every i below vertex.Count, so it must be at least that long. It is only emptied here.
	/// </summary>
	public List<Vector3D> transform;
	/// <summary>
	/// Read by GetTransformedBounds with the same per-vertex indexing as transform.
	/// </summary>
	public List<Vector3D> project;
	/// <summary>
	/// Snapshot written by Backup and read back by Restore. It starts empty.
	/// </summary>
	public List<Vector3D> originalVertex;
	List<Vector3D> vertex;
	List<Vector3D> midPoint;
	/// <summary>
	/// One unit normal per vertex, rebuilt by CalculateVertexNormals.
	/// </summary>
	public List<Vector3D> vertexNormal;
	/// <summary>
	/// One entry per tris entry; the fourth constructor argument carries the plane distance next to
	/// the normal.
	/// </summary>
	public List<Vector3D> faceNormal;
	/// <summary>
	/// Per-face UV arrays; entry i belongs to tris[i]. An empty list is treated as an untextured
	/// mesh by GetCoords and Triangulate.
	/// </summary>
	List<Vector2D[]> texCoord;
	List<Colour> colour;
	public List<Colour> baseColour;
	/// <summary>
	/// Each entry lists 3 or 4 indices into vertex. Most methods here read only the first three.
	/// </summary>
	List<int[]> tris;
	Vector3D scale;
	Vector3D rotate;
	Vector3D translate;
	Texture texture;
	/// <summary>
	/// Filled by GetDimensions and read by Project in perspective mode, so Project needs
	/// GetDimensions to have run first.
	/// </summary>
	Vector3D dimension;
	/// <summary>
	/// Shared by all instances and created lazily by CreateDefaultLight.
	/// </summary>
	public static List<Colour> defaultLightColour;
	
	/// <summary>
	/// Builds one Plane per face from its first three corners, so a quad's fourth corner has no
	/// effect. faceNormal is replaced, not appended to, and ends with exactly tris.Count entries in
	/// tris order.
	/// </summary>
	public void CalculateFaceNormals()
	{
		faceNormal = new List<Vector3D>();

		for (int i = 0; i < tris.Count; i++)
		{
			int p1 = tris[i][0];
			int p2 = tris[i][1];
			int p3 = tris[i][2];

			Vector3D v = new Vector3D(vertex[p1].X, vertex[p1].Y, vertex[p1].Z);
			Vector3D w = new Vector3D(vertex[p2].X, vertex[p2].Y, vertex[p2].Z);
			Vector3D u = new Vector3D(vertex[p3].X, vertex[p3].Y, vertex[p3].Z);
	
			Plane pl = new Plane(v, w, u);
			
			faceNormal.Add(new Vector3D(pl.Normal.X, pl.Normal.Y, pl.Normal.Z,pl.Distance));
			
		}
	}

	/// <summary>
	/// Averages the normals of every face that names vertex i in its first three slots, then
	/// normalizes. It reads faceNormal by face index, so CalculateFaceNormals must run first on the
	/// same tris. Example: faces with normals (0,0,1) and (1,0,0) give (0.5,0,0.5), which
	/// normalizes to about (0.707,0,0.707). The loops cost vertex count times face count.
	/// </summary>
	public void CalculateVertexNormals()
	{
		vertexNormal = new List<Vector3D>();
	
		float[] counter = new float[vertex.Count];

		for (int i = 0; i < vertex.Count; i++)
		{ 
			Vector3D tmp = new Vector3D(0.0f, 0.0f, 0.0f);
			counter[i] = 0.0f;

			for (int j = 0; j < tris.Count; j++)
			{
				int p1 = tris[j][0];
				int p2 = tris[j][1];
				int p3 = tris[j][2];

				if (p1 == i || p2 == i || p3 == i)
				{
					tmp.X += faceNormal[j].X;
					tmp.Y += faceNormal[j].Y;
					tmp.Z += faceNormal[j].Z;
					counter[i]++;
				}
			}


			// For a vertex that no face uses, counter stays 0, so these float divisions give NaN
			// components.
			tmp.X /= counter[i];
			tmp.Y /= counter[i];
			tmp.Z /= counter[i];
			tmp = tmp.Normalize();
			vertexNormal.Add(tmp);
		}
	}

	/// <summary>
	/// Order matters: vertex normals are averaged from the face normals built just before.
	/// </summary>
	public void Prepare()
	{
		CalculateFaceNormals();
		CalculateVertexNormals();
	}

	/// <summary>
	/// Welds corners into output arrays suited for drawing. Each corner of each face is matched
	/// against the vertices output so far, and reused if its position is within 0.00001 on every
	/// axis and its UV matches too. Otherwise it is appended. tris is rewritten in place to index
	/// the returned arrays, so afterwards it no longer indexes vertex. Example: two triangles
	/// sharing an edge with equal UVs give 4 output vertices instead of 6.
	/// </summary>
	public void GetCoords(ref Vector2D[] tex, ref Vector3D[] vert)
	{
		List<Vector3D> v = new List<Vector3D>();
		List<Vector2D> t = new List<Vector2D>();

		for (int i = 0; i < tris.Count; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				int k = tris[i][j];
				int out_ = -1;

				for (int n = 0; n < v.Count; n++)
				{
					// Per-axis tolerance check, not a distance test.
					if (Math.Abs(v[n].X - vertex[k].X) < 0.00001f && Math.Abs(v[n].Y - vertex[k].Y) < 0.00001f && Math.Abs(v[n].Z - vertex[k].Z) < 0.00001f)
					{
						// With no texCoord, position alone decides the match. Otherwise the UV at
						// face i, corner j must match the UV stored with candidate n.
						if (texCoord.Count == 0 || (Math.Abs(t[n].X - texCoord[i][j].X) < 0.00001f && Math.Abs(t[n].Y - texCoord[i][j].Y) < 0.00001f))
						{
							out_ = n;
							break;
						}
					}
				}
				
				if (out_ == -1)
				{
					v.Add(vertex[k]);

					// t grows only for faces that have UVs, so tex and vert stay the same length
					// only when every face or no face is textured.
					if (i < texCoord.Count)
						t.Add(texCoord[i][j]);

					out_ = v.Count - 1;
				}

				// Overwrites the face's index with the output index. Later faces still read vertex
				// by their own indices, which have not been rewritten yet.
				tris[i][j] = out_;
			}
		}

		tex = t.ToArray();
		vert = v.ToArray();

	}

	/// <summary>
	/// Looks only at vertices with Z at or below z and returns the smallest |dx| and the smallest
	/// |dy| from center. The two values can come from different vertices. An axis with no
	/// qualifying vertex stays float.MaxValue.
	/// </summary>
	public float[] GetClosestDistance(Vector3D center, float z)
	{
		float[] dist = new float[] { float.MaxValue, float.MaxValue };

		for (int i = 0; i < vertex.Count; i++)
		{
			if (vertex[i].Z <= z)
			{
				Vector3D v = vertex[i].Sub(center);

				if (Math.Abs(v.X) < dist[0])
					dist[0] = Math.Abs(v.X);

				if (Math.Abs(v.Y) < dist[1])
					dist[1] = Math.Abs(v.Y);
			}
		}
	
		return dist;
	}

	/// <summary>
	/// Moves each vertex outward from center in the XY plane. The horizontal direction is
	/// normalized, then scaled by radiusW in X and radiusH in Y. Example: center at the origin,
	/// vertex (3,4,1), both radii 1: the direction is (0.6,0.8,0), giving (3.6,4.8,1).
	/// </summary>
	public void Expand(Vector3D center, float radiusW, float radiusH)
	{
		for (int i = 0; i < vertex.Count; i++)
		{
			Vector3D tmp = vertex[i].Sub(center);
			tmp.Z = 0f;
			tmp = tmp.Normalize();

			tmp.X *= radiusW;
			tmp.Y *= radiusH;

			vertex[i] = vertex[i].Add(tmp);
		}
	}

	/// <summary>
	/// Drops faces whose centroid, taken from their first three corners, lies inside or on the XY
	/// ellipse around center. Vertices are kept. Example: radii 2 and 1 with a centroid offset of
	/// (1,0.5) give 0.25+0.25=0.5, so that face is removed.
	/// </summary>
	public void RemoveCenter(Vector3D center, float radiusW, float radiusH)
	{
		// RemoveCenter, RemoveGround and the loaders walk or build tris by index; the removal
		// loops run backwards so that RemoveAt does not shift triangles not yet visited. These
		// removals drop the matching texCoord entry as well, so texCoord stays aligned with tris.
		for (int i = tris.Count - 1; i >= 0; i--)
		{
			int p1 = tris[i][0];
			int p2 = tris[i][1];
			int p3 = tris[i][2];

			Vector3D avg = vertex[p1].Add(vertex[p2]).Add(vertex[p3]).Multiply(0.33333334f);

			avg =  avg.Sub(center);

			// Standard ellipse test: values of 1 or less are on or inside the boundary.
			float val = (avg.X * avg.X) / (radiusW * radiusW) + (avg.Y * avg.Y) / (radiusH * radiusH);

			if (val <= 1)
			{
				tris.RemoveAt(i);

				if (i < texCoord.Count)
					texCoord.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Removes only faces whose three first corners are all at or below threshold. A face with even
	/// one higher corner survives.
	/// </summary>
	public void RemoveGround(float threshold)
	{
		for (int i = tris.Count - 1; i >= 0; i--)
		{
			int p1 = tris[i][0];
			int p2 = tris[i][1];
			int p3 = tris[i][2];

			float v1 = vertex[p1].Z;
			float v2 = vertex[p2].Z;
			float v3 = vertex[p3].Z;

			if (v1 <= threshold && v2 <= threshold && v3 <= threshold)
			{
				tris.RemoveAt(i);

				if (i < texCoord.Count)
					texCoord.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Line-oriented scan rather than a JSON parser. After a line containing "values", one line is
	/// skipped, and then comma-separated numbers are read in triples until a line containing "]".
	/// The "indices" block is read the same way and goes through AddPolygon, so repeated faces
	/// collapse. Both append to the current lists, no texCoord is produced, and Ground runs last.
	/// </summary>
	public void LoadJSON(string filename)
	{
		FastFileReader f1 = new FastFileReader(Game.Asset(filename));
		
		while (!f1.EndOfStream)
		{
			string line = f1.ReadLine();

			if (line.IndexOf("\"values\"") != -1)
			{
				f1.ReadLine();
				line = f1.ReadLine();

				while (line.IndexOf("]") == -1)
				{
					string[] parse = line.Split(',');
					
					for (int i = 0; i < parse.Length; i += 3)
					{
						// Triples cannot span lines; one or two numbers left at the end of a line
						// are dropped.
						if (i + 2 >= parse.Length)
							break;
						
						vertex.Add(new Vector3D(float.Parse(parse[i]),float.Parse(parse[i + 1]),float.Parse(parse[i + 2])));
					}

					line = f1.ReadLine();
				}
			}

			// Runs on the same line that ended the values loop, which is the "]" line.
			if (line.IndexOf("\"indices\"") != -1)
			{
				f1.ReadLine();
				line = f1.ReadLine();

				while (line.IndexOf("]") == -1)
				{
					string[] parse = line.Split(',');
					
					for (int i = 0; i < parse.Length; i += 3)
					{
						if (i + 2 >= parse.Length)
							break;

						// AddPolygon may return an existing index, so the face count can be lower
						// than the number of triples read.
						AddPolygon(new int[] { int.Parse(parse[i]), int.Parse(parse[i + 1]), int.Parse(parse[i + 2]) });
					}

					line = f1.ReadLine();
				}
			}
		}

		f1.Close();
		Ground();
	}

	/// <summary>
	/// Expected layout: the texture name, then a count and that many "x;y;z" lines, a count and
	/// "u;v" lines, and a count and "a;b;c" index lines. Vertices and faces are appended, but
	/// texCoord is replaced. The texture is created after Ground has shifted the vertices.
	/// </summary>
	public void LoadRAW(string filename, string src = null, string tgt = null)
	{
		FastFileReader f1 = new FastFileReader(Game.Asset(filename));
		string line = f1.ReadLine();

		// Substitution applies only to the texture-name line.
		if (src != null && tgt != null)
			line = line.Replace(src, tgt);
		
		int count = int.Parse(f1.ReadLine());

		for (int i = 0; i < count; i++)
		{
			string[] parse = f1.ReadLine().Split(';');
			vertex.Add(new Vector3D(float.Parse(parse[0]), float.Parse(parse[1]),float.Parse( parse[2])));
		}

		count = int.Parse(f1.ReadLine());
		List<Vector2D> ref_ = new List<Vector2D>();
		texCoord = new List<Vector2D[]>();

		for (int i = 0; i < count; i++)
		{
			string[] parse = f1.ReadLine().Split(';');

			ref_.Add(new Vector2D(float.Parse(parse[0]), float.Parse(parse[1])));
		}
			
		count = int.Parse(f1.ReadLine());

		for (int i = 0; i < count; i++)
		{
			string[] parse = f1.ReadLine().Split(';');
			int p1 = int.Parse(parse[0]);
			int p2 = int.Parse(parse[1]);
			int p3 = int.Parse(parse[2]);

			tris.Add(new int[] { p1, p2, p3 });
			// UVs are looked up with the same indices as positions, so the UV list is per vertex
			// and must be at least as long as the highest index used.
			texCoord.Add(new Vector2D[] { ref_[p1], ref_[p2], ref_[p3] });
		}

		Ground();
		this.Texture = new Texture(line, new TextureDescription() { BuildMipMaps = true }, 1);
		f1.Close();
	}
	
	/// <summary>
	/// Later calls leave the shared list alone; the first call creates a single opaque white entry.
	/// </summary>
	public static void CreateDefaultLight()
	{
		if (defaultLightColour == null)
		{
			defaultLightColour = new List<Colour>();
			defaultLightColour.Add(new Colour(1.0f, 1.0f, 1.0f, 1.0f));
		}
	}
	
	/// <summary>
	/// The same array is returned by every GetBoundingBox call and overwritten by the next call, so
	/// callers that keep a result must copy it.
	/// </summary>
	public Vector3D[] bounds = new Vector3D[2];
	
	/// <summary>
	/// scale, dimension, vertexNormal, faceNormal and lastBounds stay null until something sets
	/// them.
	/// </summary>
	public IsoModel()
	{
		originalVertex = new List<Vector3D>();
		vertex = new List<Vector3D>();
		transform = new List<Vector3D>();
		texCoord = new List<Vector2D[]>();
		project = new List<Vector3D>();
		midPoint = new List<Vector3D>();
		colour = new List<Colour>();
		baseColour = new List<Colour>();
		tris = new List<int[]>();
		rotate = new Vector3D();
		translate = new Vector3D();
		texture = null;
	}
	
	/// <summary>
	/// Rebuilds vertex from Copy() of each snapshot entry. Without a prior Backup, originalVertex
	/// is the empty list from the constructor, and vertex becomes empty.
	/// </summary>
	public void Restore()
	{
		this.vertex = new List<Vector3D>();

		for (int i = 0; i < originalVertex.Count; i++)
		{
			vertex.Add(originalVertex[i].Copy());
		}
	}
	
	public void Backup()
	{
		originalVertex = new List<Vector3D>();

		for (int i = 0; i < vertex.Count; i++)
		{
			originalVertex.Add(vertex[i].Copy());
		}
	}
	
	/// <summary>
	/// With no argument, shifts the mesh so its lowest Z becomes 0. Example: Z values from -2 to 3
	/// become 0 to 5. With an argument, subtracts that value from every Z. On an empty mesh,
	/// nothing changes.
	/// </summary>
	public void Ground(float? z = null)
	{
		if (z == null)
		{
			float min = float.MaxValue;

			for (int i = 0; i < vertex.Count; i++)
			{
				if (vertex[i].Z < min)
					min = vertex[i].Z;
			}

			for (int i = 0; i < vertex.Count; i++)
			{
				vertex[i].Z -= min;
			}
		}
		else
		{
			for (int i = 0; i < vertex.Count; i++)
			{
				vertex[i].Z -= (float)z;
			}
		}
	}
	
	public bool _strip;

	public bool Strip
	{
		get { return _strip; }
		set { _strip = value; }
	}
	
	/// <summary>
	/// Builds the upper hemisphere, with z = radius·cos(phi) and phi running from the pole toward
	/// the equator. Each theta/phi cell adds up to two triangles. AddVertex welds shared corners
	/// within 0.001, so pDomeVertices is only scratch. Example: fTheta 30 and fPhi 30 give phi 0,
	/// 30, 60 and 12 theta steps, which makes 36 cells of 4 slots, exactly maxVertices = 144.
	/// </summary>
	public void GenerateDome(float fTheta, float fPhi, float fRadius)
	{
		// fTheta, fPhi in degrees

		Strip = true;

		// Step through the coordinates.

		int iTheta;

		int iPhi;

		int nLineCount = 0;

		// Sized for four points per cell, matching the four nLineCount increments each inner pass
		// makes.
		int maxVertices = (int)((360 / fTheta) * (90f / fPhi) * 4);

		float[] pDomeVertices = new float[maxVertices * 3];

		for (iPhi = 0; iPhi <= 90f - fPhi; iPhi += (int)fPhi)
		{
			for (iTheta = 0; iTheta <= (360 - fTheta); iTheta += (int)fTheta)
			{

				pDomeVertices[nLineCount * 3] = fRadius * (float)Math.Sin(iPhi * ((float)Math.PI / 180)) * (float)Math.Cos(((float)Math.PI / 180) * iTheta);

				pDomeVertices[nLineCount * 3 + 1] = fRadius * (float)Math.Sin(iPhi * ((float)Math.PI / 180)) * (float)Math.Sin(((float)Math.PI / 180) * iTheta);

				pDomeVertices[nLineCount * 3 + 2] = fRadius * (float)Math.Cos(iPhi * ((float)Math.PI / 180));

				// At iPhi 0 this point and p3 both sit at the pole, so AddVertex hands back the
				// same index for them.
				int p1 = AddVertex(new Vector3D(pDomeVertices[nLineCount * 3], pDomeVertices[nLineCount * 3 + 1], pDomeVertices[nLineCount * 3 + 2]), 0.001f);



				nLineCount++;



				pDomeVertices[nLineCount * 3] = fRadius * (float)Math.Sin((iPhi + fPhi) * ((float)Math.PI / 180)) * (float)Math.Cos(iTheta * ((float)Math.PI / 180));

				pDomeVertices[nLineCount * 3 + 1] = fRadius * (float)Math.Sin((iPhi + fPhi) * ((float)Math.PI / 180)) * (float)Math.Sin(iTheta * ((float)Math.PI / 180));

				pDomeVertices[nLineCount * 3 + 2] = fRadius * (float)Math.Cos((iPhi + fPhi) * ((float)Math.PI / 180));

				int p2 = AddVertex(new Vector3D(pDomeVertices[nLineCount * 3], pDomeVertices[nLineCount * 3 + 1], pDomeVertices[nLineCount * 3 + 2]), 0.001f);



				nLineCount++;



				pDomeVertices[nLineCount * 3] = fRadius * (float)Math.Sin(iPhi * ((float)Math.PI / 180)) * (float)Math.Cos(((float)Math.PI / 180) * (iTheta + fTheta));

				pDomeVertices[nLineCount * 3 + 1] = fRadius * (float)Math.Sin(iPhi * ((float)Math.PI / 180)) * (float)Math.Sin(((float)Math.PI / 180) * (iTheta + fTheta));

				pDomeVertices[nLineCount * 3 + 2] = fRadius * (float)Math.Cos(iPhi * ((float)Math.PI / 180));

				int p3 = AddVertex(new Vector3D(pDomeVertices[nLineCount * 3], pDomeVertices[nLineCount * 3 + 1], pDomeVertices[nLineCount * 3 + 2]), 0.001f);


				nLineCount++;

				AddPolygon(new int[] { p1, p2, p3 });

				if (iPhi > -90 && iPhi < 90)
				{
					pDomeVertices[nLineCount * 3] = fRadius * (float)Math.Sin((iPhi + fPhi) * ((float)Math.PI / 180)) * (float)Math.Cos(((float)Math.PI / 180) * (iTheta + fTheta));

					pDomeVertices[nLineCount * 3 + 1] = fRadius * (float)Math.Sin((iPhi + fPhi) * ((float)Math.PI / 180)) * (float)Math.Sin(((float)Math.PI / 180) * (iTheta + fTheta));

					pDomeVertices[nLineCount * 3 + 2] = fRadius * (float)Math.Cos((iPhi + fPhi) * ((float)Math.PI / 180));

					int p4 = AddVertex(new Vector3D(pDomeVertices[nLineCount * 3], pDomeVertices[nLineCount * 3 + 1], pDomeVertices[nLineCount * 3 + 2]), 0.001f);

					// Second triangle of the cell, sharing the p2–p3 diagonal with the first.
					AddPolygon(new int[] { p2, p3, p4 });

					nLineCount++;
				}
				

			}

		}

	}
	
	/// <summary>
	/// Resets every mesh list except originalVertex, then, for names ending in .obj, reads the file
	/// in blocks. A block is a run of "v " lines, an optional usemtl, "vt" lines up to a "#" line,
	/// and "f" lines up to the next line containing "#". Data is gathered in locals and copied into
	/// the fields after the file is closed. Other file names leave the mesh empty.
	/// </summary>
	public void LoadOBJ(string filename, string mFilename)
	{
		this.filename = filename;

		vertex = new List<Vector3D>();
		transform = new List<Vector3D>();
		texCoord = new List<Vector2D[]>();
		project = new List<Vector3D>();
		midPoint = new List<Vector3D>();
		colour = new List<Colour>();
		baseColour = new List<Colour>();
		tris = new List<int[]>();
		rotate = new Vector3D();
		translate = new Vector3D();
		texture = null;
		
		Dictionary<string, int> _colours = new Dictionary<string, int>();

		int n = 0;
		int refCount = 0;
		int uniqueRefCount = 0;

		List<bool> uref = new List<bool>();
		Dictionary<int, int> map = new Dictionary<int, int>();
		bool exclude = true;

		if (filename.EndsWith(".obj"))
		{
			FastFileReader f1 = new FastFileReader(Game.Asset(filename));

			List<float[]> positions = new List<float[]>();
			List<float[]> uv = new List<float[]>();
			List<int[]> tris = new List<int[]>();
			List<int[]> texCoords = new List<int[]>();
			int uvIndex = 0;

			while (!f1.EndOfStream)
			{
				string line = "";

				while (line != null && !line.StartsWith("v"))
					line = f1.ReadLine();

				if (line == null)
					break;

				int c = positions.Count;

				// Positions accumulate across blocks, so face indices refer to the whole file, as
				// OBJ requires.
				while (!line.StartsWith("#") && line.StartsWith("v "))
				{
					line = line.Substring(2);
					string[] parse = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

					positions.Add(new float[] { float.Parse(parse[0]), float.Parse(parse[1]), float.Parse(parse[2]) });
					line = f1.ReadLine();
				}

				while (line != null && !line.StartsWith("v") && !line.StartsWith("usemtl"))
				{
					line = f1.ReadLine();
				}

				if (line.StartsWith("usemtl"))
					line = f1.ReadLine();

				if (!line.StartsWith("usemtl"))
				{
					int m = uv.Count;

					while (!line.StartsWith("#"))
					{
						line = line.Substring(3).Trim();
						string[] parse = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

						// V is stored as 1 - v, so 0.25 becomes 0.75.
						float[] p = new float[] { float.Parse(parse[0]), 1.0f - float.Parse(parse[1]) };

						uv.Add(p);

						map.Add(uvIndex, uv.Count - 1);
						uvIndex++;

						uref.Add(false);
						line = f1.ReadLine();
					}
				}

				while (!line.StartsWith("f"))
				{
					line = f1.ReadLine();
				}

				int n2 = tris.Count;

				while (line != null && line.IndexOf("#") == -1)
				{
					if (line.StartsWith("f"))
					{
						// Line starts with f
						line = line.Substring(2);
						string[] parse = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
						int[] tri = new int[parse.Length];
						int[] texIndices = new int[parse.Length];
						bool hasTexture = false;

						for (int i = 0; i < parse.Length; i++)
						{
							string[] _parse = parse[i].Split('/');
							int v = int.Parse(_parse[0]);
							// int.MaxValue marks a corner with no UV index, as in "3" or "3//5".
							int t = (_parse.Length == 1 || String.IsNullOrEmpty(_parse[1])) ? int.MaxValue : int.Parse(_parse[1]);

							if (v > 0)
							{
								tri[i] = v - 1;
							}
							else
							{
								// A negative OBJ index counts back from the end. With 10
								// positions, -1 becomes 9, the latest one.
								tri[i] = positions.Count + v;
							}

							if (t != int.MaxValue)
							{
								hasTexture = true;

								if (t > 0)
								{
									texIndices[i] = t - 1;
								}
								else
								{
									texIndices[i] = uv.Count + t;
								}

								if (map.ContainsKey(texIndices[i]))
								{
									texIndices[i] = map[texIndices[i]];
								}
							}
						}

						// A face keeps all its corners, so quads arrive as 4-index entries and
						// Triangulate can split them later.
						tris.Add(tri);

						if (hasTexture)
						{
							texCoords.Add(texIndices);
						}
					}

					line = f1.ReadLine();
				}
			}

			f1.Close();

			for (int i = 0; i < positions.Count; i++)
			{
				vertex.Add(new Vector3D(positions[i][0], positions[i][1], positions[i][2]));
			}
			
			// Converts UV indices into UV values. Only the first three or four corners are used; a
			// face with more corners is treated as a triangle here.
			for (int i = 0; i < texCoords.Count; i++)
			{
				Vector2D p = new Vector2D(uv[texCoords[i][0]][0], uv[texCoords[i][0]][1]);
				Vector2D p2 = new Vector2D(uv[texCoords[i][1]][0], uv[texCoords[i][1]][1]);
				Vector2D p3 = new Vector2D(uv[texCoords[i][2]][0], uv[texCoords[i][2]][1]);

				if (texCoords[i].Length == 4)
				{
					Vector2D p4 = new Vector2D(uv[texCoords[i][3]][0], uv[texCoords[i][3]][1]);

					this.texCoord.Add(new Vector2D[] { p, p2, p3, p4 });
				}
				else
				{
					this.texCoord.Add(new Vector2D[] { p, p2, p3 });
				}
			}


			colour = new List<Colour>();

			for (int i = 0; i < positions.Count; i++) // Everything starts white.
			{
				colour.Add(Colour.White);
			}

			// The local tris hides the field; its faces are copied over only here, after parsing.
			for (int i = 0; i < tris.Count; i++)
			{
				this.tris.Add(tris[i]);
			}
		}
	}
	
	/// <summary>
	/// Returns the integer between the first pair of double quotes. Example: a="12" splits into
	/// [a=, 12, ""], giving 12. A string without a quote throws.
	/// </summary>
	public int GetInt(string v)
	{
		return int.Parse(v.Split('"')[1]);
	}
	
	public float GetFloat(string v)
	{
		return float.Parse(v.Split('"')[1]);
	}
	
	/// <summary>
	/// Swaps Y and Z, so (1,2,3) becomes (1,3,2). Swapping two axes is a mirror, which reverses the
	/// handedness of each face's winding.
	/// </summary>
	public void Fix()
	{
		for (int i = 0; i < vertex.Count; i++)
		{
			float tmp = vertex[i].Y;
			vertex[i].Y = vertex[i].Z;
			vertex[i].Z = tmp;
		}
	}
	
	public Texture Texture
	{
		get
		{
			return texture;
		}

		set
		{
			this.texture = value;
		}
	}
	
	public List<Vector3D> Vertex
	{
		get { return vertex; }
		set { vertex = value; }
	}

	public List<int[]> Tris
	{
		get { return tris; }
		set { tris = value; }
	}

	public List<Vector2D[]> TexCoord
	{
		get { return texCoord; }
		set { texCoord = value; }
	}
	
	/// <summary>
	/// Mirrors the chosen axes about the vertex average taken before any change. Example: center X
	/// 2 and vertex X 5 give -1.
	/// </summary>
	public void Flip(bool x, bool y, bool z)
	{
		Vector3D center = GetCenter();

		for (int i = 0; i < vertex.Count; i++)
		{
			if (x)
				vertex[i].X =   center.X - (vertex[i].X - center.X);

			if (y)
				vertex[i].Y = center.Y - (vertex[i].Y - center.Y);

			if (z)
				vertex[i].Z =   center.Z - (vertex[i].Z - center.Z);
		}
	}
	
	/// <summary>
	/// Scaling, Rotation and Translation only store values. The Translate and Scale methods below
	/// change vertex positions directly.
	/// </summary>
	public Vector3D Scaling
	{
		get { return scale; }
		set { scale = value; }
	}

	public Vector3D Rotation
	{
		get { return rotate; }
		set { rotate = value; }
	}
	
	public Vector3D Translation
	{
		get { return translate; }
		set { translate = value; }
	}
	
	public void Translate(float x, float y, float z)
	{
		for (int i = 0; i < vertex.Count; i++)
		{
			vertex[i].X += x;
			vertex[i].Y += y;
			vertex[i].Z += z;
		}
	}

	/// <summary>
	/// The parameter hides the field, so only the passed list moves.
	/// </summary>
	public void Translate(List<Vector3D> vertex, float x, float y, float z)
	{
		for (int i = 0; i < vertex.Count; i++)
		{
			vertex[i].X += x;
			vertex[i].Y += y;
			vertex[i].Z += z;
		}
	}

	public void Scale(List<Vector3D> vertex, float x, float y, float z)
	{
		for (int i = 0; i < vertex.Count; i++)
		{
			vertex[i].X *= x;
			vertex[i].Y *= y;
			vertex[i].Z *= z;
		}
	}

	public void Scale(float x, float y, float z)
	{
		for (int i = 0; i < vertex.Count; i++)
		{
			vertex[i].X *= x;
			vertex[i].Y *= y;
			vertex[i].Z *= z;
		}
	}
	
	/// <summary>
	/// Axis-aligned overlap test on [min, max] boxes. Touching faces count as overlap, and any null
	/// box or corner gives false. e1 widens b2: e1[0] lowers its minimum and e1[1] raises its
	/// maximum. Example: b1 X [0,1] and b2 X [2,3] do not overlap, but with e1[0].X = 1.5 b2 starts
	/// at 0.5, so the X test passes.
	/// </summary>
	public static bool Intersects(Vector3D[] b1, Vector3D[] b2, Vector3D[] e1 = null)
	{
		if (b1 == null || b2 == null || b1[0] == null || b1[1] == null || b2[0] == null || b2[1] == null)
		{
			return false;
		}
		
		if (e1 != null)
		{
			if (b1[0].X > b2[1].X + e1[1].X || b1[1].X < b2[0].X - e1[0].X ||
			   b1[0].Y > b2[1].Y + e1[1].Y || b1[1].Y < b2[0].Y - e1[0].Y ||
			   b1[0].Z > b2[1].Z + e1[1].Z || b1[1].Z < b2[0].Z - e1[0].Z)
			{
				return false;
			}
		}
		else if (b1[0].X > b2[1].X || b1[1].X < b2[0].X ||
		   b1[0].Y > b2[1].Y || b1[1].Y < b2[0].Y ||
		   b1[0].Z > b2[1].Z || b1[1].Z < b2[0].Z)
		{
			return false;
		}

		return true;
	}
	
	public Vector3D[] lastBounds;
	
	/// <summary>
	/// The first call scans vertex and stores min and max in lastBounds. Later calls reuse that
	/// copy until lastBounds is set back to null, so vertex edits after the first call do not show
	/// up. The translation is added to copies, so the cache stays untranslated.
	/// </summary>
	public Vector3D[] GetBoundingBox(Vector3D translation = null)
	{
		if (lastBounds == null)
		{
			this.bounds[1] = new Vector3D(float.MinValue, float.MinValue, float.MinValue);
			this.bounds[0] = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);

			for (int i = 0; i < vertex.Count; i++)
			{
				bounds[1].X = Math.Max(bounds[1].X, vertex[i].X);
				bounds[1].Y = Math.Max(bounds[1].Y, vertex[i].Y);
				bounds[1].Z = Math.Max(bounds[1].Z, vertex[i].Z);

				bounds[0].X = Math.Min(bounds[0].X, vertex[i].X);
				bounds[0].Y = Math.Min(bounds[0].Y, vertex[i].Y);
				bounds[0].Z = Math.Min(bounds[0].Z, vertex[i].Z);
			}
			lastBounds = new Vector3D[]{ bounds[0].Copy(), bounds[1].Copy()};
		}
		else
		{
			bounds[0] = lastBounds[0].Copy();
			bounds[1] = lastBounds[1].Copy();
		}

		if (translation != null)
		{
			bounds[0].X += translation.X;
			bounds[0].Y += translation.Y;
			bounds[0].Z += translation.Z;

			bounds[1].X += translation.X;
			bounds[1].Y += translation.Y;
			bounds[1].Z += translation.Z;
		}

		return bounds;
	}
	
	/// <summary>
	/// Scans vertex each time, stores the extent in dimension for Project, and returns it as a
	/// separate vector. An empty mesh gives MinValue minus MaxValue on each axis.
	/// </summary>
	public Vector3D GetDimensions()
	{
		Vector3D[] bounds = new Vector3D[2];
		bounds[1] = new Vector3D(float.MinValue, float.MinValue, float.MinValue);
		bounds[0] = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);

		for (int i = 0; i < vertex.Count; i++)
		{
			bounds[1].X = Math.Max(bounds[1].X, vertex[i].X);
			bounds[1].Y = Math.Max(bounds[1].Y, vertex[i].Y);
			bounds[1].Z = Math.Max(bounds[1].Z, vertex[i].Z);

			bounds[0].X = Math.Min(bounds[0].X, vertex[i].X);
			bounds[0].Y = Math.Min(bounds[0].Y, vertex[i].Y);
			bounds[0].Z = Math.Min(bounds[0].Z, vertex[i].Z);
		}
		
		dimension = new Vector3D(bounds[1].X - bounds[0].X, bounds[1].Y - bounds[0].Y, bounds[1].Z - bounds[0].Z);

		return new Vector3D(bounds[1].X - bounds[0].X, bounds[1].Y - bounds[0].Y, bounds[1].Z - bounds[0].Z);
	}

	/// <summary>
	/// Loops over vertex.Count but reads transform, so transform needs at least that many entries.
	/// </summary>
	public Vector3D GetTransformedDimensions()
	{
		Vector3D[] bounds = new Vector3D[2];
		bounds[1] = new Vector3D(float.MinValue, float.MinValue, float.MinValue);
		bounds[0] = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);

		for (int i = 0; i < vertex.Count; i++)
		{
			bounds[1].X = Math.Max(bounds[1].X, transform[i].X);
			bounds[1].Y = Math.Max(bounds[1].Y, transform[i].Y);
			bounds[1].Z = Math.Max(bounds[1].Z, transform[i].Z);

			bounds[0].X = Math.Min(bounds[0].X, transform[i].X);
			bounds[0].Y = Math.Min(bounds[0].Y, transform[i].Y);
			bounds[0].Z = Math.Min(bounds[0].Z, transform[i].Z);
		}

		return new Vector3D(bounds[1].X - bounds[0].X, bounds[1].Y - bounds[0].Y, bounds[1].Z - bounds[0].Z);
	}


	/// <summary>
	/// Same scan over project, returned as [min, max].
	/// </summary>
	public Vector3D[] GetTransformedBounds()
	{
		Vector3D[] bounds = new Vector3D[2];
		bounds[1] = new Vector3D(float.MinValue, float.MinValue, float.MinValue);
		bounds[0] = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);

		for (int i = 0; i < vertex.Count; i++)
		{
			bounds[1].X = Math.Max(bounds[1].X, project[i].X);
			bounds[1].Y = Math.Max(bounds[1].Y, project[i].Y);
			bounds[1].Z = Math.Max(bounds[1].Z, project[i].Z);

			bounds[0].X = Math.Min(bounds[0].X, project[i].X);
			bounds[0].Y = Math.Min(bounds[0].Y, project[i].Y);
			bounds[0].Z = Math.Min(bounds[0].Z, project[i].Z);
		}

		return new Vector3D[] { bounds[0], bounds[1] };
	}
	
	public void AddTexCoord2(Vector2D[] coord)
	{
		this.texCoord.Add(coord);
	}
	
	/// <summary>
	/// Linear search on full 3D distance: the first existing vertex closer than epsilon is reused.
	/// Example: with epsilon 0.001, adding (1,0,0) twice returns the same index. Building n
	/// vertices this way costs on the order of n² comparisons.
	/// </summary>
	public int AddVertex(Vector3D vert, float epsilon)
	{
		for (int i = 0; i < vertex.Count; i++)
		{
			float len = vertex[i].Sub(vert).Length();

			if (len < epsilon)
			{
				return i;
			}
		}
		
		vertex.Add(vert);
		
		return vertex.Count - 1;
	}
	
	/// <summary>
	/// Returns the index of an earlier face whose entries include each of tri's first three
	/// indices. Matching ignores order, so [2,0,1] matches [0,1,2], and a reversed winding also
	/// matches. Only a new face is appended; a quad's fourth index is never compared.
	/// </summary>
	public int AddPolygon(int[] tri)
	{
		for (int i = 0; i < tris.Count; i++)
		{
			int p = 0;

			for (int j = 0; j < 3; j++)
			{
				for (int k = 0; k < 3; k++)
				{
					if (tri[j] == tris[i][k])
					{
						p++;
						break;
					}
				}

				// Stops at the first index of tri that the candidate face lacks.
				if (p != j + 1)
				{
					break;
				}
			}

			if (p == 3)
			{
				return i;
			}
		}

		this.tris.Add(tri);
		return tris.Count - 1;
	}
	
	/// <summary>
	/// Centroid of the first three corners; a quad's fourth corner is ignored.
	/// </summary>
	public Vector3D GetMidpoint(int index)
	{
		int p1 = this.tris[index][0];
		int p2 = this.tris[index][1];
		int p3 = this.tris[index][2];

		Vector3D v = this.vertex[p1];
		Vector3D w = this.vertex[p2];
		Vector3D u = this.vertex[p3];

		return v.Add(w).Add(u).Multiply(0.33333334f);
	}
	
	/// <summary>
	/// Mean of the positions, not the box center. Example: (0,0,0), (0,0,0) and (3,0,0) give
	/// (1,0,0), while the box center would be (1.5,0,0).
	/// </summary>
	public Vector3D GetCenter(List<Vector3D> vertex)
	{
		Vector3D sum = new Vector3D();

		for (int i = 0; i < vertex.Count; i++)
		{
			sum = sum.Add(vertex[i]);
		}

		sum = sum.Multiply((1.0f / vertex.Count));

		return sum;
	}
	
	public Vector3D GetCenter()
	{
		Vector3D sum = new Vector3D();

		for (int i = 0; i < vertex.Count; i++)
		{
			sum = sum.Add(vertex[i]);
		}

		sum = sum.Multiply((1.0f / vertex.Count));

		return sum;
	}
	
	/// <summary>
	/// Mean of the first vertex.Count transform entries.
	/// </summary>
	public Vector3D GetTransformedCenter()
	{
		Vector3D sum = new Vector3D();

		for (int i = 0; i < vertex.Count; i++)
		{
			sum = sum.Add(transform[i]);
		}

		sum = sum.Multiply((1.0f / vertex.Count));

		return sum;
	}
	
	/// <summary>
	/// Subtracts either the given point or the vertex mean, so with no argument the mean moves to
	/// the origin.
	/// </summary>
	public void Center(Vector3D center = null)
	{
		Vector3D average = new Vector3D();

		if (center == null)
		{
			for (int i = 0; i < vertex.Count; i++)
			{
				average = average.Add(vertex[i]);
			}

			average = average.Multiply((1.0f / vertex.Count));
		}
		else
		{
			average = center;
		}

		for (int i = 0; i < vertex.Count; i++)
		{
			vertex[i] = vertex[i].Sub(average);
		}
	}
	
	/// <summary>
	/// Shifts X so the smallest X becomes 0. Example: X from -3 to 2 becomes 0 to 5.
	/// </summary>
	public void RightJustify()
	{
		float min = float.MaxValue;
		
		for (int i = 0; i < vertex.Count; i++)
		{
			if (vertex[i].X < min)
				min = vertex[i].X;
		}
		
		for (int i = 0; i < vertex.Count; i++)
		{
			vertex[i].X -= min;
		}
	}
	
	/// <summary>
	/// The mean is taken on all axes, but only the flagged axes are shifted.
	/// </summary>
	public void Center(bool x, bool y, bool z)
	{
		Vector3D average = new Vector3D();

		for (int i = 0; i < vertex.Count; i++)
		{
			average = average.Add(vertex[i]);
		}

		average = average.Multiply((1.0f / vertex.Count));

		for (int i = 0; i < vertex.Count; i++)
		{
			if (x)
				vertex[i].X -= average.X;

			if (y)
				vertex[i].Y -= average.Y;

			if (z)
				vertex[i].Z -= average.Z;
		}
	}
	
	/// <summary>
	/// axis 0, 1 or 2 picks the cylinder axis. The offset from the origin across that axis is set
	/// to length radius, and the coordinate along the axis is kept. Example: axis 2, radius 2,
	/// vertex (3,4,7) becomes (1.2,1.6,7). Any other axis value zeroes and restores nothing, so
	/// vertices land on a sphere of that radius.
	/// </summary>
	public void Cylinderize(float epsilon, float axis, float radius)
	{
		for (int i = 0; i < vertex.Count; i++)
		{
			Vector3D v = vertex[i].Sub(Vector3D.Zero);

			if (axis == 0.0f)
				v.X = 0.0f;

			if (axis == 1.0f)
				v.Y = 0.0f;

			if (axis == 2.0f)
				v.Z = 0.0f;

			v = v.Normalize().Multiply(radius);

			Vector3D m = vertex[i].Copy();
			vertex[i] = v;

			if (axis == 0.0f)
				vertex[i].X = m.X;

			if (axis == 1.0f)
				vertex[i].Y = m.Y;

			if (axis == 2.0f)
				vertex[i].Z = m.Z;
		}
	}
	
	/// <summary>
	/// Each vertex is reduced to its direction from the origin, then multiplied by the vector (rx,
	/// ry, rz).
	/// </summary>
	public void Ellipsoidize(float epsilon, float rx, float ry, float rz)
	{
		Vector3D size = new Vector3D(rx, ry, rz);

		for (int i = 0; i < vertex.Count; i++)
		{
			Vector3D v = vertex[i].Sub(Vector3D.Zero);
			float l = v.Length();
			v = v.Normalize().Multiply(size);
			vertex[i] = v;
		}
	}
	
	/// <summary>
	/// The coordinates are doubled, so input is expected in the cube from -0.5 to 0.5. The mapping
	/// then places that cube's surface on the unit sphere. Example: corner (0.5,0.5,0.5) becomes
	/// (1,1,1), each factor is sqrt(1-0.5-0.5+1/3) ≈ 0.577, giving (0.577,0.577,0.577), length 1.
	/// </summary>
	public void Spherize(float epsilon, float radius)
	{
		for (int i = 0; i < vertex.Count; i++)
		{
			// Standard Equation
			float x = vertex[i].X * 2.0f;
			float y = vertex[i].Y * 2.0f;
			float z = vertex[i].Z * 2.0f;

			float x1 = x * (float)Math.Sqrt(1 - (y * y) * 0.5f - (z * z) * 0.5f + (y * y) * (z * z) / 3);
			float y1 = y * (float)Math.Sqrt(1 - (z * z) * 0.5f - (x * x) * 0.5f + (z * z) * (x * x) / 3);
			float z1 = z * (float)Math.Sqrt(1 - (x * x) * 0.5f - (y * y) * 0.5f + (x * x) * (y * y) / 3);

			vertex[i].X = x1;
			vertex[i].Y = y1;
			vertex[i].Z = z1;
		}
	}
	
	/// <summary>
	/// The direction is normalized in 3D, then the old Z is put back. This makes the XY distance
	/// radius·|xy|/|xyz|. Example: (3,0,4) with radius 5 scales to (3,0,4) again and keeps Z 4, so
	/// its XY distance stays 3.
	/// </summary>
	public void Discize(float epsilon, float radius)
	{
		for (int i = 0; i < vertex.Count; i++)
		{
			float z = vertex[i].Z;
			Vector3D v = vertex[i].Sub(Vector3D.Zero);
			float k = (float)Math.Sqrt(v.X * v.X + v.Y * v.Y);
			v = v.Normalize().Multiply(radius);
			vertex[i] = v;
			vertex[i].Z = z;
		}
	}

	/// <summary>
	/// Replaces Z with (1 - distance/max)·radius, measured from the origin with the old Z included.
	/// The farthest vertex gets 0 and the origin gets radius. Example: max 10, distance 5, radius 2
	/// give Z 1. If every vertex is at the origin, max is 0 and Z becomes NaN.
	/// </summary>
	public void DiscizeZ(float epsilon, float radius)
	{
		float max = 0.0f;

		for (int i = 0; i < vertex.Count; i++)
		{
			Vector3D v = vertex[i].Sub(Vector3D.Zero);

			if (v.Length() > max)
			{
				max = v.Length();
			}
		}

		for (int i = 0; i < vertex.Count; i++)
		{
			float z = vertex[i].Z;
			Vector3D v = vertex[i].Sub(Vector3D.Zero);

			vertex[i].Z = (1-(v.Length() / max)) * radius;
		}
	}
	
	/// <summary>
	/// Shifts every UV so the smallest U becomes u1 and the smallest V becomes v1, with no scaling.
	/// Example: U from 0.2 to 0.6 with u1 0 becomes 0 to 0.4. The result goes into a new list,
	/// which replaces texCoord.
	/// </summary>
	public void ReassignTextureCoords(float u1, float v1)
	{
		float minU = float.MaxValue;
		float minV = float.MaxValue;
		float maxU = float.MinValue;
		float maxV = float.MinValue;

		for (int i = 0; i < texCoord.Count; i++)
		{
			for (int j = 0; j < texCoord[i].Length; j++)
			{
				if (texCoord[i][j].X < minU)
					minU = texCoord[i][j].X;

				if (texCoord[i][j].Y < minV)
					minV = texCoord[i][j].Y;

				if (texCoord[i][j].X > maxU)
					maxU = texCoord[i][j].X;

				if (texCoord[i][j].Y > maxV)
					maxV = texCoord[i][j].Y;
			}
		}

		List<Vector2D[]> texCoord2 = new List<Vector2D[]>();

		for (int i = 0; i < texCoord.Count; i++)
		{
			texCoord2.Add(new Vector2D[texCoord[i].Length]);

			for (int j = 0; j < texCoord[i].Length; j++)
			{
				float U = texCoord[i][j].X;
				float V = texCoord[i][j].Y;
				texCoord2[i][j] = new Vector2D(u1 + U - minU, v1 + V - minV);
			}
		}

		texCoord = null;
		texCoord = texCoord2;
	}
	
	/// <summary>
	/// Splits the quad into detail×detail cells on the grid spanned by v1→v2 and v1→v4; UVs step
	/// along t1→t2 and t1→t4 in the same way. Each cell becomes one 4-index polygon plus its 4 UVs,
	/// and AddVertex welds shared corners. Example: detail 2 gives 4 cells but 9 distinct vertices.
	/// </summary>
	public void AddQuad(float epsilon, Vector3D v1, Vector3D v2, Vector3D v3, Vector3D v4, Vector2D t1, Vector2D t2, Vector2D t3, Vector2D t4, int detail)
	{
		Vector3D dx = v2.Sub(v1).Multiply(1.0f / detail);
		Vector3D dy = v4.Sub(v1).Multiply(1.0f / detail);

		Vector2D uv = t2.Sub(t1).Multiply(1.0f / detail);
		Vector2D uv2 = (t4.Sub(t1).Multiply(1.0f / detail));

		Vector3D yIt = v1.Copy();
		Vector2D yuvIt = t1.Copy();

		for (int i = 0; i < detail; i++)
		{
			Vector3D xIt = yIt.Copy();
			Vector2D xuvIt = yuvIt.Copy();

			for (int j = 0; j < detail; j++)
			{
				Vector3D q1 = xIt.Copy();
				Vector3D q2 = q1.Add(dx);
				Vector3D q3 = q2.Add(dy);
				Vector3D q4 = q1.Add(dy);

				Vector2D tt1 = xuvIt.Copy();
				Vector2D tt2 = tt1.Add(uv);
				Vector2D tt3 = tt2.Add(uv2);
				Vector2D tt4 = tt1.Add(uv2);

				int i1 = this.AddVertex(q1, epsilon);
				int i2 = this.AddVertex(q2, epsilon);
				int i3 = this.AddVertex(q3, epsilon);
				int i4 = this.AddVertex(q4, epsilon);

				this.AddPolygon(new int[] { i1, i2, i3, i4 });
				this.AddTexCoord2(new Vector2D[] { tt1, tt2, tt3, tt4 });

				xIt = xIt.Add(dx);
				xuvIt = xuvIt.Add(uv);
			}

			yIt = yIt.Add(dy);
			yuvIt = yuvIt.Add(uv2);
		}
	}
	
	/// <summary>
	/// Returns a new model that shares texture and filename. Triangles are copied, and each quad is
	/// split along its first-to-third diagonal into (1,2,3) and (1,3,4). Vertices are copied and
	/// welded within epsilon in the new model. UVs are read when texCoord has entries but are added
	/// only when a texture is set.
	/// </summary>
	public IsoModel Triangulate(float epsilon)
	{
		IsoModel model = new IsoModel();
		model.filename = this.filename;

		model.Texture = texture;

		for (int i = 0; i < tris.Count; i++)
		{
			if (tris[i].Length == 3)
			{
				int p1 = tris[i][0];
				int p2 = tris[i][1];
				int p3 = tris[i][2];

				Vector3D v = vertex[p1];
				Vector3D w = vertex[p2];
				Vector3D u = vertex[p3];

				Vector2D r = null;
				Vector2D s = null;
				Vector2D t = null;

				if (texCoord.Count > 0)
				{
					r = texCoord[i][0];
					s = texCoord[i][1];
					t = texCoord[i][2];
				}

				int i1 = model.AddVertex(v.Copy(), epsilon);
				int i2 = model.AddVertex(w.Copy(), epsilon);
				int i3 = model.AddVertex(u.Copy(), epsilon);

				model.AddPolygon(new int[] { i1, i2, i3 });

				if (texture != null)
				{
					model.AddTexCoord2(new Vector2D[] { r, s, t });
				}
			}
			else
			{
				int p1 = tris[i][0];
				int p2 = tris[i][1];
				int p3 = tris[i][2];
				int p4 = tris[i][3];

				Vector3D v = vertex[p1];
				Vector3D w = vertex[p2];
				Vector3D u = vertex[p3];
				Vector3D c = vertex[p4];

				Vector2D r = null;
				Vector2D s = null;
				Vector2D t = null;
				Vector2D b = null;

				if (texCoord.Count > 0)
				{
					r = texCoord[i][0];
					s = texCoord[i][1];
					t = texCoord[i][2];
					b = texCoord[i][3];
				}

				int i1 = model.AddVertex(v.Copy(), epsilon);
				int i2 = model.AddVertex(w.Copy(), epsilon);
				int i3 = model.AddVertex(u.Copy(), epsilon);
				int i4 = model.AddVertex(c.Copy(), epsilon);

				model.AddPolygon(new int[] { i1, i2, i3 });
				model.AddPolygon(new int[] { i1, i3, i4 });

				if (texture != null)
				{
					model.AddTexCoord2(new Vector2D[] { r, s, t });
					model.AddTexCoord2(new Vector2D[] { r, t, b });
				}
			}
		}

		return model;
	}
	
	/// <summary>
	/// With unit set, each position is scaled to length 1 on its own, and the bounds go unused.
	/// Otherwise each axis is mapped onto 0..1. Example: X from 2 to 6 turns 3 into 0.25. An axis
	/// with zero extent gives 0/0, which is NaN.
	/// </summary>
	public void Normalize(bool unit = false)
	{
		Vector3D[] bounds = new Vector3D[2];
		bounds[1] = new Vector3D(float.MinValue, float.MinValue, float.MinValue);
		bounds[0] = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);

		for (int i = 0; i < vertex.Count; i++)
		{
			bounds[1].X = Math.Max(bounds[1].X, vertex[i].X);
			bounds[1].Y = Math.Max(bounds[1].Y, vertex[i].Y);
			bounds[1].Z = Math.Max(bounds[1].Z, vertex[i].Z);

			bounds[0].X = Math.Min(bounds[0].X, vertex[i].X);
			bounds[0].Y = Math.Min(bounds[0].Y, vertex[i].Y);
			bounds[0].Z = Math.Min(bounds[0].Z, vertex[i].Z);
		}

		if (unit)
		{
			for (int i = 0; i < vertex.Count; i++)
			{
				vertex[i] = vertex[i].Normalize();
			}

			return;
		}

		for (int i = 0; i < vertex.Count; i++)
		{
			vertex[i].X = (vertex[i].X - bounds[0].X) / (bounds[1].X - bounds[0].X);
			vertex[i].Y = (vertex[i].Y - bounds[0].Y) / (bounds[1].Y - bounds[0].Y);
			vertex[i].Z = (vertex[i].Z - bounds[0].Z) / (bounds[1].Z - bounds[0].Z);
		}
	}

	/// <summary>
	/// The angle is divided by 90 and then passed to Math.Sin and Math.Cos, which take radians, so
	/// an input of 90 turns by 1 radian, about 57.3°. RotateY and RotateZ scale it the same way.
	/// </summary>
	private Vector3D RotateX(Vector3D vert, float angle)
	{
		angle /= 90.0f;
		float ny = (float)Math.Cos(angle) * vert.Y - (float)Math.Sin(angle) * vert.Z;
		float nz = (float)Math.Sin(angle) * vert.Y + (float)Math.Cos(angle) * vert.Z;
		
		return new Vector3D(vert.X, ny, nz);
	}

	private Vector3D RotateY(Vector3D vert, float angle)
	{
		angle /= 90.0f;
		float nx = (float)Math.Cos(angle) * vert.X + (float)Math.Sin(angle) * vert.Z;
		float nz = -(float)Math.Sin(angle) * vert.X + (float)Math.Cos(angle) * vert.Z;
		
		return new Vector3D(nx, vert.Y, nz);
	}

	private Vector3D RotateZ(Vector3D vert, float angle)
	{
		angle /= 90.0f;
		float nx = (float)Math.Cos(angle) * vert.X - (float)Math.Sin(angle) * vert.Y;
		float ny = (float)Math.Sin(angle) * vert.X + (float)Math.Cos(angle) * vert.Y;
		
		return new Vector3D(nx, ny, vert.Z);
	}

	/// <summary>
	/// In perspective mode, x and y each gain an offset of coordinate·z/cz, clamped to ±half of
	/// dimension.Z. Example: x 2, z 1, cz 4 give an offset of 0.5, so x becomes 2.5 unless the
	/// clamp is smaller. Otherwise x and y pass through unchanged.
	/// </summary>
	private Vector2D Project(float x, float y, float z, float cx, float cy, float cz, bool perspective = false)
	{
		float xx, yy, m, n;

		if (perspective)
		{
			xx = x * (z / cz);
			yy = y * (z / cz);
			float _z = this.dimension.Z * 0.5f;

			if (xx < -_z)
				xx = -_z;

			if (xx > _z)
				xx = _z;

			if (yy < -_z)
				yy = -_z;

			if (yy > _z)
				yy = _z;

			m = xx + x;
			n = yy + y;

			return new Vector2D(m, n);
		}

		xx = x;
		yy = y;
		
		return new Vector2D(xx, yy);
	}
	
	/// <summary>
	/// Binds this model's texture under GL ES 1.1 before drawing. EndCache disables 2D texturing
	/// whether or not anything was bound, so the two calls bracket the draw.
	/// </summary>
	public void BeginCache()
	{
		if (texture != null)
		{
			OpenTK.Graphics.ES11.GL.Enable(OpenTK.Graphics.ES11.All.Texture2D);
			OpenTK.Graphics.ES11.GL.BindTexture(OpenTK.Graphics.ES11.All.Texture2D, texture.ID);
		}
	}
	
	public void EndCache()
	{
		OpenTK.Graphics.ES11.GL.Disable(OpenTK.Graphics.ES11.All.Texture2D);
	}
	
	/// <summary>
	/// Only the first three indices are checked, so a quad's fourth corner is never found; -1 means
	/// no face uses the vertex.
	/// </summary>
	public int GetTriangle(int vertex)
	{
		for (int i = 0; i < tris.Count; i++)
		{
			int p1 = tris[i][0];
			int p2 = tris[i][1];
			int p3 = tris[i][2];

			if (p1 == vertex)
			{
				// This returns the index of the first triangle that uses the vertex.
				return i;
			}
			else if (p2 == vertex)
			{
				return i;
			}
			else if (p3 == vertex)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Set by LoadOBJ and carried into the result of Triangulate.
	/// </summary>
	public string filename;
}
}
