/*
 * Describes one rectangular cell of a texture atlas and draws it as a textured quad through
 * fixed-function OpenGL ES vertex arrays. Every instance shares two sets of static scratch arrays:
 * a single-quad set rebuilt for each immediate draw, and a combined batch that collects many quads
 * for one draw call. The Blit methods fill one of these sets and then call RenderLists, whose
 * cacheStart and cacheEnd flags decide whether the quad is drawn now, queued, or used to flush the
 * queue. The texture must be assigned before any Blit call, because texture coordinates are
 * divided by its size. CalculateDominantColour separately reads the frame's pixels to choose
 * representative colours.
 */
using System;
using Cricket.Utility.Maths;
using Resources.Textures;
using SkiaSharp;
using Utility.Graphics;
using OpenTK.Graphics.ES11;
using System.Collections.Generic;

namespace Resources.Sprites
{
	[Serializable]
	public class SpriteFrame
	{
		/// <summary>
		/// Frame rectangle corners in atlas pixels; Width and Height treat them as inclusive.
		/// </summary>
		private int id;
		private float x1;
		private float y1;
		private float x2;
		private float y2;
		private Colour dominantColour;
		public Colour nonDominantColour;
		public Colour mixColour;

		string model = "";
		string material = "";

		public Texture texture = null;

		/// <summary>
		/// Scratch arrays for one quad, shared by all frames and overwritten on each immediate
		/// draw.
		/// </summary>
		public static float[,] vertexList = null;
		public static float[,] texCoordList = null;
		public static ushort[,] triList = null;

		/// <summary>
		/// Combined batch arrays, allocated on first use and shared by all frames until RenderLists
		/// flushes them.
		/// </summary>
		public static float[,] cvertexList = null;
		public static float[,] ctexCoordList = null;
		public static ushort[,] ctriList = null;

		/// <summary>
		/// Sizes the batch: 4096 gives room for 16384 vertices and 8192 triangle rows, so every
		/// vertex index fits in a ushort.
		/// </summary>
		public static int MAX_TRIANGLES = 4096;

		public static int cvertices = 0;

		public static int ctriangles = 0;

		private void ClearCombined()
		{
			cvertices = 0;
		}

		/// <summary>
		/// Appends one quad to the batch. It writes two triangles (v, v+1, v+2) and (v, v+2, v+3),
		/// for example rows 4 and 5 become (8,9,10) and (8,10,11) when the batch already holds two
		/// quads. It also writes texture coordinates normalised by the texture size. Vertex
		/// positions are left for AddLists to fill.
		/// </summary>
		private void AddList()
		{
			if (cvertexList == null)
			{
				cvertexList = new float[(MAX_TRIANGLES * 4), 3];
			}
			if (ctriList == null)
			{
				ctriList = new ushort[(MAX_TRIANGLES * 2), 3];
			}
			if (ctexCoordList == null)
			{
				ctexCoordList = new float[(MAX_TRIANGLES * 4), 2];
			}


			ctriList[ctriangles, 0] = (ushort)(cvertices);
			ctriList[ctriangles, 1] = (ushort)(cvertices + 1);
			ctriList[ctriangles, 2] = (ushort)(cvertices + 2);

			ctriList[ctriangles + 1, 0] = (ushort)(cvertices);
			ctriList[ctriangles + 1, 1] = (ushort)(cvertices + 2);
			ctriList[ctriangles + 1, 2] = (ushort)(cvertices + 3);
			ctriangles += 2;



			// Normalises atlas pixels to 0..1, e.g. x1 = 32 on a 128-wide texture gives 0.25.
			ctexCoordList[cvertices, 0] = this.x1 / texture.Width;
			ctexCoordList[cvertices, 1] = this.y1 / texture.Height;
			ctexCoordList[cvertices + 1, 0] = this.x2 / texture.Width;
			ctexCoordList[cvertices + 1, 1] = this.y1 / texture.Height;
			ctexCoordList[cvertices + 2, 0] = this.x2 / texture.Width;
			ctexCoordList[cvertices + 2, 1] = this.y2 / texture.Height;
			ctexCoordList[cvertices + 3, 0] = this.x1 / texture.Width;
			ctexCoordList[cvertices + 3, 1] = this.y2 / texture.Height;


			cvertices += 4;
		}

