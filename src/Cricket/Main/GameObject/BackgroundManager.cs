using System;
using System.Collections.Generic;
using Cricket.Main.UI;
using Utility.Graphics;

namespace Cricket.Main.GameObject
{
	/// <summary>
	/// Full-screen background pictures of the screens, read from data/backgrounds.bdb: one
	/// "key texture" pair a line, where key is a state's class name, "Loading", or "Default"
	/// for every state without its own line; texture is an asset path.
	/// </summary>
	public class BackgroundManager
	{
		private static BackgroundManager instance;

		public static BackgroundManager Instance
		{
			get
			{
				if (instance == null)
					instance = new BackgroundManager();
				return instance;
			}
		}

		private Dictionary<string, string> backgrounds = new Dictionary<string, string>();

		public void Load(string path)
		{
			backgrounds.Clear();
			foreach (string line in Game.AssetToLines(path))
			{
				string l = line.Trim();
				int space = l.IndexOf(' ');
				if (space <= 0)
					continue;
				backgrounds[l.Substring(0, space)] = l.Substring(space + 1).Trim();
			}
		}

		/// <summary>
		/// Draws the background of owner, a screen (or the match instance itself), dimmed with
		/// overlay.
		/// </summary>
		public void Draw(object owner, bool overlay = false)
		{
			string key = owner.GetType().Name;
			_Draw(backgrounds.ContainsKey(key) ? key : "Default", overlay);
		}

		/// <summary>
		/// Draws the background named key, or the default one, over the whole screen; with overlay
		/// it is dimmed so the menu on it stands out.
		/// </summary>
		public void _Draw(string key, bool overlay = false)
		{
			string texture;
			if (!backgrounds.TryGetValue(key, out texture) && !backgrounds.TryGetValue("Default", out texture))
				return;

			OpenGL.Init2D();
			OpenGL.SetColour(System.Drawing.Color.White);
			UICore.RenderTexture(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, "texture://" + texture, false, false, false);
			if (overlay)
				OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, Theme.Darker);
			OpenGL.SetColour(System.Drawing.Color.White);
			OpenGL.Stop2D();
		}
	}
}
