using System;

namespace Cricket.Utility.Maths
{
	/// <summary>
	/// A vertex UV slot of Utility.Graphics.Triangle. Nothing reads or writes its values yet, so it
	/// holds none.
	/// </summary>
	[Serializable]
	public class TextureCoordinate
	{
	}
}
