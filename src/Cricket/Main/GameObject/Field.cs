using System;
using System.Collections.Generic;

using Cricket.Utility.Maths;
using OpenTK.Graphics.ES11;
using Utility.Graphics;

namespace Cricket.Main.GameObject
{
	/// <summary>
	/// The playing area of one match, centred on the pitch (the origin): an ellipse with the
	/// boundary radii W (across) and H (along the pitch), the surface water grid that rain fills
	/// and that dries off (RROWS x RCOLUMNS cells over the field's bounding box), and the splashes
	/// raised by the ball and the rain.
	/// </summary>
	[Serializable]
	public class Field : GameObject
	{
		public static int RROWS = 60;
		public static int RCOLUMNS = 60;
		/// <summary>Size of the coarse copy of the water grid kept in the match file.</summary>
		public static int ROWS = 20;
		public static int COLUMNS = 20;
		/// <summary>Number of stadium models built so far.</summary>
		public static int stadiumCount = 0;

		private static Dictionary<GameInstance, Field> fieldInstance = new Dictionary<GameInstance, Field>();

		public static Field Instance(GameInstance Parent)
		{
			if (!fieldInstance.ContainsKey(Parent))
			{
				fieldInstance.Add(Parent, new Field());
				fieldInstance[Parent].parent = Parent;
			}
			return fieldInstance[Parent];
		}

		/// <summary>Forgets every field except the one of instance.</summary>
		public static void ClearInstances(GameInstance instance)
		{
			List<GameInstance> forDeletion = new List<GameInstance>();
			foreach (GameInstance g in fieldInstance.Keys)
				if (g != instance)
					forDeletion.Add(g);
			foreach (GameInstance g in forDeletion)
				fieldInstance.Remove(g);
		}

		[NonSerialized]
		private GameInstance parent;

		public float BoundaryRadius = 650;
		public float BoundaryRadiusW = 600;
		public float BoundaryRadiusH = 700;

		public float[,] water = new float[RROWS, RCOLUMNS];
		[NonSerialized]
		public int[] reflectionTexture;
		[NonSerialized]
		private List<Splash> splashes = new List<Splash>();

		public static Colour Grass = new Colour(0.2f, 0.5f, 0.15f, 1f);
		public static Colour Rope = new Colour(1f, 1f, 1f, 1f);
		public static Colour Sky = new Colour(0.55f, 0.75f, 0.95f, 1f);
		public static Colour WaterColour = new Colour(0.5f, 0.55f, 0.7f, 0.5f);

		public Field() : base()
		{
			id = "Field";
		}

		/// <summary>The rain area: the field's bounding box.</summary>
		public float sX { get { return -BoundaryRadiusW; } }
		public float sY { get { return -BoundaryRadiusH; } }
		public float eX { get { return BoundaryRadiusW; } }
		public float eY { get { return BoundaryRadiusH; } }

		public void SetInstance(GameInstance instance)
		{
			parent = instance;
		}

		/// <summary>
		/// Sets the field up for a match at the pitch: its boundary radii (the short formats played
		/// on small grounds get 70% of them), a dry surface and no splashes.
		/// </summary>
		public void Generate(PitchDescription pitch, bool keep, GameInstance.GameMode mode)
		{
			float scale = mode == GameInstance.GameMode.Beach || mode == GameInstance.GameMode.HongKongSixes ? 0.7f : 1f;
			BoundaryRadiusW = pitch.BSW * scale;
			BoundaryRadiusH = pitch.BSH * scale;
			BoundaryRadius = pitch.BoundarySize * scale;
			ResetWater();
			ClearSplash();
			stadiumCount++;
		}

		public void ResetWater()
		{
			water = new float[RROWS, RCOLUMNS];
			RegenerateWaterTexture();
		}

		/// <summary>Water of cell (x, y) (x across, y along); outside the grid there is none.</summary>
		public float GetWater(int x, int y)
		{
			if (water == null || x < 0 || y < 0 || y >= water.GetLength(0) || x >= water.GetLength(1))
				return 0;
			return water[y, x];
		}

