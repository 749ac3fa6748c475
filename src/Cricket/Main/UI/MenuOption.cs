/*
 * Menu widgets: a base option that draws a framed button with a shadow, a fading highlight and
 * text, plus subclasses for image buttons, image pickers, a borderless-shadow image button and
 * value sliders. Each frame the caller passes the selected index to Draw, and an option whose
 * Index matches ramps its Fade toward 1 while the others ramp toward 0. That Fade drives the
 * highlight overlay and the text colour. MouseOver hit-tests with a BUFFER-pixel margin and plays
 * the sound that GetSound picks. Every Draw bumps either GameState.Rendered or GameState.Skipped,
 * depending on whether the bounds overlap the inner screen.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using Utility.Input;
using Utility.Graphics;

using Resources.Fonts;
using Resources.Sprites;

using Font = Resources.Fonts.Font;

namespace Cricket.Main.UI
{
	[Serializable]
	public class MenuOption
	{
		/// <summary>
		/// Integer midpoint of the horizontal bounds, truncated; for example X1 10 and X2 15 give
		/// 12.
		/// </summary>
		public int CenterX
		{
			get { return (X1 + X2) / 2; }
		}

		public int CenterY
		{
			get { return (Y1 + Y2) / 2; }
		}

		public string Sheet;
		public string Sprite;
		public string Animation;
		public float Fade;
		public bool Disabled;
		public bool Editing;
		public bool Center;
		public string Text;
		public string RenderedText;
		public string Value;
		public int Index;
		public bool Light;
		public bool DisableHover;
		/// <summary>
		/// Bounds in screen pixels, with X1,Y1 the top-left corner and X2,Y2 the bottom-right
		/// corner; height is taken as Y2 - Y1 throughout.
		/// </summary>
		public int X1, Y1, X2, Y2;

		public int FinalX1 = int.MinValue, FinalX2 = int.MinValue;

		public Font forceFont = null;
		public bool forceNoHighlight = false;
		/// <summary>
		/// Black acts as "no override", so an override of exactly Black is ignored by Draw.
		/// </summary>
		public Color overrideColor = Color.Black;
		/// <summary>
		/// White acts as "no override" for the button body tint.
		/// </summary>
		public Color overrideBackground = Color.White;

		/// <summary>
		/// Optional leading icon; Draw only uses it when iconSheet is non-null, and it then reads
		/// iconSprite and iconAnimation as well.
		/// </summary>
		public string iconSheet = null, iconSprite = null, iconAnimation = null;
		public bool square = false;
		public bool left;
		public bool right;

		public bool IsOK = false;
		public bool IsBack = false;

		public bool ignoreLeftButton = false;

		public bool rendered = false;

		public MenuOption()
		{
		}

		/// <summary>
		/// Centred-text button. An index of -1 marks an option that never takes part in selection:
		/// PlaySound stays silent and UpdateFade leaves Fade alone.
		/// </summary>
		public MenuOption(int _x1, int _y1, int _x2, int _y2, string _text, int _index = -1, bool _disabled = false)
		{
			Disabled = _disabled;
			Editing = false;
			Center = true;

			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
			Text = _text;
			Index = _index;
		}

		/// <summary>
		/// Left-aligned "Text: Value" row; Center is false, so Draw uses the left-aligned branch.
		/// </summary>
		public MenuOption(int _x1, int _y1, int _x2, int _y2, string _text, string _Value, int _index)
		{
			Disabled = false;
			Editing = false;
			Center = false;

			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
			Text = _text;
			Index = _index;
			Value = _Value;
		}

		public void SetBounds(int _x1, int _y1, int _x2, int _y2)
		{
			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
		}

		/// <summary>
		/// Text is compared case-insensitively, with null treated as empty. Back and cancel win
		/// over ok, and an IsOK flag also yields "ok". Any other option wider than half the inner
		/// screen is treated as a list row.
		/// </summary>
		public virtual string GetSound()
		{
			string t = (Text ?? "").ToLower();

			if (t == "back" || t == "cancel")
				return "back";
			else if (t == "ok" || t == "next" || IsOK)
				return "ok";
			else if (X2 - X1 > OpenGL.INNER_WIDTH / 2)
				return "list";
			else
				return "button";
		}

		public virtual void PlaySound()
		{
			// Disabled options, options with highlight suppressed and options with index -1 make
			// no sound.
			if (forceNoHighlight || Disabled || Index == -1)
				return;

			SDL.PlaySound(GetSound(), 1, 0, -1, 1);
		}

		public virtual bool MouseOver(int mx, int my)
		{
			// No hit unless the left button is held, or ignoreLeftButton is set. Hover is also off
			// when DisableHover is set or when the bounds lie fully off screen.
			if (DisableHover || (!ignoreLeftButton && !SDL.LeftButton) || !Inside)
				return false;

			// Vertical slack above Y1. It drops to 0 when Y1 sits just below the header, so the
			// hit area cannot reach into the header; with BUFFER 5 that means HEADER_HEIGHT < Y1 <
			// HEADER_HEIGHT + 10.
			int ty = BUFFER;
			if (Y1 > UIHeader.HEADER_HEIGHT && Y1 - BUFFER < UIHeader.HEADER_HEIGHT + 5)
				ty = 0;

			if (!Disabled)
			{
                // The action cursor uses a rectangle with no left margin, while the hit test below
                // extends BUFFER pixels to the left of X1 as well.
                bool up = (mx >= X1 && my >= Y1 - ty && mx < X2 + BUFFER && my < Y2 + BUFFER);

                if (up)
                {
					SDL.cursor = "action";
				}
			}

			// Options whose top edge is above the screen (Y1 <= -1) never report a hit.
			bool over = (!Disabled && mx >= X1 - BUFFER && my >= Y1 - ty && mx < X2 + BUFFER && my < Y2 + BUFFER && (Y1 > -1));

			if (over)
			{
				// The sound is played on every call that returns true, not only on the first
				// entry.
				PlaySound();
			}

			return over;
		}

		/// <summary>
		/// Called once per Draw, so the highlight takes ten frames to go from 0 to 1 in steps of
		/// 0.1, clamped at both ends.
		/// </summary>
		protected void UpdateFade(int index)
		{
			if (Disabled)
			{
				// A disabled option is snapped rather than faded: fully lit if it is unselectable
				// (index -1), otherwise dark.
				Fade = (Index == -1 ? 1 : 0);
				return;
			}

			if (Index != -1)
			{
				if (Index == index)
				{
					Fade += 0.1f;
					if (Fade > 1)
						Fade = 1;
				}
				else
				{
					Fade -= 0.1f;
					if (Fade < 0)
						Fade = 0;
				}
			}
		}

		/// <summary>
		/// Static and shared by every option: it sets the hover margin for all menus at once.
		/// </summary>
		public static int BUFFER = 5;

		public bool Inside
		{
			// True when the rectangle overlaps the inner screen even by one pixel; Draw and
			// MouseOver both rely on it.
			get { return X1 < OpenGL.INNER_WIDTH && X2 >= 0 && Y1 < OpenGL.INNER_HEIGHT && Y2 >= 0; }
		}

		/// <summary>
		/// index is the caller's selected option. ms of exactly 1000 forces Fade to 1 first, so
		/// UpdateFade then leaves it at 1 if this option is selected, or at 0.9 if not.
		/// </summary>
		public virtual void Draw( int index, float ms, bool forceInside  = false)
		{
			// forceInside draws an off-screen option anyway; rendered records whether this frame
			// drew it.
			if (!Inside && !forceInside)
			{
				rendered = false;
				GameState.Skipped++;
				return;
			}

			rendered = true;
			GameState.Rendered++;

			string over = "button";
			string img = "select";

			if (ms == 1000.0f)
			{
				Fade = 1.0f;
			}
			// With forceInside, the option's own Index is passed, so it always ramps toward full
			// highlight.
			UpdateFade(forceInside ? Index : index);

			if (Disabled)
			{
				over = "disabled";
			}
			float topRightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[ over + "_topright"].Frames[0].Width;
			float bottomleft = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[over + "_topleft"].Frames[0].Width;

			// The shadow is the same frame offset 3 pixels right and down, drawn before the body
			// so the body covers it.
			OpenGL.SetColour(Theme.Shadow);
			if (square)
				UICore.DrawUIComponentSquare((float)X1 + 3, (float)Y1 + 3, (float)X2 + 3, (float)Y2 + 3, over, true, Disabled || Fade < 0.01f || forceNoHighlight, left, right);
			else
				UICore.DrawUIComponent((float)X1 + 3, (float)Y1 + 3, (float)X2 + 3, (float)Y2 + 3, over, true, Disabled || Fade < 0.01f || forceNoHighlight, false);

			if (overrideBackground != Color.White)
				OpenGL.SetColour(overrideBackground);
			else
				OpenGL.SetColour(Color.White);
			if (square)
				UICore.DrawUIComponentSquare(X1, Y1, X2, Y2, over, true, Disabled || Fade < 0.01f || forceNoHighlight, left, right);
			else
				UICore.DrawUIComponent(X1, Y1, X2, Y2, over, true, Disabled || Fade < 0.01f || forceNoHighlight, false);

			bool fading = false;

			// The highlight overlay is drawn with Fade as its alpha; fading then switches the text
			// to dark so it stays readable on the highlight.
			if (!forceNoHighlight)
			{
				if (Fade > 0)
				{
					fading = true;
					if (square)
						UICore.DrawUIComponentSquare(X1, Y1, X2, Y2, img, Fade, Fade > 0, true, left, right);
					else
						UICore.DrawUIComponent(X1, Y1, X2, Y2, img, Fade, Fade > 0, true);
				}
			}

			if (fading)
				OpenGL.SetColour(Color.DarkSlateGray);
			else
				OpenGL.SetColour(Color.White);

			// Full-size font only when the box is at least one button tall and not on a tablet;
			// forceFont overrides either choice.
			Font f = ((((Y2 - Y1) + 1) >= UICore.BUTTON_HEIGHT) && !UICore.IsTabletDevice) ? Theme.DefaultFont : Theme.DefaultFont75;
			if (forceFont != null)
				f = forceFont;

			// The composed string gets ": Value" when Value is non-empty and a trailing "|" as a
			// caret while editing. It is kept in RenderedText for outside use.
			string s = Text;

			if (Value != null && Value.Length > 0)
				s = s + ": " + Value;
			if (Editing)
				s += "|";
			RenderedText = s;

			if (s != null)
			{
				// "||" splits the text into columns; an "RGB(" anywhere takes priority over both
				// columns and plain text.
				bool multi = s.IndexOf("||") != -1;
				bool col = s.IndexOf("RGB(") != -1;

				if (col)
				{
					// The text after "RGB(", with every ')' removed, is handed to Colour. A colour
					// cell draws a filled swatch instead of text.
					Colour c = new Colour(s.Substring(s.IndexOf("RGB(") + 4).Replace(")", ""));
					OpenGL.SetColour(c);
					OpenGL.DrawBox(X1, Y1, X2 + 4, Y2 - 4);
				}
				else if (multi)
				{
					// The leading icon is scaled to 24 pixels high, keeping its aspect ratio. X1
					// is then shifted right by the unscaled width plus 5 so the columns start
					// after it, and it is shifted back at the end of this branch.
					if (iconSheet != null)
					{
						float width = SpritesheetManager.Instance.GetSpriteSheet(iconSheet).Sprites[iconSprite].Animations[iconAnimation].Frames[0].Width;
						float height = SpritesheetManager.Instance.GetSpriteSheet(iconSheet).Sprites[iconSprite].Animations[iconAnimation].Frames[0].Height;

						SpritesheetManager.Instance.GetSpriteSheet(iconSheet).BlitSprite2DAlpha4(iconSprite, iconAnimation, 0, X1 + 14, (Y1 + Y2) / 2 - 12, width / (height / 24.0f), 24);

						X1 += (int)(width + 5);
					}

					if (overrideColor != Color.Black)
						OpenGL.SetColour(overrideColor);
					else
						OpenGL.SetColour(Color.White);

					// Each column is measured plus a 50-pixel gap, except the last. For example,
					// widths 40, 30 and 50 become 90, 80 and 50: the first column starts at X1+8,
					// the middle one at X1+98, and the last is right-aligned to X2-13.
					string[] S = s.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
					int[] Widths = new int[S.Length];
					for (int i = 0; i < S.Length; i++)
						Widths[i] = f.Measure(S[i]).Width + (i < S.Length - 1 ? 50 : 0);

					// The vertical position of every column comes from measuring the whole string,
					// "||" included.
					Size m = f.Measure(s);

					float x = X1 + 8;
					for (int i = 0; i < Widths.Length; i++)
					{
						if (i == 0)
						{
							// An "icon:sheet/sprite/animation" column draws that sprite at native
							// size instead of text; a first-column icon is centred on X1+8.
							if (S[i].StartsWith("icon:"))
							{
								string[] icondata = S[i].Substring(5).Split('/');

								float width = SpritesheetManager.Instance.GetSpriteSheet(icondata[0]).Sprites[icondata[1]].Animations[icondata[2]].Frames[0].Width;
								float height = SpritesheetManager.Instance.GetSpriteSheet(icondata[0]).Sprites[icondata[1]].Animations[icondata[2]].Frames[0].Height;

								SpritesheetManager.Instance.GetSpriteSheet(icondata[0]).BlitSprite2DAlpha4(icondata[1], icondata[2], 0, X1 + 8 - width / 2.0f, (Y1 + Y2) / 2 - height / 2.0f, width, height);
							}
							else
								f.Render(X1 + 8, (Y1 + Y2) / 2 + m.Height / 2, S[i], false);
						}
						else if (i == Widths.Length - 1)
						{
							// The last column, text or icon, is right-aligned so its right edge
							// sits at X2-13.
							if (S[i].StartsWith("icon:"))
							{
								string[] icondata = S[i].Substring(5).Split('/');

								float width = SpritesheetManager.Instance.GetSpriteSheet(icondata[0]).Sprites[icondata[1]].Animations[icondata[2]].Frames[0].Width;
								float height = SpritesheetManager.Instance.GetSpriteSheet(icondata[0]).Sprites[icondata[1]].Animations[icondata[2]].Frames[0].Height;

								SpritesheetManager.Instance.GetSpriteSheet(icondata[0]).BlitSprite2DAlpha4(icondata[1], icondata[2], 0, X2 - 13 - width, (Y1 + Y2) / 2 - height / 2.0f, width, height);
							}
							else
								f.Render(X2 - 13 - Widths[i], (Y1 + Y2) / 2 + m.Height / 2, S[i], false);
						}
						else
						{
							// Middle-column icons are centred on the running x, while middle text
							// starts at it.
							if (S[i].StartsWith("icon:"))
							{
								string[] icondata = S[i].Substring(5).Split('/');

								float width = SpritesheetManager.Instance.GetSpriteSheet(icondata[0]).Sprites[icondata[1]].Animations[icondata[2]].Frames[0].Width;
								float height = SpritesheetManager.Instance.GetSpriteSheet(icondata[0]).Sprites[icondata[1]].Animations[icondata[2]].Frames[0].Height;

								SpritesheetManager.Instance.GetSpriteSheet(icondata[0]).BlitSprite2DAlpha4(icondata[1], icondata[2], 0, x - width / 2.0f, (Y1 + Y2) / 2 - height / 2.0f, width, height);
							}
							else
								f.Render(x, (Y1 + Y2) / 2 + m.Height / 2, S[i], false);
						}
						x += Widths[i];
					}

					if (iconSheet != null)
					{
						float width = SpritesheetManager.Instance.GetSpriteSheet(iconSheet).Sprites[iconSprite].Animations[iconAnimation].Frames[0].Width;

						// Restores X1 exactly, so the stored bounds used by MouseOver and Inside
						// are unchanged after drawing.
						X1 -= (int)(width + 5);
					}
				}
				else
				{
					if (!Center)
					{
						Size m = f.Measure(s);

						// Left-aligned colours: disabled uses overrideColor or dark grey. An
						// enabled option turns red when Value is exactly "*", dark when selected
						// and white otherwise; overrideColor is not consulted while enabled.
						if (Disabled)
						{
							if (overrideColor != Color.Black)
								OpenGL.SetColour(overrideColor);
							else
								OpenGL.SetColour(Color.DarkSlateGray);
						}
						else
						{
							if (Value != null && Value.CompareTo("*") == 0)
								OpenGL.SetColour(Color.Red);
							else
							{
								OpenGL.SetColour(Index == index ? Color.DarkSlateGray : Color.White);
							}
						}

						// Wraps only when the box is taller than a button and the text does not
						// fit inside 8-pixel side margins. Lines start 5 pixels below Y1 and step
						// by the line height plus 2.
						if (((Y2 - Y1) > UICore.BUTTON_HEIGHT) && (f.Measure(s).Width >= (X2 - X1) - 16))
						{
							int yy = Y1 + 5;

							List<string> tokens = UICore.Split(s, (X2 - X1) - 16, f);
							foreach (var z in tokens)
							{
								f.Render(X1 + 8, yy + m.Height, z, false);
								yy += 2 + m.Height;
							}
						}
						else
						{
							// Same leading-icon shift as in the column branch, without the
							// 24-pixel scaling of the shift.
							if (iconSheet != null)
							{
								float width = SpritesheetManager.Instance.GetSpriteSheet(iconSheet).Sprites[iconSprite].Animations[iconAnimation].Frames[0].Width;
								float height = SpritesheetManager.Instance.GetSpriteSheet(iconSheet).Sprites[iconSprite].Animations[iconAnimation].Frames[0].Height;

								SpritesheetManager.Instance.GetSpriteSheet(iconSheet).BlitSprite2DAlpha4(iconSprite, iconAnimation, 0, X1 + 14, (Y1 + Y2) / 2 - 12, width / (height / 24.0f), 24);

								X1 += (int)(width + 5);
							}

							f.Render(X1 + 8, (Y1 + Y2) / 2 + m.Height / 2, s);

							if (iconSheet != null)
							{
								float width = SpritesheetManager.Instance.GetSpriteSheet(iconSheet).Sprites[iconSprite].Animations[iconAnimation].Frames[0].Width;

								X1 -= (int)(width + 5);
							}
						}
					}
					else
					{
						Size m = f.Measure(s);

						// Centred colours: overrideColor always wins when set, and otherwise the
						// same red, dark and white rules apply, with white for disabled options.
						if (Disabled)
						{
							if (overrideColor != Color.Black)
								OpenGL.SetColour(overrideColor);
							else
								OpenGL.SetColour(Color.White);
						}
						else
						{
							if (overrideColor != Color.Black)
								OpenGL.SetColour(overrideColor);
							else
							{
								if (Value != null && Value.CompareTo("*") == 0)
									OpenGL.SetColour(Color.Red);
								else
								{
									OpenGL.SetColour(Index == index ? Color.DarkSlateGray : Color.White);
								}
							}
						}

						// The text is centred on the box midpoint, with the baseline half a line
						// height below the vertical centre.
						f.Render(((X2 + X1) / 2) - (m.Width / 2), ((Y1 + Y2) / 2) + (m.Height / 2), s, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// A button showing one sprite frame, centred in the box, instead of text.
	/// </summary>
	[Serializable]
	public class MenuOptionImage : MenuOption
	{
		public MenuOptionImage(int _x1, int _y1, int _x2, int _y2, int _index, bool _disabled, string _sheet, string _sprite, string _animation)
		{
			Disabled = _disabled;
			Editing = false;
			Center = true;

			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
			Index = _index;

			Sheet = _sheet;
			Sprite = _sprite;
			Animation = _animation;
		}

		/// <summary>
		/// The "prev" and "next" animations double as stepper arrows and get decrement and
		/// increment sounds.
		/// </summary>
		public override string GetSound()
		{
			if (Animation == "prev")
				return "dec";
			else if (Animation == "next")
				return "inc";
			else
				return "button";
		}

		/// <summary>
		/// forceInside is ignored here, and an off-screen image button resets the colour to white
		/// before skipping.
		/// </summary>
		public override void Draw( int index, float ms, bool forceInside  = false)
		{
			if (!Inside)
			{
				OpenGL.SetColour(Color.White);
				GameState.Skipped++;
				return;
			}

			GameState.Rendered++;

			string over = "button";
			string img = "select";

			UpdateFade(index);

			float topRightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[over + "_topright"].Frames[0].Width;
			float bottomleft = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[over + "_topleft"].Frames[0].Width;

			OpenGL.SetColour(Theme.Shadow);

			if (square)
				UICore.DrawUIComponentSquare((float)X1 + 3, (float)Y1 + 3, (float)X2 + 3, (float)Y2 + 3, over, true, Disabled || Fade < 0.01f || forceNoHighlight, left, right);
			else
				UICore.DrawUIComponent((float)X1 + 3, (float)Y1 + 3, (float)X2 + 3, (float)Y2 + 3, over, true, Disabled || Fade < 0.01f || forceNoHighlight, false);

			// The body is tinted by overrideBackground if set, otherwise with the theme's disabled
			// colour when disabled.
			if (overrideBackground != Color.White)
				OpenGL.SetColour(overrideBackground);
			else if (Disabled)
				OpenGL.SetColour(Theme.Disabled);
			else
				OpenGL.SetColour(Color.White);
			
			if (square)
				UICore.DrawUIComponentSquare(X1, Y1, X2, Y2, over, true, Disabled || Fade == 0, left, right);
			else
				UICore.DrawUIComponent(X1, Y1, X2, Y2, over, true, Disabled || Fade == 0, false);

			bool fading = false;
			if (Fade > 0)
			{
				fading = true;
				if (square)
					UICore.DrawUIComponentSquare(X1, Y1, X2, Y2, img, Fade, false, true, left, right);
				else
					UICore.DrawUIComponent(X1, Y1, X2, Y2, img, Fade, false, true);
			}

			if (fading)
				OpenGL.SetColour(Color.DarkSlateGray);
			else
				OpenGL.SetColour(Color.White);

			// The sprite is centred on the box midpoint at its native frame size.
			int width = (int)SpritesheetManager.Instance.GetSpriteSheet(Sheet).Sprites[Sprite].Animations[Animation].Frames[0].Width;
			int height = (int)SpritesheetManager.Instance.GetSpriteSheet(Sheet).Sprites[Sprite].Animations[Animation].Frames[0].Height;
			SpritesheetManager.Instance.GetSpriteSheet(Sheet).BlitSprite2D(Sprite, Animation, 0, (X1 + X2) / 2 - width / 2, (Y1 + Y2) / 2 - height / 2, true, true);
		}
	}

	/// <summary>
	/// A labelled row that shows one of several animations from the same sprite, chosen by Current,
	/// at its right end.
	/// </summary>
	[Serializable]
	public class MenuOptionImageList : MenuOption
	{
		/// <summary>
		/// This private array hides the inherited string Animation; inside this class, Animation
		/// means the list of choices.
		/// </summary>
		private string[] Animation;
		private int current;
		private string[] Tooltip;

		public MenuOptionImageList(int _x1, int _y1, int _x2, int _y2, string _text, int _idx, bool _disabled, string _sheet, string _sprite, string[] _animation, int _current, string[] tt)
		{
			Tooltip = tt;

			current = _current;
			Text = _text;
			Disabled = _disabled;
			Editing = false;
			Center = true;

			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
			Index = _idx;

			Sheet = _sheet;
			Sprite = _sprite;
			Animation = _animation;
		}

		public override void Draw(int index, float ms, bool forceInside  = false)
		{
			if (!Inside)
			{
				GameState.Skipped++;
				return;
			}

			GameState.Rendered++;

			// The frame style shows state directly instead of fading: disabled, selected or
			// normal.
			string over = (Disabled ? "disabled" : Index == index ? "select" : "button");

			float topRightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[over + "_topright"].Frames[0].Width;
			float bottomleft = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[over + "_topleft"].Frames[0].Width;

			OpenGL.SetColour(Theme.Shadow);
			UICore.DrawUIComponent(X1 + 3, Y1 + 3, X2 + 3, Y2 + 3, over, true, true, false);
			OpenGL.SetColour(Color.White);
			UICore.DrawUIComponent(X1, Y1, X2, Y2, over, true, true, false);

			Font f = ((((Y2 - Y1) + 1) >= UICore.BUTTON_HEIGHT) && !UICore.IsTabletDevice) ? Theme.DefaultFont : Theme.DefaultFont75;

			Size m = f.Measure(Text);

			// Clamps a stale index to the last animation, for example 5 becomes 2 when there are
			// three choices.
			current = Math.Min(current, Animation.Length - 1);
			int width = (int)SpritesheetManager.Instance.GetSpriteSheet(Sheet).Sprites[Sprite].Animations[Animation[current]].Frames[0].Width;
			int height = (int)SpritesheetManager.Instance.GetSpriteSheet(Sheet).Sprites[Sprite].Animations[Animation[current]].Frames[0].Height;

			// The label is left-aligned at X1+10 and the picked sprite right-aligned to X2-10.
			int xx = X1 + 10;
			int yy = ((Y1 + Y2) / 2) + (m.Height / 2);

			OpenGL.SetColour(Color.White);
			f.Render(xx, yy, Text);

			SpritesheetManager.Instance.GetSpriteSheet(Sheet).BlitSprite2D(Sprite, Animation[current], 0, X2 - 10 - width, (Y1 + Y2) / 2 - height / 2, true, true);
		}

		public int Current
		{
			get { return current; }
			// Wraps forward past the end, so with three animations setting 4 gives 1.
			set { current = value % Animation.Length; }
		}
	}

	/// <summary>
	/// An image button that switches frame style on selection and draws the highlight overlay with
	/// Fade as its alpha, without a shadow.
	/// </summary>
	[Serializable]
	public class MenuOptionImageOver : MenuOption
	{
		/// <summary>
		/// Set by the constructor; subclasses can read it since it is protected.
		/// </summary>
		protected string PopOver;

		public MenuOptionImageOver(int _x1, int _y1, int _x2, int _y2, int _idx, bool _disabled, string _sheet, string _sprite, string _animation, string _popOver)
		{
			PopOver = _popOver;

			Disabled = _disabled;
			Editing = false;
			Center = true;

			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
			Index = _idx;

			Sheet = _sheet;
			Sprite = _sprite;
			Animation = _animation;
		}

		public override void Draw(int index, float ms, bool forceInside  = false)
		{
			// The colour is reset before the visibility check, so the white tint also applies when
			// the option is skipped.
			OpenGL.SetColour(Color.White);

			if (!Inside)
			{
				GameState.Skipped++;
				return;
			}

			GameState.Rendered++;

			string over = Index == index ? "select" : "button";
			string img = "select";

			if (Disabled)
				OpenGL.SetColour(Theme.Disabled);

			UpdateFade(index);

			float topRightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[over + "_topright"].Frames[0].Width;
			float bottomleft = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[over + "_topleft"].Frames[0].Width;

			string simg = Fade >= 1 ? img : "select";
			bool fading = Fade > 0;

			UICore.DrawUIComponent(X1, Y1, X2, Y2, over, true, false, false);
			UICore.DrawUIComponent(X1, Y1, X2, Y2, simg, Fade, false, true);

			if (fading)
				OpenGL.SetColour(Color.DarkSlateGray);
			else
				OpenGL.SetColour(Color.White);

			int width = (int)SpritesheetManager.Instance.GetSpriteSheet(Sheet).Sprites[Sprite].Animations[Animation].Frames[0].Width;
			int height = (int)SpritesheetManager.Instance.GetSpriteSheet(Sheet).Sprites[Sprite].Animations[Animation].Frames[0].Height;

			SpritesheetManager.Instance.GetSpriteSheet(Sheet).BlitSprite2D(Sprite, Animation, 0, (X1 + X2) / 2 - width / 2, (Y1 + Y2) / 2 - height / 2, true, true);
		}
	}

	/// <summary>
	/// A horizontal bar in a window, filled in proportion to Value between Min and Max, with a
	/// caption centred over it.
	/// </summary>
	[Serializable]
	public class MenuSlider : MenuOption
	{
		public bool IsInteger;
		public bool Convert;
		public float Min;
		public float Max;
		/// <summary>
		/// This float Value hides the inherited string Value, so the base Draw's "Text: Value"
		/// handling does not see it.
		/// </summary>
		public float Value;
		public float Ratio;
		public string Unit;
		public string Message;
		public Colour Colour;
		public bool Small = false;

		public int Border = 4;

		/// <summary>
		/// A null colour becomes white. Index is not set here, so it stays at 0 rather than -1.
		/// </summary>
		public MenuSlider(int _x1, int _y1, int _x2, int _y2, float _Min, float _Max, float _Value, float _Ratio, string _Unit, string _message, Colour _colour = null, bool _IsInteger = false, bool _convert = false, bool _small = false)
		{
			Small = _small;

			if (_colour == null)
			{
				_colour = Colour.White;
			}
			Colour = _colour;

			Convert = _convert;
			IsInteger = _IsInteger;

			Unit = _Unit;
			Ratio = _Ratio;
			Message = _message;

			Min = _Min;
			Max = _Max;
			Value = _Value;

			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
		}

		public override void Draw(int index, float ms, bool forceInside  = false)
		{
			if (!Inside)
			{
				GameState.Skipped++;
				return;
			}

			GameState.Rendered++;

			OpenGL.SetColour(Color.White);

			UICore.DrawWindow(X1, Y1, X2, Y2);

			// Border insets the bar from the window frame on the left, top and bottom.
			float xx1 = X1 + Border;
			int yy1 = Y1 + Border;
			int yy2 = Y2 - Border;

			// No bar is drawn at or below Min or for an empty range. Otherwise the fill is at
			// least 8 pixels wide; for example X1 0, X2 208, range 0–10 and Value 5 fill from 4 to
			// 104.
			float d = Math.Max(0, Value - Min);
			if (Max - Min > 0 && d > 0)
			{
				OpenGL.SetColour(Color.White);
				UICore.DrawProgress((int)xx1, yy1, (int)(xx1 + Math.Max(8, (((X2 - 4) - xx1) * d / (float)(Max - Min)))), yy2);
			}

			Font f = (!Small) && ((((Y2 - Y1) + 1) >= UICore.BUTTON_HEIGHT) && !UICore.IsTabletDevice) ? Theme.DefaultFont : Theme.DefaultFont75;


			// A non-empty Message is shown as is. Otherwise, when Ratio is non-zero, the value
			// itself is printed.
			string s = Message;
			if (s == null || s.Length <= 0)
			{
				if (Ratio != 0)
				{
					if (Message != null && Message.Length > 0)
						s += " : ";

					// Convert maps Value onto 0..Ratio across the range. For example Min 0, Max
					// 10, Value 5, Ratio 100 and Unit "%" give "50.00%", or "50%" with IsInteger.
					// Without Convert the text is Value times Ratio.
					if (Convert)
					{
						if (!IsInteger)
							s = s + String.Format("{0:0.00}", (((Value - Min) / (Max - Min)) * Ratio)) + Unit;
						else
							s = s + (int)(((Value - Min)/(Max-Min))*Ratio) + Unit;
					}
					else
					{
						if (!IsInteger)
							s = s + String.Format("{0:0.00}", (Value * Ratio)) + Unit;
						else
							s = s + (int)(Value * Ratio) + Unit;
					}
				}
			}

			Size m = f.Measure(s);

			OpenGL.SetColour(Color.LightGray);

			f.Render(((X1 + X2) / 2) - (m.Width / 2), ((Y1 + Y2) / 2) + (m.Height / 2), s);
		}
	}

	/// <summary>
	/// A slider whose caption always reads "Message : value / Max".
	/// </summary>
	[Serializable]
	public class MenuSliderOutOf : MenuSlider
	{
		public MenuSliderOutOf(int _x1, int _y1, int _x2, int _y2, float _Min, float _Max, float _Value, float _Ratio, string _Unit, string _message, Colour _colour = null, bool _IsInteger = false, bool _convert = false)
			: base(_x1, _y1, _x2, _y2, _Min, _Max, _Value, _Ratio, _Unit, _message, _colour, _IsInteger, _convert)
		{
		}

		public override void Draw(int index, float ms, bool forceInside  = false)
		{
			OpenGL.SetColour(Color.White);

			if (!Inside)
			{
				GameState.Skipped++;
				return;
			}

			GameState.Rendered++;

			UICore.DrawWindow(X1, Y1, X2, Y2);
			float xx1 = X1 + Border;
			int yy1 = Y1 + Border;
			int yy2 = Y2 - Border;

			float d = Math.Max(0, Value - Min);
			// p is the filled fraction and stays 0 for an empty range to avoid dividing by zero.
			// The bar spans X1+4 to X1 + p × (width − 8).
			float p = (Max != Min ? ((float)d / (Max - Min)) : 0);

			UICore.DrawProgress(X1 + 4, yy1, X1 + (int)((X2 - X1 - 8) * p), yy2);

			Font f = (!Small) && ((((Y2 - Y1) + 1) >= UICore.BUTTON_HEIGHT) && !UICore.IsTabletDevice) ? Theme.DefaultFont : Theme.DefaultFont75;


			// The current value is scaled by Ratio, while Max after the slash is printed unscaled,
			// with two decimals unless IsInteger.
			string s = Message + " : ";

			if (!IsInteger)
				s = s + String.Format("{0:0.00}", Value * Ratio) + Unit;
			else
				s = s + (int)(Value * Ratio) + Unit;


			s += " / ";
			if (!IsInteger)
				s += String.Format("{0:0.00}", Max);
			else
				s += (int)Max;

			Size m = f.Measure(s);

			OpenGL.SetColour(Color.LightGray);

			f.Render(((X1 + X2) / 2) - (m.Width / 2), ((Y1 + Y2) / 2) + (m.Height / 2), s);
		}
	}
}
