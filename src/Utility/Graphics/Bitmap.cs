using Cricket.Utility.Maths;
using Android.Renderscripts;
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using OpenTK.Graphics.ES11;
using OpenTK;
using OpenTK.Audio;
using Resources.Textures;
using Cricket.Main;
using SkiaSharp;

namespace Utility.Graphics
{
	public class Bitmap
	{
        /// <summary>
        /// Below full scale a new texture is built every call; otherwise the texture comes from
        /// TextureManager.
        /// </summary>
        public static Texture ToTexture(String filename, float resize = 1.0f)
        {
            if (resize<1.0f)
            {
                return new Texture(filename, new TextureDescription(), resize);
            }
            return TextureManager.Instance.GetTexture(filename, true, resize);
        }

        public static SKImage ToImage(SKBitmap bitmap)
        {
            return SKImage.FromBitmap(bitmap);
 
        }

        /// <summary>
        /// PNG output is lossless, so the quality value 80 has no effect; an existing file is
        /// truncated and replaced by the new data.
        /// </summary>
        public static void Save(SKBitmap bitmap, String filename)
        {
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(SKImageEncodeFormat.Png, 80))
            using (var stream = File.Create(filename))
            {
                data.SaveTo(stream);
            }
        }
        /// <summary>
        /// Paths outside WriteFolder are tried as assets first, then under WriteFolder with a
        /// leading "." and "/" removed; paths already inside WriteFolder are read directly. Returns
        /// null when the file does not exist. The bitmap is Rgba8888, the byte order Texture uploads.
        /// </summary>
        public static SKBitmap Load(String filename)
        {
            SKBitmap img;
            if (filename.IndexOf(Game.WriteFolder) == -1)
            {
                if (Game.DoesAssetExist(filename))
                {
                    using (var bmp = Game.Asset(filename))
                    {
                        img = SKBitmap.Decode(bmp);
                    }
                }
                else
                {
                    if (filename.StartsWith("."))
                    {
                        filename = filename.Substring(1);
                    }
                    if (filename.StartsWith("/"))
                    {
                        filename = filename.Substring(1);
                    }
                    filename = Game.WriteFolder + filename;
                    if (File.Exists(filename))
                    {
                        using (var bmp = new FileStream(filename, FileMode.Open))
                        {
                            img = SKBitmap.Decode(bmp);
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            } else
            {
                if (File.Exists(filename))
                {
                    // if its a writefolder filename, it should alrady include wrtie folder.
                    using (var bmp = new FileStream(filename, FileMode.Open))
                    {
                        img = SKBitmap.Decode(bmp);
                    }
                }
                else
                {
                    return null;
                }
            }
            using (img)
                return img?.Copy(SKColorType.Rgba8888);
        }
    }
}