		/// <summary>
		/// Resets the single-quad index and texture-coordinate arrays to cover the whole frame;
		/// needs texture set.
		/// </summary>
		private void InitLists()
		{

			if (vertexList == null)
			{
				vertexList = new float[4, 3];
			}
			if (triList == null)
			{
				triList = new ushort[2, 3];
			}
			if (texCoordList == null)
			{
				texCoordList = new float[4, 2];
			}

			triList[0, 0] = 0;
			triList[0, 1] = 1;
			triList[0, 2] = 2;

			triList[1, 0] = 0;
			triList[1, 1] = 2;
			triList[1, 2] = 3;


			texCoordList[0, 0] = this.x1 / texture.Width;
			texCoordList[0, 1] = this.y1 / texture.Height;
			texCoordList[1, 0] = this.x2 / texture.Width;
			texCoordList[1, 1] = this.y1 / texture.Height;
			texCoordList[2, 0] = this.x2 / texture.Width;
			texCoordList[2, 1] = this.y2 / texture.Height;
			texCoordList[3, 0] = this.x1 / texture.Width;
			texCoordList[3, 1] = this.y2 / texture.Height;
		}


		/// <summary>
		/// Draws part of the frame: tx/ty are atlas pixels and x/y are destination corners. The
		/// texture coordinates written by InitLists are replaced here.
		/// </summary>
		public void SetupClipLists(float x1, float y1, float x2, float y2, float tx1, float ty1, float tx2, float ty2)
		{
			InitLists();

			texCoordList[0, 0] = tx1 / texture.Width;
			texCoordList[0, 1] = ty1 / texture.Height;
			texCoordList[1, 0] = tx2 / texture.Width;
			texCoordList[1, 1] = ty1 / texture.Height;
			texCoordList[2, 0] = tx2 / texture.Width;
			texCoordList[2, 1] = ty2 / texture.Height;
			texCoordList[3, 0] = tx1 / texture.Width;
			texCoordList[3, 1] = ty2 / texture.Height;

			vertexList[0, 0] = x1;
			vertexList[0, 1] = y1;
			vertexList[0, 2] = 0.0f;
			vertexList[1, 0] = x2;
			vertexList[1, 1] = y1;
			vertexList[1, 2] = 0.0f;
			vertexList[2, 0] = x2;
			vertexList[2, 1] = y2;
			vertexList[2, 2] = 0.0f;
			vertexList[3, 0] = x1;
			vertexList[3, 1] = y2;
			vertexList[3, 2] = 0.0f;
		}

		/// <summary>
		/// Calls AddList first so that cvertices - 4 indexes the quad that was just reserved, then
		/// stores its corners as (x,y), (x+w,y), (x+w,y+h), (x,y+h).
		/// </summary>
		public void AddLists(float x, float y, float z, float w, float h)
		{
			AddList();


			cvertexList[cvertices - 4, 0] = x;
			cvertexList[cvertices - 4, 1] = y;
			cvertexList[cvertices - 4, 2] = z;
			cvertexList[cvertices - 4 + 1, 0] = x + w;
			cvertexList[cvertices - 4 + 1, 1] = y;
			cvertexList[cvertices - 4 + 1, 2] = z;
			cvertexList[cvertices - 4 + 2, 0] = x + w;
			cvertexList[cvertices - 4 + 2, 1] = y + h;
			cvertexList[cvertices - 4 + 2, 2] = z;
			cvertexList[cvertices - 4 + 3, 0] = x;
			cvertexList[cvertices - 4 + 3, 1] = y + h;
			cvertexList[cvertices - 4 + 3, 2] = z;
		}

