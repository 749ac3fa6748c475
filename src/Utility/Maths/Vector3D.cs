using System;

namespace Cricket.Utility.Maths
{
	/// <summary>
	/// Mutable vector with X, Y, Z and a fourth component W. The arithmetic methods return a new
	/// vector and leave this one as it is. W takes part in Add, Sub and Multiply like the other
	/// components, so a plane (normal in X, Y, Z and distance in W) survives Normalize, which
	/// divides all four by the length of X, Y, Z. Callers also use W to carry an extra value.
	/// Comparing with == or != compares references, so a null check is a plain reference test.
	/// </summary>
	[Serializable]
	public class Vector3D
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector3D()
		{
		}

		public Vector3D(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3D(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// A new zero vector on every read, so a caller that changes it changes only its own copy.
		/// </summary>
		public static Vector3D Zero
		{
			get { return new Vector3D(); }
		}

		public Vector3D Copy()
		{
			return new Vector3D(X, Y, Z, W);
		}

		public Vector3D Add(Vector3D v)
		{
			return new Vector3D(X + v.X, Y + v.Y, Z + v.Z, W + v.W);
		}

		public Vector3D Sub(Vector3D v)
		{
			return new Vector3D(X - v.X, Y - v.Y, Z - v.Z, W - v.W);
		}

		public Vector3D Multiply(float f)
		{
			return new Vector3D(X * f, Y * f, Z * f, W * f);
		}

		/// <summary>
		/// Scales the vector axis by axis, as the stump, bail and ellipsoid models are shaped.
		/// </summary>
		public Vector3D Multiply(Vector3D scale)
		{
			return new Vector3D(X * scale.X, Y * scale.Y, Z * scale.Z);
		}

		/// <summary>
		/// Transforms the point by a 4x4 column-major GL matrix, as read back with GL.GetFloat. The
		/// point's fourth coordinate is taken as 1, so the translation applies; W is kept as it
		/// is. For example, a matrix from GL.Translate(5, 0, 0) moves (1, 2, 3) to (6, 2, 3).
		/// </summary>
		public Vector3D Multiply(float[] m)
		{
			return new Vector3D(
				m[0] * X + m[4] * Y + m[8] * Z + m[12],
				m[1] * X + m[5] * Y + m[9] * Z + m[13],
				m[2] * X + m[6] * Y + m[10] * Z + m[14],
				W);
		}

		public Vector3D Multiply(double[] m)
		{
			return new Vector3D(
				(float)(m[0] * X + m[4] * Y + m[8] * Z + m[12]),
				(float)(m[1] * X + m[5] * Y + m[9] * Z + m[13]),
				(float)(m[2] * X + m[6] * Y + m[10] * Z + m[14]),
				W);
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		/// <summary>
		/// The squared length, which spares the square root when only comparing.
		/// </summary>
		public float Length2()
		{
			return X * X + Y * Y + Z * Z;
		}

		/// <summary>
		/// A zero vector has no direction and is returned as a copy, unchanged.
		/// </summary>
		public Vector3D Normalize()
		{
			float length = Length();
			if (length == 0)
				return Copy();
			return Multiply(1f / length);
		}

		/// <summary>
		/// True when X, Y and Z each differ by no more than 0.01, the same tolerance the replay
		/// frames use for their angles.
		/// </summary>
		public bool IsSame(Vector3D v)
		{
			return v != null && Math.Abs(X - v.X) <= 0.01f && Math.Abs(Y - v.Y) <= 0.01f && Math.Abs(Z - v.Z) <= 0.01f;
		}

		/// <summary>
		/// With useW set the W components are included, which gives a plane's signed distance for
		/// a point whose W is 1.
		/// </summary>
		public static float Dot(Vector3D a, Vector3D b, bool useW = false)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z + (useW ? a.W * b.W : 0);
		}

		/// <summary>
		/// Right-handed cross product: (1,0,0) x (0,1,0) is (0,0,1).
		/// </summary>
		public static Vector3D Cross(Vector3D a, Vector3D b)
		{
			return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		/// <summary>
		/// "X, Y, Z", with ", W" added when showW is set; round gives two decimals.
		/// </summary>
		public string ToString(bool showW, bool round)
		{
			string format = round ? "0.00" : "G";
			string text = X.ToString(format) + ", " + Y.ToString(format) + ", " + Z.ToString(format);
			if (showW)
				text += ", " + W.ToString(format);
			return text;
		}

		public override string ToString()
		{
			return ToString(false, false);
		}
	}
}
