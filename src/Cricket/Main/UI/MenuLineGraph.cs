/*
 * Draws a titled line chart inside a frame. The title sits in the top 20 px, evenly spaced labels
 * run down the left edge and along the bottom, and a gold polyline joins one point per x label,
 * scaled between Min and Max.
 */
using System;
using System.Drawing;
using Resources.Sprites;

namespace Cricket.Main.UI
{
	using Utility = global::Utility;
	using Resources = global::Resources;
	[Serializable]
	public class MenuLineGraph : MenuList
	{
		float[] XVal;
		string[] XLabel;
		string[] YLabel;
		
		float Min, Max;
		
		public MenuLineGraph (int _x1, int _y1, int _x2, int _y2, string _text, float[] _xVal, float _min, float _max, string[] _xLabel, string[] _yLabel)
		{
			Min = _min;
			Max = _max;
			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
			Text = _text;
			XVal = _xVal;
			XLabel = _xLabel;
			YLabel = _yLabel;
		}
		
		public override void Draw (int index = -1, float ms = -1, bool forceInside = false)
		{
			if (!Inside)
			{
				GameState.Skipped++;
				return;
			}
			GameState.Rendered++;
			Utility.Graphics.OpenGL.SetColour(Color.White);
			String sprite = "frame";
			UI.UICore.DrawUIComponent(X1, Y1 + 20, X2, Y2, sprite, true, true, false);
			
			Resources.Fonts.Font scFont = Theme.DefaultFont75;
			Utility.Graphics.OpenGL.SetColour(Color.White);
			Size m = scFont.Measure(Text);
			scFont.Render((X1 + X2) / 2 - m.Width / 2, Y1 + m.Height, Text);
			
			for (int i = 0; i < YLabel.Length; i++)
			{
				m = scFont.Measure(YLabel[i]);
				// Y labels step evenly from Y1 + 20 down to Y2, so YLabel[0] sits at the top,
				// level with Max.
				scFont.Render(X1 - m.Width - 2, Y1 + 20 + ((Y2 - Y1 - 20) / (YLabel.Length - 1) * i) + m.Height / 2, YLabel[i]);
			}
			
			for (int i = 0; i < XLabel.Length; i++)
			{
				int x = X1 + ((X2 - X1) / (XLabel.Length - 1)) * i;
				m = scFont.Measure(XLabel[i]);
				scFont.Render(x, Y2 + 2 + m.Height, XLabel[i]);
			}

			float lastX = -1, lastY = -1;
			for (int i = 0; i < XLabel.Length; i++)
			{
				int x = X1 + ((X2 - X1) / (XLabel.Length - 1)) * i;
			    // Min maps to Y2 and Max to Y1 + 20; with Min 0, Max 10, a value of 5 and a 200 px
			    // plot, y is Y2 - 100. The loop runs over XLabel.Length, so XVal needs at least
			    // that many entries.
			    float normalized = (XVal[i] - Min) / (Max - Min);
				float y = Y2 - ((Y2-Y1-20) * normalized);
			    
				if (i > 0)
					Utility.Graphics.OpenGL.DrawLine(lastX, lastY, x, y, Utility.Graphics.Colour.Gold, 2);
			    
				lastX = x;
				lastY = y;
			}

			Utility.Graphics.OpenGL.SetColour(Color.White);
		}
	}
}
