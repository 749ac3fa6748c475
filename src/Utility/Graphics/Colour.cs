/*
 * Holds an RGBA colour as four floats, nominally 0 to 1, and converts it to and from
 * System.Drawing.Color, comma-separated text and hex text. Two constructors, the string one and
 * the four-float one, treat input as 0–255 and scale it down when any RGB channel exceeds 1, so
 * the same numbers mean different colours depending on which constructor receives them. Add,
 * Multiply, Normalize and Tweak return new instances, while Fix and the property setters change
 * the instance in place. Hue comparisons and GetContrast scale channels to 0–255, convert them to
 * HSB through the nested structs and, for contrast, convert back to RGB.
 */
using System;
using System.Drawing;

using System.Xml.Serialization;


namespace Utility.Graphics
{
	[System.Serializable]
	public class Colour
	{
		/// <summary>
		/// These four are single shared instances, so changing one through its setters changes it
		/// for every user; the getter-based colours below build a new instance on each call.
		/// </summary>
		public static Colour DefaultWhiteWithAlpha = new Colour(Color.White, 0.0f);
		public static Colour DefaultBlueWithAlpha = new Colour(0.0f, 0.0f, 1.0f, 0.0f);
		public static Colour DefaultBlue = new Colour(0.0f, 0.0f, 1.0f, 1.0f);
		public static Colour DefaultGreenWithAlpha = new Colour(0.0f, 1.0f, 0.0f, 0.0f);

		private float red, green, blue, alpha;
		/// <summary>
		/// Filled by each constructor with red, green, blue, alpha in that order.
		/// </summary>
		public float[] array;

		/// <summary>
		/// Plain mean of the three colour channels, ignoring alpha.
		/// </summary>
		public float Length() { return (red + green + blue) / 3.0f; }

		public static Colour SlateGray { get { return new Colour(Color.SlateGray); } }
		/// <summary>
		/// Channels are scaled by 255 and truncated; channels well outside 0..1 produce values that
		/// Color.FromArgb rejects with an exception.
		/// </summary>
		public Color ToColor { get { return Color.FromArgb((int)(alpha * 255.0f), (int)(red * 255.0f), (int)(green * 255.0f), (int)(blue * 255.0f)); } }
		public Colour Copy()
		{
			return new Colour(this);
		}

		/// <summary>
		/// Divides each channel by the mean so the result's mean becomes 1, e.g. (0.2, 0.4, 0.6)
		/// has mean 0.4 and becomes (0.5, 1, 1.5). The three-argument constructor gives the result
		/// alpha 0, and an all-zero colour comes back unscaled.
		/// </summary>
		public Colour Normalize()
		{
			Colour c = new Colour(red, green, blue);
			float len = Length();
			if (len > 0.0f)
			{
				c.red /= len;
				c.green /= len;
				c.blue /= len;
			}

			return c;
		}

		/// <summary>
		/// Clamps only red, green and blue to 0..1, in place; alpha is left as it is.
		/// </summary>
		public void Fix()
		{
			if (red < 0.0f)
				red = 0.0f;
			if (red > 1.0f)
				red = 1.0f;

			if (green < 0.0f)
				green = 0.0f;
			if (green > 1.0f)
				green = 1.0f;

			if (blue < 0.0f)
				blue = 0.0f;
			if (blue > 1.0f)
				blue = 1.0f;
		}

		/// <summary>
		/// Expects "r,g,b" or "r,g,b,a"; fewer than three parts throws. If any of the first three
		/// exceeds 1, all parts, alpha included, are divided by the same factor; "0.5,0.2,0.1" is
		/// kept as is, with alpha 1.
		/// </summary>
		public Colour(string data)
		{
			var split = data.Split(',');

			bool large = (float.Parse(split[0]) > 1.0f || float.Parse(split[1]) > 1.0f || float.Parse(split[2]) > 1.0f);
			red = (float.Parse(split[0]) / (large ? 256.0f : 1.0f));
			green = (float.Parse(split[1]) / (large ? 256.0f : 1.0f));
			blue = (float.Parse(split[2]) / (large ? 256.0f : 1.0f));
			alpha = (split.Length > 3 ? (float.Parse(split[3]) / (large ? 256.0f : 1.0f)) : 1.0f);
			array = new float[] { red, green, blue, alpha };
		}

