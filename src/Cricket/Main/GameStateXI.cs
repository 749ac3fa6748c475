/*
 * Shows the match XI screen: each team's flag, its name, and one row per player with a role icon
 * and a shortened name, with the career player highlighted. ProcessVisual draws the two teams side
 * by side at a quarter and three quarters of the screen width. RenderFlag draws one flag quad from
 * a sprite sheet, and GetIcon picks each player's role icon. ProcessInput only clears the
 * first-run flag and handles back. DrawHeader is a public static helper that draws a titled
 * window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Utility.Graphics;
using Utility.Input;

using OpenTK.Graphics.ES11;

using Cricket.Main.GameObject;
using Resources.Fonts;
using Resources.Sprites;
using Resources.Textures;
using Cricket.Main.UI;

using Font = Resources.Fonts.Font;

namespace Cricket.Main
{
    [Serializable()]
    public class GameStateXI : GameStateMenu
    {
        #region Variables
        /// <summary>
        /// Set here and not read in the code shown.
        /// </summary>
        private int stage = 2;

        private List<MenuSlider> t1s = new List<MenuSlider>();
        private List<float> t1v = new List<float>();
        private List<MenuSlider> t2s = new List<MenuSlider>();
        private List<float> t2v = new List<float>();

        private float sX;
        private float sY;

        private float shake;
        private int pool;

        /// <summary>
        /// Set when the state is built and not read in the code shown.
        /// </summary>
        private DateTime start;

        private float timer1;
        private float[][][] point1;
        private float timer2;
        private float[][][] point2;

        private int step;
        private DateTime lastCheck = DateTime.Now;
        private bool waitForUpdate = true;
        #endregion

        public GameStateXI()
        {
            enterAnimate = false;

            shouldAnimate = false;

            start = DateTime.Now;

            firstRun = true;
        }

        public override void ProcessInput(float ms)
        {
            bool first = firstRun;
            if (firstRun)
            {
                firstRun = false;
            }


            ProcessESC(false);
        }

        #region Draw
        /// <summary>
        /// Draws the first frame of the team's flag animation as a textured quad centred on x with
        /// its top at y. Each half-width is 16 times size, and the height is also 16 times size.
        /// Example: size 2 gives a 64 by 32 px flag. timer grows by ms on each call, but only frame
        /// 0 is drawn.
        /// </summary>
        private void RenderFlag(float x1, float y1, int size, ref float[][][] point, string t1, ref float timer, float ms)
        {
            int x = (int)x1;
            int y = (int)y1;
            int side = 32;
            float maxFrames = 4f;
            float fps = 45f;

            timer += ms;

            string spriteSheetName = "flags";
            string animation = TeamManager.Instance.TeamList[t1].Animation;

            OpenGL.SetColour(System.Drawing.Color.White);

            var sheet = SpritesheetManager.Instance.GetSpriteSheet(spriteSheetName);
            // The frame's pixel corners are divided by the texture size to get 0 to 1 texture
            // coordinates. Texturing is switched off again after the quad so later untextured
            // drawing is not affected.
            var texture = TextureManager.Instance.GetTexture(sheet.Texture, true, 1f);

            GL.Enable(All.Texture2D);
            GL.BindTexture(All.Texture2D, texture.ID);

            var frame = sheet.Sprites[spriteSheetName].Animations[animation].Frames[0];
            float u1 = frame.X1;
            float v1 = frame.Y1;
            float u2 = frame.X2;
            float v2 = frame.Y2;
            float texWidth = texture.Width;
            float texHeight = texture.Height;

            int left = x - side / 2 * size;
            int top = y;
            int right = x + side / 2 * size;
            int bottom = top + side / 2 * size;

            OpenGL.RenderQuad(
                new float[,] { { left, top }, { right, top }, { right, bottom }, { left, bottom } },
                new float[,] { { u1 / texWidth, v1 / texHeight }, { u2 / texWidth, v1 / texHeight }, { u2 / texWidth, v2 / texHeight }, { u1 / texWidth, v2 / texHeight } });

            GL.Disable(All.Texture2D);
        }

        /// <summary>
        /// Both edges move 35 px inward, then the box is widened evenly if it cannot hold the text
        /// plus 50 px. Example: x1 100 and x2 300 become 135 and 265, a width of 131. A 120 px
        /// title needs 170, so dif is 39 and the edges become 116 and 284, with integer halving
        /// losing 1 px. The title is centred in the box.
        /// </summary>
        public static void DrawHeader(string header, int x1, int y1, int x2)
        {
            x1 += 35;
            x2 -= 35;

            Font f = Theme.DefaultFont;
            Size s = f.Measure(header);

            int width = x2 - x1 + 1;

            if (width < s.Width + 50)
            {
                int dif = s.Width + 50 - width;
                x1 -= dif / 2;
                x2 += dif / 2;
            }

            int height = s.Height + 20;
            int halfHeight = height / 2;

            // The box starts half a height below y1 and is one full height tall.
            y1 += halfHeight;
            int y2 = y1 + height;

            OpenGL.SetColour(Colour.White);
            UICore.DrawWindow(x1, y1, x2, y2);
            Theme.DefaultFont.Render((x1 + x2) / 2 - s.Width / 2, (y1 + y2) / 2 + s.Height / 2, header);
        }

        /// <summary>
        /// Role flags come from the player's description: bowler means Skill of at least 40 and
        /// batsman means Timing of at least 40. A keeper who only bowls gets the plain keeper icon.
        /// A non-keeper who neither bats nor bowls gets the batsman icon.
        /// </summary>
        private string GetIcon(string name)
        {
            // Throws if the name has no entry in the description list, since the lookup is a plain
            // indexer.
            PlayerDescription pd = PlayerDescriptionManager.Instance.List[name];

            bool keeper = pd.Keeper;
            bool bowler = pd.Skill >= 40f;
            bool batsman = pd.Timing >= 40f;

            if (keeper)
            {
                if (bowler && batsman)
                {
                    return "icon_superallrounder";
                }
                else if (batsman)
                {
                    return "icon_keeperbatsman";
                }
                else
                {
                    return "icon_keeper";
                }
            }
            else
            {
                if (batsman)
                {
                    if (bowler)
                    {
                        return "icon_allrounder";
                    }
                    else
                    {
                        return "icon_batsman";
                    }
                }
                else
                {
                    if (bowler)
                    {
                        return "icon_bowler";
                    }
                    else
                    {
                        return "icon_batsman";
                    }
                }
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (fadedOut)
            {
                return;
            }

            BackgroundManager.Instance.Draw(this, true);

            Font f = Theme.DefaultFont;

            UIHeaderManager.Instance.ShowHeader("MATCH XI", true, "Back", true, () => ForceESC());

            string team1 = Parent.BattingTeam;
            string team2 = Parent.BowlingTeam;

            // Flags are centred at a quarter and three quarters of the width, 65 px from the top,
            // at size 2.
            RenderFlag(OpenGL.INNER_WIDTH / 4, 65, 2, ref point1, team1, ref timer1, ms);
            RenderFlag(OpenGL.INNER_WIDTH * 3 / 4, 65, 2, ref point2, team2, ref timer2, ms);


            // count is the row pitch in pixels: the height below y 150, less 10 px, split into 12
            // rows.
            int count = (OpenGL.INNER_HEIGHT - 10 - 140) / 12;

            int width1 = 0;
            int width2 = 0;

            // First pass only measures the shortened names so both columns can share one row
            // width. Both teams are read with the same index i, so the second team must list at
            // least as many players as the first.
            for (int i = 0; i < TeamManager.Instance.TeamList[team1].Players.Count; i++)
            {
                // A name with several words keeps only the first letter of the first word.
                // Example: "First Middle Last" becomes "F Middle Last". A one-word name is used as
                // it is.
                string[] split = TeamManager.Instance.TeamList[team1].Players[i].Split(' ');

                string name;
                if (split.Length > 1)
                {
                    name = "";
                    name += split[0][0].ToString();
                    for (int k = 1; k < split.Length; k++)
                    {
                        name += " " + split[k];
                    }
                }
                else
                {
                    name = TeamManager.Instance.TeamList[team1].Players[i];
                }


                split = TeamManager.Instance.TeamList[team2].Players[i].Split(' ');

                string name2;
                if (split.Length > 1)
                {
                    name2 = "";
                    name2 += split[0][0].ToString();
                    for (int k = 1; k < split.Length; k++)
                    {
                        name2 += " " + split[k];
                    }
                }
                else
                {
                    name2 = TeamManager.Instance.TeamList[team2].Players[i];
                }


                Size textSize = f.Measure(name);
                if (textSize.Width > width1)
                {
                    width1 = textSize.Width;
                }
                textSize = f.Measure(name2);
                if (textSize.Width > width2)
                {
                    width2 = textSize.Width;
                }
            }

            // Both columns use the widest name plus 50 px, which leaves room for the icon.
            int max = Math.Max(width1, width2) + 50;

            OpenGL.SetColour(Colour.White);

            OpenGL.SetColour(Colour.White);

            OpenGL.SetColour(Colour.White);
            Font f2 = Theme.HeaderFont;

            Size textSize2 = f2.Measure("P");

            // Team names in the header font are centred under their flags. Their baseline is 125
            // plus the height of "P".
            f2.Render(OpenGL.INNER_WIDTH / 4 - f2.Measure(team1).Width / 2, 125 + textSize2.Height, team1);
            f2.Render(OpenGL.INNER_WIDTH * 3 / 4 - f2.Measure(team2).Width / 2, 125 + textSize2.Height, team2);


            // The row whose full player name equals this name is drawn in yellow in either team.
            string player = Parent.FindCareerPlayer();


            // All rows are shifted down 5 px, and the matching translate after the loop undoes it.
            // Without that, everything drawn later would stay offset.
            GL.Translate(0, 5, 0);
            for (int i = 0; i < TeamManager.Instance.TeamList[team1].Players.Count; i++)
            {
                string[] split = TeamManager.Instance.TeamList[team1].Players[i].Split(' ');

                string name;
                if (split.Length > 1)
                {
                    name = "";
                    name += split[0][0].ToString();
                    for (int k = 1; k < split.Length; k++)
                    {
                        name += " " + split[k];
                    }
                }
                else
                {
                    name = TeamManager.Instance.TeamList[team1].Players[i];
                }


                split = TeamManager.Instance.TeamList[team2].Players[i].Split(' ');

                string name2;
                if (split.Length > 1)
                {
                    name2 = "";
                    name2 += split[0][0].ToString();
                    for (int k = 1; k < split.Length; k++)
                    {
                        name2 += " " + split[k];
                    }
                }
                else
                {
                    name2 = TeamManager.Instance.TeamList[team2].Players[i];
                }


                float left = OpenGL.INNER_WIDTH / 4 - max / 2 - 10 + 5;
                float right = OpenGL.INNER_WIDTH / 4 + max / 2 + 10 - 5;

                // Each row's box runs from 1 px below its slot top to the end of the slot. The
                // icon is centred on the box, and the name is offset 25 px to the right of the
                // icon.
                float top = 150 + i * count - 2 + 3;
                float bottom = 150 + i * count + 2 + count - 2;

                UICore.DrawWindow(left, top, right, bottom);
                if (player != null && TeamManager.Instance.TeamList[team1].Players[i] == player)
                {
                    OpenGL.Color3(1f, 1f, 0f);
                }
                else
                {
                    OpenGL.SetColour(Colour.White);
                }
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", GetIcon(TeamManager.Instance.TeamList[team1].Players[i]), 0, left + 5, (top + bottom) / 2 - 8, true, true);
                Theme.DefaultFont.Render(left + 5 + 25, 150 + i * count + count / 2 + textSize2.Height / 2 - 2, name);
                OpenGL.SetColour(Colour.White);

                left = OpenGL.INNER_WIDTH * 3 / 4 - max / 2 - 10 + 5;
                right = OpenGL.INNER_WIDTH * 3 / 4 + max / 2 + 10 - 5;
                // The second column uses the same top and bottom as the first, so the rows line
                // up.
                UICore.DrawWindow(left, 150 + i * count - 2 + 3, right, 150 + i * count + 2 + count - 2);
                if (player != null && TeamManager.Instance.TeamList[team2].Players[i] == player)
                {
                    OpenGL.Color3(1f, 1f, 0f);
                }
                else
                {
                    OpenGL.SetColour(Colour.White);
                }
                SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", GetIcon(TeamManager.Instance.TeamList[team2].Players[i]), 0, left + 5, (top + bottom) / 2 - 8, true, true);
                Theme.DefaultFont.Render(left + 5 + 25, 150 + i * count + count / 2 + textSize2.Height / 2 - 2, name2);
                OpenGL.SetColour(Colour.White);
            }
            GL.Translate(0, -5, 0);


            RenderCursor();

            RenderBack(ms);

            // faded triggers a single modal fade-in and is then cleared so it does not run again.
            if (faded)
            {
                faded = false;
                ModalRenderFadeIn();
            }
        }
        #endregion
    }
}
