/*
 * Draws a framed panel, counting it in GameState as rendered or skipped depending on whether it is
 * Inside, then writes its label. Any Value is appended after a colon, and a trailing bar is added
 * while Editing. The label is either left-aligned or centred.
 */
using System;
	using System.Drawing;
	using Utility;
	using Resources.Fonts;
using Resources;
	using Utility.Graphics;
	using Cricket.Main;

namespace Cricket.Main.UI {
	[Serializable]
	public class MenuWindow:MenuOption {

		public MenuWindow(int _x1,int _y1,int _x2,int _y2,string _text,int _index = -1, bool _disabled = true) : base(_x1,_y1,_x2,_y2,_text,_index, _disabled) {
		}

		public override void Draw(int index, float ms,bool forceInside = false) {			// because it's entirely being drawn we don't need to do much,
			OpenGL.SetColour(Color.White); // no text is being drawn and it also doesn't have anything else
			if (Inside == false) {
				GameState.Skipped++;
				return;
			}
			GameState.Rendered++;
			string window = "frame";
			UICore.DrawUIComponent(X1,Y1,X2,Y2, window);
			OpenGL.SetColour(Color.White);

			Font f = Theme.DefaultFont;
			string t = Text;
			if (t != null) {
				if (Value != null && Value.Length > 0) {
					t += ": " + Value;
				}
				if (Editing) {
					t += "|";
				}

				if (!Center){
					Size s = f.Measure(t);
					// A Value of exactly "*" turns the label red before the selection check.
					// Otherwise a left-aligned label goes dark grey when its Index equals the
					// index passed in.
					if (Value != null && Value.CompareTo("*") == 0){
						OpenGL.SetColour(Color.Red);
					} else	if (Index == index) {
						OpenGL.SetColour(Color.DarkGray);
					}else {
						OpenGL.SetColour(Color.White);
					}
					f.Render(X1 + 8,(Y1+Y2)/2+s.Height/2,t);
				}else {
					Size s = f.Measure(t);
					if (Value != null && Value.CompareTo("*") == 0){
						OpenGL.SetColour(Color.Red);
					}else {
						OpenGL.SetColour(Color.White);
					}
					// Centred labels never take the selection colour, only red or white.
					f.Render((X2 + X1) / 2 - s.Width / 2, (Y1 + Y2) / 2 + s.Height / 2, t);
				}
			}
		}
	}
}
