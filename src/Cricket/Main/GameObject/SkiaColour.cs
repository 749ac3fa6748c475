using SkiaSharp;

namespace Cricket.Main.GameObject
{
	/// <summary>
	/// System.Drawing colours as SkiaSharp colours, for the generated player textures.
	/// </summary>
	public static class SkiaColour
	{
		public static SKColor ToSK(this System.Drawing.Color colour)
		{
			return new SKColor(colour.R, colour.G, colour.B, colour.A);
		}
	}
}
