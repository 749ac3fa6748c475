/*
 * Draws a menu entry whose right-hand icon is picked by Current from an array of animations, with
 * an optional tooltip shown while the mouse is over that icon. Draw skips off-screen entries and
 * draws the background by disabled, hover, selected or plain state, restoring any offsets it
 * applies. It then blits the icon at its native size and prints Text left-aligned. Draw does not
 * read the centring, justification or AltText set by the constructors.
 */
using System;
using System.Drawing;
using Cricket.Main.UI;

namespace Cricket.Main.UI
{
	using Utility = global::Utility;
	using Resources = global::Resources;
	[Serializable]
	public class MenuListImageList : MenuList
	{
		string Spritesheet;
		string Sprite;
		/// <summary>
		/// Animation and Tooltip are parallel arrays indexed by Current, which must be in range for
		/// Animation and, when Tooltip is set, for Tooltip.
		/// </summary>
		string[] Animation;
		int Current;
		string[] Tooltip;

		/// <summary>
		/// Creates a MenuOption that is highlighted when the mouse is over it
		/// when highlight is true than a mouse over will always return true
		/// </summary>
		public MenuListImageList(int _x1, int _y1, int _x2, int _y2, string _text, int _index, string _spritesheet, string _sprite, string[] _animation, int _current, string[] _tooltip)
		{
		    Tooltip = _tooltip;
			Current = _current;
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
		
		/// <summary>
		/// This form leaves Tooltip null, so no tooltip is drawn.
		/// </summary>
		public MenuListImageList(int _x1, int _y1, int _x2, int _y2, string _text, string _text2, int _index, string _spritesheet, string _sprite, string[] _animation, int _current)
		{
			Current = _current;
			Spritesheet = _spritesheet;
			Sprite = _sprite;
			Animation = _animation;
			Selected = false;
			Center = false;
			Justify = true;
			AltText = _text2;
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
			if (Disabled)
			{
				string sprite = "disabled";
				w = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topright"].Frames[0].Width;
				h = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topleft"].Frames[0].Width;
				
				X1 -= 5;
				Y1 += 2;
				Y2 -= 2;
				
				Utility.Graphics.OpenGL.Color3(Theme.Highlight.Red, Theme.Highlight.Green, Theme.Highlight.Blue);
				UI.UICore.DrawUIComponent(X1, Y1, X2, Y2, sprite, true, true, false);
				
				Y1 -= 2;
				Y2 += 2;
				X1 += 5;
			}
			else if (!Selected && MouseOver(Utility.Input.SDL.MouseX, Utility.Input.SDL.MouseY))
			{
				string sprite = "button";
				w = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topright"].Frames[0].Width;
				h = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[sprite + "_topleft"].Frames[0].Width;
				
				Y1 += 2;
				Y2 -= 2;
				
				Utility.Graphics.OpenGL.Color3(Theme.Highlight.Red, Theme.Highlight.Green, Theme.Highlight.Blue);
				UI.UICore.DrawUIComponent(X1, Y1, X2, Y2, sprite, true, true, false);
				
				Y1 -= 2;
				Y2 += 2;
			}
			else if (Selected)
			{
			    UI.UICore.DrawSelectedButton(X1, Y1, X2, Y2);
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
			
			float width = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet(Spritesheet).Sprites[Sprite].Animations[Animation[Current]].Frames[0].Width;
			float height = Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet(Spritesheet).Sprites[Sprite].Animations[Animation[Current]].Frames[0].Height;
			// The icon box takes the frame's width and height.
			float w2 = width;
			float h2 = height;
			
			Resources.Fonts.Font scFont = UI.UICore.IsTabletDevice || Y2 - Y1 + 1 < UI.UICore.BUTTON_HEIGHT ? Theme.DefaultFont75 : Theme.DefaultFont;
			Size m = scFont.Measure(Text);
			
			// The icon's right edge sits 10 px inside X2, and the icon is vertically centred; with
			// X2 400 and a 32 px frame it spans 358 to 390.
			Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet(Spritesheet).BlitSpriteScale2D(Sprite, Animation[Current], 0, X2 - w2 - 10, (Y1 + Y2) / 2 - h2 / 2, w2, h2, true, true);
			int add = (int)(w2 + m.Width + 10);

			Utility.Graphics.OpenGL.SetColour(Color.White);
			// Text is always white and left-aligned 10 px in, whatever Selected or Disabled hold.
			scFont.Render(X1+10, (Y1 + Y2) / 2 + m.Height / 2, Text);
			
			// The hover zone runs across from the icon's left edge to X2, and down strictly
			// between Y1 and Y2.
			if (Tooltip != null && Utility.Input.SDL.MouseX >= X2 - w2 - 10 && Utility.Input.SDL.MouseX < X2 && Utility.Input.SDL.MouseY > Y1 && Utility.Input.SDL.MouseY < Y2)
			{
				m = scFont.Measure(Tooltip[Current]);
				// The box starts 5 px left of the icon (353 in the example above) and sits 5 px
				// below Y2, since tipY1 works out to Y2 + 5. It is 10 px wider and 10 px taller
				// than the text.
				int tipX1 = (int)(X2 - 10 - w2) - 5;
				int tipY1 = Y2 + 5 - 5 + 5;
				int tipX2 = tipX1 + m.Width + 10;
				int tipY2 = Y2 + 5 + m.Height + 5 + 5;
				UI.UICore.DrawWindow(tipX1, tipY1, tipX2, tipY2, Theme.Darkest);
				Utility.Graphics.OpenGL.SetColour(Color.White);
				// The tooltip text is inset 5 px from the box's left edge, with y at Y2 + 10 plus
				// the text height.
				scFont.Render(tipX1 + 5,Y2 + 5 + 5 + m.Height, Tooltip[Current]);
			}
		}
	}
}
