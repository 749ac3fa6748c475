/*
 * Draws a full-width title bar, 50 units high, across the top of the screen with the title text
 * centred and shadowed. The text slides horizontally: AnimateIn and AnimateOut each move X right
 * by an accelerating Speed and return true while the movement is still under way, and Reset
 * restores the starting speed between animations. Finalise puts the text back at its rest
 * position.
 */
using System.Drawing;
using Resources.Fonts;
using Utility.Graphics;
using Font = Resources.Fonts.Font;

namespace Cricket.Main.UI
{
    public class UIHeader
    {
        static int HEADER_FIX = 3;
        public static int HEADER_HEIGHT
        {
            get
            {
                return 50;
            }
        }

        public int X;
        public int TargetX;
       public float Y;
        public string Header;
        public int Speed;

        public UIHeader(string _header, int _y = 0)
        {
            Header = _header;
            TargetX = 0;
            Y = _y;

            // Starts one full screen width to the left, out of view, so AnimateIn slides it in to
            // TargetX.
            X = -OpenGL.INNER_WIDTH;
            Speed = 50;
        }

        public bool AnimateIn()
        {
            bool anim = false;

            X += Speed;
            // Speed grows by 12.5% per call and is truncated to an int: 50, 56, 63, 70 and so on.
            Speed = (int)(Speed * 1.125f);

            // Overshoot is clamped to TargetX, and false is returned from then on.
            if (X > TargetX)
                X = TargetX;
            else
                anim = true;

            return anim;
        }

        public void Reset()
        {
            Speed = 50;
        }

        /// <summary>
        /// Keeps moving right from the current X with the current Speed and clamps just past the
        /// right edge; Speed is not reset here, so call Reset first for the slide-out to start
        /// slow.
        /// </summary>
        public bool AnimateOut()
        {
            bool anim = false;

            X += Speed;
            Speed = (int)(Speed * 1.125f);

            if (X > OpenGL.INNER_WIDTH + 1)
                X = OpenGL.INNER_WIDTH + 1;
            else
                anim = true;

            return anim;
        }

        public void Finalise()
        {
            X = 0;
            Y = 0;
        }

        public void Draw(bool left, bool right)
        {
            OpenGL.SetColour(Color.Black);
            OpenGL.RenderPolygon(new float[,] {
                {0,0}, {OpenGL.INNER_WIDTH,0},
                {OpenGL.INNER_WIDTH,HEADER_HEIGHT}, {0,HEADER_HEIGHT}
            });
            OpenGL.SetColour(Color.White);
            UICore.RenderTexture(0, 0, OpenGL.INNER_WIDTH, HEADER_HEIGHT, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "header.png", false, false, true);

            int headerHeight = HEADER_HEIGHT;
            // Headers under 25 characters use the title font, 25 to 39 use the header font, and 40
            // or more use HeaderFont75.
            Font font = Header.Length < 25 ? Theme.TitleFont : Header.Length < 40 ? Theme.HeaderFont : Theme.HeaderFont75;

            Size size = font.Measure(Header);

            OpenGL.SetColour(Theme.DarkShadow);
            // The shadow copy is drawn 2 units up and to the left in the dark shadow colour before
            // the white text, which covers most of it.
            font.Render(X + OpenGL.INNER_WIDTH / 2 - size.Width / 2f - 2, (Y + (headerHeight / 2) + (size.Height / 2f) - HEADER_FIX) - 2, Header, false);
            OpenGL.SetColour(Color.White);
            font.Render(X + OpenGL.INNER_WIDTH / 2 - size.Width / 2f, (Y + (headerHeight / 2) + (size.Height / 2f) - HEADER_FIX), Header, false);
        }
    }
}