		/// <summary>
		/// Fills the single quad at (x,y,z) with size w×h. Any angle above the -999 sentinel is
		/// taken as radians and rotates the frame's own Width×Height box around the point (x+w/2,
		/// y+h/2).
		/// </summary>
		public void SetupLists(float x, float y, float z, float w, float h, float angle = -999.0f)
		{
			InitLists();

			float tx1 = x;
			float ty1 = y;
			float tz1 = z;


			float tx2 = x + w;
			float ty2 = y;
			float tz2 = z;

			float tx3 = x + w;
			float ty3 = y + h;
			float tz3 = z;

			float tx4 = x;
			float ty4 = y + h;
			float tz4 = z;


			if (angle > -999.0f)
			{
				// With an angle of 0 and a 10×10 frame, the corners land at the centre ±5, because
				// the cosine is 1 and the sine is 0.
				float x1 = -Width / 2;
				float y1 = -Height / 2;
				float x2 = Width / 2;
				float y2 = Height / 2;

				float cosine = (float)System.Math.Cos(angle);
				float sine = (float)System.Math.Sin(angle);

				float rotx1 = (((x1 * cosine) - (y1 * sine)));
				float roty1 = (((y1 * cosine) + (x1 * sine)));

				float rotx2 = (((x2 * cosine) - (y1 * sine)));
				float roty2 = (((y1 * cosine) + (x2 * sine)));

				float rotx3 = (((x2 * cosine) - (y2 * sine)));
				float roty3 = (((y2 * cosine) + (x2 * sine)));

				float rotx4 = (((x1 * cosine) - (y2 * sine)));
				float roty4 = (((y2 * cosine) + (x1 * sine)));

				tx1 = x + w / 2 + rotx1;
				ty1 = y + h / 2 + roty1;

				tx2 = x + w / 2 + rotx2;
				ty2 = y + h / 2 + roty2;

				tx3 = x + w / 2 + rotx3;
				ty3 = y + h / 2 + roty3;

				tx4 = x + w / 2 + rotx4;
				ty4 = y + h / 2 + roty4;
			}

			vertexList[0, 0] = tx1;
			vertexList[0, 1] = ty1;
			vertexList[0, 2] = tz1;
			vertexList[1, 0] = tx2;
			vertexList[1, 1] = ty2;
			vertexList[1, 2] = tz2;
			vertexList[2, 0] = tx3;
			vertexList[2, 1] = ty3;
			vertexList[2, 2] = tz3;
			vertexList[3, 0] = tx4;
			vertexList[3, 1] = ty4;
			vertexList[3, 2] = tz4;
		}

		public SpriteFrame()
		{
			id = 0;
			x1 = y1 = x2 = y2 = 0;
			dominantColour = new Colour();
		}

		/// <summary>
		/// An empty batch, or both flags true, also draws the single quad.
		/// </summary>
		public void RenderLists(bool cacheStart = true, bool cacheEnd = true)
		{
			// A non-empty batch is handled first. With cacheEnd false, nothing is drawn and the
			// quads stay queued. With cacheEnd true, the whole batch is drawn in one call and then
			// the counters are reset.
			bool drawSingle = cvertices == 0 || (cacheStart && cacheEnd);
			if (cvertices > 0)
			{
				if (cacheEnd)
				{
					GL.EnableClientState(All.TextureCoordArray);
					GL.EnableClientState(All.VertexArray);

					GL.TexCoordPointer(2, All.Float, 0, ctexCoordList);
					GL.VertexPointer(3, All.Float, 0, cvertexList);
					GL.DrawElements(All.Triangles, ctriangles * 3, All.UnsignedShort, ctriList);

					GL.DisableClientState(All.VertexArray);
					GL.DisableClientState(All.TextureCoordArray);

					cvertices = 0;
					ctriangles = 0;
				}
			}
			if (drawSingle)
			{
				// With cacheStart false, client states and the texture pointer are not set here,
				// so this step relies on an earlier call having enabled them; with cacheEnd false
				// it leaves them enabled for the next call.
				if (cacheStart)
				{
					GL.EnableClientState(All.TextureCoordArray);
					GL.EnableClientState(All.VertexArray);

					GL.TexCoordPointer(2, All.Float, 0, texCoordList);
				}

				GL.VertexPointer(3, All.Float, 0, vertexList);
				GL.DrawElements(All.Triangles, 6, All.UnsignedShort, triList);

				if (cacheEnd)
				{
					GL.DisableClientState(All.VertexArray);
					GL.DisableClientState(All.TextureCoordArray);
				}
			}
		}