		public Colour()
		{
			red = green = blue = alpha = 0.0f;
			array = new float[] { red, green, blue, alpha };
		}

		/// <summary>
		/// Only red, green and blue decide the scaling and only they are scaled: (255, 128, 0, 1)
		/// becomes about (1, 0.502, 0) with alpha still 1.
		/// </summary>
		public Colour(float newRed, float newGreen, float newBlue, float newAlpha)
		{
			bool large = (newRed > 1.0f || newGreen > 1.0f || newBlue > 1.0f);
			red = newRed / (large ? 255.0f : 1.0f);
			green = newGreen / (large ? 255.0f : 1.0f);
			blue = newBlue / (large ? 255.0f : 1.0f);
			alpha = newAlpha;
			array = new float[] { red, green, blue, alpha };
		}

		/// <summary>
		/// No scaling here, and alpha is set to 0.
		/// </summary>
		public Colour(float newRed, float newGreen, float newBlue)
		{
			red = newRed;
			green = newGreen;
			blue = newBlue;
			alpha = 0.0f;
			array = new float[] { red, green, blue, alpha };
		}

		public Colour(Color c)
		{
			red = c.R / 256.0f;
			green = c.G / 256.0f;
			blue = c.B / 256.0f;
			alpha = c.A / 256.0f;
			array = new float[] { red, green, blue, alpha };
		}

		public Colour(Color c, float a)
		{
			red = c.R / 256.0f;
			green = c.G / 256.0f;
			blue = c.B / 256.0f;
			alpha = a;
			array = new float[] { red, green, blue, alpha };
		}

		public Colour(Colour c)
		{
			red = c.Red;
			green = c.Green;
			blue = c.Blue;
			alpha = c.Alpha;
			array = new float[] { red, green, blue, alpha };
		}

		/// <summary>
		/// The tolerance is in 0–255 units and is turned into 0..1 units before comparing; with the
		/// default 16, each channel may differ by at most about 0.063. Alpha is not compared.
		/// </summary>
		public bool IsSimilar(Colour c, float delta = 16.0f)
		{
			float r = Math.Abs(Red - c.Red);
			float g = Math.Abs(Green - c.Green);
			float b = Math.Abs(Blue - c.Blue);

			delta /= 255.0f;

			return (r <= delta) && (g <= delta) && (b <= delta);
		}

		/// <summary>
		/// Returns the hue gap in degrees, folded so it lies between 0 and 180: hues 350 and 10
		/// differ by 340, which becomes 20.
		/// </summary>
		public float Distance(Colour c)
		{
			Colour.RGB rgbOne = new Colour.RGB() { R = (int)(Red * 255.0f), G = (int)(Green * 255.0f), B = (int)(Blue * 255.0f) };
			Colour.RGB rgbTwo = new Colour.RGB() { R = (int)(c.Red * 255.0f), G = (int)(c.Green * 255.0f), B = (int)(c.Blue * 255.0f) };

			Colour.HSB hsbOne = ConvertToHSB(rgbOne);
			Colour.HSB hsbTwo = ConvertToHSB(rgbTwo);

			var hue = Math.Abs(hsbOne.H - hsbTwo.H);
			if (hue > 180)
			{
				hue = 360.0f - (float)hue;
			}
			return (float)hue;
		}

		/// <summary>
		/// Same hue gap as Distance, compared against a tolerance given in degrees.
		/// </summary>
		public bool IsSimilarShade(Colour c, int delta = 70)
		{
			Colour.RGB rgbOne = new Colour.RGB() { R = (int)(Red * 255.0f), G = (int)(Green * 255.0f), B = (int)(Blue * 255.0f) };
			Colour.RGB rgbTwo = new Colour.RGB() { R = (int)(c.Red * 255.0f), G = (int)(c.Green * 255.0f), B = (int)(c.Blue * 255.0f) };

			Colour.HSB hsbOne = ConvertToHSB(rgbOne);
			Colour.HSB hsbTwo = ConvertToHSB(rgbTwo);

			var hue = Math.Abs(hsbOne.H - hsbTwo.H);
			if (hue > 180)
			{
				hue = 360.0f - (float)hue;
			}
			return hue <= delta;
		}

