/*
 * Draws a menu row with a label on the left and a set of value columns right-aligned against the
 * row's right edge. Column positions come from ColumnWidths when it is set. Otherwise every column
 * gets one width: the widest column name measured in the default font, plus padding. The label is
 * trimmed to fit in the space left over. Each value is drawn either as centred text or, if it is
 * not a string, as a progress bar. Draw temporarily offsets the shared edge fields and restores
 * them before returning.
 */
using OpenTK.Graphics.OpenGL;
using Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using Utility.Graphics;
using Utility.Input;
using Resources.Fonts;
using Resources;
using Resources.Sprites;
using Font = Resources.Fonts.Font;

namespace Cricket.Main.UI {
	[Serializable]
	public class MenuListValueColumns : MenuList {
		//For each row, shows multiple values on the right side

		public List<string> ColumnNames;
		public List<object> ColumnValues;
		/// <summary>
		/// When true, null entries in ColumnValues are still drawn, as empty text.
		/// </summary>
		public bool Always;
		/// <summary>
		/// Per-column drawing width that replaces the uniform width for text centring and bar
		/// length.
		/// </summary>
		public float[] Widths;

		/// <summary>
		/// Explicit column widths used for positioning. Null means every column uses the measured
		/// uniform width.
		/// </summary>
		public float[] ColumnWidths;

		/// <summary>
		/// When false, a hovered or Highlighted row gets no highlight and is drawn like an idle
		/// row.
		/// </summary>
		public bool Feed = true;

		public Colour TextColour = new Colour(Color.White);
		

		public MenuListValueColumns() { }

		public MenuListValueColumns(int _x1, int _y1, int _x2, int _y2, string _text, int _index, string[] _columnName, object[] _columnValue, float[] _columnWidth = null)
		{
			this.Selected = false;
			this.Center = true;
			this.Justify = false;
			this.AltText = "";
			this.Widths = _columnWidth;
			this.X1 = _x1;
			this.Y1 = _y1;
			this.X2 = _x2;
			this.Y2 = _y2;
			this.Text = _text;
			this.Index = _index;
			this.ColumnNames = new List<string>();
			this.ColumnValues = new List<object>();

			for (int i = 0; i < _columnName.Length; i++) {
				ColumnNames.Add(_columnName[i]);
			}
			for (int i = 0; i < _columnValue.Length; i++) {
				ColumnValues.Add(_columnValue[i]);
			}

			ColumnWidths = _columnWidth;
		}

		/// <summary>
		/// Returns the left x of the first column. With widths {60, 80} and X2 = 500, it starts at
		/// 490, subtracts 80 and a 15 px gap to reach 395, then subtracts 60 to reach 335. Without
		/// widths, 3 names whose widest is 50 px give 2 * 65 + 60 = 190, so the first column starts
		/// at 300.
		/// </summary>
		public int ColumnStart {
			get {
				int xStart = 0;
				if (ColumnWidths != null) {
					xStart = X2 - 10;
					for (int i = ColumnWidths.Length - 1; i >= 0; i--) {
						xStart = (int)(xStart - ColumnWidths[i]);
						if (i > 0) {
							xStart -= 15;
						}
					}
				} else {
					int MaxWidth = 0;
					Font test = Theme.DefaultFont;
					for (int j = 0; j < ColumnNames.Count; j++) {
						Size measured = test.Measure(ColumnNames[j]);
						if (measured.Width > MaxWidth) {
							MaxWidth = measured.Width;
						}
					}
					int totalWidth = (ColumnNames.Count - 1) * (MaxWidth + 15) + MaxWidth + 10;
					int w1 = MaxWidth + 15;
					int w2 = MaxWidth + 10;
					xStart = X2 - 10 - totalWidth;
				}

				return xStart;
			}
		}

		/// <summary>
		/// Indexes ColumnWidths, so it needs explicit widths whenever Index is above zero. With the
		/// example above, column 1 starts at 335 + 60 + 15 = 410.
		/// </summary>
		public int GetColumnStart(int Index) {
			int xStart = ColumnStart;
			for (int i = 0; i < Index; i++) {
				xStart = (int)(xStart + ColumnWidths[i] + 15f);
			}
			return xStart;
		}

