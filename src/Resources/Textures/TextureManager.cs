using System;
using System.Collections.Generic;
using OpenTK.Graphics.ES11;
using SkiaSharp;
using Cricket.Main;

namespace Resources.Textures
{
	/// <summary>
	/// Every texture the game loads, by name. A name is the texture's file path (asset or write
	/// folder), with "\" read as "/", so "textures\a.bmp" and "textures/a.bmp" are one texture.
	/// A name is loaded once: adding it again keeps the texture already there. The GL calls must
	/// be made on the thread that owns the GL context.
	/// </summary>
	public class TextureManager
	{
		private static TextureManager instance;
		private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public static TextureManager Instance
		{
			get
			{
				if (instance == null)
					instance = new TextureManager();
				return instance;
			}
		}

		private static string Key(string name)
		{
			return name.Replace("\\", Game.PATH_SEPARATOR);
		}

		/// <summary>
		/// The named texture, or null when it has not been added. With load set, a missing name is
		/// loaded from its file first (scaled by resize); a file that fails to load still gives a
		/// texture, one without a GL name.
		/// </summary>
		public Texture GetTexture(string name, bool load = false, float resize = 1f)
		{
			Texture texture;
			if (textures.TryGetValue(Key(name), out texture))
				return texture;
			if (!load)
				return null;
			AddTexture(name, new TextureDescription(), resize);
			return textures[Key(name)];
		}

		public bool FindTexture(string name)
		{
			return textures.ContainsKey(Key(name));
		}

		public void AddTexture(string filename, TextureDescription description, float resize = 1f)
		{
			if (!textures.ContainsKey(Key(filename)))
				textures.Add(Key(filename), new Texture(filename, description, resize));
		}

		/// <summary>
		/// Registers the texture under name, loading it from the file at path.
		/// </summary>
		public void AddTexture(string name, string path)
		{
			if (!textures.ContainsKey(Key(name)))
				textures.Add(Key(name), new Texture(path, new TextureDescription()));
		}

		/// <summary>
		/// Registers a texture built from a bitmap under name; the texture keeps its own copy of
		/// the pixels, so the caller may dispose the bitmap.
		/// </summary>
		public void AddTexture(string name, SKBitmap bitmap, TextureDescription description)
		{
			if (!textures.ContainsKey(Key(name)))
			{
				Texture texture = new Texture(bitmap, description);
				texture.Filename = name;
				textures.Add(Key(name), texture);
			}
		}

		/// <summary>
		/// Frees the texture and forgets the name, so the next load reads the file again.
		/// </summary>
		public void RemoveTexture(string name)
		{
			Texture texture;
			if (textures.TryGetValue(Key(name), out texture))
			{
				texture.Dispose();
				textures.Remove(Key(name));
			}
		}

		/// <summary>
		/// Frees the player textures generated into the write folder, so they are built again (in
		/// the new innings' kits) or read again from their saved files.
		/// </summary>
		public void ClearModelTextures()
		{
			List<string> names = new List<string>();
			foreach (string name in textures.Keys)
			{
				if (name.StartsWith(Game.WriteFolder))
					names.Add(name);
			}
			foreach (string name in names)
				RemoveTexture(name);
			Cricket.Main.GameObject.Player.ClearFileCache();
		}

		/// <summary>
		/// Forgets every texture; with dispose set, their pixels and GL names are freed too.
		/// </summary>
		public void Clear(bool dispose)
		{
			if (dispose)
			{
				foreach (Texture texture in textures.Values)
					texture.Dispose();
			}
			textures.Clear();
		}

		/// <summary>
		/// Uploads every texture again from its kept pixels, as after the GL context was lost.
		/// All old names are deleted before any new one is made, so a new name that reuses an old
		/// number is not deleted by mistake.
		/// </summary>
		public void Reload()
		{
			foreach (Texture texture in textures.Values)
			{
				if (texture.IsIDValid)
					GL.DeleteTextures(1, texture.IDPtr);
			}
			foreach (Texture texture in textures.Values)
				texture.Reload();
		}
	}
}