		/// <summary>
		/// Prepends zeros until the string is w characters long; longer strings are returned
		/// unchanged.
		/// </summary>
		private string Pad(string v, int w)
		{
			while (v.Length < w)
				v = "0" + v;
			return v;
		}

		/// <summary>
		/// Six uppercase hex digits, RRGGBB, without alpha or a prefix; (1, 0.5, 0) gives 255, 127
		/// and 0, so "FF7F00".
		/// </summary>
		public string GetHex()
		{
			return Pad(((int)(red * 255.0f)).ToString("X"), 2) +
				   Pad(((int)(green * 255.0f)).ToString("X"), 2) +
				   Pad(((int)(blue * 255.0f)).ToString("X"), 2);
		}

		public float Red
		{
			get { return red; }
			set { red = value; }
		}

		public float Green
		{
			get { return green; }
			set { green = value; }
		}

		public float Blue
		{
			get { return blue; }
			set { blue = value; }
		}

		public float Alpha
		{
			get { return alpha; }
			set { alpha = value; }
		}

		public static Colour IndianRedA { get { return new Colour(Color.IndianRed, 0.0f); } }
		public static Colour GreyA { get { return new Colour(Color.Gray, 0.0f); } }
		public static Colour YellowGreenA { get { return new Colour(Color.YellowGreen, 0.0f); } }
		public static Colour DarkRedA { get { return new Colour(Color.DarkRed, 0.0f); } }
		public static Colour BlackA { get { return new Colour(Color.Black, 0.0f); } }

		public static Colour IndianRed { get { return new Colour(Color.IndianRed, 1.0f); } }
		public static Colour Grey { get { return new Colour(Color.Gray); } }
		public static Colour YellowGreen { get { return new Colour(Color.YellowGreen, 1.0f); } }
		public static Colour DarkRed { get { return new Colour(Color.DarkRed); } }
		public static Colour Black { get { return new Colour(Color.Black); } }
		public static Colour SoftWhite { get { return new Colour(Color.WhiteSmoke); } }
		public static Colour White { get { return new Colour(Color.White); } }
		public static Colour WhiteA { get { return new Colour(1.0f, 1.0f, 1.0f, 0.5f); } }
		/// <summary>
		/// Multiply scales alpha too, so this colour's alpha is 0.85.
		/// </summary>
		public static Colour Yellow { get { return new Colour(1.0f, 1.0f, 0.0f, 1.0f).Multiply(0.85f); } }
		public static Colour TrophyGold { get { return new Colour(0.4588f, 0.4314f, 0.0157f, 1f); } }
		public static Colour Gold { get { return new Colour(Color.Gold); } }
		public static Colour BrightYellow { get { return new Colour(1.0f, 1.0f, 0.0f, 1.0f); } }
		public static Colour Orange_ { get { return new Colour(1.0f, 0.647f, 0.0f, 1.0f); } }
		public static Colour Red_ { get { return new Colour(1.0f, 0.0f, 0.0f, 1.0f); } }
		public static Colour Green_ { get { return new Colour(0.0f, 1.0f, 0.0f, 1.0f); } }
		public static Colour DarkGreen { get { return new Colour(0.0f, 0.5f, 0.0f, 1.0f); } }
		public static Colour YellowA { get { return new Colour(1.0f, 1.0f, 0.0f, 0.0f); } }
		public static Colour RedA { get { return new Colour(1.0f, 0.0f, 0.0f, 0.0f); } }

		/// <summary>
		/// Sums each channel, alpha included, with no clamping, so the result can exceed 1.
		/// </summary>
		public Colour Add(Colour c)
		{
			Colour newColour = new Colour();

			newColour.Red = this.Red + c.Red;
			newColour.Green = this.Green + c.Green;
			newColour.Blue = this.Blue + c.Blue;
			newColour.Alpha = this.Alpha + c.Alpha;

			return newColour;
		}

