/*
 * Provides static, immediate-mode UI drawing for an OpenGL ES 1.1 game: device-dependent button
 * sizes, nine-slice panels cut from the "gui" sprite sheet, word wrapping, buttons, on-screen
 * sticks, progress bars, message boxes and a dotted loader. Most panel helpers end in
 * DrawUIComponent or DrawUIComponentSquare, which look up sprites named prefix plus "_topleft",
 * "_top", "_middle" and so on and place corners, edges and centre around the given rectangle. Text
 * layouts wrap lines with Split, then stack them using Font.Measure heights plus a 5-pixel gap.
 * Each drawing helper sets the GL tint and flags it needs and, in most cases, resets the tint to
 * white and turns off what it turned on before returning. Animated dialogs, pauses and progress
 * screens hand closures to Game.AddModal or Game.AddLoader, which run them on each invocation
 * until they remove themselves, while static fields carry loader, blink and pause state between
 * those calls.
 */
using Cricket.Main.Auxiliary;
using Resources.Fonts;
using Resources.Sprites;
using Resources.Textures;
using System;
using System.Collections.Generic;
using System.Drawing;
using CricketHeroesAndroid;
using Utility.Graphics;
using Utility.Input;
using OpenTK.Graphics.ES11;

namespace Cricket.Main.UI
{
    /// <summary>
    /// All members are static, so every screen shares the same sizing values, the same DPad buffer
    /// and the same animation counters declared below.
    /// </summary>
    public class UICore
    {
        // Use standard pixel-based padding
        public static int BUTTON_PADDING
        {
            // The device check runs on every read rather than once, so MainActivity.Instance must
            // already exist before this property is read.
            get
            {
                // Tablets get half the phone padding: 5 pixels instead of 10.
                if (MainActivity.IsTabletDevice(MainActivity.Instance.ApplicationContext))
                {
                    return (5);
                }
                return 10;
            }
        }

        // Use standard pixel-based button width
        public static int BUTTON_WIDTH
        {
            // Same device check as the padding, evaluated again on each read.
            get
            {
                // Tablets get 200 pixels against 400 on phones, the same halving as the padding
                // and height.
                if (MainActivity.IsTabletDevice(MainActivity.Instance.ApplicationContext))
                {
                    return (200);
                }
                return 400;
            }
        }

        // Use standard pixel-based button height
        public static int BUTTON_HEIGHT
        {
            // Evaluated per read like the other two sizes.
            get
            {
                // 30 pixels on tablets, 60 on phones.
                if (MainActivity.IsTabletDevice(MainActivity.Instance.ApplicationContext))
                {
                    return 30;
                }
                return 60;
            }
        }

        /// <summary>
        /// Shortcut for callers that branch on device type directly; it repeats the check the three
        /// size properties make.
        /// </summary>
        public static bool IsTabletDevice
        {
            get
            {
                return MainActivity.IsTabletDevice(MainActivity.Instance.ApplicationContext);
            }
        }

        /// <summary>
        /// A public mutable static, so a change here is seen by every screen that reads it.
        /// </summary>
        public static int SEPARATOR_HEIGHT = 3;
        /// <summary>
        /// Also a shared mutable static; any caller can resize rows globally by assigning it.
        /// </summary>
        public static int ROW_HEIGHT = 40;
        // Margin of full-width content: its rows start below the header.
        public static int OUTER_MARGIN = 60;

        //Draws the circles around certain sections of the cricket lines
        public static void DrawTarget(float x, float y, float r, int d, int ds, Colour ic, Colour oc, float _angle)
        {
            // Render circles

            GL.Disable(All.Blend);
            // Depth testing is enabled while depth writes are turned off below, so the markers are
            // hidden by nearer geometry but leave the depth buffer unchanged for whatever draws
            // after them.
            GL.Enable(All.DepthTest);
            // Shifts the markers 3 units along z for this call; the matching -3 translate after
            // the blits undoes it, and skipping either one would leave the modelview matrix offset
            // for later drawing.
            GL.Translate(0, 0, 3f);
            // The markers are drawn with a white tint so the sprite colours show unaltered.
            OpenGL.SetColour(System.Drawing.Color.White, false);
            GL.DepthMask(false);


            // Each 12x12 corner sprite is centred on one corner of the square of half-size r
            // around (x, y); the -6 offsets turn the corner into the sprite's top-left. Example
            // x=100, y=50, r=20: circle1 covers 74..86 by 24..36, centred on (80, 30).
            float l = x - r;
            float t = y - r;
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", "circle1", 0, l - 6, t - 6, 12, 12);

            // Top-right corner: (x + r, y - r), drawn with the circle2 sprite.
            l = x + r;
            t = y - r;
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", "circle2", 0, l - 6, t - 6, 12, 12);

            // Bottom-left corner: (x - r, y + r).
            l = x - r;
            t = y + r;
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", "circle3", 0, l - 6, t - 6, 12, 12);

            // Bottom-right corner: (x + r, y + r).
            l = x + r;
            t = y + r;
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", "circle4", 0, l - 6, t - 6, 12, 12);
            // Depth writes are restored before the translate is undone, returning GL to the state
            // the rest of the frame expects.
            GL.DepthMask(true);
            GL.Translate(0, 0, -3f);
            // The tint is reset to white so the next draw does not inherit the marker colour.
            OpenGL.SetColour(System.Drawing.Color.White, false);
        }

        /// <summary>
        /// Variant that takes the corners directly, (x, y) as top-left and (ex, ey) as
        /// bottom-right, and draws with no z shift.
        /// </summary>
        public static void DrawTarget(float x, float y, float ex, float ey)
        {
            // Render circles

            GL.Disable(All.Blend);
            GL.Enable(All.DepthTest);
            OpenGL.SetColour(System.Drawing.Color.White, false);
            GL.DepthMask(false);


            // The same four 12x12 sprites as above, each centred on its corner by the -6 offsets.
            float l = x;
            float t = y;
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", "circle1", 0, l - 6, t - 6, 12, 12);

            l = ex;
            t = y;
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", "circle2", 0, l - 6, t - 6, 12, 12);

            l = x;
            t = ey;
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", "circle3", 0, l - 6, t - 6, 12, 12);

            l = ex;
            t = ey;
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", "circle4", 0, l - 6, t - 6, 12, 12);
            GL.DepthMask(true);
            OpenGL.SetColour(System.Drawing.Color.White, false);
        }

        /// <summary>
        /// Has an empty body; ShowProgress calls it on each progress frame, so anything added here
        /// runs during loading screens.
        /// </summary>
        public static void DoEvents()
        {

        }

        //Splits up input string by their width and returns a list
        //Mainly for finding ways to split up parts of lines on new lines during renders when an inputted string is too long
        //
        //Message to cut up, the max width allowed before a line needs to be split, and the font
        public static List<string> Split(string message, int width, Font f = null)
        {
            // A null font falls back to the theme's default, and the widths measured below depend
            // on that font; a null message throws at message.Length.
            if (f == null)
                f = Theme.DefaultFont;

            // Each entry is one trimmed line; an empty message gives an empty list.
            List<string> result = new List<string>();
            string current = "";

            // The index i is moved backwards inside the loop to re-read characters after a break,
            // so this is not a plain forward scan.
            for (int i = 0; i < message.Length; i++)
            {
                if (i > -1)
                {
                    // force a split when we hit a CR
                    if (message[i] == '\r')
                    {
                        // A carriage return ends the line at once and is not copied into the
                        // output; '\n' gets no special handling and is measured like any other
                        // character.
                        result.Add(current.Trim());
                        current = "";
                        continue;
                    }

                    // add the letter
                    current += message[i];
                    // The whole line so far is re-measured after each character, and the break
                    // happens once its width reaches the limit, not only when it passes it.
                    Size s = f.Measure(current);

                    // check sizes
                    if (s.Width >= width)
                    {
                        // The overflowing line and its position are kept so the code can fall back
                        // to breaking inside a word if no whitespace is found.
                        string whole = current;
                        // restart is the index of the character that pushed the line over the
                        // limit.
                        int restart = i;

                        // Remove letter till we get a whitepsace character
                        while (current.Length > 0 && !Char.IsWhiteSpace(current[current.Length - 1]))
                        {
                            // Each dropped character also moves i back one, so those characters
                            // are read again for the next line. Example: if "the cat s" overflows,
                            // the "s" is dropped, giving "the cat " and "the cat" is emitted, then
                            // the scan resumes at the space, which starts the next line and is
                            // trimmed away.
                            current = current.Remove(current.Length - 1);
                            i--;
                        }

                        // No whitespace to break at, so break inside the word
                        if (current.Trim().Length == 0)
                        {
                            // With no space to break at, the line is cut just before the
                            // overflowing character, which is read again for the next line; a
                            // single character that is already too wide stays on its own line and
                            // i moves past it, so the loop keeps advancing even when width is zero
                            // or negative.
                            current = whole.Length > 1 ? whole.Remove(whole.Length - 1) : whole;
                            // restart + 1 together with the i-- and the loop's i++ resumes after a
                            // lone wide character; restart resumes on the overflowing character
                            // itself.
                            i = whole.Length > 1 ? restart : restart + 1;
                        }

                        // Add and move on
                        result.Add(current.Trim());
                        // The line is reset after being stored; the i-- that follows cancels the
                        // loop's increment so the character at the new i is processed next.
                        current = "";
                        i--;
                        continue;
                    }
                }
            }

            // Check for last one
            if (current.Length > 0)
            {
                // Whatever remains after the scan becomes the final line, trimmed like the others.
                result.Add(current.Trim());
            }

            return result;
        }

