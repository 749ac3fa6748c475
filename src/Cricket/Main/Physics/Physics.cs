using System;
using Cricket.Utility.Maths;

namespace Cricket.Main.Physics
{
	/// <summary>
	/// Accelerations for one step of the ball and other falling objects (Z is up), and the
	/// proximity tests of the fielding code. Callers scale the returned vectors by the step ratio.
	/// </summary>
	public static class Physics
	{
		public static Vector3D ApplyGravity(float gravity)
		{
			return new Vector3D(0, 0, -gravity);
		}

		/// <summary>
		/// Magnus lift of a spinning ball: along spinAxis x velocity (right-handed, so a ball moving
		/// along -Y with backspin, axis (-1, 0, 0), is lifted), of size 0.5 * density * lift * pi *
		/// r² * |v|² * spin. A ball moving along its spin axis gets none.
		/// </summary>
		public static Vector3D ApplyMagnus(Vector3D velocity, Vector3D spinAxis, float airDensity, float radius, float spin, float liftCoefficient)
		{
			Vector3D direction = Vector3D.Cross(spinAxis, velocity).Normalize();
			float force = 0.5f * airDensity * liftCoefficient * (float)Math.PI * radius * radius * velocity.Length2() * spin;
			return direction.Multiply(force);
		}

		/// <summary>
		/// The push of the wind across the ball's line of flight: the part of the wind at right
		/// angles to the velocity, scaled by factor. Wind along the line adds nothing.
		/// </summary>
		public static Vector3D ApplyWind(Vector3D velocity, Vector3D wind, float factor)
		{
			Vector3D across = wind;
			float length2 = velocity.Length2();
			if (length2 > 0)
				across = wind.Sub(velocity.Multiply(Vector3D.Dot(wind, velocity) / length2));
			return across.Multiply(factor);
		}

		/// <summary>
		/// True when the segment (x1, y1)-(x2, y2) touches the box with top-left corner (x, y),
		/// width w and height h, found by clipping the segment to the box on each axis.
		/// </summary>
		public static bool DoesLineIntersectBox(float x, float y, float w, float h, float x1, float y1, float x2, float y2)
		{
			float t0 = 0, t1 = 1;
			float dx = x2 - x1, dy = y2 - y1;
			float[] p = { -dx, dx, -dy, dy };
			float[] q = { x1 - x, x + w - x1, y1 - y, y + h - y1 };
			for (int i = 0; i < 4; i++)
			{
				if (p[i] == 0)
				{
					if (q[i] < 0)
						return false;
					continue;
				}
				float t = q[i] / p[i];
				if (p[i] < 0)
				{
					if (t > t1)
						return false;
					if (t > t0)
						t0 = t;
				}
				else
				{
					if (t < t0)
						return false;
					if (t < t1)
						t1 = t;
				}
			}
			return true;
		}

		/// <summary>
		/// True when b is within dx of a across the field and within dy along it; height is not
		/// compared.
		/// </summary>
		public static bool AreObjectsClose(Vector3D a, Vector3D b, float dx, float dy)
		{
			return Math.Abs(a.X - b.X) < dx && Math.Abs(a.Y - b.Y) < dy;
		}
	}
}