		public Colour Multiply(float v)
		{
			Colour newColour = new Colour();

			newColour.Red = this.Red * v;
			newColour.Green = this.Green * v;
			newColour.Blue = this.Blue * v;
			newColour.Alpha = this.Alpha * v;

			return newColour;
		}

		/// <summary>
		/// The source's channels are moved to 0–255 for the duration of the call and divided back
		/// before returning, so callers see them changed only while it runs.
		/// </summary>
		public static Colour GetContrast(Colour source, bool preserveOpacity)
		{
			source.Red *= 255.0f;
			source.Green *= 255.0f;
			source.Blue *= 255.0f;
			source.Alpha *= 255.0f;

			// This is a copy, so the substitute below leaves the caller's colour as it was.
			Colour color = new Colour(source);
			
			Byte avg = (byte)((source.Red + source.Green + source.Blue) / 3.0f);
			int dRed = (int)Math.Abs(source.Red - avg);
			int dGreen = (int)Math.Abs(source.Green - avg);
			int dBlue = (int)Math.Abs(source.Blue - avg);
			
			// A near-grey colour (every channel within 20 of the mean) has no meaningful hue, so a
			// fixed colour is used instead: a cyan tone for dark greys, a yellow for light ones.
			if (dRed < 20 && dGreen < 20 && dBlue < 20)
			{
				if (avg < 123)
				{
					color.Blue = 220;
					color.Green = 230;
					color.Red = 50;
				}
				else
				{
					color.Red = 255;
					color.Green = 255;
					color.Blue = 50;
				}
			}
			
			byte alpha = (byte)source.Alpha;
			
			// Without preserveOpacity the result is at least half opaque.
			if (!preserveOpacity)
			{
				alpha = (byte)Math.Max(source.Alpha, 127);
			}
			
			RGB rgb = new RGB() { R = color.Red, G = color.Green, B = color.Blue };
			HSB hsb = ConvertToHSB(rgb);
			
			// Rotating the hue by half a turn picks the opposite hue: pure red (255, 0, 0) has hue
			// 0, becomes 180 and converts back to (0, 255, 255).
			hsb.H = (hsb.H < 180) ? (hsb.H + 180) : (hsb.H - 180);
			
			rgb = ConvertToRGB(hsb);
			
			source.Red /= 255;
			source.Green /= 255;
			source.Blue /= 255;
			source.Alpha /= 255;
			
			return new Colour(((float)rgb.R) / 255.0f, ((float)rgb.G) / 255.0f, ((float)rgb.B) / 255.0f, ((float)alpha) / 255.0f);
		}
		
		/// <summary>
		/// H is in degrees, 0 up to 360; S runs 0..1; B uses the same scale as the RGB values it
		/// came from, 0–255 here.
		/// </summary>
		internal struct HSB
		{
			internal double H;
			internal double S;
			internal double B;
		}
		internal struct RGB
		{
			internal double R;
			internal double G;
			internal double B;
		}
		/// <summary>
		/// Picks the hue sector from H/60, places chroma and the intermediate value x in the
		/// matching channels, then adds m = B − chroma to each. For H 180, S 1, B 255: chroma 255,
		/// sector 3, x 255, giving (0, 255, 255). A hue outside 0..360 matches no sector and yields
		/// a grey of value m.
		/// </summary>
		internal static Colour.RGB ConvertToRGB(Colour.HSB hsb)
		{
			double Chroma = hsb.S * hsb.B;
			double Hue = hsb.H / 60.0;
			double x = Chroma * (1.0 - System.Math.Abs((Hue % 2.0) - 1.0));
			double r = 0.0, g = 0.0, b = 0.0;
			if (Hue >= 0 && Hue < 1) {
				r = Chroma;
				g = x;
			} else if (Hue >= 1 && Hue < 2) {
				r = x;
				g = Chroma;
			} else if (Hue >= 2 && Hue < 3) {
				g = Chroma;
				b = x;
			} else if (Hue >= 3 && Hue < 4) {
				g = x;
				b = Chroma;
			} else if (Hue >= 4 && Hue < 5) {
				r = x;
				b = Chroma;
			} else if (Hue >= 5 && Hue <= 6) {
				r = Chroma;
				b = x;
			}
			double m = hsb.B - Chroma;
			return new Colour.RGB { R = r + m, G = g + m, B = b + m };
		}