        //Mainly used for UI elements like boarders, option selections(especially the slanted ones on the main menu and settings), and whatever else can be drawn with squares(렉)(pretty much everything)
        //
        //Needs x and y values, also the prefix which indicates what sprite sheet and sheet name to use for the image
        //First bool switches sheets, last lets corners to be unique, then left or right
        public static void DrawUIComponentSquare(float x1, float y1, float x2, float y2, string prefix, bool isFirst = true, bool isLast = true, bool left = false, bool right = false)
        {
            // Corner widths come from the first frame of the "_topright" and "_topleft"
            // animations; further down, every corner and edge height is taken from the "_topright"
            // frame, so the skin's corner pieces are expected to share that height.
            float rightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width;
            float leftWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topleft"].Frames[0].Width;

            // With neither side rounded, the rectangle is widened by both corner widths and the
            // widths are zeroed, so the top, bottom and middle strips run the whole widened span
            // and no corner or side pieces are drawn.
            if (!left && !right)
            {
                x1 -= leftWidth;
                x2 += rightWidth;
                rightWidth = 0;
                leftWidth = 0;
            }

            // When the box is narrower than both corners, it is widened only on the rounded side
            // or sides. Example: corners 10 each, width 14, both sides rounded: shortfall 6 is
            // halved to 3, x1 moves left 3 and x2 right 3, giving a width of 20.
            if (x2 - x1 < rightWidth + leftWidth)
            {
                // d starts as the current width and becomes the shortfall against the two corner
                // widths on the next line.
                float d = (x2 - x1);

                d = (rightWidth + leftWidth) - d;

                if (left && right)
                {
                    // The shortfall is split only when both sides are rounded; with one side the
                    // whole amount goes to that side.
                    d /= 2;
                }

                if (left)
                {
                    x1 -= d;
                }
                if (right)
                {
                    x2 += d;
                }
            }

            if (left)
            {
                // isFirst is forwarded only to the top-left blit, as the first of BlitSprite2D's
                // two trailing flags; the other corners pass false.
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", prefix + "_topleft", 0, x1, y1, isFirst, false);
            }

            if (right)
            {
                // The right corner is placed flush with x2 by subtracting its width.
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", prefix + "_topright", 0, x2 - rightWidth, y1, false, false);
            }

            if (left)
            {
                // Bottom corners sit one "_topright" frame height above y2.
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", prefix + "_bottomleft", 0, x1, y2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, false);
            }

            if (right)
            {
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", prefix + "_bottomright", 0, x2 - rightWidth, y2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, false);
            }

            // The top strip is stretched between whichever corners are present; its height comes
            // from the "_top" frame itself.
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", prefix + "_top", 0, x1 + (left ? leftWidth : 0), y1, x2 - x1 - (left ? leftWidth : 0) - (right ? rightWidth : 0), SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_top"]
                .Frames[0].Height, false, false);