		public float GetWater(Vector3D p)
		{
			int x, y;
			Cell(p, out x, out y);
			return GetWater(x, y);
		}

		public void SetWater(int x, int y, float v)
		{
			if (water == null || water.GetLength(0) != RROWS || water.GetLength(1) != RCOLUMNS)
				water = new float[RROWS, RCOLUMNS];
			if (x >= 0 && y >= 0 && y < RROWS && x < RCOLUMNS)
				water[y, x] = v;
		}

		private void Cell(Vector3D p, out int x, out int y)
		{
			x = (int)((p.X + BoundaryRadiusW) / (2 * BoundaryRadiusW) * RCOLUMNS);
			y = (int)((p.Y + BoundaryRadiusH) / (2 * BoundaryRadiusH) * RROWS);
		}

		public float AverageWater
		{
			get
			{
				if (water == null || water.Length == 0)
					return 0;
				float sum = 0;
				foreach (float v in water)
					sum += v;
				return sum / water.Length;
			}
		}

		/// <summary>A rain drop of the given speed lands at p and wets its cell and the ones around it.</summary>
		public void AddRain(Vector3D p, float speed, int spread)
		{
			int x, y;
			Cell(p, out x, out y);
			for (int j = -spread / 2; j <= spread / 2; j++)
				for (int i = -spread / 2; i <= spread / 2; i++)
					if (GetWater(x + i, y + j) < 1 && x + i >= 0 && y + j >= 0 && x + i < RCOLUMNS && y + j < RROWS)
						SetWater(x + i, y + j, Math.Min(1, GetWater(x + i, y + j) + 0.0005f * speed / (1 + Math.Abs(i) + Math.Abs(j))));
		}

		/// <summary>The surface dries by ratio steps.</summary>
		public void UpdateWater(float ratio)
		{
			if (water == null)
				return;
			for (int y = 0; y < water.GetLength(0); y++)
				for (int x = 0; x < water.GetLength(1); x++)
					if (water[y, x] > 0)
						water[y, x] = Math.Max(0, water[y, x] - 0.00001f * ratio);
		}

		public void AddSplash(Vector3D p, float speed, bool ball, GameInstance instance)
		{
			AddSplash(p, speed, ball, null, instance, 6);
		}

		/// <summary>Water flies up where the ball or a drop lands; only a wet cell splashes.</summary>
		public void AddSplash(Vector3D p, float speed, bool ball, Colour colour, GameInstance instance, int life)
		{
			float w = GetWater(p);
			if (w <= 0.01f)
				return;
			Splash s = new Splash(ball ? 12 : 3, p, Math.Min(speed, 20) * 0.1f * w, 1, life);
			if (colour != null)
				s.Colour = colour;
			if (splashes == null)
				splashes = new List<Splash>();
			splashes.Add(s);
		}

		public void ClearSplash()
		{
			splashes = new List<Splash>();
		}

		/// <summary>The water overlay is drawn from the grid each frame, so there is nothing kept to rebuild.</summary>
		public void RegenerateWaterTexture()
		{
		}

		/// <summary>Drops the reflection texture; a wet field is drawn with the water overlay instead.</summary>
		public void GenerateReflectionTexture()
		{
			if (reflectionTexture != null)
			{
				GL.DeleteTextures(1, reflectionTexture);
				reflectionTexture = null;
			}
		}

		public override void Update(float ratio, bool constrain = false)
		{
			if (splashes == null)
				return;
			for (int i = splashes.Count - 1; i >= 0; i--)
			{
				splashes[i].Update(ratio);
				if (splashes[i].IsDead)
					splashes.RemoveAt(i);
			}
		}

		public override void Render(float ratio)
		{
			Render(ratio, false, parent);
		}