		/// <summary>
		/// Integer atlas corners are stored as floats; dominantColour starts as a default Colour.
		/// </summary>
		public SpriteFrame(int newID, int newX1, int newY1, int newX2, int newY2)
		{
			id = newID;
			x1 = newX1; y1 = newY1; x2 = newX2; y2 = newY2;
			dominantColour = new Colour();
		}

		public string Model
		{
			get { return model; }
			set { model = value; }
		}

		public string Material
		{
			get { return material; }
			set { material = value; }
		}

		/// <summary>
		/// Calculates the dominant colour.
		/// </summary>
		/// <param name="bmp">Bmp.</param>
		public void CalculateDominantColour(SKBitmap bmp, SKColor[] pixel = null)
		{
			// Holds the highest count seen so far among qualifying colours.
			float percent = 0.0f;
			Colour col = new Colour();
			Colour col2 = new Colour();

			// Counts exact RGB triples, keyed as "r,g,b" strings.
			Dictionary<string, int> cols = new Dictionary<string, int>();

			if (pixel == null)
			{
				pixel = bmp.Pixels;
			}

			// Scans the half-open rectangle [x1,x2)×[y1,y2) row by row, reading bmp.Pixels unless
			// pixels are passed in.
			for (int y = (int)y1; y < (int)y2; y++)
			{
				int i = y * bmp.Width + (int)x1;
				for (int x = (int)x1; x < (int)x2; x++)
				{
					SKColor xpixel = pixel[i++];

					// Pixels with every channel at 16 or below are not counted.
					if (xpixel.Red > 16 || xpixel.Green > 16 || xpixel.Blue > 16)
					{
						string key = xpixel.Red.ToString() + "," + xpixel.Green.ToString() +
							"," + xpixel.Blue.ToString();

						if (!cols.ContainsKey(key))
						{
							cols.Add(key, 0);
						}
						cols[key]++;

						if (cols[key] > percent)
						{

							// Only saturated colours can win, where each pair of channels differs
							// by more than 8; e.g. (200,50,100) has gaps of 150, 50 and 100. Grey
							// pixels are counted but never chosen.
							if (System.Math.Abs(xpixel.Red - xpixel.Green) > 8 &&
								System.Math.Abs(xpixel.Green - xpixel.Blue) > 8 &&
								System.Math.Abs(xpixel.Red - xpixel.Blue) > 8)
							{
								// The previous winner moves to col2 only if every channel differs
								// by more than 0.0625; a colour that just grows its own count does
								// not displace col2.
								if (percent > 0.0f && System.Math.Abs((float)xpixel.Red / 255.0f - col.Red) > 0.0625f
									&& System.Math.Abs((float)xpixel.Green / 255.0f - col.Green) > 0.0625f &&
									 System.Math.Abs((float)xpixel.Blue / 255.0f - col.Blue) > 0.0625f)
								{
									col2.Red = col.Red;
									col2.Green = col.Green;
									col2.Blue = col.Blue;
								}
								percent = cols[key];
								col.Red = (float)xpixel.Red / 255.0f;
								col.Green = (float)xpixel.Green / 255.0f;
								col.Blue = (float)xpixel.Blue / 255.0f;
							}

						}
					}
				}
			}

			// If no pixel qualifies, both colours stay default and mixColour is their average.
			nonDominantColour = col2;
			dominantColour = col;
			mixColour = col.Add(col2).Multiply(0.5f);
		}

		public Colour DominantColour
		{
			get { return dominantColour; }
			set { dominantColour = value; }
		}

		public float X1
		{
			get { return x1; }
			set { x1 = value; }
		}

		public float Y1
		{
			get { return y1; }
			set { y1 = value; }
		}

		public float X2
		{
			get { return x2; }
			set { x2 = value; }
		}

		public float Y2
		{
			get { return y2; }
			set { y2 = value; }
		}

		public int ID
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// Inclusive size: x1 = 0 and x2 = 31 give 32.
		/// </summary>
		public float Width
		{
			get { return x2 - x1 + 1; }
		}

		public float Height
		{
			get { return y2 - y1 + 1; }
		}

		public void BlitSprite2DClip(float fsx, float fsy, float fex, float fey, float x1, float y1, float x2, float y2, float w, float h, bool cacheStart = true, bool cacheEnd = true)
		{
			SetupClipLists(x1, y1, x2, y2, fsx, fsy, fex, fey);

			RenderLists(cacheStart, cacheEnd);
		}

