/*
 * Loads an image through SkiaSharp, keeps a copy of its pixels, and uploads it as an OpenGL ES 1.1
 * texture whose name lives in a one-element int array. The loading constructors and LoadTextureBMP
 * resolve the file, optionally resize it and pass it to Prepare. Prepare copies the bitmap,
 * creates the GL name, picks wrap and filter modes from the filename, and uploads the pixels
 * according to bytes per pixel. Render draws textured quads through a shared OpenGL helper,
 * GetPixel reads the kept copy, Reload uploads it again under a fresh name, and Dispose releases
 * both. TextureDescription bundles type, filter and mipmap settings and can apply its filters to
 * the bound texture.
 */
using System;
using Resources.Logs;
using OpenTK.Graphics.ES11;
using SkiaSharp;
using System.Drawing;
using Cricket;
using Utility;

namespace Resources.Textures
{
    [Serializable()]
    public class Texture
    {
        private string filename;
        /// <summary>
        /// Holds the GL name in element 0; the array is handed out through IDPtr, so code that
        /// keeps the array sees the changes made by Reload or the ID setter.
        /// </summary>
        public int[] textureID;
        public int bpp;
        private int width;
        private int height;
        /// <summary>
        /// Not serialized, so a deserialized texture has no bitmap, and Reload returns at once for
        /// it.
        /// </summary>
        [NonSerialized]
        private SKBitmap bitmap;
        private SKColor[] data;
        public bool storeData;

        public TextureDescription description = new TextureDescription();

        /// <summary>
        /// Frees the pixel copy and the GL name, then nulls both, so a second call only logs again
        /// and IsIDValid turns false.
        /// </summary>
        public void Dispose()
        {
            LogManager.Instance.AddMessage(LOG_TYPE.DEBUG, "Deleting texture: " + filename);

            if (bitmap != null)
                bitmap.Dispose();
            if (textureID != null)
                GL.DeleteTextures(1, textureID);
            bitmap = null;
            textureID = null;
        }

        public Texture(int[] id)
        {
            this.textureID = id;
        }

        /// <summary>
        /// Width, height and bytes per pixel start at -1 to mark a texture that holds no image yet.
        /// </summary>
        public Texture()
        {
            bitmap = null;
            width = -1;
            height = -1;
            this.bpp = -1;
        }

        public int[] IDPtr
        {
            set { this.textureID = value; }
            get { return this.textureID; }
        }

        public string Filename
        {
            set { this.filename = value; }
            get { return filename; }
        }

        /// <summary>
        /// Prepare works on a copy, so the caller keeps ownership of bmp; the description argument
        /// is passed on but not stored in the field.
        /// </summary>
        public Texture(SKBitmap bmp, TextureDescription description)
        {
            this.width = bmp.Width;
            this.height = bmp.Height;
            LoadTextureBitmap(bmp, false, description);
        }

        /// <summary>
        /// Backslashes become the platform separator before loading; a name containing a pipe
        /// character is only stored, nothing is loaded, and the GL name stays null.
        /// </summary>
        public Texture(string filename, TextureDescription description, float resize = 1.0f)
        {
            filename = filename.Replace("\\", Cricket.Main.Game.PATH_SEPARATOR);
            this.filename = filename;
            if (filename.IndexOf("|") == -1)
            {
                Cricket.Main.GameInstance.NOPLn("Loading " + filename);
                LoadTextureBMP(filename, false, description, resize);
            }
        }

        public SKBitmap Bitmap
        {
            get { return bitmap; }
            set { bitmap = value; }
        }

        /// <summary>
        /// Unlike the other filename constructor, this one passes storeData through and does not
        /// replace backslashes.
        /// </summary>
        public Texture(string filename, bool storeData, TextureDescription description)
        {
            if (filename.IndexOf("|") == -1)
            {
                Cricket.Main.GameInstance.NOPLn("Loading " + filename);
                LoadTextureBMP(filename, storeData, description, 1);
            }
        }

        public bool IsIDValid
        {
            get { return textureID != null; }
        }

        public int ID
        {
            // Writes into element 0 of the shared array, so it needs a non-null, non-empty array.
            set
            {
                textureID[0] = value;
            }
            get
            {
                // Returns -1 when there is no name, as after Dispose or a failed load.
                if (textureID == null || textureID.Length == 0)
                    return -1;
                else
                    return textureID[0];
            }
        }

