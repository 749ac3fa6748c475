using System;
using System.Collections.Generic;

namespace GameEngine.Resources.Sound
{
	/// <summary>
	/// Keeps one Sound per file name and plays it through the Sound class's engine. Music is the
	/// looped sounds other than the crowd. Sounds start in the order they are asked for; none
	/// waits in the queue.
	/// </summary>
	public class SoundManager
	{
		private static SoundManager instance;

		/// <summary>
		/// While set, PlaySound does nothing.
		/// </summary>
		public static bool Disable = false;

		private ISoundEngine engine = new ISoundEngine();
		private Dictionary<string, Sound> sounds = new Dictionary<string, Sound>();
		private Queue<Sound> queue = new Queue<Sound>();
		private float musicVolume = 1f;

		public static SoundManager Instance
		{
			get
			{
				if (instance == null)
					instance = new SoundManager();
				return instance;
			}
		}

		/// <summary>
		/// The sound loaded for this file name, or null.
		/// </summary>
		public Sound FindSound(string filename)
		{
			Sound sound;
			sounds.TryGetValue(filename, out sound);
			return sound;
		}

		public void PlaySound(string filename, float volume, bool loop)
		{
			if (Disable)
				return;
			Sound sound = FindSound(filename);
			if (sound == null)
			{
				sound = new Sound();
				sound.Filename = filename;
				sound.ID = filename;
				sound.Open(engine);
				sounds.Add(filename, sound);
			}
			sound.Loop = loop;
			sound.Volume = volume;
			sound.Play();
		}

		public bool AnyQueued
		{
			get { return queue.Count > 0; }
		}

		public void ClearQueue()
		{
			queue.Clear();
		}

		/// <summary>
		/// Sets the volume of every looped sound except the crowd.
		/// </summary>
		public float MusicVolume
		{
			get { return musicVolume; }
			set
			{
				musicVolume = value;
				foreach (Sound sound in sounds.Values)
				{
					if (sound.Loop && !sound.IsAmbient())
						sound.Volume = value;
				}
			}
		}

		/// <summary>
		/// Advances fades by ms milliseconds.
		/// </summary>
		public void Update(float ms)
		{
			foreach (Sound sound in sounds.Values)
				sound.Update(ms);
		}

		public void Close()
		{
			foreach (Sound sound in sounds.Values)
				sound.Stop();
			sounds.Clear();
			queue.Clear();
		}
	}
}