		/// <summary>
		/// Any flag combination other than both true queues the quad in the batch. Both paths use
		/// the frame's Width and Height rather than w and h.
		/// </summary>
		public void BlitSprite2D(float x, float y, float w, float h, bool cacheStart = true, bool cacheEnd = true)
		{
			if (!cacheStart && cacheEnd || !cacheStart && !cacheEnd || cacheStart && !cacheEnd)
			{
				AddLists(x, y, 0.0f, Width, Height);
			}
			else
			{
				SetupLists(x, y, 0.0f, Width, Height, -999.0f);
			}

			RenderLists(cacheStart, cacheEnd);
		}

		/// <summary>
		/// Always draws immediately at size w×h, without using the batch.
		/// </summary>
		public void BlitSprite3D(float x, float y, float w, float h, bool cacheStart = true, bool cacheEnd = true)
		{
			SetupLists(x, y, 0.0f, w, h, -999.0f);

			RenderLists(cacheStart, cacheEnd);
		}

		/// <summary>
		/// Gives the axis-aligned box of a w×h rectangle rotated by a radians about its centre, as
		/// Vector3D(left, top, width, height). For w = 10, h = 20 and a = π/2, x spans ±10 and y
		/// spans ±5, giving (x−5, y+5, 21, 11).
		/// </summary>
		public static Vector3D GetBounds(float x, float y, float w, float h, float a)
		{
			float x1 = -w / 2;
			float y1 = -h / 2;
			float x2 = w / 2;
			float y2 = h / 2;

			float cosine = (float)System.Math.Cos(a);
			float sine = (float)System.Math.Sin(a);

			float rotx1 = (((x1 * cosine) - (y1 * sine)));
			float roty1 = (((y1 * cosine) + (x1 * sine)));

			float rotx2 = (((x2 * cosine) - (y1 * sine)));
			float roty2 = (((y1 * cosine) + (x2 * sine)));

			float rotx3 = (((x2 * cosine) - (y2 * sine)));
			float roty3 = (((y2 * cosine) + (x2 * sine)));

			float rotx4 = (((x1 * cosine) - (y2 * sine)));
			float roty4 = (((y2 * cosine) + (x1 * sine)));

			float minx = rotx1;
			if (rotx2 < minx)
			{
				minx = rotx2;
			}
			if (rotx3 < minx)
			{
				minx = rotx3;
			}
			if (rotx4 < minx)
			{
				minx = rotx4;
			}

			float miny = roty1;
			if (roty2 < miny)
			{
				miny = roty2;
			}
			if (roty3 < miny)
			{
				miny = roty3;
			}
			if (roty4 < miny)
			{
				miny = roty4;
			}

			float maxx = rotx1;
			if (rotx2 > maxx)
			{
				maxx = rotx2;
			}
			if (rotx3 > maxx)
			{
				maxx = rotx3;
			}
			if (rotx4 > maxx)
			{
				maxx = rotx4;
			}

			float maxy = roty1;
			if (roty2 > maxy)
			{
				maxy = roty2;
			}
			if (roty3 > maxy)
			{
				maxy = roty3;
			}
			if (roty4 > maxy)
			{
				maxy = roty4;
			}

			float neww = (maxx - minx) + 1;
			float newh = (maxy - miny) + 1;
			return new Vector3D(x + w / 2 + minx, y + h / 2 + miny, neww, newh);
		}

		/// <summary>
		/// Same batching rule as BlitSprite2D, but the quad is scaled to w×h; tw and th are not
		/// read.
		/// </summary>
		public void BlitSpriteScale2D(float x, float y, float w, float h, float tw, float th, bool cacheStart = true, bool cacheEnd = true)
		{
			if (!cacheStart && cacheEnd || !cacheStart && !cacheEnd || cacheStart && !cacheEnd)
			{
				AddLists(x, y, 0.0f, w, h);
			}
			else
			{
				SetupLists(x, y, 0.0f, w, h, -999.0f);
			}

			RenderLists(cacheStart, cacheEnd);
		}
	}
}
