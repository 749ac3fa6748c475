using System;

namespace Cricket.Utility.Maths
{
	/// <summary>
	/// The plane through three points, as Normal . p + Distance = 0. The normal is the normalized
	/// cross product of (b - a) and (c - a), so the winding of the points decides its side.
	/// </summary>
	[Serializable]
	public class Plane
	{
		public Vector3D Normal;
		public float Distance;

		public Plane(Vector3D a, Vector3D b, Vector3D c)
		{
			Normal = Vector3D.Cross(b.Sub(a), c.Sub(a)).Normalize();
			Distance = -Vector3D.Dot(Normal, a);
		}
	}
}