        public int BytesPerPixel
        {
            get { return bpp; }
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public void Render(int x, int y, int x2, int y2, float tx1, float ty1, float tx2, float ty2)
        {
            // Vertex i pairs with texture coordinate i: (x, y) takes (tx1, ty1) and (x2, y2) takes
            // (tx2, ty2), so passing a tx1 greater than tx2 mirrors the image.
            Utility.Graphics.OpenGL.RenderQuad(
                new float[,]{
                                                {(x), (y)},
                                                {(x2), (y)},
                                                {(x2), (y2)},
                                                {(x), (y2)},
                                            },
                new float[,]{
                                                 {tx1, ty1},
                                                 {tx2, ty1},
                                                 {tx2, ty2},
                                                 {tx1, ty2}
                                             });
        }

        public void Render(int x, int y)
        {
            // Draws the whole texture, coordinates 0 to 1, at its stored Width and Height, so a 64
            // by 32 texture drawn at (10, 5) covers (10, 5) to (74, 37).
            Utility.Graphics.OpenGL.RenderQuad(
                new float[,]{
                                                {(x), (y)},
                                                {(x + this.Width), (y)},
                                                {(x + this.Width), (y + this.Height)},
                                                {(x), (y + this.Height)},
                                            },
                new float[,]{
                                                 {0, 0},
                                                 {1, 0},
                                                 {1, 1},
                                                 {0, 1}
                                             });
        }

        private void LoadTextureBitmap(SKBitmap texture, bool storeData, TextureDescription description)
        {
            // Bitmaps made in memory have no file name, so the object's hash code becomes the name
            // used in logs and in Prepare's name checks.
            if (string.IsNullOrEmpty(filename))
                this.filename = this.GetHashCode().ToString();

            Prepare(storeData, texture, description);
        }

        public Color GetPixel(int x, int y)
        {
            // The pixel array is read from the bitmap once and then cached; pixels are row-major,
            // so in a 64-wide bitmap, (3, 2) is index 3 + 2 * 64 = 131.
            if (data == null)
                data = bitmap.Pixels;
            SKColor p = data[x + (y * bitmap.Width)];
            return Color.FromArgb(p.Alpha, p.Red, p.Green, p.Blue);
        }

        private void Prepare(bool storeData, SKBitmap texture, TextureDescription description)
        {
            LogManager.Instance.AddMessage(LOG_TYPE.DEBUG, "Preparing texture: " + filename);
            // The copy becomes the texture's bitmap, while the upload below reads the source's
            // pixels, so callers may dispose the source afterwards.
            this.bitmap = texture.Copy();
            this.bitmap.LockPixels();
            this.bpp = texture.BytesPerPixel;

            // A fresh one-element array is made on every call, which is why Reload copies the new
            // name back into the old array.
            textureID = new int[1];
            GL.GenTextures(1, textureID);
            All texType = All.Texture2D;
            GL.BindTexture(texType, textureID[0]);
            
            GL.TexParameter(texType, All.TextureMagFilter, (int)All.Linear);
            GL.TexParameter(texType, All.TextureMinFilter, (int)All.Linear);

            // Names containing set_ball, gui or loader, compared case-insensitively, get clamped
            // edges and nearest filtering; all other names repeat and filter linearly.
            if ((filename.ToLower().IndexOf("set_ball") == -1) && (filename.ToLower().IndexOf("gui") == -1) && (filename.ToLower().IndexOf("loader") == -1))
            {
                GL.TexParameter(All.Texture2D, All.TextureWrapS, (int)All.Repeat);
                GL.TexParameter(All.Texture2D, All.TextureWrapT, (int)All.Repeat);
                GL.TexParameter(texType, All.TextureMagFilter, (int)All.Linear);
                GL.TexParameter(texType, All.TextureMinFilter, (int)All.Linear);
            }
            else
            {
                GL.TexParameter(All.Texture2D, All.TextureWrapS, (int)All.ClampToEdge);
                GL.TexParameter(All.Texture2D, All.TextureWrapT, (int)All.ClampToEdge);
                GL.TexParameter(texType, All.TextureMagFilter, (int)All.Nearest);
                GL.TexParameter(texType, All.TextureMinFilter, (int)All.Nearest);
            }

            // Only 3 and 4 bytes per pixel are uploaded; any other value leaves the GL name with
            // no image.
            switch (bpp)
            {
                case 3:
                    if (Cricket.Main.GameInstance.VERBOSE)
                        Cricket.Main.GameInstance.NOPLn(filename + " = 24bit");

                    // This gui check is case-sensitive; for other names the mipmap hint and
                    // GENERATE_MIPMAP are set before TexImage2D, so that the upload builds the
                    // mipmap chain, and the filters are reset to linear.
                    if (filename.IndexOf("gui") == -1)
                    {
                        GL.Hint(All.GenerateMipmapHint, All.Nicest);
                        GL.TexParameter(All.Texture2D, All.GenerateMipmap, 1);
                        GL.TexParameter(All.Texture2D, All.TextureMinFilter, (int)All.Linear);
                        GL.TexParameter(All.Texture2D, All.TextureMagFilter, (int)All.Linear);
                        GL.TexImage2D(All.Texture2D, 0, (int)All.Rgb, texture.Width, texture.Height, 0, All.Rgb, All.UnsignedByte, texture.GetPixels()); // RGB
                    }
                    else
                        GL.TexImage2D(All.Texture2D, 0, (int)All.Rgb, texture.Width, texture.Height, 0, All.Rgb, All.UnsignedByte, texture.GetPixels()); // RGB
                    bitmap.UnlockPixels();
                    break;
                case 4:
                    if (Cricket.Main.GameInstance.VERBOSE)
                        Cricket.Main.GameInstance.NOPLn(filename + " = 32bit");
                    // Same as the 24-bit case, but with RGBA as both the internal and the source
                    // format.
                    if (filename.IndexOf("gui") == -1)
                    {
                        GL.Hint(All.GenerateMipmapHint, All.Nicest);
                        GL.TexParameter(All.Texture2D, All.GenerateMipmap, 1);
                        GL.TexParameter(All.Texture2D, All.TextureMinFilter, (int)All.Linear);
                        GL.TexParameter(All.Texture2D, All.TextureMagFilter, (int)All.Linear);
                        GL.TexImage2D(All.Texture2D, 0, (int)All.Rgba, texture.Width, texture.Height, 0, All.Rgba, All.UnsignedByte, texture.GetPixels()); // RGBA
                    }
                    else
                        GL.TexImage2D(All.Texture2D, 0, (int)All.Rgba, texture.Width, texture.Height, 0, All.Rgba, All.UnsignedByte, texture.GetPixels()); // RGBA
                    
                    bitmap.UnlockPixels();
                    break;
            }


        }

        /// <summary>
        /// Uploads the kept pixel copy again under a new GL name, as after a lost GL context. The
        /// ID array itself is kept, so holders of IDPtr see the new name. A texture that never
        /// loaded has no pixels and is left as it is.
        /// </summary>
        public void Reload()
        {
            if (bitmap == null)
                return;
            // Keeps the current bitmap and array: Prepare replaces both, then the old copy is
            // freed and the new name is written into the old array.
            SKBitmap old = bitmap;
            int[] ids = textureID;
            Prepare(storeData, old, description);
            old.Dispose();
            if (ids != null)
            {
                ids[0] = textureID[0];
                textureID = ids;
            }
        }

        public void LoadTextureBMP(string filename, bool storeData, TextureDescription description, float resize = 1)
        {
            // These fields are set before the file is looked up, so a later Reload reuses them,
            // and this.filename keeps the name as passed even when the path below is rewritten.
            this.storeData = storeData;
            this.description = description;
            this.filename = filename;
            // Names not found as assets are read from the write folder: one leading dot and then
            // one leading slash are dropped, so ./maps/a.png becomes WriteFolder + maps/a.png.
            if(!Cricket.Main.Game.DoesAssetExist(filename))
            {
                if (filename.StartsWith("."))
                    filename = filename.Substring(1);
                if (filename.StartsWith("/"))
                    filename = filename.Substring(1);
                filename = Cricket.Main.Game.WriteFolder + filename;
            }
            SKBitmap bmp = Utility.Graphics.Bitmap.Load(filename);
            // A failed load returns with the texture's name and size unchanged.
            if (bmp == null)
                return;
            
            if(resize != 1)
            {
                SKBitmap original = bmp;
                // Sizes are truncated after scaling: 0.5 on a 255 by 100 image gives 127 by 50.
                bmp = bmp.Resize(new SKImageInfo((int)(bmp.Width*resize), (int)(bmp.Height * resize)), SKBitmapResizeMethod.Box);
                original.Dispose();
            }
            if (bmp != null)
            {
                this.width = bmp.Width;
                this.height = bmp.Height;

                // Prepare copies bmp, so the loaded bitmap can be disposed right after.
                Prepare(storeData, bmp, description);

                bmp.Dispose();
                return;
            }
            // Reached only when the resize returned null.
            this.textureID = null;
        }
    }

