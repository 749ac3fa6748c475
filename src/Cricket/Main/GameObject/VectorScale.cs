using Cricket.Utility.Maths;

namespace Cricket.Main.GameObject
{
	/// <summary>
	/// Scales a vector axis by axis, as the stump, bail and ellipsoid models are shaped.
	/// </summary>
	public static class VectorScale
	{
		public static Vector3D Multiply(this Vector3D v, Vector3D scale)
		{
			return new Vector3D(v.X * scale.X, v.Y * scale.Y, v.Z * scale.Z);
		}
	}
}
