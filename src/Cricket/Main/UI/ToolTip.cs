using System;
	using System.Collections.Generic;
	using System.Drawing;
	using Resources;
	using Utility.Graphics;
	using Utility;
	using Utility.Input;
	using Resources.Fonts;
	using Cricket.Main;

namespace Cricket.Main.UI {
	[Serializable]
	public class ToolTip : MenuOption {
		public bool Over = false;

		public ToolTip() {

		}

		/// <summary>
		/// Centred tooltip; it sets the fields directly and does not call a MenuOption constructor
		/// with arguments.
		/// </summary>
		public ToolTip(int _x1, int _y1, int _x2, int _y2, string _text, int _index, bool _disabled) {
			Disabled = _disabled;
			Editing = false;
			Center = true;
			this.X1 = _x1;//coordinate of the square top left corner
			this.Y1 = _y1;
			this.X2 = _x2;//coordinate of the square bottom right corner
			this.Y2 = _y2;
			this.Text = _text;
			this.Index = _index;
		}

		public ToolTip(int _x1, int _y1, int _x2, int _y2, string _text, string _value, int _index) {
			Disabled = false;
			Editing = false;
			// This overload also takes a Value and is the only one that sets it.
			Center = false; //makes the text left aligned
			this.X1 = _x1;
			this.Y1 = _y1;
			this.X2 = _x2;
			this.Y2 = _y2;
			this.Text = _text;
			this.Index = _index;
			this.Value = _value;
		}

		/// <summary>
		/// Sets Over to record whether the pointer is over the option, and Draw reads Over
		/// afterwards, so MouseOver must run before Draw in each frame.
		/// </summary>
		public override bool MouseOver(int mx, int my) { // mouse over also needs to provide the tooltip behaviour when hovered over
			// Returns early, so with hover disabled Over keeps its last value.
			if (this.DisableHover == true){
				return false;
			}
			this.Over = false;
			if ((!this.Disabled
				  && (mx >= this.X1)
				  && (my >= this.Y1)
				  && (mx < this.X2)
				  && (my < this.Y2)
				 )) {
				this.Over = true;
			}

			bool mouseOver = !this.Disabled
				  && (mx >= this.X1)
				  && (my >= this.Y1)
				  && (mx < this.X2)
				  && (my < this.Y2);

			if (mouseOver) {
				SDL.cursor = "action";
			}
			return mouseOver;
		}

		public override void Draw(int index, float ms, bool forceInside = false) {
			if (this.Over) {
				Font f = Theme.DefaultFont;

				// Fixed 200 pixel width, moved left so it ends 20 pixels before X2.
				int w = 200;
				int x = (this.X1 + this.X2) / 2;
				if (x + w > this.X2 - 20) {
					x = this.X2 - 20 - w;
				}
				int y = SDL.MouseY + 5;
				List<String> lines = new List<String>();
				String[] words = this.Text.Split(' ');
				String line = "";
				for (int i = 0; i < words.Length; i++) {
					// Adds words to a line while it stays under the width with a 10 pixel margin;
					// a single word wider than that still gets a line of its own.
					if (f.Measure(line + ((line.Length > 0) ? " " : "") + words[i]).Width + 10 < w) {
						line = line + ((line.Length > 0) ? " " : "") + words[i];
					}else {
						// If the first word is already too wide, this adds an empty first line.
						lines.Add(line);
						line = words[i];
					}
				}
				// An empty text still gets its one (empty) line, as the box below reads the first.
				if (line.Length > 0 || lines.Count == 0) {
					lines.Add(line);
				}

				// Every line is assumed to have the height of the first, each one 5 pixels apart,
				// plus 10 pixels of padding.
				Size s = f.Measure(lines[0]);
				int boxBottom = y + 10 + ((s.Height + 5) * (lines.Count - 1)) + s.Height;
				int boxRight = x + w + 10;

				// Moves the whole box up until its bottom is on screen, keeping its height.
				while (boxBottom >  OpenGL.INNER_HEIGHT-1){
					y--; //hacky code to force it onto the screen
					boxBottom--;
				}

				UICore.DrawWindow(x, y, boxRight, boxBottom, null);

				y = y + s.Height;

				for (int i = 0; i < lines.Count; i++) {
					OpenGL.SetColour(Color.White);
					f.Render(x + 5, y + 5, lines[i]);
					y = y + s.Height + 5;
				}
			}
		}
	}
}