		/// <summary>
		/// Draws the ground: the grass ellipse, the water lying on it, the boundary rope and the
		/// splashes. With ground off only the rope (and the rest as asked) is drawn.
		/// </summary>
		public void Render(float ratio, bool ground, GameInstance instance, bool rope = true, bool wet = true, bool splash = true)
		{
			Update(ratio);
			const int detail = 64;
			GL.Disable(All.Texture2D);
			if (ground)
			{
				float[] fan = new float[(detail + 2) * 3];
				for (int i = 0; i <= detail; i++)
				{
					double a = i * Math.PI * 2 / detail;
					fan[(i + 1) * 3] = (float)Math.Cos(a) * BoundaryRadiusW;
					fan[(i + 1) * 3 + 1] = (float)Math.Sin(a) * BoundaryRadiusH;
				}
				GL.Color4(Grass.Red, Grass.Green, Grass.Blue, Grass.Alpha);
				GL.EnableClientState(All.VertexArray);
				GL.VertexPointer(3, All.Float, 0, fan);
				GL.DrawArrays(All.TriangleFan, 0, detail + 2);
				GL.DisableClientState(All.VertexArray);
			}
			if (wet && water != null && AverageWater > 0)
			{
				List<float> quads = new List<float>();
				float cw = 2 * BoundaryRadiusW / RCOLUMNS, ch = 2 * BoundaryRadiusH / RROWS;
				GL.Enable(All.Blend);
				GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);
				GL.EnableClientState(All.VertexArray);
				for (int y = 0; y < RROWS; y++)
					for (int x = 0; x < RCOLUMNS; x++)
					{
						float w = GetWater(x, y);
						if (w <= 0.05f)
							continue;
						float x1 = -BoundaryRadiusW + x * cw, y1 = -BoundaryRadiusH + y * ch;
						GL.Color4(WaterColour.Red, WaterColour.Green, WaterColour.Blue, WaterColour.Alpha * Math.Min(1, w));
						float[] q = { x1, y1, 0.05f, x1 + cw, y1, 0.05f, x1, y1 + ch, 0.05f, x1 + cw, y1 + ch, 0.05f };
						GL.VertexPointer(3, All.Float, 0, q);
						GL.DrawArrays(All.TriangleStrip, 0, 4);
					}
				GL.DisableClientState(All.VertexArray);
				GL.Disable(All.Blend);
			}
			if (rope)
			{
				float[,] ring = new float[detail * 2, 3];
				for (int i = 0; i < detail; i++)
					for (int k = 0; k < 2; k++)
					{
						double a = (i + k) * Math.PI * 2 / detail;
						ring[i * 2 + k, 0] = (float)Math.Cos(a) * BoundaryRadiusW;
						ring[i * 2 + k, 1] = (float)Math.Sin(a) * BoundaryRadiusH;
						ring[i * 2 + k, 2] = 0.1f;
					}
				GL.Color4(Rope.Red, Rope.Green, Rope.Blue, Rope.Alpha);
				OpenGL.RenderLines3(2, ring);
			}
			if (splash && splashes != null)
				foreach (Splash s in splashes)
				{
					GL.Color4(s.Colour.Red, s.Colour.Green, s.Colour.Blue, s.Colour.Alpha);
					for (int i = 0; i < s.position.Count; i++)
						OpenGL.DrawLine3D(s.prevPosition[i].X, s.prevPosition[i].Y, s.prevPosition[i].Z, s.position[i].X, s.position[i].Y, s.position[i].Z, s.Colour);
				}
			GL.Color4(1f, 1f, 1f, 1f);
		}

		/// <summary>Fills the view with the sky colour, dimmed by the time of day.</summary>
		public void RenderSky()
		{
			Colour light = parent != null ? TimeManager.Instance.Diffuse(parent) : new Colour(1f, 1f, 1f, 1f);
			GL.ClearColor(Sky.Red * light.Red, Sky.Green * light.Green, Sky.Blue * light.Blue, 1f);
			GL.Clear(ClearBufferMask.ColorBufferBit);
		}

		public void RenderClouds()
		{
			if (parent != null && parent.clouds != null)
				parent.clouds.Render(parent);
		}

		public void Dispose()
		{
			GenerateReflectionTexture();
			water = null;
			splashes = null;
			if (parent != null)
				fieldInstance.Remove(parent);
		}
	}
}
