/*
 * Draws a rectangular menu entry as a sprite-framed button with a label, choosing its background
 * each frame from the disabled, hover or highlighted, selected or plain look. The constructors set
 * either centred text or a justified form that puts AltText before the label. Draw first skips
 * entries wholly outside the inner screen and counts them in GameState.Skipped or Rendered. Each
 * background branch shifts the bounds only for the sprite call and restores them afterwards, so
 * the stored bounds are unchanged when Draw returns.
 */
using System;
using System.Drawing;
using Cricket.Main.UI;
using Resources.Sprites;

namespace Cricket.Main.UI
{
	using Utility = global::Utility;
	using Resources = global::Resources;
	[Serializable]
	public class MenuList : MenuOption
	{
		/// <summary>
		/// Selected outranks hover and Highlighted for the background and turns the label dark
		/// slate grey.
		/// </summary>
		public bool Selected;
		/// <summary>
		/// Gives the hover look without the mouse, but only while the entry is not Selected.
		/// </summary>
		public bool Highlighted;
		public string AltText;
		/// <summary>
		/// When true, the label is drawn left-aligned as AltText, a space, then Text, and Center is
		/// ignored.
		/// </summary>
		public bool Justify;

		public int FinalX1;
		public int FinalX2;
		
		public MenuList()
		{

		}
		
		/// <summary>
		/// Creates a MenuOption that is highlighted when the mouse is over it
		/// when highlight is true than a mouse over will always return true
		/// </summary>
		public MenuList(int _x1, int _y1, int _x2, int _y2, string _text, int _index)
		{
			// Centred layout with no AltText; the next constructor differs only in setting
			// Disabled.
			Selected = false;
			Center = true;
			Justify = false;
			AltText = "";
			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
			Text = _text;
			Index = _index;
		}
			
		public MenuList(int _x1, int _y1, int _x2, int _y2, string _text, int _index, bool _disabled)
		{
			Disabled = _disabled;
			Selected = false;
			Center = true;
			Justify = false;
			AltText = "";
			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
			Text = _text;
			Index = _index;
		}
		
		public MenuList(int _x1, int _y1, int _x2, int _y2, string _text, string _altText, int _index)
		{
			Selected = false;
			Center = false;
			Justify = true;
			AltText = _altText;
			
			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
			Text = _text;
			Index = _index;
		}
		
		public MenuList(int _x1, int _y1, int _x2, int _y2, string _text, string _altText, int _index, bool _disabled)
		{
			Selected = false;
			Center = false;
			Justify = true;
			AltText = _altText;
			Disabled = _disabled;
			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
			Text = _text;
			Index = _index;
		}

