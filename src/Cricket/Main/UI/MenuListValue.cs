/*
 * Draws a menu row whose Text holds a label and a value separated by a colon. The label sits at
 * the left, and the value is centred in a boxed cell on the right. The background shows the
 * disabled sprite, a hover highlight when the row is unselected, or the selected overlay. Draw
 * shifts the inherited edges to paint the background and then shifts them back, so the text is
 * placed using the row's real bounds.
 */
using OpenTK.Graphics.OpenGL;
using Utility;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Utility.Graphics;
using Utility.Input;
using Resources.Fonts;
using Resources;
using Resources.Sprites;
using Font = Resources.Fonts.Font;

namespace Cricket.Main.UI {
	[Serializable]
	public class MenuListValue : MenuList {

		public MenuListValue() { }		
		
		public MenuListValue(int _x1, int _y1, int _x2, int _y2, string _text, int _index) {
			this.Selected = false;
			Center = true;
			Justify = false;
			this.AltText = "";
			this.X1 = _x1;
			this.Y1 = _y1;
			this.X2 = _x2;
			this.Y2 = _y2;
			this.Text = _text;
			this.Index = _index;
		}

		public override void Draw(int index = -1, float ms = -1f, bool forceInside = false) {
			if (!Inside) {
				GameState.Skipped++;
				return;
			}
			GameState.Rendered++;
			OpenGL.SetColour(Color.White);
			if (this.Disabled) {
				string button = "disabled";
				float topRightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[button + "_topright"].Frames[0].Width;
				float topLeftWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[button + "_topleft"].Frames[0].Width;
				// The edges are shared fields. The lines after the draw must undo exactly these
				// offsets, or the row would drift on every frame.
				X1 -= 5; Y1 += 2; Y2 -= 2;
				OpenGL.Color3(Theme.Highlight.Red, Theme.Highlight.Green, Theme.Highlight.Blue);
				UICore.DrawUIComponent(X1, Y1, X2, Y2, button, true, true, false);
				Y1 -= 2; Y2 += 2;
				X1 += 5;
			} else if (!this.Selected && this.MouseOver(SDL.MouseX, SDL.MouseY)) {
				string button = "button";
				float topRightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[button + "_topright"].Frames[0].Width;
				float topLeftWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[button + "_topleft"].Frames[0].Width;
				Y1 += 2; Y2 -= 2;
				X1 -= 5;
				OpenGL.Color3(Theme.Highlight.Red, Theme.Highlight.Green, Theme.Highlight.Blue);
				UICore.DrawUIComponent(X1, Y1, X2, Y2, button, true, true, false);
				Y1 -= 2; Y2 += 2;
				X1 += 5;
			}

			if (this.Selected) {
				UICore.DrawSelectedButton(X1, Y1, X2, Y2);
			}
			// Text must contain a ':', and anything after a second colon is dropped. For "Overs:
			// 20" the label is "Overs" and the value is "20".
			string[] split = this.Text.Split(':');
			string label = split[0].Trim();
			string value = split[1].Trim();
			Font main = (Y2 - Y1 + 1 >= UICore.BUTTON_HEIGHT && !UICore.IsTabletDevice) ? Theme.DefaultFont : Theme.DefaultFont75;
			Size sizeText = main.Measure(value);
			Size sizeLabel = main.Measure(label);
			OpenGL.SetColour(Color.White);
			main.Render(X1 + 3 , (Y1 + Y2) / 2 + sizeLabel.Height / 2, label, false);

			// The value cell starts 15 px plus the value width left of X2 - 3. With X2 = 400 and a
			// 30 px value, it spans 352 to 397, and the value is drawn at 374 - 15 = 359.
			int column1 = (X2 - 3 - 15) - sizeText.Width;
			int column2 = X2 - 3;
			UICore.DrawRowPrimary((X2 - 3 - 15) - sizeText.Width, Y1 + 1, X2 - 3, Y2 - 1);
			if (this.Selected) {
				UICore.DrawSelectedButton(X1, Y1, X2, Y2);
			}

			if (this.Selected) {
				OpenGL.SetColour(Color.DarkSlateGray);
			} else {
				OpenGL.SetColour(Color.White);
			}

			main.Render((column1 + column2) / 2 - sizeText.Width / 2, (Y1 + Y2) / 2 + sizeText.Height / 2, value, false);
		}
	}
}