            // The bottom strip's left offset is the top-right width when the left corner is
            // present, and its width excludes only the corners actually drawn.
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", prefix + "_bottom", 0, x1 + (left ? rightWidth : 0), y2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"]
                .Frames[0].Height, x2 - x1 - (left ? leftWidth : 0) - (right ? rightWidth : 0), SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_bottom"].Frames[0].Height, false, false);

            // In the square case the middle fills the full widened width between the top and
            // bottom rows, and its last flag is passed as true.
            if (!left && !right)
            {
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", prefix + "_middle", 0, x1, y1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"]
                    .Frames[0].Height, x2 - x1, y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, true);
            }
            else
            {
                // With a rounded side, the middle is inset by the "_topright" width on each
                // rounded side and spans the height between the top and bottom rows.
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", prefix + "_middle", 0, x1 + (left ? SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width : 0), y1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"]
                .Frames[0].Height, x2 - x1 - (right ? SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width : 0) - (left ? SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width : 0), y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, false);
            }

            if (left)
            {
                // The left edge column is drawn only on a rounded left side, with the "_topright"
                // width and the height between the corner rows; its last flag is the left
                // argument.
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", prefix + "_left", 0, x1, y1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height,
                    SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width,
                    y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, left);
            }

            if (right)
            {
                // Inside this branch right is true, so right | isLast evaluates to true for the
                // right edge's last flag.
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", prefix + "_right", 0, x2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width,
                    y1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height,
                    SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width,
                    y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, right | isLast);
            }
        }

        //Same thing as previous, without left and right
        public static void DrawUIComponent(float x1, float y1, float x2, float y2, string prefix, bool isFirst = true, bool isLast = true, bool alwaysRender = false)
        {
            // Same corner lookups as the square variant; every piece below is drawn, so this
            // produces a panel with rounded corners on both sides.
            float rightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width;
            float leftWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topleft"].Frames[0].Width;

            // A box narrower than its two corners is skipped, unless alwaysRender is set, in which
            // case it grows outward by a full corner width on each side rather than by the
            // shortfall. Example: corners 10 each, width 12, alwaysRender: x1 moves left 10 and x2
            // right 10, giving 32.
            if (x2 - x1 < rightWidth + leftWidth)
            {
                if (!alwaysRender)
                {
                    return;
                }
                x1 -= leftWidth;
                x2 += rightWidth;
            }

            // Draw order is corners, then top and bottom strips, then middle, then side edges;
            // only the top-left gets isFirst and only the right edge gets isLast.
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", prefix + "_topleft", 0, x1, y1, isFirst, false);

            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", prefix + "_topright", 0, x2 - rightWidth, y1, false, false);

            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", prefix + "_bottomleft", 0, x1, y2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, false);

            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", prefix + "_bottomright", 0, x2 - rightWidth, y2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, false);

            // The top strip runs between the corners, so its width is the box width minus both
            // corner widths.
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", prefix + "_top", 0, x1 + leftWidth, y1, x2 - x1 - leftWidth - rightWidth, SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_top"]
                .Frames[0].Height, false, false);

            // The bottom strip starts after the top-right width and sits one corner height above
            // y2.
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", prefix + "_bottom", 0, x1 + rightWidth, y2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"]
                .Frames[0].Height, x2 - x1 - leftWidth - rightWidth, SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_bottom"].Frames[0].Height, false, false);

            // The middle is inset by the "_topright" width on both sides and by its height top and
            // bottom.
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", prefix + "_middle", 0, x1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"]
                .Frames[0].Width, y1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, x2 - x1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width,
                    y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, false);

            // The side columns fill the height between the corner rows.
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", prefix + "_left", 0, x1, y1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height,
                SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width,
                y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, false);

            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSpriteScale2D("gui", prefix + "_right", 0, x2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width, y1
                + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height,
                SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width,
                y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, isLast);
        }

        //Same thing as previous, with fade added on
        public static void DrawUIComponent(float x1, float y1, float x2, float y2, string prefix, float Fade, bool isFirst = true, bool isLast = true)
        {
            // Fade variant of DrawUIComponent: the same layout, with Fade passed as the alpha
            // argument to each blit.
            float rightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width;
            float leftWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topleft"].Frames[0].Width;
            // There is no alwaysRender option here; a box narrower than its corners is not drawn
            // at all.
            if (x2 - x1 < rightWidth + leftWidth)
            {

                return;
            }

            // The Alpha2 blits take the fade value right after the position; the trailing flags
            // follow the same pattern as the unfaded version.
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlpha2("gui", prefix + "_topleft", 0, x1, y1, Fade, isFirst, false);

            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlpha2("gui", prefix + "_topright", 0, x2 - rightWidth, y1, Fade, false, false);

            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlpha2("gui", prefix + "_bottomleft", 0, x1, y2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, Fade, false, false);

            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlpha2("gui", prefix + "_bottomright", 0, x2 - rightWidth, y2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, Fade, false, false);

            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlphaScale2("gui", prefix + "_top", 0, x1 + leftWidth, y1, Fade, x2 - x1 - leftWidth - rightWidth, SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_top"]
                .Frames[0].Height, false, false);

            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlphaScale2("gui", prefix + "_bottom", 0, x1 + rightWidth, y2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"]
                .Frames[0].Height, Fade, x2 - x1 - leftWidth - rightWidth, SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_bottom"].Frames[0].Height, false, false);

            // The middle uses the same "_topright" insets as the unfaded version, only with the
            // fade applied.
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlphaScale2("gui", prefix + "_middle", 0, x1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"]
                .Frames[0].Width, y1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, Fade, x2 - x1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width,
                    y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, false);

            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlphaScale2("gui", prefix + "_left", 0, x1, y1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, Fade,
                SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width,
                y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, false);

            // isLast again reaches only the right edge's last flag.
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlphaScale2("gui", prefix + "_right", 0, x2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width, y1
                + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, Fade,
                SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width,
                y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, isLast);
        }

        //Same as previous, with fade added in
        public static void DrawUIComponentSquare(float x1, float y1, float x2, float y2, string prefix, float Fade, bool isFirst = true, bool isLast = true, bool left = false, bool right = false)
        {
            // Fade variant of DrawUIComponentSquare with two differences from the unfaded one: a
            // box that is too narrow is skipped instead of widened, and the side columns are also
            // drawn in the square case.
            float rightWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width;
            float leftWidth = SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topleft"].Frames[0].Width;

            // As in the unfaded version, square sides widen the box by the corner widths and zero
            // those widths.
            if (!left && !right)
            {
                x1 -= leftWidth;
                x2 += rightWidth;
                rightWidth = 0;
                leftWidth = 0;
            }

            // Once the widths are zeroed, this can only trigger when x2 lies left of x1 after
            // widening.
            if (x2 - x1 < rightWidth + leftWidth)
            {
                return;
            }

            if (left)
            {
                // Corners are drawn only on rounded sides, with Fade as their alpha.
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlpha2("gui", prefix + "_topleft", 0, x1, y1, Fade, isFirst, false);
            }

            if (right)
            {
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlpha2("gui", prefix + "_topright", 0, x2 - rightWidth, y1, Fade, false, false);
            }

            if (left)
            {
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlpha2("gui", prefix + "_bottomleft", 0, x1, y2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, Fade, false, false);
            }

            if (right)
            {
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlpha2("gui", prefix + "_bottomright", 0, x2 - rightWidth, y2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, Fade, false, false);
            }

            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlphaScale2("gui", prefix + "_top", 0, x1 + leftWidth, y1, Fade, x2 - x1 - leftWidth - rightWidth, SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_top"]
                .Frames[0].Height, false, false);

            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlphaScale2("gui", prefix + "_bottom", 0, x1 + rightWidth, y2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"]
                .Frames[0].Height, Fade, x2 - x1 - leftWidth - rightWidth, SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_bottom"].Frames[0].Height, false, false);

            // The middle is inset by the "_topright" width on both sides even in the square case,
            // where the side columns drawn below then fill those margins.
            SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlphaScale2("gui", prefix + "_middle", 0, x1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"]
                .Frames[0].Width, y1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, Fade, x2 - x1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width,
                    y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, false);

            // && binds tighter than ||, so this reads left || (!left && !right): the left column
            // is drawn on a rounded left side or when neither side is rounded.
            if (left || !left && !right)
            {
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlphaScale2("gui", prefix + "_left", 0, x1, y1 + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, Fade,
                    SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width,
                    y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, left);
            }

            // Same grouping: the right column is drawn on a rounded right side or in the square
            // case, with right | isLast as its last flag.
            if (right || !left && !right)
            {
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2DAlphaScale2("gui", prefix + "_right", 0, x2 - SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width, y1
                    + SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, Fade,
                    SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Width,
                    y2 - y1 - 2 * SpritesheetManager.Instance.GetSpriteSheet("gui").Sprites["gui"].Animations[prefix + "_topright"].Frames[0].Height, false, right | isLast);
            }
        }

        //The following are our modified calls for the previoues, where we send in default values instead, isLast, isFirst, Fade, and translations like x1 and x2
        public static void DrawEdit(int x1, int y1, int x2, int y2)
        {
            // The tint is set to white first, because DrawUIComponent uses whatever colour is
            // current.
            OpenGL.SetColour(System.Drawing.Color.White, false);
            string prefix = "edit";

            // Uses the "edit" skin with default corner handling, so a box narrower than its
            // corners is skipped.
            DrawUIComponent(x1, y1, x2, y2, prefix, true, true);
        }

        //Draws whatever is passed in as a button
        public static void DrawButton(int x1, int y1, int x2, int y2, bool alwaysRender = false)
        {
            // White tint, "button" skin; alwaysRender is passed through so narrow buttons can be
            // widened instead of skipped.
            OpenGL.SetColour(System.Drawing.Color.White, false);
            string prefix = "button";

            DrawUIComponent(x1, y1, x2, y2, prefix, true, true, alwaysRender);
        }

        //Draws buttons highlighted white
        public static void DrawSelectedButton(int x1, int y1, int x2, int y2)
        {
            // Same as DrawButton but with the "select" skin and no alwaysRender option.
            OpenGL.SetColour(System.Drawing.Color.White, false);
            string prefix = "select";

            DrawUIComponent(x1, y1, x2, y2, prefix, true, true);
        }

        //Sets a help image for whatever menu it's called in
            //With line coming off it at a determined angle and length(until text), also the passed in text
        public static void DrawHelpImage(int x1, int y1, int x2, int y2, string texture, string text, float angle, float length, bool disabled = false)
        {
            // Text width is capped at 300 pixels, and the disabled flag hides the whole callout,
            // including the texture, since every step sits inside the !disabled branch.
            OpenGL.SetColour(System.Drawing.Color.White, false);
            Font f = Theme.DefaultFont;

            if (!disabled)
            {
                // Measure the size of the text
                Size s = f.Measure(text);

                // Width is the text width plus 10, capped at 300, so short text gets a box that
                // fits it and long text wraps.
                int w = Math.Min(s.Width + 10, 300);

                // The same width is used for wrapping, for the box and for positioning.
                List<string> r = UICore.Split(text, w, f);
                int height = 0;

                int totalHeight = 0;

                // height sums each line's height plus 5; totalHeight keeps only the first line's
                // value, which positions the first line in the box.
                for (int j = 0; j < r.Count; j++)
                {
                    s = f.Measure(r[j]);
                    height += s.Height + 5;

                    if (j == 0)
                    {
                        totalHeight = height;
                    }
                }

                // The leader line starts at the centre of the target rectangle, using integer
                // division.
                int cx = (x1 + x2) / 2;
                int cy = (y1 + y2) / 2;

                // Degrees become radians. Example: 90 gives pi/2, so ox = 0 and oy = 1, and the
                // line points along +y.
                angle = (float)(angle / 360 * (Math.PI * 2));
                float ox = (float)Math.Cos(angle);
                float oy = (float)Math.Sin(angle);

                // Find start and end
                int tx = (int)(cx + ox * length);
                // (tx, ty) is where the leader line ends, length pixels from the centre.
                int ty = (int)(cy + oy * length);

                // Find center of box
                float blen = length + 10;
                // The box anchor lies further out than the line tip: length + 10 plus the text
                // height.
                blen += height;

                // Draw text
                int bx = (int)(cx + ox * blen);
                // (bx, by) is the anchor; the box is drawn with bx as its left edge and by as its
                // bottom edge.
                int by = (int)(cy + oy * blen);

                // The offset of the tip from the centre decides whether the callout is treated as
                // vertical or horizontal.
                float dx = tx - cx;
                float dy = ty - cy;

                // More than 5 pixels of vertical travel counts as vertical: the box is centred on
                // the anchor horizontally, and when the line points toward negative y it is moved
                // by height - 5 in +y.
                if (Math.Abs(dy) > 5)
                {
                    // Line drawn mostly vertically, shift width, and shift down if y is negative
                    bx -= w / 2;
                    if (dy < 0)
                    {
                        by += height - 5;
                    }
                }
                else
                {
                    // Line drawn mostly horizontally, shift width, and always shift down half
                    if (dx < 0)
                    {
                        // A horizontal line pointing toward negative x puts the box's right edge
                        // at the anchor instead of its left; in both horizontal cases the box is
                        // moved half its height in +y.
                        bx -= w;
                    }
                    by += height / 2;
                }

                // The anchor is clamped 10 pixels inside the inner screen; only the left edge bx
                // is clamped, so a wide box can still extend past the right side.
                if (bx < 10)
                    bx = 10;
                if (bx > OpenGL.INNER_WIDTH - 10)
                {
                    bx = OpenGL.INNER_WIDTH - 10;
                }

                // The bottom edge by is clamped the same way, so a tall box can still reach above
                // the top.
                if (by > OpenGL.INNER_HEIGHT - 10)
                    by = OpenGL.INNER_HEIGHT - 10;
                if (by < 10)
                    by = 10;

                var ty2 = OpenGL.INNER_HEIGHT / 2 - r.Count * 15 / 2 + 15;

                // draw half-translucent line
                OpenGL.DrawLine(cx, cy, tx, ty, Colour.Gold, 4f);

                // draw the text
                OpenGL.DrawBox(bx - 4, by - height - 4, bx + w + 4, by + 4, Theme.Dark);
                OpenGL.DrawBox(bx - 4, by - height - 4, bx + w + 4, by + 4, Theme.Dark);
                OpenGL.SetColour(System.Drawing.Color.White, false);

                if (texture != null)
                {
                    RenderTexture(x1, y1, x2, y2, texture, disabled);
                }

                by -= (height - totalHeight);
                // After the shift above, the first line's y is one line step below the box top and
                // the last line's y equals the box bottom by. Example: three 20-pixel lines give
                // height 75, so lines draw at by-50, by-25 and by.
                foreach (string i in r)
                {
                    f.Render(bx, by, i);

                    s = f.Measure(i);

                    by += s.Height + 5;
                }
            }
        }

        /// <summary>
        /// alpha enables an alpha test that discards pixels with alpha 0; blend additionally
        /// enables standard src-alpha blending. Both are turned off afterwards regardless of their
        /// earlier state.
        /// </summary>
        public static void RenderTexture(float x1, float y1, float x2, float y2, string texture, bool disabled = false,
            bool blend = false, bool alpha = true, bool centered = false)
        {
            string tex = texture.Remove(0, 10);
            Texture t = TextureManager.Instance.GetTexture(tex, true);
            if (!blend)
            {
                if (alpha)
                {
                    OpenTK.Graphics.ES11.GL.Enable(OpenTK.Graphics.ES11.All.AlphaTest);
                    OpenTK.Graphics.ES11.GL.AlphaFunc(All.Greater, 0.0f);
                }
            }
            else
            {
                OpenTK.Graphics.ES11.GL.Enable(OpenTK.Graphics.ES11.All.Blend);
                OpenTK.Graphics.ES11.GL.BlendFunc(OpenTK.Graphics.ES11.All.SrcAlpha,
                    OpenTK.Graphics.ES11.All.OneMinusSrcAlpha);
                if (alpha)
                {
                    OpenTK.Graphics.ES11.GL.Enable(OpenTK.Graphics.ES11.All.AlphaTest);
                    OpenTK.Graphics.ES11.GL.AlphaFunc(All.Greater, 0.0f);
                }
            }

            if (disabled)
            {
                // A disabled texture is tinted DarkViolet; otherwise it uses whatever tint the
                // caller set.
                OpenGL.SetColour(System.Drawing.Color.DarkViolet, false);
            }
            OpenTK.Graphics.ES11.GL.Enable(OpenTK.Graphics.ES11.All.Texture2D);
            OpenTK.Graphics.ES11.GL.BindTexture(OpenTK.Graphics.ES11.All.Texture2D, t.ID);
            if (centered)
            {
                // When centred, the rectangle only supplies a centre, and the quad takes the
                // texture's own size. Example: centre 100 with a texture width of 64 gives x1 = 68
                // and x2 = 132. Blink relies on this by passing a single point.
                float cx = (x1 + x2) / 2;
                float cy = (y1 + y2) / 2;

                x1 = cx - t.Width / 2;
                y1 = cy - t.Height / 2;
                x2 = cx + t.Width / 2;
                y2 = cy + t.Height / 2;
            }
            // The texture coordinates map the whole texture onto the quad's corners in the order
            // top-left, top-right, bottom-right, bottom-left.
            OpenGL.RenderQuad(new float[,] { { x1, y1 }, { x2, y1 }, { x2, y2 }, { x1, y2 } },
                new float[,] { { 0, 0 }, { 1, 0 }, { 1, 1 }, { 0, 1 } });
            OpenTK.Graphics.ES11.GL.Disable(OpenTK.Graphics.ES11.All.Texture2D);
            // Teardown mirrors the setup branch by branch, so only what was enabled above is
            // disabled again.
            if (!blend)
            {
                if (alpha)
                {
                    OpenTK.Graphics.ES11.GL.Disable(OpenTK.Graphics.ES11.All.AlphaTest);
                }
            }
            else
            {
                OpenTK.Graphics.ES11.GL.Disable(OpenTK.Graphics.ES11.All.Blend);
                if (alpha)
                {
                    OpenTK.Graphics.ES11.GL.Disable(OpenTK.Graphics.ES11.All.AlphaTest);
                }
            }
            // The tint is reset to white so the next draw starts clean.
            OpenGL.SetColour(System.Drawing.Color.White, false);
        }

        //This sets up our joystick images, both as a stick for rotation and as a DPad for movement/QB Control
        public static float[,] DPadPolys = new float[4, 2];
        /// <summary>
        /// Draws either a round stick or an eight-way pad, then checks touches; it returns the
        /// first touch inside radius r as an offset divided by r, or null when there is none.
        /// DPadPolys is one shared buffer overwritten for each pad segment.
        /// </summary>
        public static float[] DrawStick(int x, int y, int r, string text = null, bool asDPad = false)
        {
            GL.Enable(All.Blend);
            GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);

            if (asDPad)
            {
                // Eight segments, one every 45 degrees, each spanning the centre angle plus or
                // minus 15 (45 / 3 is integer division).
                for (int i = 0; i < 8; i++)
                {
                    float a = 45 * i;
                    float rA = a - 45 / 3;
                    float rB = a + 45 / 3;

                    // Outer corners a and b lie on radius r. Example: i = 0, r = 100, centre (0,
                    // 0): a is about (96.6, -25.9) and b about (96.6, 25.9).
                    float ax = (float)(Math.Cos(rA / 360 * Math.PI * 2) * r + x);
                    float ay = (float)(Math.Sin(rA / 360 * Math.PI * 2) * r + y);

                    float bx = (float)(Math.Cos(rB / 360 * Math.PI * 2) * r + x);
                    float by = (float)(Math.Sin(rB / 360 * Math.PI * 2) * r + y);

                    // Inner corners c and d lie at half the radius (r * 2 / 4f); for i = 0 they
                    // are about (48.3, 12.9) and (48.3, -12.9).
                    float cx = (float)(Math.Cos(rB / 360 * Math.PI * 2) * (r * 2 / 4f) + x);
                    float cy = (float)(Math.Sin(rB / 360 * Math.PI * 2) * (r * 2 / 4f) + y);

                    float dx = (float)(Math.Cos(rA / 360 * Math.PI * 2) * (r * 2 / 4f) + x);
                    float dy = (float)(Math.Sin(rA / 360 * Math.PI * 2) * (r * 2 / 4f) + y);

                    // The corners are stored in order a, b, c, d, going round the trapezoid.
                    DPadPolys[0, 0] = ax;
                    DPadPolys[0, 1] = ay;

                    DPadPolys[1, 0] = bx;
                    DPadPolys[1, 1] = by;

                    DPadPolys[2, 0] = cx;
                    DPadPolys[2, 1] = cy;

                    DPadPolys[3, 0] = dx;
                    DPadPolys[3, 1] = dy;

                    // The highlight test compares the mouse against the x values of a and b and
                    // the y values of a and d, an axis-aligned check rather than a test against
                    // the polygon.
                    if (SDL.MouseX >= ax && SDL.MouseX <= bx
                        && SDL.MouseY >= ay && SDL.MouseY <= dy)
                    {
                        OpenGL.SetColour(Theme.TransparentYellow, false);

                    }
                    else
                    {
                        OpenGL.SetColour(Theme.TransparentGrey, false);
                    }

                    OpenGL.RenderPolygon(DPadPolys);
                }

                // A grey hub of a quarter radius sits at the centre of the pad.
                OpenGL.DrawFilledCircle(x, y, r / 4, Theme.TransparentGrey, 64);
            }
            else
            {
                // Stick mode draws a purple disc with a grey disc 5 pixels smaller inside it,
                // which leaves a ring.
                OpenGL.DrawFilledCircle(x, y, r, Theme.TransparentDeepPurple, 64);
                OpenGL.DrawFilledCircle(x, y, r - 5, Theme.TransparentGrey, 32);
            }

            // Blending is switched off while the label is drawn and switched on again before the
            // knob.
            GL.Disable(All.Blend);

            // Check if we even have text
            if (text != null)
            {
                OpenGL.SetColour(System.Drawing.Color.White, false);
                Font f = Theme.DefaultFont;
                Size s = f.Measure(text);

                // The label is centred horizontally on the stick; its y is the centre plus half
                // the text height.
                f.Render(x - s.Width / 2, y + s.Height / 2, text);
            }

            // The touch keys are copied to an array so the loop reads a fixed set of keys.
            int[] t = new int[SDL.Touch.Keys.Count];
            SDL.Touch.Keys.CopyTo(t, 0);

            // See if we find any stick-related touches
            GL.Enable(All.Blend);
            foreach (int i in t)
            {
                // A coordinate of -1 marks a touch slot with no position, and those slots are
                // skipped.
                if (SDL.Touch[i].x != -1 && SDL.Touch[i].y != -1)
                {
                    // Get our offset
                    float dx = SDL.Touch[i].x - x;
                    float dy = SDL.Touch[i].y - y;
                    // The squared distance is compared with r squared, which avoids a square root.
                    float dis = dx * dx + dy * dy;

                    if (dis <= r * r)
                    {
                        OpenGL.DrawFilledCircle(x + dx, y + dy, r / 4, Theme.TransparentDarkGreenGrey, 64);
                        GL.Disable(All.Blend);
                        // The offset is normalised by r, so a touch on the rim gives a vector of
                        // length 1. Example: r = 50 with a touch 30 right and 40 down gives dis =
                        // 2500, within range, and returns (0.6, 0.8).
                        return new float[] { dx / r, dy / r };
                    }
                }
            }

            // With no touch inside the stick, the knob is drawn at the centre and null is
            // returned.
            OpenGL.DrawFilledCircle(x, y, r / 4, Theme.TransparentDarkGreenGrey, 64);

            GL.Disable(All.Blend);

            return null;
        }

        //Draws some buttons which only exist until they're drawn(no features in render push done before this point)
        public static bool DrawImmediateButton(int x1, int y1, int x2, int y2, float buffer = -1f, string text = "", bool highlight = false, bool disabled = false, bool showBackground = true)
        {
            // A button drawn and hit-tested in one call: it returns true on a left press inside
            // the rectangle during the frame it is drawn.
            string prefix = "button";
            string prefix2 = "select";

            // -1 is the marker for "use MenuOption.BUFFER".
            if (buffer == -1)
                buffer = MenuOption.BUFFER;
            // Hover uses the rectangle expanded by buffer on every side, while the click test at
            // the end uses the exact rectangle.
            bool c = (SDL.MouseX >= x1 - buffer && SDL.MouseX <= x2 + buffer && SDL.MouseY >= y1 - buffer && SDL.MouseY <= y2 + buffer);

            OpenGL.SetColour(Theme.Shadow, false);

            // The shadow pass draws the same skin offset by 3 pixels in Theme.Shadow; the "select"
            // skin is used when highlighted or hovered and not disabled, and in that case it is
            // drawn even when showBackground is false.
            if ((!highlight && !c) || disabled)
            {
                if (showBackground)
                {
                    DrawUIComponent(x1 + 3, y1 + 3, x2 + 3, y2 + 3, prefix, true, true);
                }
            }
            else
            {
                DrawUIComponent(x1 + 3, y1 + 3, x2 + 3, y2 + 3, prefix2);
            }

            // The face pass repeats the same skin choice in white at the real position, over the
            // shadow.
            OpenGL.SetColour(System.Drawing.Color.White, false);
            if ((!highlight && !c) || disabled)
            {
                if (showBackground)
                {
                    DrawUIComponent(x1, y1, x2, y2, prefix, true, true);
                }
            }
            else
            {
                DrawUIComponent(x1, y1, x2, y2, prefix2);
            }

            if (text.StartsWith("texture://"))
            {
                // Get our width and height
                string t = text.Remove(0, 10);
                Texture st = TextureManager.Instance.GetTexture(t, true);

                // The image area is the inclusive button size less 6 pixels of padding.
                int w = x2 - x1 + 1 - 6;
                int h = y2 - y1 + 1 - 6;

                int tw = st.Width;
                int th = st.Height;

                int wr = Math.Abs(w - tw);
                int hr = Math.Abs(h - th);

                int rx = -1;
                int ry = -1;

                // The axis where the image size differs most from the area is matched exactly and
                // the other axis is scaled to keep the aspect ratio. Example: area 100x40 with a
                // 200x40 texture gives wr = 100 and hr = 0, so rx = 100 and ry = 20.
                if (wr > hr)
                {
                    rx = w;
                    ry = (int)(((float)w / (float)tw) * th);
                }
                else
                {
                    ry = h;
                    rx = (int)(((float)h / (float)th) * tw);
                }

                // The scaled image is centred on the button, with integer halves of its size.
                float lx = (x1 + x2) / 2 - rx / 2;
                float ly = (y1 + y2) / 2 - ry / 2;
                float hxx = (x1 + x2) / 2 + rx / 2;
                float hyy = (y1 + y2) / 2 + ry / 2;

                GL.Enable(All.Blend);
                GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);
                GL.Enable(All.Texture2D);
                GL.BindTexture(All.Texture2D, st.ID);
                OpenGL.RenderQuad(new float[,] { { lx, ly }, { hxx, ly }, { hxx, hyy }, { lx, hyy } }, new float[,] { { 0, 0 }, { 1, 0 }, { 1, 1 }, { 0, 1 } });
                GL.Disable(All.Texture2D);
                GL.Disable(All.Blend);
            }
            else
            {
                // Just regular text
                Font f = Theme.DefaultFont;
                Size s = f.Measure(text);

                OpenGL.SetColour(Theme.DarkShadow, false);
                // A 2-pixel dark border is drawn under the label; the label goes at the same spot
                // in DarkViolet when highlighted, white otherwise.
                f.RenderBorder((x1 + x2) / 2 - s.Width / 2, (y1 + y2) / 2 + s.Height / 2, text, 2);

                if (highlight)
                {
                    OpenGL.SetColour(System.Drawing.Color.DarkViolet, false);
                }
                else
                {
                    OpenGL.SetColour(System.Drawing.Color.White, false);
                }

                f.Render((x1 + x2) / 2 - s.Width / 2, (y1 + y2) / 2 + s.Height / 2, text);
            }

            // A disabled button is still drawn, but never reports a click.
            if (disabled)
                return false;

            bool r = SDL.LeftButton && SDL.MouseX >= x1 && SDL.MouseX <= x2 && SDL.MouseY >= y1 && SDL.MouseY <= y2;

            if (r)
            {
                // Input is cleared through SDL.Clear once a click is reported.
                SDL.Clear(false, 300);
            }

            return r;
        }

        //A few different ways to draw a window which is just some boarder square for content bounds
        public static void DrawWindow(float x1, float y1, float x2, float y2, Colour colour = null)
        {
            // The framebuffer colour is multiplied by the tint's alpha and the skin colour is
            // added in full (One, SrcAlpha), which is not standard alpha blending.
            string prefix = "frame";
            GL.Enable(All.Blend);
            GL.BlendFunc(All.One, All.SrcAlpha);
            OpenGL.SetColour(colour != null ? colour : Theme.SemiTransparent, false);
            DrawUIComponent(x1, y1, x2, y2, prefix);
            GL.Disable(All.Blend);
        }

        public static void DrawFrame(float x1, float y1, float x2, float y2, Colour colour = null)
        {
            // With a colour supplied, the "white" skin is tinted by it; without one, the "frame"
            // skin uses Theme.Transparent. Standard alpha blending is used in both cases.
            string prefix = colour == null ? "frame" : "white";
            GL.Enable(All.Blend);
            GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);
            OpenGL.SetColour(colour != null ? colour : Theme.Transparent, false);
            DrawUIComponent(x1, y1, x2, y2, prefix);
            GL.Disable(All.Blend);
        }

        public static void DrawRowPrimary(int x1, int y1, int x2, int y2)
        {
            // Blending is turned off before the 0.75-alpha white tint is set.
            GL.Disable(All.Blend);
            GL.Color4(1f, 1f, 1f, 0.75f);
            string prefix = "rowprimary";

            DrawUIComponent(x1, y1, x2, y2, prefix);
        }

        public static void DrawRowAlternate(int x1, int y1, int x2, int y2)
        {
            GL.Disable(All.Blend);
            OpenGL.SetColour(System.Drawing.Color.White, false);
            string prefix = "rowalternate";

            DrawUIComponent(x1, y1, x2, y2, prefix);
        }

        public static void DrawProgress(int x1, int y1, int x2, int y2, Colour colour = null)
        {
            GL.Disable(All.Blend);
            // A null colour becomes white, and its four components go to GL.Color4 as the tint.
            if (colour == null)
                colour = Colour.White;
            GL.Color4(colour.Red, colour.Green, colour.Blue, colour.Alpha);
            string prefix = "progress";

            DrawUIComponent(x1, y1, x2, y2, prefix);
        }

        public static void DrawProgressBar(int x1, int y1, int x2, int y2, float ratio)
        {
            // The frame is 3 pixels taller than the given bar on each side, and the fill is inset
            // 4 pixels inside it.
            y1 -= 3;
            y2 += 3;
            int i = 4;
            DrawWindow(x1, y1, x2, y2);

            // The fill is drawn only when it would be at least 10 pixels wide. Example: x1 = 50,
            // x2 = 450 gives 392 usable pixels, so ratio 0.5 fills 54..250, while ratio 0.02
            // (about 7.8 pixels) draws no fill.
            if (ratio * ((x2 - x1) - 2 * i) >= 10)
            {
                DrawProgress(x1 + i, y1 + i, x1 + i + (int)(ratio * ((x2 - x1) - 2 * i)), y2 - i);
            }
        }

        public static void DrawProgressBar(int x1, int y1, int x2, int y2, float min, float max, float value)
        {
            // value is mapped into a 0..1 ratio; min equal to max divides by zero in float
            // arithmetic, which gives Infinity or NaN rather than an exception.
            DrawProgressBar(x1, y1, x2, y2, (value - min) / (max - min));
        }

        //Displays a footer to some content
        public static void ShowFooter(string msg)
        {
            //Don't render this if we are already swiped in, the actual menu option will render this
            if (GameState.SwipedIn)
                return;

            // Lines are wrapped to 75% of the inner width minus 10, then drawn as a block centred
            // on its widest line, with each line left-aligned and the block placed just above
            // SmallBottomBorder.
            OpenGL.Init2D();

            Font f = Theme.DefaultFont;
            int w = (int)(OpenGL.INNER_WIDTH * 0.75f);
            List<string> r = UICore.Split(msg, w - 10);
            int h = 15;

            int tw = 0;
            foreach (string ri in r)
            {
                // h starts at 15 and grows by each line's height plus 5; tw keeps the widest line
                // for centring.
                h += f.Measure(ri).Height + 5;
                tw = Math.Max(tw, f.Measure(ri).Width);
            }

            OpenGL.SetColour(System.Drawing.Color.White, false);

            int py = 10;
            foreach (string ri in r)
            {
                // Lines start 10 pixels below the top of the h-tall block, and each y includes the
                // line's height.
                f.Render(OpenGL.INNER_WIDTH / 2 - tw / 2 + 5, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder - h + py + f.Measure(ri).Height, ri);
                py += f.Measure(ri).Height + 5;
            }

            OpenGL.Stop2D();
        }

        public static bool Modal = false;

        // Our messages, like news about the game and how much progress you have for the challenge
        public static void ShowMessage(string msg, System.Drawing.Color c, bool isFooter = false, bool showTutorial = true, bool overlay = false)
        {
            // Don't render this if we are already swiped in, the actual menu option will render this
            if (GameState.SwipedIn)
                return;

            // Returns early while swiped in, before any 2D setup, so nothing needs undoing on that
            // path.
            OpenGL.Init2D();

            if (overlay)
            {
                // A dark copy is drawn over the whole screen twice when overlay is requested; Copy
                // keeps the shared Theme colour from being changed.
                Colour oc = Theme.Dark.Copy();
                OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, oc);
                OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, oc);
            }
            Font f = Theme.DefaultFont;

            int w = (int)(OpenGL.INNER_WIDTH * 0.75f);
            List<string> r = Split(msg, w - 10);
            int h = 15;

            int tw = 0;
            foreach (string ri in r)
            {
                h += f.Measure(ri).Height + 5;
                tw = Math.Max(tw, f.Measure(ri).Width);
            }

            // With neither footer nor tutorial, the window is centred. A footer without tutorial
            // opens a random tutorial modal and a bottom window, and with showTutorial true no
            // window is drawn at all, only text.
            if (!isFooter && !showTutorial)
                DrawWindow(OpenGL.INNER_WIDTH / 2 - w / 2, OpenGL.INNER_HEIGHT / 2 - h / 2, OpenGL.INNER_WIDTH / 2 + w / 2, OpenGL.INNER_HEIGHT / 2 + h / 2);
            else
            {
                if (!showTutorial)
                {
                    // OpenGL.state is passed as the tutorial's state.
                    Cricket.Main.Auxiliary.TutorialAux.ModalRandomTutorial(OpenGL.state);
                    DrawWindow(OpenGL.INNER_WIDTH / 2 - w / 2, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder - h, OpenGL.INNER_WIDTH / 2 + w / 2, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder);
                }
            }

            // The text tint is the caller's colour c, set after the window so the window keeps its
            // own tint.
            OpenGL.SetColour(c, false);

            int py = 10;
            foreach (string ri in r)
            {
                // Centred messages start 10 pixels below the top of a box centred on the screen;
                // footers use the bottom position that ShowFooter also uses.
                if (!isFooter)
                    f.Render(OpenGL.INNER_WIDTH / 2 - tw / 2 + 5, OpenGL.INNER_HEIGHT / 2 - h / 2 + py + f.Measure(ri).Height, ri);
                else
                    f.Render(OpenGL.INNER_WIDTH / 2 - tw / 2 + 5, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder - h + py + f.Measure(ri).Height, ri);
                py += f.Measure(ri).Height + 5;
            }

            OpenGL.Stop2D();
        }

        public static void RenderMultilineText(float x1, float y1, float x2, float y2, string text, Font f)
        {
            // Lines wrap at the box width less 20, and the block is centred on both axes using a
            // single step of the tallest line height plus 5.
            float w = x2 - x1 + 1;

            List<string> r = Split(text, (int)w - 20, f);
            int width = 0;
            int height = 0;
            for (int i = 0; i < r.Count; i++)
            {
                Size s = f.Measure(r[i]);
                height = Math.Max(height, s.Height);
                if (s.Width > width)
                    width = s.Width;
            }

            // First line y = centre - block/2 + height, where block = lines * (height + 5) - 5 is
            // halved with integer division. Example: y1 = 0, y2 = 200, three 20-pixel lines: block
            // 70, so lines draw at 85, 110 and 135.
            float y = ((y1 + y2) / 2f) - (r.Count * (height + 5) - 5) / 2 + height;
            for (int i = 0; i < r.Count; i++)
            {
                // Each line starts at the same x, computed from the widest line, so lines are
                // left-aligned inside a centred block.
                f.Render((x1 + x2) / 2f - width / 2, y + i * (height + 5), r[i], true);

            }
        }

        /// <summary>
        /// A parameterless callback that ModalMessage runs after the dialog and outside the
        /// translate.
        /// </summary>
        public delegate void RenderDelegate();

        /// <summary>
        /// Draws a single frame of a dimmed, centred dialog; scale below 1 shrinks the box for the
        /// zoom-in used by ModalMessageAsModal.
        /// </summary>
        public static void ModalMessage(string msg, int translate = 0, RenderDelegate callback = null, GameState caller = null, bool checkInput = true, bool immediate = true, System.Action callback2 = null, float scale = 1f)
        {
            // The caller's scene is drawn first so the dialog appears over it.
            if (caller != null)
                caller.RenderBackground(2, true);

            OpenGL.Init2D();

            Colour a = Theme.Dark.Copy();
            // Dimming moves toward opaque as the box shrinks. Example: Theme.Dark alpha 0.5 at
            // scale 0.5 gives 0.75; at scale 1 it is the theme's own alpha.
            a.Alpha = 1f * (1 - scale) + a.Alpha * scale;
            // The dark box is drawn twice across the full screen.
            OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, a);
            OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, a);

            Font f = Theme.DefaultFont;

            // The translate moves only the dialog and is undone before the callback runs.
            if (translate != 0)
                GL.Translate(0, translate, 0);

            // The full-size box is the inner width minus 300 by 100 pixels, both multiplied by
            // scale.
            int w = OpenGL.INNER_WIDTH - 300;
            int h = 100;

            w = (int)(w * scale);
            h = (int)(h * scale);

            int x1 = OpenGL.INNER_WIDTH / 2 - w / 2;
            int y1 = OpenGL.INNER_HEIGHT / 2 - h / 2;
            int x2 = OpenGL.INNER_WIDTH / 2 + w / 2;
            int y2 = OpenGL.INNER_HEIGHT / 2 + h / 2;

            DrawWindow(x1, y1, x2, y2, Colour.SlateGray);

            // Text appears only above three-quarters scale, fading in linearly: 0.875 gives alpha
            // 0.5 and 1 gives alpha 1.
            if (scale > 0.75f)
            {
                Colour c = new Colour(System.Drawing.Color.White);
                c.Alpha = (scale - 0.75f) / 0.25f;
                OpenGL.SetColour(c, false);

                // Text wraps at the scaled box width less 20 and is centred the same way as
                // RenderMultilineText.
                List<string> r = Split(msg, w - 20, f);
                int width = 0;
                int height = 0;
                for (int i = 0; i < r.Count; i++)
                {
                    Size s = f.Measure(r[i]);
                    height = Math.Max(height, s.Height);
                    if (s.Width > width)
                        width = s.Width;
                }

                float y = (OpenGL.INNER_HEIGHT / 2) - (r.Count * (height + 5) - 5) / 2 + height;
                for (int i = 0; i < r.Count; i++)
                {
                    f.Render(OpenGL.INNER_WIDTH / 2 - width / 2, y + i * (height + 5), r[i], true);
                }
            }

            if (translate != 0)
                GL.Translate(0, -translate, 0);

            if (callback != null)
                callback();

            OpenGL.SetColour(Colour.White, false);

            // With immediate set, the frame is presented through OpenGL.Update before 2D mode
            // ends.
            if (immediate)
                OpenGL.Update();
            OpenGL.Stop2D();
        }

        /// <summary>
        /// Shows the message with a zoom-in as a modal that closes on a click, or after one frame
        /// when checkInput is false.
        /// </summary>
        public static void ModalMessageAsModal(string msg, int translate = 0, RenderDelegate callback = null, GameState caller = null, bool checkInput = true, bool immediate = true, System.Action callback2 = null)
        {
            // Make sure our input state is clean
            SDL.Clear(true, 300);

            // If we haven't loaded yet or we don't have
            // any modals yet, just do a basic fade-in
            if (Game.Loading || Game.Loader.Count > 0 || (callback2 == null && Game.Modal.Count == 0))
            {
                // While loading, while loaders are queued, or when there is no follow-up action
                // and no other modal, the message is drawn once at full size and nothing is
                // registered.
                ModalMessage(msg, translate, callback, caller, checkInput, immediate, callback2);
                return;
            }

            // Zoom into the dialog
            float scale = 0.1f;
            float speed = 1.1f;
            // Declared before assignment so the lambda can capture the variable and remove its own
            // modal.
            System.Action modal1 = null;
            modal1 = Game.AddModal(() =>
            {
                ModalMessage(msg, translate, callback, caller, checkInput, immediate, callback2, scale);
                scale += 0.1f * speed * Math.Max(1.5f, GameInstance.ActiveInstance.lastDelta);
                if (scale > 1f)
                    scale = 1f;
                speed *= 1.1f;

                // Close the message on a click/keydown
                if (SDL.LeftButton || !checkInput)
                {
                    // On close, input is cleared, the modal removes itself, and then callback2
                    // runs if given.
                    SDL.Clear(false, 300);
                    Game.RemoveModal(modal1);
                    if (callback2 != null)
                        callback2();
                }
            }, false);
        }

        // Spinner stuff
        public static float LoaderStipples = 0f;

        public static bool ShouldUpdateLoader
        {
            get
            {
                // True once LoaderSpeed milliseconds have passed since the last animation step.
                return (DateTime.Now.Subtract(LastLoaderUpdate).TotalMilliseconds >= LoaderSpeed);
            }
        }
        /// <summary>
        /// Set when the class is first used and reset at each loader step.
        /// </summary>
        public static DateTime LastLoaderUpdate = DateTime.Now;
        /// <summary>
        /// Milliseconds between loader animation steps.
        /// </summary>
        public static int LoaderSpeed = 333;
        /// <summary>
        /// Steps through 0..7, advanced with each loader update.
        /// </summary>
        public static int LoaderFrame = 0;

        /// <summary>
        /// Holds one to three dots, rebuilt from stippleCount at each step.
        /// </summary>
        public static string stipples = "";
        public static int stippleCount = 0;

        public static bool ShowedLoader = false;
        /// <summary>
        /// Draws the dotted loader once and then returns early on later calls, since nothing in
        /// this class sets ShowedLoader back to false.
        /// </summary>
        public static void ShowLoader(bool overlay = false, bool overwrite = true)
        {
            // Make sure we only show one loader
            if (ShowedLoader)
                return;
            ShowedLoader = true;

            // The top state records that a loader was shown, but only outside modal and loader
            // callbacks and when the active instance has at least one state.
            if (!MainActivity.game.inModal && !MainActivity.game.inLoader && GameInstance.ActiveInstance != null && GameInstance.ActiveInstance.State != null && GameInstance.ActiveInstance.State.Count > 0)
                GameInstance.ActiveInstance.PeekIntoState.showedLoader = true;

            // Check if we should update our loader animation
            if (DateTime.Now.Subtract(LastLoaderUpdate).TotalMilliseconds >= LoaderSpeed)
            {
                // stippleCount cycles 0, 1, 2, giving ".", ".." and "..."; the first step moves it
                // to 1, so two dots show first.
                stippleCount = (stippleCount + 1) % 3;
                stipples = ".";

                for (int i = 0; i < stippleCount; i++)
                {
                    stipples += ".";
                }

                // Draw our loader image
                LoaderFrame = (LoaderFrame + 1) % 8;

                // Update our tick
                LastLoaderUpdate = DateTime.Now;
            }

            // 2D mode is entered with true here, unlike the plain Init2D used by the message
            // methods.
            OpenGL.Init2D(true);

            OpenGL.SetColour(System.Drawing.Color.White, false);

            // With overwrite set, the swiped screen is drawn first and the dots go on top of it.
            if (overwrite)
                GameState._RenderSwiped();

            Font f = Theme.HeaderFont;
            Size stippleSize = f.Measure(stipples);
            OpenGL.SetColour(System.Drawing.Color.White, false);
            // The dots are centred horizontally and drawn 5 pixels below the vertical centre plus
            // half their height.
            f.Render(OpenGL.INNER_WIDTH / 2 - stippleSize.Width / 2, OpenGL.INNER_HEIGHT / 2 + stippleSize.Height / 2 + 5, stipples);

            OpenGL.Stop2D();
        }

        /// <summary>
        /// Holds the most recent message given to ShowProgress.
        /// </summary>
        public static string ProgressMsg = null;
        /// <summary>
        /// Draws a whole progress frame and presents it; total of 0 or less shows an empty bar with
        /// the message instead of a filled one.
        /// </summary>
        public static void ShowProgress(int count, int total, string msg = "Doing some plumbing", bool render = true, bool immediate = false, bool showLoader = false, bool overwrite = true)
        {
            // Make sure we have something to render into
            if (render == false || !OpenGL.Started)
                return;

            // Game.FirstState supplies the state that performs the swipe transition.
            GameState state = Game.FirstState;

            ProgressMsg = msg;

            // Progress is drawn only once the screen is swiped in: while a swipe is running the
            // call is dropped, otherwise a swipe is started that calls ShowProgress again with the
            // same arguments when it completes.
            if (state != null && !GameState.SwipedIn)
            {
                if (GameState.Swiping)
                    return;
                state.ModalSwipeIn(() => 
                {
                    ShowProgress(count, total, msg, render, immediate, showLoader, overwrite);
                }, "swipe-processing");
                return;
            }

            // The colour buffer is cleared and OpenGL.state is set to null, so the tutorial call
            // below receives null.
            OpenTK.Graphics.ES11.GL.Clear(OpenTK.Graphics.ES11.ClearBufferMask.ColorBufferBit);
            OpenGL.state = null;

            OpenGL.Init2D(true);

            if (showLoader)
            {
                ShowLoader(false, overwrite);
            }
            else
            {
                if (GameInstance.ActiveInstance == null)
                {
                    TutorialAux.ModalRandomTutorial(OpenGL.state);
                }
                if (GameInstance.ActiveInstance != null)
                {
                    GameState._RenderSwiped();
                }
            }

            // immediate runs the first queued modal right away; otherwise a later render is
            // requested by setting Game.shouldRender.
            if (immediate)
            {
                if (Game.Modal.Count > 0)
                {
                    Game.Modal[0]();
                }
            }
            else
            {
                Game.shouldRender = true;
            }

            if (total > 0)
            {
                // The bar spans the inner width less 50 pixels on each side, 30 pixels tall, just
                // above SmallBottomBorder; count and total become the ratio through the min/max
                // overload.
                DrawProgressBar(50, OpenGL.INNER_HEIGHT - 30 - Theme.SmallBottomBorder, OpenGL.INNER_WIDTH - 50, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder, 0, total, count);

                if (msg == null || msg.Length == 0)
                {
                    // An empty or null message gets the default text.
                    msg = "Doing some plumbing";
                }
                Font f = Theme.DefaultFont;
                Size tSize = f.Measure(msg);
                OpenGL.SetColour(System.Drawing.Color.White, false);
                // The message is centred on the bar's vertical middle, 15 pixels above
                // SmallBottomBorder.
                f.Render(OpenGL.INNER_WIDTH / 2 - tSize.Width / 2, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder - 15 + tSize.Height / 2, msg);
            }
            else
                _ShowFooter(msg);

            // Also call events
            DoEvents();
            
            // The frame is presented here, before 2D mode ends.
            OpenGL.Update();

            OpenGL.Stop2D();
        }

        public static void _ShowFooter(string msg = null)
        {
            // min 0, max 1 and value 0 give a ratio of 0, so only the empty bar is drawn.
            DrawProgressBar(50, OpenGL.INNER_HEIGHT - 30 - Theme.SmallBottomBorder, OpenGL.INNER_WIDTH - 50, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder, 0, 1, 0);
            // Same fallback text and placement as the message under the filled bar in
            // ShowProgress.
            if (msg == null || msg.Length == 0)
            {
                msg = "Doing some plumbing";
            }
            Font f = Theme.DefaultFont;
            Size tSize = f.Measure(msg);
            OpenGL.SetColour(System.Drawing.Color.White, false);
            f.Render(OpenGL.INNER_WIDTH / 2 - tSize.Width / 2, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder - 15 + tSize.Height / 2, msg);

        }

        /// <summary>
        /// One counter shared by every Blink call, so two blinking labels share the same on/off
        /// cycle.
        /// </summary>
        public static float total = 0;

        // Blinky new button
        public static void Blink(string text, int xOfs = 0, int yOfs = 0)
        {
            // Each call adds at least 1.76 units, scaled by 5 while visible and by 2.5 while
            // hidden.
            float add = Math.Max(1.76f, GameAux.GetLastDelta());
            // The counter is incremented before the test. Example with small deltas: +8.8 per
            // frame shows the ribbon for 11 frames up to 96.8, then +4.4 per frame keeps it hidden
            // for roughly seven frames until total passes 132 and is reset to 0.
            total += add * (total < 100 ? 5f : 2.5f);

            if (total < 100)
            {
                // With scaling on, layout uses the inner virtual size; otherwise it uses the real
                // surface size.
                int w = OpenGL.DoScale ? OpenGL.INNER_WIDTH : OpenGL.Width;
                int h = OpenGL.DoScale ? OpenGL.INNER_HEIGHT : OpenGL.Height;

                Font f = Theme.DefaultFont;
                Size s = f.Measure(text);

                OpenGL.SetColour(Theme.DarkShadow, false);
                // x1 equals x2 and y1 equals y2 together with centered = true, so the ribbon is
                // drawn at its own size centred on that point, with a shadow copy offset by 3
                // pixels.
                UICore.RenderTexture(w / 2 + xOfs + 3, h - 2 - yOfs - s.Height / 2 + 3, w / 2 + xOfs + 3, h - 2 - yOfs - s.Height / 2 + 3,
                    "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "ribbon.png", false, true, true, true);

                OpenGL.SetColour(Colour.White, false);
                UICore.RenderTexture(w / 2 + xOfs, h - 2 - yOfs - s.Height / 2, w / 2 + xOfs, h - 2 - yOfs - s.Height / 2,
                    "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "ribbon.png", false, true, true, true);

                OpenGL.SetColour(Theme.DarkShadow, false);
                // The text moves by +xOfs like the ribbon, so the two stay lined up.
                f.RenderBorder(w / 2 - s.Width / 2 + xOfs, h - 2 - yOfs, text, 2);

                OpenGL.SetColour(System.Drawing.Color.White, false);
                f.Render(w / 2 - s.Width / 2 + xOfs, h - 2 - yOfs, text);
            }
            if (total > 132)
                total = 0;
        }

        /// <summary>
        /// Set while a PauseWithInterrupt loader is active and cleared when it finishes or is
        /// interrupted by escape.
        /// </summary>
        public static bool Paused = false;
        /// <summary>
        /// Registers a loader that keeps the screen up until duration is reached or a key or click
        /// interrupts, then runs the callback; escape with a state opens the in-game menu instead
        /// and skips the callback.
        /// </summary>
        public static void PauseWithInterrupt(int duration, GameState state = null, bool forceOverlay = false, System.Action callback = null)
        {
            Paused = true;
            int count = 0;
            bool block = true;

            // Declared first so the lambda can remove itself; it is also set to null on escape so
            // the finish branch cannot run.
            System.Action loader1 = null;
            loader1 = Game.AddLoader(() =>
            {
                // Count up
                if (count < duration)
                {
                    if (state != null)
                    {
                        // With a state, its background is redrawn; without one, the swiped screen
                        // is drawn and posted directly, and shouldRender is cleared so it is not
                        // drawn a second time.
                        state.RenderBackground(1, forceOverlay);
                    } else
                    {
                        OpenGL.Init2D();
                        GameState._RenderSwiped();
                        OpenGL.Stop2D();
                        OpenGL.Post();
                        Game.shouldRender = false;
                    }

                    // Keys and clicks are ignored while dragging, including the previous frame's
                    // drag state.
                    if (!SDL.dragging && !SDL.oldDragging)
                    {
                        if (SDL.KeyPressed || SDL.LeftButton || SDL.RightButton)
                        {
                            if (!SDL.Key(SDL.SDLK_ESCAPE))
                            {
                                // A non-escape key or a click jumps count to duration, so the next
                                // invocation takes the finishing branch.
                                count = duration;
                                return;
                            }
                        }
                    }

                    // Check escape for going to pause menu
                    if (SDL.Key(SDL.SDLK_ESCAPE) && state != null)
                    {
                        Game.shouldRender = false;
                        Game.RemoveLoader(loader1);
                        loader1 = null;
                        Paused = false;

                        state.Parent.CheckIngameMenu();
                        return;
                    }

                    // count advances by 5 on each invocation, next to a Game.Sleep(5), and is
                    // compared against duration.
                    Game.Sleep(5);
                    count += 5;
                }
                else
                {
                    if (loader1 != null)
                    {
                        Game.shouldRender = false;
                        // Finishing clears input, lowers Paused and removes the loader before
                        // running the callback.
                        SDL.Clear(false, 300);
                        Paused = false;
                        Game.RemoveLoader(loader1);
                        if (callback != null)
                            callback();
                    }
                }
            });
        }
    }
}
