/*
 * Draws a menu entry like MenuList but with a small icon from a named sprite animation beside the
 * label. Draw skips off-screen entries and picks a background by disabled, selected, hover or
 * plain state without moving the stored bounds. It then blits the icon scaled to 24 px high when
 * the animation exists and moves the label past it. Highlighted has no effect in this Draw, and
 * the label colour depends only on Selected.
 */
using System;
using System.Drawing;
using Cricket.Main.UI;

namespace Cricket.Main.UI
{
	using Utility = global::Utility;
	using Resources = global::Resources;
	[Serializable]
	public class MenuListImage : MenuList
	{
		/// <summary>
		/// These three fields name the icon. The named Sprite must exist in the sheet, while a
		/// missing Animation only leaves the icon out.
		/// </summary>
		string Spritesheet;
		string Sprite;
		string Animation;
		/// <summary>
		/// Creates a MenuOption that is highlighted when the mouse is over it
		/// when highlight is true than a mouse over will always return true
		/// </summary>
		public MenuListImage(int _x1, int _y1, int _x2, int _y2, string _text, int _index, string _spritesheet, string _sprite, string _animation)
		{
			Spritesheet = _spritesheet;
			Sprite = _sprite;
			Animation = _animation;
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
		
		public MenuListImage(int _x1, int _y1, int _x2, int _y2, string _text, string _altText, int _index, string _spritesheet, string _sprite, string _animation)
		{
			Spritesheet = _spritesheet;
			Sprite = _sprite;
			Animation = _animation;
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
			// Precedence differs from MenuList: Selected is checked before hover and is drawn by
			// DrawSelectedButton, and no branch offsets the bounds.
			if (Disabled)
			{
				string sprite = "disabled";
				w = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topright"].Frames[0].Width;
				h = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topleft"].Frames[0].Width;
				Utility.Graphics.OpenGL.Color3(Theme.Highlight.Red, Theme.Highlight.Green, Theme.Highlight.Blue);
				UI.UICore.DrawUIComponent(X1, Y1, X2, Y2, sprite, true, true, false);
			}
			else if (Selected)
			{
                UI.UICore.DrawSelectedButton(X1, Y1, X2, Y2);
			}
			else if (!Selected && MouseOver(Utility.Input.SDL.MouseX, Utility.Input.SDL.MouseY))
			{
				string sprite = "button";
				w = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topright"].Frames[0].Width;
				h = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topleft"].Frames[0].Width;
				Utility.Graphics.OpenGL.Color3(Theme.Highlight.Red, Theme.Highlight.Green, Theme.Highlight.Blue);
				UI.UICore.DrawUIComponent(X1, Y1, X2, Y2, sprite, true, true, false);
			}
			else
			{
				string sprite = "button";
				w = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topright"].Frames[0].Width;
				h = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topleft"].Frames[0].Width;
				Utility.Graphics.OpenGL.SetColour(Color.White);
				UI.UICore.DrawUIComponent(X1, Y1, X2, Y2, sprite, true, true, false);
			}

			// These lookups index Animation only after the ContainsKey test below.
			float width = 0f;
			float height = 0f;

			if (Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet(Spritesheet).Sprites[Sprite].Animations.ContainsKey(Animation))
			{
				width = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet(Spritesheet).Sprites[Sprite].Animations[Animation].Frames[0].Width;
				height = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet(Spritesheet).Sprites[Sprite].Animations[Animation].Frames[0].Height;
				// Draws the icon 24 px high with its aspect ratio kept, its left edge at X1 + 14
				// and centred on the midpoint; a 48 x 32 frame becomes 36 x 24.
				Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet(Spritesheet).BlitSprite2DAlpha4(Sprite, Animation, 0, X1 + 14, (Y1 + Y2) / 2 - 12, width / (height / 24f), 24f);
			}
			
			Resources.Fonts.Font scFont = UI.UICore.IsTabletDevice || Y2 - Y1 + 1 < UI.UICore.BUTTON_HEIGHT ? Theme.DefaultFont75 : Theme.DefaultFont;
			if (!Justify)
			{
				if (!Center)//Position text to the left
				{
					Size m = scFont.Measure(Text);
					if (Selected)
					{
						Utility.Graphics.OpenGL.SetColour(Color.DarkSlateGray);
					}
					else
					{
						Utility.Graphics.OpenGL.SetColour(Color.White);
					}
					// The text offset uses the unscaled frame width plus 8, so a 48 px frame puts
					// the label at X1 + 56. With no icon, width stays 0 and the offset is 8.
					scFont.Render(X1 + (int)width + 8, (Y1 + Y2) / 2 + m.Height / 2, Text);
				}
				else//Position text in middle
				{
					Size m = scFont.Measure(Text);
					if (Selected)
					{
						Utility.Graphics.OpenGL.SetColour(Color.DarkSlateGray);
					}
					else
					{
						Utility.Graphics.OpenGL.SetColour(Color.White);
					}
					// Centred text is moved right from the true centre by the same frame width
					// plus 8.
					scFont.Render(((int)width + 8) + ((X2 + X1) / 2 - m.Width / 2), (Y1 + Y2) / 2 + m.Height / 2, Text);
				}
			}
			else
			{
				Size m = scFont.Measure(AltText + " " + Text);
				if (Selected)
				{
					Utility.Graphics.OpenGL.SetColour(Color.DarkSlateGray);
				}
				else
				{
					Utility.Graphics.OpenGL.SetColour(Color.White);
				}
				// The justified form prints AltText, a space, then Text, after the same icon
				// offset.
				scFont.Render(X1 + (int)width + 8, (Y1 + Y2) / 2 + m.Height / 2, AltText + " " + Text);
			}
		}
	}
}
