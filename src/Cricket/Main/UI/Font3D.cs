/*
 * Draws text as a row of 3D letter models, one model per supported character. Models and their
 * widths are loaded into static caches on the first GetWidth or Render call and are then shared by
 * all later calls. Both methods turn unsupported characters into hyphens and advance each letter
 * by its width plus 0.15 and each space by 1, so a measured width matches the rendered layout.
 */
using System;
using System.Collections.Generic;
using Cricket.Utility.Maths;
using Resources.Models;
using Utility.Graphics;

namespace Cricket.Main.UI
{
    public class Font3D
    {
        static bool Bootstrapped = false;
        /// <summary>
        /// Filled once by Bootstrap with one entry per character in chars; lookups for any other
        /// character would fail, which is why text is mapped onto chars first.
        /// </summary>
        static Dictionary<char, AnimatedModel> Model = new Dictionary<char, AnimatedModel>();
        static Dictionary<char, float> Width = new Dictionary<char, float>();
        static string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-";

        /// <summary>
        /// For each supported character, loads its model, raises only the hyphen to a vertical
        /// centre, prepares the base frame, applies the shadow and face colours, drops the texture
        /// and stores the model's X size as its advance width.
        /// </summary>
        static void Bootstrap()
        {
            foreach (char c in chars)
            {
                AnimatedModel model = new AnimatedModel("models" + Game.PATH_SEPARATOR + "text" + Game.PATH_SEPARATOR + c + ".cc3d", new float[] { 1, 1, 1 }, false, false);
                if (c == '-')
                    model.CenterY();

                // To fix mirroring (the font models are stored mirrored on the X axis for some weird reason - but currently functioning at least)
                model.Scale(new Vector3D(1, -1, 1));

                model.Prepare();
                model.Animations["base"].Frames[0].PrepareVertices(model.Animations["base"].Frames[0].vertexList, false);
                model.SetColour(Theme.DarkShadow, Colour.SoftWhite); // First black for shadow
                model.Texture = null;

                Width[c] = model.GetDimensions().X;
                Model[c] = model;
            }
            Bootstrapped = true;
        }

        /// <summary>
        /// Example with every letter 1 wide: "AB C" gives 1.15 + 1.15 + 1 + 1.15 = 4.45, and
        /// removing one trailing 0.15 gap leaves 4.3. An empty string returns -0.15.
        /// </summary>
        public static float GetWidth(string text)
        {
            if(Bootstrapped == false)
                Bootstrap();

            float width = 0.0f;

            string fixedText = "";
            // Lowercase input is upper-cased first, so it measures like the capital letters.
            foreach (char c in text.ToUpper()) // Replace all unknown characters with hyphens
            {
                if (c != ' ' && chars.IndexOf(c) == -1)
                    fixedText += '-';
                else
                    fixedText += c;
            }

            foreach (char c in fixedText)
            {
                if (c != ' ')
                    width += Width[c] + 0.15f;
                else
                    width += 1;
            }

            return width - 0.15f;
        }

        public static void Render(float x, float y, string text, float sx = 100.0f, float sy = 100.0f, float sz = 100.0f)
        {
            if (Bootstrapped == false)
                Bootstrap();

            // Letters are turned half a turn about Y and tilted slightly, and they sit at depth 6
            // in front of a camera at y -10 looking at the origin with Z up; screen x maps to
            // world X and screen y to world Z.
            Vector3D rotation = new Vector3D(0, (float)Math.PI, 0.05f);
            Vector3D position = new Vector3D(x, 6, y);
            OpenGL.Init3D(60.0f, 1.0f, 10000.0f);
            GameInstance.ActiveInstance.LookAt(0, -10, 0, 0, 0, 0, 0, 0, 1);

            // Generate fixed text with hyphens
            string fixedText = "";
            foreach (char c in text.ToUpper()) // Replace all unknown characters with hyphens
            {
                if (c != ' ' && chars.IndexOf(c) == -1)
                    fixedText += '-';
                else
                    fixedText += c;
            }

            foreach (char c in fixedText)
            {
                if (c != ' ')
                {
                    AnimatedModel letter = Model[Java.Lang.Character.ToUpperCase(c)];

                    // The hyphen is lifted 0.75 only while it is drawn and lowered again straight
                    // after, so later letters keep the shared baseline.
                    if (c == '-')
                        position.Y += 0.75f;

                    letter.Render3D(null, rotation, position, "base", 0, false);

                    if (c == '-')
                        position.Y -= 0.75f;

                    position.X += Width[c] + 0.15f;
                }
                else
                    position.X += 1;
            }
            // Closes the 3D setup opened by Init3D at the top of this method.
            OpenGL.Stop3D();
        }
    }
}
