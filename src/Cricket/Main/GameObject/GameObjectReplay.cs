/*
 * Captures a GameObject's position, previous position, animation and frame as a snapshot that can
 * be copied, written to text and read back. The static Update and DoUpdate share one throttle flag
 * across all instances. The Tween overloads blend two values by a ratio.
 */
using System;
using Cricket.Utility.Maths;
using System.Text;
using System.IO;
using System.Globalization;

namespace Cricket.Main.GameObject
{
	[Serializable()]
	public class GameObjectReplay
	{
		private static int SKIP = 0;
		private static int total = 0;
		private static bool update = true;

		public static bool DoUpdate
		{
			get
			{
				return update;
			}
			set
			{
				update = value;
			}
		}

		/// <summary>
		/// With SKIP at 0, every call sets update to true. With SKIP at n, update is true on every
		/// (n+1)th call and false on the calls between.
		/// </summary>
		public static void Update()
		{
			total++;

			if (total > SKIP)
			{
				total = 0;
				update = true;
			}
			else
			{
				update = false;
			}
		}

		/// <summary>
		/// Each overload is a weighted blend: r = 1 gives a and r = 0 gives b. For floats, a = 10,
		/// b = 20 and r = 0.25 give 2.5 + 15 = 17.5.
		/// </summary>
		public static Vector3D Tween(Vector3D a, Vector3D b, float r)
		{
			return a.Multiply(r).Add(b.Multiply(1 - r));
		}

		public static Vector2D Tween(Vector2D a, Vector2D b, float r)
		{
			return a.Multiply(r).Add(b.Multiply(1 - r));
		}

		public static float Tween(float a, float b, float r)
		{
			return a * r + b * (1 - r);
		}

		protected Vector3D direction;

		protected Vector3D position;
		protected Vector3D previousPosition;

		protected string animation;
		protected int frame;

		public GameObjectReplay()
		{
		}

		public GameObjectReplay(GameObject obj)
		{
			previousPosition = obj.PreviousPosition != null ? obj.PreviousPosition.Copy() : null;
			position = obj.Position.Copy();
			animation = obj.Animation;
			frame = obj.Frame;
		}

		/// <summary>
		/// Direction is not carried into the copy.
		/// </summary>
		public virtual GameObjectReplay Copy()
		{
			GameObjectReplay r = new GameObjectReplay();
			r.position = position.Copy();
			r.previousPosition = previousPosition != null ? previousPosition.Copy() : null;
			r.animation = animation;
			r.frame = frame;
			return r;
		}

		/// <summary>
		/// Writes three lines: X,Y,Z separated by commas in invariant culture, then the animation
		/// name, then the frame. Previous position and direction are not written.
		/// </summary>
		public virtual void Serialize(StringBuilder dat)
		{
			dat.AppendLine(position.X.ToString(CultureInfo.InvariantCulture) + "," + position.Y.ToString(CultureInfo.InvariantCulture) + "," + position.Z.ToString(CultureInfo.InvariantCulture));
			dat.AppendLine(animation);
			dat.AppendLine(frame + "");
		}

		/// <summary>
		/// Reads the same three lines in the same order into the existing position object, so
		/// position must already be set. A snapshot made with the parameterless constructor has no
		/// position yet.
		/// </summary>
		public virtual void Deserialize(StringReader dat)
		{
			string[] coords = dat.ReadLine().Split(',');

			position.X = float.Parse(coords[0], CultureInfo.InvariantCulture);
			position.Y = float.Parse(coords[1], CultureInfo.InvariantCulture);
			position.Z = float.Parse(coords[2], CultureInfo.InvariantCulture);

			animation = dat.ReadLine();
			frame = int.Parse(dat.ReadLine());
		}

		public virtual Vector3D PreviousPosition
		{
			get
			{
				return previousPosition;
			}
			set
			{
				previousPosition = value;
			}
		}

		public virtual Vector3D Direction
		{
			get
			{
				return direction;
			}
			set
			{
				direction = value;
			}
		}

		public virtual Vector3D Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
			}
		}

		public string Animation
		{
			get
			{
				return animation;
			}
			set
			{
				animation = value;
			}
		}

		public int Frame
		{
			get
			{
				return frame;
			}
			set
			{
				frame = value;
			}
		}
	}
}
