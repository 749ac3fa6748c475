using System;
using System.Collections.Generic;
using Resources.Textures;

namespace Resources.Sprites
{
	/// <summary>
	/// The loaded sprite sheets. A sheet is added and removed by the path of its .ss file and
	/// looked up by the name its file gives it, e.g. "textures/set_gui_default.ss" is "gui".
	/// </summary>
	public class SpritesheetManager
	{
		private static SpritesheetManager instance;
		private Dictionary<string, Spritesheet> sheets = new Dictionary<string, Spritesheet>();
		private Dictionary<string, string> names = new Dictionary<string, string>();

		public static SpritesheetManager Instance
		{
			get
			{
				if (instance == null)
					instance = new SpritesheetManager();
				return instance;
			}
		}

		/// <summary>
		/// Loads the sheet at path; it replaces a loaded sheet of the same name. A file that
		/// fails to parse gives no name and adds nothing.
		/// </summary>
		public void AddSpriteSheet(string path)
		{
			Spritesheet sheet = new Spritesheet(path);
			if (sheet.Name == null)
				return;
			sheets[sheet.Name] = sheet;
			names[path] = sheet.Name;
		}

		/// <summary>
		/// The sheet with this name, or null when none is loaded.
		/// </summary>
		public Spritesheet GetSpriteSheet(string name)
		{
			Spritesheet sheet;
			sheets.TryGetValue(name, out sheet);
			return sheet;
		}

		public bool FindSpriteSheet(string name)
		{
			return sheets.ContainsKey(name);
		}

		/// <summary>
		/// Drops the sheet loaded from path together with its texture, so that adding it again
		/// reads both files anew.
		/// </summary>
		public void RemoveSpriteSheet(string path)
		{
			string name;
			if (!names.TryGetValue(path, out name))
				return;
			names.Remove(path);
			Spritesheet sheet;
			if (sheets.TryGetValue(name, out sheet))
			{
				sheets.Remove(name);
				if (sheet.Texture != null)
					TextureManager.Instance.RemoveTexture(sheet.Texture);
			}
		}

		public void ReloadSpritesheet(string path)
		{
			RemoveSpriteSheet(path);
			AddSpriteSheet(path);
		}
	}
}
