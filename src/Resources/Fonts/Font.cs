/*
 * Draws text with a bitmap font whose metrics give each of 256 character codes a texel position in
 * the font texture (loc) and a glyph size (dim). Render turns a string into one textured quad per
 * character through AddChar, which fills static vertex and texture-coordinate arrays shared by
 * every Font and counts the quads in the static CHARS. RenderLists then draws all of them in one
 * call. For each string, ResetChars, the AddChar calls and RenderLists must run in that order
 * before the next string starts. Measure sums the same advances as Render without drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OpenTK.Graphics.ES11;
using Cricket.Main;
using Cricket.Utility;
using Resources.Logs;
using Resources.Textures;
using Utility.Graphics;

namespace Resources.Fonts {
    [System.Serializable()]
    public class Font {

        // variables
        public static float[] currentColour = new float[4];
        public bool forceCaps = false;
        public string filename;
        int[] textureID = null;
        int fontWidth = 0;
        int textureWidth = 0;
        int textureHeight = 0;
        /// <summary>
        /// Keyed by character code; each value is {width, height} in texture pixels, used as the
        /// quad size and, minus one, as the pen advance.
        /// </summary>
        Dictionary<int, int[]> dim;
        Dictionary<int, int[]> loc;

        /// <summary>
        /// Six rows per character, for two triangles with unshared corners. They are allocated once
        /// on first use, sized from MAX_LEN at that time, and reused by every Font. triList row i
        /// is always the triangle {3i, 3i+1, 3i+2}, which matches the order AddChar writes
        /// vertices.
        /// </summary>
        public static float[,] vertexList = null;
        public static float[,] texCoordList = null;
        public static ushort[,] triList = null;
        /// <summary>
        /// Render must not be given a string longer than this.
        /// </summary>
        public static int MAX_LEN = 512;
        private static int CHARS = 0;

        public float resize = 1;

        public Font(){
        }

        public int ReduceBorders { get; set; } 

        private void InitLists() {
            if (null == vertexList)
                vertexList = new float[MAX_LEN * 6, 2];
            if (null == triList) {
                triList = new ushort[MAX_LEN * 2, 3];
                for (ushort i = 0; i < MAX_LEN * 2; i++) {
                    triList[(int)i, 0] = (ushort)(i * 3);
                    triList[(int)i, 1] = (ushort)(i * 3 + 1);
                    triList[(int)i, 2] = (ushort)(i * 3 + 2);
                }
            }
            if (null == texCoordList)
                texCoordList = new float[MAX_LEN * 6, 2];
        }

        private void ResetChars() {
            InitLists();
            CHARS = 0;
        }

        private void AddChar(float x, float y, char c) {
            // char is never negative, so Abs has no effect; codes above 255 wrap, e.g. 321 maps to
            // 65.
            int i = Math.Abs((int)c) % 256;
            float tx = (float)loc[i][0] / (float)textureWidth;
            float ty = (float)loc[i][1] / (float)textureHeight;
            float tw = (float)(dim[i][0] + 1) / (float)textureWidth;
            float th = (float)(dim[i][1] + 1) / (float)textureHeight;

            int j = CHARS * 6;
            texCoordList[j, 0] = tx; texCoordList[j, 1] = ty;
            texCoordList[j + 1, 0] = tx + tw; texCoordList[j + 1, 1] = ty;
            texCoordList[j + 2, 0] = tx + tw; texCoordList[j + 2, 1] = ty + th;
            texCoordList[j + 3, 0] = tx; texCoordList[j + 3, 1] = ty;
            texCoordList[j + 4, 0] = tx + tw; texCoordList[j + 4, 1] = ty + th;
            texCoordList[j + 5, 0] = tx; texCoordList[j + 5, 1] = ty + th;

            // With dim {10, 12}, resize 2, x 5 and y 100 the quad spans x 5 to 25 and y 76 to 100:
            // y is the larger edge and the glyph extends toward smaller y.
            vertexList[j, 0] = x; 
            vertexList[j, 1] = y - (float)(dim[i][1]) * resize;
            vertexList[j + 1, 0] = x + (float)(dim[i][0]) * resize;
            vertexList[j + 1, 1] = y - (float)(dim[i][1]) * resize;
            vertexList[j + 2, 0] = x + (float)(dim[i][0]) * resize;
            vertexList[j + 2, 1] = y;
            vertexList[j + 3, 0] = x;
            vertexList[j + 3, 1] = y - (float)(dim[i][1]) * resize;
            vertexList[j + 4, 0] = x + (float)(dim[i][0]) * resize;
            vertexList[j + 4, 1] = y;
            vertexList[j + 5, 0] = x;
            vertexList[j + 5, 1] = y;

            CHARS++;
        }

        /// <summary>
        /// filename is the font bitmap and metricsFilename is the metrics file. Load errors are logged,
        /// not thrown, and leave the font with empty metrics.
        /// </summary>
        public Font(string filename, string metricsFilename, int reduceBorders = 0, bool forceCaps = false, float resize = 1) {
            this.forceCaps = forceCaps;
            this.ReduceBorders = reduceBorders;
            this.resize = resize;
            LoadFont(filename, metricsFilename);
        }

        public int[] IDPtr {
            get {
                return textureID;
            }
        }

        /// <summary>
        /// Draws 4 × width copies, shifted by each nonzero offset from −width to width along x
        /// alone and along y alone, but not the unshifted copy; width 1 gives (x±1, y) and (x,
        /// y±1).
        /// </summary>
        public void RenderBorder(float x, float y, string str, int width = 1, bool allowAlpha = false) {
            for (int i = -width; i <= width; i++) {
                if (i != 0) {
                    Render(x + i, y, str, allowAlpha);
                    Render(x, y + i, str, allowAlpha);
                }
            }
        }

        public void Render(float x, float y, string str, bool allowAlpha = false) {
            if (str.Length == 0)
                return;

            if (forceCaps)
                str = str.ToUpper();

            ResetChars();
            for (int i = 0; i < str.Length; i++) {
                int j = Math.Abs((int)(str[i])) % 256;
                AddChar(x, y, str[i]);
                // The pen moves by the glyph width minus one, scaled, so neighbouring quads
                // overlap by resize units.
                x += (float)(dim[j][0] - 1) * resize;
            }
            RenderLists();
        }

        public void RenderLists() { 
            GL.Enable((All)All.Texture2D);
            Texture tex = Bitmap.ToTexture(filename, 1);
            textureID = tex.IDPtr;
            GL.BindTexture((All)All.Texture2D, (int)textureID[0]);
            GL.Enable((All)All.Blend);
            GL.BlendFunc((All)All.SrcAlpha, (All)All.OneMinusSrcAlpha);
            GL.EnableClientState((All)All.TextureCoordArray);
            GL.TexCoordPointer<float>(2, (All)All.Float, 0, texCoordList);
            GL.EnableClientState((All)All.VertexArray);
            GL.VertexPointer<float>(2, (All)All.Float, 0, vertexList);
            GL.DrawElements<ushort>((All)All.Triangles, CHARS * 2 * 3, (All)All.UnsignedShort, triList);

            GL.DisableClientState((All)All.TextureCoordArray);
            GL.DisableClientState((All)All.VertexArray);

            GL.BindTexture((All)All.Texture2D, (int)0);
            GL.Disable((All)All.Blend);
            GL.Disable((All)All.Texture2D);
        }

        /// <summary>
        /// Width sums the advances Render uses and height is the tallest glyph, each scaled then
        /// truncated: widths 10 and 8 with resize 1.5 give (9 + 7) × 1.5 = 24. Empty text gives 0 ×
        /// 0.
        /// </summary>
        public System.Drawing.Size Measure(string text) {
            int w = 0;
            int h = 0;

            if (forceCaps)
                text = text.ToUpper();

            for (int i = 0; i < text.Length; i++) {
                int j = Math.Abs((int)(text[i])) % 256;
                w += dim[j][0] - 1;
                h = Math.Max(h, dim[j][1]);
            }

            return new System.Drawing.Size((int)((float)w * resize), (int)((float)h * resize));
        }

        private void LoadFont(string filename, string metricsFilename, float resize = 1 /*--adjust scale */) {
            FastFileReader reader = null;
            try {
                dim = new Dictionary<int, int[]>();
                loc = new Dictionary<int, int[]>();

                // The first line is consumed whether or not it starts with PTS=, a second line is
                // skipped, and then 256 lines of the form index=x;y;startSpacing;endSpacing
                // follow.
                reader = new FastFileReader(Game.Asset(metricsFilename));
                string line = reader.ReadLine();
                int pointSize = 10;
                if (line.StartsWith("PTS=")) {
                    pointSize = Int32.Parse(line.Split('=')[1]);
                }
                reader.ReadLine();

                for (int i = 0; i < 256; i++) {
                    string glyphLine = reader.ReadLine();
                    string[] values = glyphLine.Split('=');
                    int index = Int32.Parse(values[0]);
                    values = values[1].Split(';');
                    int x = Int32.Parse(values[0]);
                    int y = Int32.Parse(values[1]);
                    int startSpacing = Int32.Parse(values[2]);
                    int endSpacing = Int32.Parse(values[3]);
                    if (startSpacing < 0)
                        startSpacing = endSpacing;

                    int spacingOffset = 1;
                    // With ReduceBorders 2 (halved to 1), x 40, y 20, startSpacing 14 and
                    // endSpacing 16: loc is {39, 21} and dim is {max(4, 10) − 1, 16 − 2} = {9,
                    // 14}. A repeated index makes Add throw, which ends the load in the catch.
                    loc.Add(index, new int[] { x - ReduceBorders/2, y + spacingOffset });
                    dim.Add(index, new int[] { Math.Max(4, startSpacing - 4) - ReduceBorders/2, endSpacing - spacingOffset * 2 });
                }
                reader.Close();
                reader = null;

                this.filename = filename;
                Texture tex = Bitmap.ToTexture(filename, 1);
                textureID = tex.IDPtr;
                textureWidth = tex.Width;
                textureHeight = tex.Height;
                fontWidth = textureWidth / 16;
            } catch (Exception ex) {
                // Failures are logged and swallowed; entries added before the failing line stay in
                // dim and loc, and filename and the texture fields are set only once all 256 lines
                // parse.
                if (GameInstance.VERBOSE) GameInstance.NOPLn(ex.Message);
                if (GameInstance.VERBOSE) GameInstance.NOPLn(ex.StackTrace);
                LogManager.Instance.AddMessage(2, "CREATE FONT -> " + ex.Message);
                if (null != reader)
                    reader.Close();
            }
        }

        /// <summary>
        /// Disposes the texture returned for filename, reloads the bitmap into that same object and
        /// takes its new ID; texture size and metrics from loading are kept.
        /// </summary>
        public void Reload() {
            Texture ret;
            ret = Bitmap.ToTexture(filename, 1);
            if(null != ret) {
                ret.Dispose();
                ret.LoadTextureBMP(filename, true, new TextureDescription(), 1);
                textureID = ret.IDPtr;
            }
        }
    }

}
