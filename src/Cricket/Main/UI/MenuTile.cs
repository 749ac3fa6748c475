/*
 * Draws a tile-style menu option. The tile has a faded selection glow, a background sprite, an
 * optional inset image, a header line and an optional footer line in gold. The header combines
 * Text, the inherited Value and an edit caret, and the result is stored in RenderedText. Any line
 * containing "||" is split into segments: the first sits at the left, the last is right-aligned,
 * and any middle ones follow one another with 50 px gaps.
 */
using Cricket.Main.UI;
using Utility;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Color = System.Drawing.Color;
using Font = Resources.Fonts.Font;
using Resources.Fonts;
using Resources;
using Utility.Input;
using Utility.Graphics;
using OpenTK.Graphics.OpenGL;
using Resources.Sprites;

namespace Cricket.Main.UI {
	[Serializable]
	public class MenuTile : MenuOption {

		/// <summary>
		/// Second line of text, drawn in gold near the bottom edge.
		/// </summary>
		public string footer;
		/// <summary>
		/// When true, the glow is forced to full strength on every draw.
		/// </summary>
		public bool selected = false;
		/// <summary>
		/// A non-null value is one of the conditions that sets the last flag of the background
		/// draw.
		/// </summary>
		public Action render;
		public float Angle;
		/// <summary>
		/// Name of an image drawn inside the tile with an 8 px margin. Inside Draw, a local of the
		/// same name holds the sprite prefix instead.
		/// </summary>
		public string texture;
		public int itemIndex = -1;

		public MenuTile(){}
		public MenuTile(int _x1, int _y1, int _x2, int _y2, string _header, string _footer, int _index, bool _disabled) : base(_x1, _y1, _x2, _y2, _header, _index, _disabled) {
			this.footer = _footer;
		}

		public override void Draw(int index, float ms, bool forceInside = false) {
			OpenGL.SetColour(Color.White);
			if (!Inside) {
				GameState.Skipped++;
				return;
			}
			GameState.Rendered++;
			string texture = "button";
			string noBG = "select";
			// An ms of exactly 1000 also forces full fade before UpdateFade runs for this index.
			if (ms == 1000f || selected)
				Fade = 1f;
			UpdateFade(index);
			if (Disabled) {
				texture = "disabled";
			}
			float topRightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[texture + "_topright"].Frames[0].Width;
			float topLeftWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[texture + "_topleft"].Frames[0].Width;
			// The glow uses the "select" sprite and extends 5 px beyond the tile on every side.
			if (!forceNoHighlight && Fade > 0f) {
				if (square)
					UICore.DrawUIComponentSquare(X1 - 5, Y1 - 5, X2 + 5, Y2 + 5, noBG, Fade, Fade > 0f, true, left, right);
				else
					UICore.DrawUIComponent(X1 - 5, Y1 - 5, X2 + 5, Y2 + 5, noBG, Fade, Fade > 0f, true);
			}
			if (overrideBackground != Color.White) {
				OpenGL.SetColour(overrideBackground);
			}

			
			if (square) {
					UICore.DrawUIComponentSquare(X1, Y1, X2, Y2, texture, true, Disabled || Fade < 0.01f || forceNoHighlight || render != null, left, right);
			} else {
				UICore.DrawUIComponent(X1, Y1, X2, Y2, texture, true, Disabled || Fade < 0.01f || forceNoHighlight || render != null, false);
			}
			OpenGL.SetColour(Color.White);
			if (this.texture != null)
			{
				UICore.RenderTexture(X1 + 8, Y1 + 8, X2 - 8, Y2 - 8, this.texture, false, false, true, true);
			}
			
			Font main = (Y2 - Y1 + 1 >= UICore.BUTTON_HEIGHT && !UICore.IsTabletDevice) ? Theme.DefaultFont : Theme.DefaultFont75;
			if (forceFont != null) main = forceFont;
			string txt = this.Text;

			if (Value != null && Value.Length > 0) {
				txt += ": " + Value;
			}
			if (Editing) {
				txt += "|";
			}
			RenderedText = txt;

			// This is only null when Text is null, Value is empty and the row is not being edited.
			// In that case the footer is not drawn either.
			if (txt == null)
                return;

			bool multi = txt.IndexOf("||") != -1;
			OpenGL.SetColour(Color.White);
			if (!multi) {
				Size medSize = main.Measure(txt);
				main.Render(X1 + 16, Y1 + 6 + medSize.Height, txt, false);
			} else {
				// Empty segments are removed. For "Name||Score||Rank" with widths 40, 30 and 20,
				// the stored widths become 90, 80 and 20. Score is drawn at X1 + 98 and Rank at X2
				// - 38.
				string[] split = txt.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
				int[] w2 = new int[split.Length];
				for (int m = 0; m < split.Length; m++) {
					w2[m] = main.Measure(split[m]).Width + ((m < split.Length - 1) ? 50 : 0);
				}
				int w1 = (X2 - X1 + 1 - 150);
				Size medSize = main.Measure(txt);
				float xStart = X1 + 8;
				for (int m = 0; m < w2.Length; m++) {
					if (m == 0) {
						main.Render(X1 + 16, Y1 + 6 + medSize.Height, split[m], false);
					} else if (m == (w2.Length - 1)) {
						// The last segment's stored width has no 50 px gap added, so the right
						// edge of its text lands 18 px inside X2.
						main.Render(X2 - 18 - w2[m], Y1 + 6 + medSize.Height, split[m], false);
					} else {
						main.Render(xStart, Y1 + 6 + medSize.Height, split[m], false);
					}

					xStart += w2[m];
				}
			}

			txt = footer;

			if (txt == null)
				return;

			multi = txt.IndexOf("||") != -1;
			OpenGL.SetColour(Color.Gold);
			if (!multi) {
				Size medSize = main.Measure(txt);
				// A single-line footer sits at Y2 - 6, while split footers use Y2 - 8.
				main.Render(X1 + 8, Y2 - 6, txt, false);
			} else {
				string[] split = txt.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
				int[] w2 = new int[split.Length];
				for (int m = 0; m < split.Length; m++) {
					w2[m] = main.Measure(split[m]).Width + ((m < split.Length - 1) ? 50 : 0);
				}
				int w1 = (X2 - X1 + 1 - 150);
				Size medSize = main.Measure(txt);
				float xStart = X1 + 8;
				for (int m = 0; m < w2.Length; m++) {
					if (m == 0) {
						main.Render(X1 + 8, Y2 - 8, split[m], false);
					} else if (m == (w2.Length - 1)) {
						main.Render(X2 - 18 - w2[m], Y2 - 8, split[m], false);
					} else {
						main.Render(xStart, Y2 - 8, split[m], false);
					}

					xStart += w2[m];
				}
			}
		}
	}
}