		/// <summary>
		/// Grey input (max equals min) gives hue 0 and saturation 0. When channels tie for the
		/// maximum, red is tested first, then green. For (0, 255, 255) green is the maximum, so the
		/// component is 255/255 + 2 = 3 and the hue is 180.
		/// </summary>
		internal static Colour.HSB ConvertToHSB(Colour.RGB rgb)
		{
			double red = rgb.R;
			double green = rgb.G;
			double blue = rgb.B;

			double max = Max(red, green, blue);
			double min = Min(red, green, blue);
			double c = max - min;
			double component = 0.0;
			if (c != 0) {
				if (max == red) {
					component = (green - blue) / c;
				} else if (max == green) {
					component = ((blue - red) / c) + 2.0;
				} else {
					component = ((red - green) / c) + 4.0;
				}
			}
			double hue = component * 60;
			if (hue < 0) {
				hue += 360.0;
			}
			double v = max;
			double s = 0.0;
			if (c != 0) {
				s = c / v;
			}
			return new Colour.HSB { H = hue, S = s, B = v };
		}
		private static double Max(double d1, double d2, double d3)
		{
			if (d1 > d2) {
				return System.Math.Max(d1, d3);
			}
			return System.Math.Max(d2, d3);
		}
		private static double Min(double d1, double d2, double d3)
		{
			if (d1 < d2) {
				return System.Math.Min(d1, d3);
			}
			return System.Math.Min(d2, d3);
		}

		/// <summary>
		/// A negative brightness darkens by scaling with 1 + brightness (−0.25 multiplies by 0.75);
		/// a non-negative one moves each channel that fraction toward 1 (0.3 turns 0.5 into 0.65).
		/// </summary>
		public static Colour Tweak(Colour c, float brightness = 0.3f, float desaturate = 0.25f, float contrast = 0.0f)
		{
			float r = c.Red, g = c.Green, b = c.Blue;
			if (brightness < 0.0f)
			{
				brightness = (1.0f + brightness);
				r *= brightness;
				g *= brightness;
				b *= brightness;
			}
			else
			{
				r = (1.0f - r) * brightness + r;
				g = (1.0f - g) * brightness + g;
				b = (1.0f - b) * brightness + b;
			}

			if (desaturate != 0.0f)
			{
				// Blends toward a weighted grey with weights 0.3, 0.6 and 0.1, moving each channel
				// by the desaturate fraction of the gap.
				float avg = 0.3f * r + 0.6f * g + 0.1f * b;
				r += desaturate * (avg - r);
				g += desaturate * (avg - g);
				b += desaturate * (avg - b);
			}

			if (contrast != 0.0f)
			{
				// Contrast is a percentage whose factor is squared: 10 gives 1.21, so 0.7 becomes
				// 0.742. Channels are clamped to 0..1 only in this branch.
				float contrastFactor = (100.0f + contrast) / 100.0f;
				contrastFactor *= contrastFactor;

				r = (((r - 0.5f) * contrastFactor) + 0.5f);
				g = (((g - 0.5f) * contrastFactor) + 0.5f);
				b = (((b - 0.5f) * contrastFactor) + 0.5f);

				r = r > 1.0f ? 1.0f : r < 0.0f ? 0.0f : r;
				g = g > 1.0f ? 1.0f : g < 0.0f ? 0.0f : g;
				b = b > 1.0f ? 1.0f : b < 0.0f ? 0.0f : b;
			}

			Colour tweaked = new Colour(
				r, 
				g, 
				b, c.Alpha);

			return tweaked;
		}

		/// <summary>
		/// Gives "r,g,b" as truncated 0–255 integers without alpha; reading it back through the
		/// string constructor takes its scaling branch whenever any channel exceeds 1.
		/// </summary>
		public override string ToString()
		{
			return ((int)(red * 255.0f)).ToString() + ","
				+ ((int)(green * 255.0f)).ToString() + ","
				+ ((int)(blue * 255.0f)).ToString();
		}
	}
}