		/// <summary>
		/// Returns the widest column name, measured in DefaultFont rather than the row's chosen
		/// font, plus 10 px.
		/// </summary>
		public int ColumnWidth {
			get {
				int MaxWidth = 0;
				Font test = Theme.DefaultFont;
				for (int j = 0; j < ColumnNames.Count; j++) {
					Size measured = test.Measure(ColumnNames[j]);
					if (measured.Width > MaxWidth) {
						MaxWidth = measured.Width;
					}
				}
				int totalWidth = (ColumnNames.Count - 1) * (MaxWidth + 15) + MaxWidth + 10;
				int w1 = MaxWidth + 15;
				int w2 = MaxWidth + 10;
				int xStart = X2 - 10 - totalWidth + w2 / 2;
				return w2;
			}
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
				X1 -= 5; Y1 += 2; Y2 -= 2;
				OpenGL.Color3(Theme.Highlight.Red, Theme.Highlight.Green, Theme.Highlight.Blue);
				UICore.DrawUIComponent(X1, Y1, X2, Y2, button, true, true, false);
				Y1 -= 2; Y2 += 2;
				X1 += 5;
			} else {
				// Hovering or Highlighted only highlights when the row is not selected and Feed is
				// on. An unselected idle row falls through to the plain white button.
				if (!this.Selected && (this.MouseOver(SDL.MouseX, SDL.MouseY) || Highlighted) && Feed) {
				string button = "button";
				float topRightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[button + "_topright"].Frames[0].Width;
				float topLeftWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[button + "_topleft"].Frames[0].Width;
				X1 -= 5;
				Y1 += 2; Y2 -= 2;
				OpenGL.Color3(Theme.Highlight.Red, Theme.Highlight.Green, Theme.Highlight.Blue);
				UICore.DrawUIComponent(X1, Y1, X2, Y2, button, true, true, false);
					Y1 -= 2; Y2 += 2;
					X1 += 5;
				
			} else if (this.Selected) {
				UICore.DrawSelectedButton(X1, Y1, X2, Y2);
				
			} else {
					string button = "button";
					float topRightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[button + "_topright"].Frames[0].Width;
					float topLeftWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[button + "_topleft"].Frames[0].Width;
					Y1 += 2; Y2 -= 2;
					X1 -= 5;
					OpenGL.SetColour(Color.White);
					UICore.DrawUIComponent(X1, Y1, X2, Y2, button, true, true, false);
					Y1 -= 2; Y2 += 2;
					X1 += 5;
				}
			}

			Font main = (Y2 - Y1 + 1 >= UICore.BUTTON_HEIGHT && !UICore.IsTabletDevice) ? Theme.DefaultFont : Theme.DefaultFont75;
			Size sizeText = main.Measure(Text);
			if (this.Selected) {
				OpenGL.SetColour(Color.DarkSlateGray);
			} else {
				OpenGL.SetColour(TextColour);
			}
			// The label gets the row width minus every column width and its 15 px gap; this loop
			// reads ColumnWidths[i] for each name when ColumnWidths is set, otherwise the measured
			// ColumnWidth.
			int textWidth = X2 - X1 + 1;
			int maxWidth = 0;
			for (int i = 0; i < ColumnNames.Count; i++) {
				Size measured = main.Measure(ColumnNames[i]);
				if (measured.Width > maxWidth) {
					maxWidth = measured.Width;
				}
				textWidth -= (int)((ColumnWidths != null ? ColumnWidths[i] : ColumnWidth) + 15);
			}
			string text = Text;
			bool dot = false;
			// Drops one character from the end per pass until the label fits the width left by the
			// columns.
			while (main.Measure(text ?? "").Width > textWidth) {
				text = text.Substring(0, text.Length - 1);
				dot = true;
			}
			main.Render(X1 + 3, (Y1 + Y2) / 2 + sizeText.Height / 2, text + (dot ? "" : ""), false);
			int totalWidth = (ColumnNames.Count - 1) * (maxWidth + 15) + maxWidth + 10;
			int w1 = maxWidth + 15;
			int w2 = maxWidth + 10;
			int xStart = ColumnStart;
			Y1 += 2; Y2 -= 2;
			// Columns are inset 2 px top and bottom. The inset is undone after the loop.
			for (int j = 0; j < ColumnValues.Count; j++) {
				// A null value is skipped unless Always is set; with Always, a null value is drawn
				// as empty text.
				if ((ColumnValues[j] != null || Always)) {
					if (Widths != null) {
						w2 = (int)Widths[j];
						w1 = (int)Widths[j] + 15;
					}
					if (ColumnValues[j] == null || ColumnValues[j].GetType() == typeof(string)) {
						Size measured = main.Measure(Convert.ToString(ColumnValues[j]));
						main.Render(xStart + w2 / 2 - measured.Width / 2, (Y1 + Y2) / 2 + measured.Height / 2, Convert.ToString(ColumnValues[j]), false);
					} else {
						// Non-string values are parsed as floats and drawn as a bar on a 0 to 1
						// scale, so 0.75 fills three quarters.
						UICore.DrawProgressBar(xStart, Y1 + 4, xStart + w2, Y2 - 4, 0f, 1f, float.Parse(ColumnValues[j].ToString()));
					}
				}
				// The advance happens for skipped null values too, so later columns keep their
				// positions.
				if (ColumnWidths == null) {
					xStart += w1;
				} else {
					xStart = (int)(xStart + ColumnWidths[j] + 15f);
				}
			}
			Y1 -= 2; Y2 += 2;
		}
	}

}