    [Serializable()]
    public class TextureDescription
    {
        private All magFilter;
        private All minFilter;
        private bool buildMipmaps;
        private Utility.Graphics.Colour transparent;
        private All textureType;

        public TextureDescription()
        {
            textureType = All.Texture2D;
            magFilter = All.Linear;
            minFilter = All.Linear;
            buildMipmaps = true;
            transparent = null;
        }

        /// <summary>
        /// filter1 becomes the magnification filter and filter2 the minification filter.
        /// </summary>
        public TextureDescription(All type, All filter1, All filter2, bool mipmap)
        {
            textureType = type;
            MagFilter = filter1;
            MinFilter = filter2;
            buildMipmaps = mipmap;
            transparent = null;
        }

        public All TextureType
        {
            set { textureType = value; }
            get { return textureType; }
        }

        public All MagFilter
        {
            set { magFilter = value; }
            get { return magFilter; }
        }

        public All MinFilter
        {
            set { minFilter = value; }
            get { return minFilter; }
        }

        public bool BuildMipMaps
        {
            set { buildMipmaps = value; }
            get { return buildMipmaps; }
        }

        public Utility.Graphics.Colour Transparent
        {
            set { transparent = value; }
            get { return transparent; }
        }

        /// <summary>
        /// Applies to whichever texture is bound to textureType, so the caller must bind the target
        /// texture first; the mipmap and transparency settings are not applied here.
        /// </summary>
        public void Apply()
        {
            GL.TexParameter(textureType, All.TextureMagFilter, (int)magFilter);
            GL.TexParameter(textureType, All.TextureMinFilter, (int)minFilter);
        }
    }
}