		public bool Inside
		{
			get
			{
				// True when the entry overlaps the inner screen at all, so a partly visible entry
				// is still drawn; for example X1 -30 with X2 10 passes.
				return X1 < Utility.Graphics.OpenGL.INNER_WIDTH && X2 >= 0 && Y1 < Utility.Graphics.OpenGL.INNER_HEIGHT && Y2 >= 0;
			}
		}
		/// <summary>
		/// Draws the button, and updates highlight if mouse is over it.
		/// <param name="index">Index.</param>
		/// </summary>
		public override void Draw(int index = -1, float ms = -1, bool forceInside = false)
		{
			if (!Inside)
			{
				GameState.Skipped++;
				return;
			}
			GameState.Rendered++;
			Utility.Graphics.OpenGL.SetColour(Color.White);
			
			float w, h;
			// Background precedence is Disabled, then hover or Highlighted while unselected, then
			// Selected, then plain.
			if (Disabled)
			{
				string sprite = "disabled";
				w = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topright"].Frames[0].Width;
				h = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topleft"].Frames[0].Width;
				
				// Each offset here is undone right after drawing; an unbalanced change would move
				// the entry a little every frame. Here the sprite is 4 px shorter and starts 5 px
				// further left.
				X1 -= 5;
				Y1 += 2;
				Y2 -= 2;
				
				Utility.Graphics.OpenGL.Color3(Theme.Highlight.Red, Theme.Highlight.Green, Theme.Highlight.Blue);
				UI.UICore.DrawUIComponent(X1, Y1, X2, Y2, sprite, true, true, false);
				
				Y1 -= 2;
				Y2 += 2;
				X1 += 5;
			}
			else if ((!Selected && MouseOver(Utility.Input.SDL.MouseX, Utility.Input.SDL.MouseY)) || (!Selected && Highlighted))
			{
				string sprite = "button";
				w = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topright"].Frames[0].Width;
				h = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topleft"].Frames[0].Width;
				
				Y1 += 2;
				Y2 -= 2;
				X1 -= 5;
				
				Utility.Graphics.OpenGL.Color3(Theme.Highlight.Red, Theme.Highlight.Green, Theme.Highlight.Blue);
				UI.UICore.DrawUIComponent(X1, Y1, X2, Y2, sprite, true, true, false);
				
				Y1 -= 2;
				Y2 += 2;
				X1 += 5;
			}
			else if (Selected)
			{
				//   highlight the area
				string sprite = "select";
				w = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topright"].Frames[0].Width;
				h = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topleft"].Frames[0].Width;
				
				// Selected raises the top by 1 px and widens 5 px to the left instead of shrinking
				// vertically.
				Y1 -= 1;
				X1 -= 5;
				
				Utility.Graphics.OpenGL.Color3(Theme.Highlight.Red, Theme.Highlight.Green, Theme.Highlight.Blue);
				UI.UICore.DrawUIComponent(X1, Y1, X2, Y2, sprite, true, true, false);
				
				Y1 += 1;
				X1 += 5;
			}
			else
			{
				string sprite = "button";
				w = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topright"].Frames[0].Width;
				h = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topleft"].Frames[0].Width;
				
				Y1 += 2;
				Y2 -= 2;
				X1 -= 5;
				
				Utility.Graphics.OpenGL.SetColour(Color.White);
				UI.UICore.DrawUIComponent(X1, Y1, X2, Y2, sprite, true, true, false);
				
				Y1 -= 2;
				Y2 += 2;
				X1 += 5;
			}
			
			// Tablets and entries shorter than BUTTON_HEIGHT (counting both edge rows, hence Y2 -
			// Y1 + 1) use the smaller font.
			Resources.Fonts.Font scFont = UI.UICore.IsTabletDevice || Y2 - Y1 + 1 < UI.UICore.BUTTON_HEIGHT ? Theme.DefaultFont75 : Theme.DefaultFont;
			string text = Text;
			if (!Justify)
			{
				if (!Center)//Position text to the left
				{
					Size m = scFont.Measure(text);
					if (Selected)
					{
						Utility.Graphics.OpenGL.SetColour(Color.DarkSlateGray);
					}
					else
					{
						Utility.Graphics.OpenGL.SetColour(Color.White);
					}
					if (Disabled)
					{
						// Disabled is set after the selected or plain colour, so it overrides
						// both.
						Utility.Graphics.OpenGL.SetColour(Theme.Disabled);
					}
					
					scFont.Render(X1 + 3, (Y1 + Y2) / 2 + m.Height / 2, text);
				}
				else//Position text in middle
				{
					Size m = scFont.Measure(text);
					if (Selected)
					{
						Utility.Graphics.OpenGL.SetColour(Color.DarkSlateGray);
					}
					else
					{
						Utility.Graphics.OpenGL.SetColour(Color.White);
					}
					if (Disabled)
					{
						Utility.Graphics.OpenGL.SetColour(Theme.Disabled);
					}
					// Centres horizontally: X1 100, X2 300 and an 80 px label give x = 160. The y
					// is the vertical midpoint plus half the measured height.
					scFont.Render((X2 + X1) / 2 - m.Width / 2, (Y1 + Y2) / 2 + m.Height / 2, text);
				}
			}
			else
			{
				Size m = scFont.Measure(AltText + " " + text);
				
				if (Selected)
				{
					Utility.Graphics.OpenGL.SetColour(Color.DarkSlateGray);
				}
				else
				{
					Utility.Graphics.OpenGL.SetColour(Color.White);
				}
				if (Disabled)
				{
					Utility.Graphics.OpenGL.SetColour(Theme.Disabled);
				}
				
				// For example, AltText "1." and Text "Smith" render as "1. Smith", 3 px in from
				// the left edge.
				scFont.Render(X1+3, (Y1 + Y2) / 2 + m.Height / 2, AltText + " " + text);
			}
		}

	}
}
