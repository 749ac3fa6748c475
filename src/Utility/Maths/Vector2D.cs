using System;

namespace Cricket.Utility.Maths
{
	/// <summary>
	/// Mutable 2D vector. The arithmetic methods return a new vector and leave this one as it is;
	/// == and != compare references.
	/// </summary>
	[Serializable]
	public class Vector2D
	{
		public float X;
		public float Y;

		public Vector2D()
		{
		}

		public Vector2D(float x, float y)
		{
			X = x;
			Y = y;
		}

		public Vector2D Copy()
		{
			return new Vector2D(X, Y);
		}

		public Vector2D Add(Vector2D v)
		{
			return new Vector2D(X + v.X, Y + v.Y);
		}

		public Vector2D Sub(Vector2D v)
		{
			return new Vector2D(X - v.X, Y - v.Y);
		}

		public Vector2D Multiply(float f)
		{
			return new Vector2D(X * f, Y * f);
		}
	}
}
