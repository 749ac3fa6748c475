/*
 * Simulates drifting cloud cover and rain for a match. Generate seeds a simplex-fractal noise
 * source and, through a chain of nested loaders, fills three one-byte-per-pixel maps before
 * calling New, which turns them into an RGBA texture and measures cover and rain probability. Each
 * frame Update advances timers, rolls for rain starting and stopping, moves the drops, and uploads
 * textureData once UpdateTexture's queued job has rebuilt it. That job cross-fades map1 into map2
 * over TRANSITION time units, then shifts the maps down and makes a fresh map3. textureData and
 * the maps are shared between that job and Update under locker, and Save and Load use one fixed
 * field order in a ".cloud" file.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Utility.Graphics;
using Cricket.Utility.Maths;
using Resources.Logs;
using static Cricket.Resources.Maths.Random;
using Cricket.Resources.Strings;
using System.IO;
using System.Drawing.Drawing2D;
using OpenTK.Graphics.ES11;
using Resources.Fonts;
using Cricket.Main.UI;

namespace Cricket.Main.GameObject
{
    /// <summary>
    /// Fields marked NonSerialized (noise, textureData, _instance) come back empty after
    /// deserialization, and Update returns early while noise is null.
    /// </summary>
    [Serializable]
	public class Clouds
	{
		public bool firstRun = false;
		/// <summary>
		/// Length of one cross-fade in the units of time. UpdateTexture also forces a rebuild every
		/// TRANSITION / 20, which is 100 units at the default value.
		/// </summary>
		public static float TRANSITION = 2000;

		/// <summary>
		/// New replaces this with 16384 fresh Rain instances on every call.
		/// </summary>
		List<Rain> cache;

		[NonSerialized]
		FastNoise noise;

		Colour normal = new Colour(0.05f, 0.31f, 0.38f, 0.6f);
		Colour select = new Colour(0.0f, 0.69f, 0.73f, 0.0f);
		Colour black = new Colour(0.0f, 0.0f, 0.0f, 0.25f);


		public static Colour bc1 = new Colour(1.0f, 1.0f, 1.0f, 0.5f);
		public static Colour bc2 = new Colour(0.95f, 0.95f, 0.95f, 0.5f);
		public static Colour bc3 = new Colour(0.85f, 0.85f, 0.85f, 0.5f);
		public static Colour bc4 = new Colour(0.9f, 0.9f, 0.9f, 0.5f);

		Vector3D wind = new Vector3D();

		Vector3D tex = new Vector3D();

		/// <summary>
		/// Threshold between 0 and 1 that GenerateTexture subtracts from the noise. Update drifts
		/// it within 0.1 to 0.9, so the drift only shows in maps generated afterwards.
		/// </summary>
		float coverage;
		/// <summary>
		/// Base of the Math.Pow falloff in GenerateTexture. Values below 1 make alpha rise with
		/// noise above the coverage threshold.
		/// </summary>
		float density;

		float freq;
		float persist;
		int octaves;
		float amplitude;

		int width;
		int height;

		/// <summary>
		/// Upper bound for Detail.
		/// </summary>
		float updatePeriod;

		public float Time1
		{
			get
			{
				return time;
			}

			set
			{
				time = value;
			}
		}

		public float Time2
		{
			get
			{
				return time2;
			}

			set
			{
				time2 = value;
			}
		}

		public float Time3
		{
			get
			{
				return time3;
			}

			set
			{
				time3 = value;
			}
		}

		public float Time4
		{
			get
			{
				return time4;
			}

			set
			{
				time4 = value;
			}
		}

		public int RainDensity
		{
			get
			{
				return rainDensity;
			}

			set
			{
				rainDensity = value;
			}
		}

		public float ChanceRain
		{
			get
			{
				return chanceRain;
			}

			set
			{
				chanceRain = value;
			}
		}

		public float CloudCover
		{
			get
			{
				return cloudCover;
			}

			set
			{
				cloudCover = value;
			}
		}

		public float StartTime
		{
			get
			{
				return startTime;
			}

			set
			{
				startTime = value;
			}
		}

		public float TotalTimeLost
		{
			get
			{
				return totalTimeLost;
			}

			set
			{
				totalTimeLost = value;
			}
		}

		public bool CheckTimeLost
		{
			get
			{
				return checkTimeLost;
			}

			set
			{
				checkTimeLost = value;
			}
		}

		public float LastProbability
		{
			get
			{
				return lastProb;
			}

			set
			{
				lastProb = value;
			}
		}

		public float RainProbability
		{
			get
			{
				return rainProb;
			}

			set
			{
				rainProb = value;
			}
		}

		public float StopTime
		{
			get
			{
				return stopTime;
			}

			set
			{
				stopTime = value;
			}
		}

		/// <summary>
		/// True exactly while rain is falling.
		/// </summary>
		public bool IsDangerous { get { return raining; } }

		/// <summary>
		/// Each map holds width * height alpha bytes, one per pixel. map1 is the map being faded
		/// out, map2 the one being faded in, and map3 the next in line.
		/// </summary>
		public byte[] map1;
		public byte[] map2;
		public byte[] map3;
		[NonSerialized]
		byte[] textureData;
		/// <summary>
		/// One-element array holding the GL texture name. A value below 1 means no texture exists
		/// yet.
		/// </summary>
		int[] imapID;

		/// <summary>
		/// Position inside the current cross-fade. time2 collects frame milliseconds and is moved
		/// into time in steps of _ws, while time3 and time4 drive the 250-unit weather ticks in
		/// Update.
		/// </summary>
		float time = 0;
		float time2 = 0;
		float time3 = 0;
		float time4 = 0;

		int y = 0;

        float cloudCover = 0;

		/// <summary>
		/// Target drop count. Update keeps the rain list between half of this value and the full
		/// value.
		/// </summary>
		int rainDensity;
		float chanceRain = 0;

		List<Rain> rain;

		public bool raining = false, Generating = false;
		float startTime;
		float stopTime;

		float totalTimeLost;
		bool checkTimeLost = false;
		float lastProb;

		/// <summary>
		/// Sum of (1 - grey / 255) over pixels with nonzero alpha, divided by the total pixel
		/// count. Grey never drops below 200, so each pixel adds at most about 0.216, and Update
		/// then scales the result by humidity.
		/// </summary>
		float rainProb = 0;

		public const int BATCH = 2;
		/// <summary>
		/// Scratch buffer for FilterImage. It is allocated on first use at the length of that image
		/// and reused afterwards.
		/// </summary>
		byte[] tmpBuffer;

		/// <summary>
		/// Set when the matching map exists. Update, Render and UpdateTexture do nothing until all
		/// three are set.
		/// </summary>
		bool map1Done = false;
		bool map2Done = false;
		bool map3Done = false;

		/// <summary>
		/// Advanced by 64 on each upload and wrapped to 0 once it reaches height.
		/// </summary>
		public int texUpdateY = 0;
		public bool first = false;
		public bool updatedTexture = false;

		/// <summary>
		/// When true, UpdateTexture queues no rebuild.
		/// </summary>
		public bool Ignore;

		int texIdx;

		/// <summary>
		/// Draws one progress frame unless hide is set. It shows the instance's simulation view
		/// while any simulate or quick-sim flag is on, and otherwise a loading window with a bar
		/// filled to ratio and a centred label. OpenGL.state is cleared before Init2D.
		/// </summary>
		void UpdateBar(float ratio, bool hide)
		{
			if (!hide)
			{
				global::Resources.Fonts.Font font = Theme.DefaultFont;

				OpenGL.state = null;

				OpenGL.Init2D(true);

				OpenGL.SetColour(Color.White);

				if (_instance != null && (_instance.SimulateUntilGame || _instance.SimulateUntilNextFormat || _instance.SimulateFromStart || _instance.QuickSim))
				{
					OpenGL.PushState(_instance.simulation);
					_instance.simulation.Render(ratio);

					OpenGL.PopState();
				}
				else
				{
					BackgroundManager.Instance._Draw("Loading");
					// The window keeps a 50 px margin on the left and right and is 50 px tall,
					// centred vertically.
					UICore.DrawWindow(50, OpenGL.INNER_HEIGHT / 2 - 25, OpenGL.INNER_WIDTH - 50, OpenGL.INNER_HEIGHT / 2 + 25);

					// The bar sits 5 px inside the window on each side.
					UICore.DrawProgressBar(55, OpenGL.INNER_HEIGHT / 2 - 25 + 5, OpenGL.INNER_WIDTH - 50 - 5, OpenGL.INNER_HEIGHT / 2 + 25 - 5, ratio);

					string text = "Generating cloud texture";
					Size textSize = font.Measure(text);

					OpenGL.SetColour(Color.White);

					// Centres the label horizontally by subtracting half its measured width.
					font.Render(OpenGL.INNER_WIDTH / 2 - textSize.Width / 2, OpenGL.INNER_HEIGHT / 2 + textSize.Height / 2, text);
				}

				OpenGL.Update();
				OpenGL.Stop2D();
			}
		}

		/// <summary>
		/// Guards textureData, the maps and the reflection and water updates between the queued
		/// rebuild job and Update.
		/// </summary>
		object locker = new object();

		/// <summary>
		/// Set by the rebuild job while raining. Update consumes it by regenerating the field's
		/// reflection and then clearing it.
		/// </summary>
		public bool GenerateReflectionTexture { get; set; }
		/// <summary>
		/// When false, Update skips both the GL upload and the cover and rain-probability recount.
		/// </summary>
		public bool GenerateTextures { get; set; }

        /// <summary>
        /// Makes the next queued job rebuild textureData. New, UpdateTexture's 100-unit check and a
        /// finished transition all set it.
        /// </summary>
        public bool runUpdate = true;
        /// <summary>
        /// Allows texture work while the DynamicClouds option is off, until the first successful
        /// upload clears it.
        /// </summary>
        public bool firstGen = true;

        /// <summary>
        /// Step used to move time2 into time, set by Update as 45 minus the truncated wind length
        /// times 10. Wind of length 2.0 gives 25, and a length of 4.5 or more gives 0 or less,
        /// which stops UpdateTexture from queuing work.
        /// </summary>
        public float _ws = 0;

        [NonSerialized]
        public GameInstance _instance = null;

        /// <summary>
        /// Render draws nothing until Update has uploaded a texture or Load has set this.
        /// </summary>
        public bool canRender = false;

		/// <summary>
		/// Deletes the GL texture when imapID holds a name above 0, then detaches the game
		/// instance.
		/// </summary>
		public void Dispose()
		{
			if (imapID != null && imapID.Length > 0 && imapID[0] > 0)
			{
				LogManager.Instance.AddMessage(LOG_TYPE.WARNING, "Deleting cloud texture");

				GL.DeleteTextures(1, imapID);
			}

			_instance = null;
		}

		/// <summary>
		/// Logs the deletion message even when there is no texture to delete.
		/// </summary>
		public void Clean()
		{
			LogManager.Instance.AddMessage(LOG_TYPE.WARNING, "Deleting cloud texture");

			if (imapID != null && imapID.Length > 0 && imapID[0] > 0)
			{
				GL.DeleteTextures(1, imapID);
			}
		}

		/// <summary>
		/// Runs only for the instance whose Index is -1 and only when imapID exists. It allocates a
		/// texture name with linear filtering but no pixels, and Update's next upload supplies the
		/// image.
		/// </summary>
		public void CreateTexture()
		{
			if (_instance != null && _instance.Index == -1 && imapID != null)
			{
				GL.GenTextures(1, imapID);
				GL.BindTexture(All.Texture2D, imapID[0]);

				GL.TexParameter(All.Texture2D, All.TextureMagFilter, (int)All.Linear);
				GL.TexParameter(All.Texture2D, All.TextureMinFilter, (int)All.Linear);
			}
		}

		public float prev = 0;

		/// <summary>
		/// Single 3x3 box-blur pass over RGBA data. Only neighbours inside the image are averaged,
		/// so a corner uses 4 pixels, an edge 6 and an interior pixel 9. Results go to tmpBuffer
		/// and are copied back at the end, so every pixel in the pass reads unblurred input.
		/// </summary>
		void FilterImage(byte[] img, int iterations = 3)
		{
			if (tmpBuffer == null)
				tmpBuffer = new byte[img.Length];

			int outIndex = 0;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int count = 0;

					int sumRed = 0, sumGreen = 0, sumBlue = 0, sumAlpha = 0;

					for (int _y = -1; _y <= 1; _y++)
						if (y + _y >= 0 && y + _y < height)
							for (int _x = -1; _x <= 1; _x++)
								if (x + _x >= 0 && x + _x < width)
								{
									// Four bytes per pixel with a row stride of width * 4. For
									// example, x 2 and y 1 at width 10 give index 8 + 40 = 48.
									int i = (x + _x)*4 + (y + _y) * width*4;
									count++;

									sumRed += img[i];
									sumGreen += img[i + 1];
									sumBlue += img[i + 2];
									sumAlpha += img[i + 3];
								}

					// Each average is a float quotient truncated by the byte cast. For example, a
					// sum of 1000 over 9 pixels gives 111.
					tmpBuffer[outIndex++] = (byte)(sumRed / (float)count);
					tmpBuffer[outIndex++] = (byte)(sumGreen / (float)count);
					tmpBuffer[outIndex++] = (byte)(sumBlue / (float)count);
					tmpBuffer[outIndex++] = (byte)(sumAlpha / (float)count);
				}
			}

			// Copying back only after the whole pass keeps blurred values from feeding into their
			// neighbours within the same pass.
			tmpBuffer.CopyTo(img, 0);
		}

		/// <summary>
		/// Rebuilds textureData from map1 alone (map1Weight 1, map2Weight 0) and blurs it twice. When gen is set,
		/// it queues the GL upload and recomputes cover and rain probability. Clean() runs first,
		/// so any old GL texture is freed before imapID is replaced.
		/// </summary>
		public void New(bool gen = true)
		{
			Clean();

			lock (locker)
			{
				// Reallocated on every call, so its size follows the current width and height.
				textureData = new byte[4 * width * height];

				int i = 0;

				float map1Weight = 1.0f;
				float map2Weight = 0.0f;

				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						// i steps through RGBA bytes, so i / 4 is the pixel index into the
						// one-byte maps.
						byte v = (byte)(map1[i / 4] * map1Weight + map2[i / 4] * map2Weight);

						// Grey ramps from 200 to 254 as v rises. v 0 gives 200, v 128 gives 227
						// and v 255 gives 254 after truncation, while alpha is v itself.
						textureData[i] = textureData[i + 1] = textureData[i + 2] = (byte)Math.Min(255, 200 + ((float)v / 256.0f) * 55);
						textureData[i + 3] = v;

						i += 4;
					}
				}

				FilterImage(textureData);
				FilterImage(textureData);

				// A new array whose name is filled in later by the queued GL job.
				imapID = new int[1];

				if (gen)
				{
                    // The upload is queued only for the instance whose Index is -1. The job reads
                    // the imapID and textureData fields when it runs.
                    if (_instance != null && _instance.Index == -1)
                    {
                        _instance.JobQueue.Enqueue(new GameInstance.WorkBundle(null, () => {
                            GL.GenTextures(1, imapID);
                            GL.BindTexture(All.Texture2D, imapID[0]);

                            GL.TexParameter(All.Texture2D, All.TextureMagFilter, (int)All.Linear);
                            GL.TexParameter(All.Texture2D, All.TextureMinFilter, (int)All.Linear);

                            GL.BindTexture(All.Texture2D, imapID[0]);

                            GL.TexImage2D(All.Texture2D, 0, (int)All.Rgba, width, height, 0, All.Rgba, All.UnsignedByte, textureData);
                        }, "Clouds.UpdateTexture", false));
                    }

                    // cloudCover ends up as the share of all pixels whose alpha is nonzero and
                    // whose grey exceeds 220.
                    rainProb = 0;
                    cloudCover = 0;

                    i = 0;

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            if (textureData[i + 3] > 0)
                            {
                                rainProb += (1 - (textureData[i] / 255.0f));
                                cloudCover += textureData[i] > 220 ? 1 : 0;
                            }

                            i += 4;
                        }
                    }

                    // Both totals are divided by every pixel, clear ones included, so they are
                    // fractions of the whole area.
                    cloudCover /= width * height;

                    rainProb /= width * height;
                }
            }

			cache = new List<Rain>();

			for (int i = 0; i < 16384; i++)
				cache.Add(new Rain());

			// Makes the next queued job rebuild textureData and the next Update upload it.
			runUpdate = true;

			running = true;

			updatedTexture = true;
		}

		/// <summary>
		/// Ids 0, 1 and 2 fill map1, map2 and map3 using the current coverage and density. Any
		/// other id does nothing.
		/// </summary>
		public void GenerateMap(int id)
		{
			if (id == 0)
			{
				map1 = GenerateTexture(coverage, density);
				map1Done = true;
			}
			else if (id == 1)
			{
				map2 = GenerateTexture(coverage, density);
				map2Done = true;
			}
			else if (id == 2)
			{
				map3 = GenerateTexture(coverage, density);
				map3Done = true;
			}
        }

	    /// <summary>
	    /// Resets all weather state and schedules map generation through loaders. p becomes
	    /// updatePeriod, w and h the map size, c coverage and d density, and gen is stored in
	    /// GenerateTextures. _instance must be set, because it is dereferenced before any loader
	    /// runs.
	    /// </summary>
	    public void Generate(int p, int w, int h, float c, float d, bool hide, bool gen = true)
	    {
			Generating = true;
			Clean();

			GenerateTextures = gen;

	        wind = new Vector3D();

	        tex = new Vector3D();

	        coverage = c;
	        density = d;

            time = 0;

	        updatePeriod = p;
	        width = w;
	        height = h;

	        // Seeded from the current tick count truncated to int, so each generation produces
	        // different clouds.
	        noise = new FastNoise((int)DateTime.Now.Ticks);

	        noise.SetNoiseType(FastNoise.NoiseType.SimplexFractal);

	        // Fixed defaults that are saved and loaded with the rest of the settings.
	        freq = 0.015f;
	        persist = 0.65f;
	        octaves = 7;
	        amplitude = 1;

            time = 0;
	        time2 = 0;

            rainDensity = 0;
            chanceRain = 0;

            raining = false;

			firstRun = true;

			rain = new List<Rain>();

			// invalidate maps
			map1 = map2 = map3 = null;
			// Clearing the flags makes Update, Render and UpdateTexture wait until the loader
			// chain has produced all three maps.
			map1Done = map2Done = map3Done = false;

			// Career quick sims of T20 or OneDay games skip clouds entirely. The maps stay null,
			// running is set to false and Update returns early.
			if (_instance.IsCareer && _instance.QuickSim)
			{
				if ((_instance.Mode == GameInstance.GameMode.T20 || _instance.Mode == GameInstance.GameMode.OneDay))
				{
					running = false;
					return;
				}
			}

			// Each loader registers the next one before removing itself, so the steps run in
			// order: map1, map2, map3, then New. The Action variables are declared up front so
			// each lambda can remove itself by reference.
			Action loader1 = null, loader2 = null, loader3 = null, loader4 = null, loader5 = null;

			loader1 = Game.AddLoader(() => {
				UICore.ShowProgress(0, 3, "Generating clouds", true, false, true, true);

				loader2 = Game.AddLoader(() => {
					UICore.ShowProgress(1, 3, "Generating clouds", true, false, true, true);

					Game.Immediate();

					GenerateMap(0);

					loader3 = Game.AddLoader(() => {
						UICore.ShowProgress(2, 3, "Generating clouds", true, false, true, true);

						Game.Immediate();

						GenerateMap(1);

						loader4 = Game.AddLoader(() => {
							UICore.ShowProgress(3, 3, "Generating clouds", true, false, true, true);

							Game.Immediate();

							GenerateMap(2);

							loader5 = Game.AddLoader(() => {
								UICore.ShowProgress(3, 3, "Calculating cloud cover", true, false, true, true);
								Game.Immediate();

								New();

								UICore.ShowProgress(3, 3, "Almost ready", true, false, true, true);
								Game.Immediate();

								Game.RemoveLoader(loader5);

								// Generating stays true until New has finished.
								Generating = false;

							}, true);

							Game.RemoveLoader(loader4);
						}, true);

						Game.RemoveLoader(loader3);
					}, true);

					Game.RemoveLoader(loader2);
				}, true);

				Game.RemoveLoader(loader1);
			}, true);
        }

        /// <summary>
        /// Leaves every field at its default. Generate or Load must run before Update or Render
        /// does anything, since the map flags stay false.
        /// </summary>
        public Clouds()
        {
        }

        /// <summary>
        /// The instance is stored first because Generate dereferences _instance.
        /// </summary>
        public Clouds(GameInstance instance, int p, int w, int h, float c, float d, bool hide, bool gen = true)
	    {
            _instance = instance;

            Generate(p, w, h, c, d, hide, gen);
        }

	    public Vector3D Wind
	    {
		get => wind;
		set => wind = value;
	    }

	    public float Time
	    {
		get => time;
		set => time = value;
	    }

	    public float UpdatePeriod
	    {
		get => updatePeriod;
		set => updatePeriod = value;
	    }

	    public float Frequency
	    {
		get => freq;
		set => freq = value;
	    }

	    public float Persistence
	    {
		get => persist;
		set => persist = value;
	    }

	    public int Octaves
	    {
		get => octaves;
		set => octaves = value;
	    }

	    public float Amplitude
	    {
		get => amplitude;
		set => amplitude = value;
	    }

	    private int detail = 100;

	    /// <summary>
	    /// Clamped to between 1 and updatePeriod. With updatePeriod 50, setting 100 gives 50 and
	    /// setting 0 gives 1, and when updatePeriod is below 1 the upper clamp wins.
	    /// </summary>
	    public int Detail
	    {
		get => detail;
		set
		{
		    detail = value;

		    if (detail < 1)
			detail = 1;

		    if (detail > updatePeriod)
			detail = (int)updatePeriod;
		}
	    }

	    /// <summary>
	    /// Length of the most recent rain spell, from startTime to stopTime.
	    /// </summary>
	    public float TimeLost
	    {
		get { return stopTime - startTime; }
	    }

	    /// <summary>
	    /// The first 60 * 60 of accumulated rain loss costs nothing, and after that one over is
	    /// lost per 4 * 60, rounded up. For example, 4000 gives ceil(400 / 240) = 2. A read past
	    /// the threshold clears checkTimeLost, so later reads return 0 until rain stops again.
	    /// </summary>
	    public int OversLost
	    {
		get
		{
		    if (!checkTimeLost)
			return 0;

		    if (totalTimeLost > (1 * (60 * 60)))
		    {
			checkTimeLost = false;
			return (int)Math.Max(0, Math.Ceiling((totalTimeLost - (1 * (60 * 60))) / (4.0f * 60)));
		    }

		    return 0;
		}
	    }

	    public Vector3D Tex
	    {
		get => tex;
	    }

	    /// <summary>
	    /// Same as Dispose.
	    /// </summary>
	    public void Stop()
	    {
		Dispose();
	    }

	    /// <summary>
	    /// Reads fields in exactly the order Save writes them, from the ".cloud" file next to the
	    /// ".sv" path, prefixed with WriteFolder when missing. The maps are marked done, so Update
	    /// resumes at once.
	    /// </summary>
	    public void Load(string filename)
	    {
			filename = filename.IndexOf(Game.WriteFolder) == -1 ? Game.WriteFolder + filename : filename;

			GenerateTextures = true;

            using (BinaryReader reader = new BinaryReader(new FileStream(filename.Replace(".sv", ".cloud"), FileMode.Open)))
            {

            width = reader.ReadInt32();
            height = reader.ReadInt32();

            // Each map is read as width * height bytes, matching GenerateTexture's layout.
            map1 = reader.ReadBytes(width * height);
            map2 = reader.ReadBytes(width * height);
            map3 = reader.ReadBytes(width * height);

			map1Done = map2Done = map3Done = true;

            time = reader.ReadSingle();
            time2 = reader.ReadSingle();
            time3 = reader.ReadSingle();
            time4 = reader.ReadSingle();

			cloudCover = reader.ReadSingle();
			rainProb = reader.ReadSingle();
            rainDensity = reader.ReadInt32();
            raining = reader.ReadBoolean();
            chanceRain = reader.ReadSingle();
            startTime = reader.ReadSingle();
            stopTime = reader.ReadSingle();
            totalTimeLost = reader.ReadSingle();
            checkTimeLost = reader.ReadBoolean();
            lastProb = reader.ReadSingle();

            updatePeriod = reader.ReadSingle();

            coverage = reader.ReadSingle();
            density = reader.ReadSingle();

            freq = reader.ReadSingle();
            persist = reader.ReadSingle();
            octaves = reader.ReadInt32();
            amplitude = reader.ReadSingle();

            int amount = reader.ReadInt32();

            rain = new List<Rain>();

			canRender = true;

            for (int i = 0; i < amount; i++)
                rain.Add(Rain.Load(reader));

            reader.Close();
            }

            // The noise gets a fresh seed rather than a saved one, so maps generated after loading
            // differ from those before saving.
            noise = new FastNoise((int)DateTime.Now.Ticks);
            noise.SetNoiseType(FastNoise.NoiseType.SimplexFractal);

            // New(true) then shows map1 alone and queues the upload until the next rebuild job
            // applies the restored time.
            imapID = new int[1];
            New(true);
        }



		/// <summary>
		/// Writes the layout Load expects. The old file is deleted first because FileMode.CreateNew
		/// fails if the file exists, and when any map is missing the method returns with no cloud
		/// file written.
		/// </summary>
		public void Save(string filename)
		{
			filename = filename.IndexOf(Game.WriteFolder) == -1 ? Game.WriteFolder + filename : filename;

			if (File.Exists(filename.Replace(".sv", ".cloud")))
				File.Delete(filename.Replace(".sv", ".cloud"));

			if (map1 == null || map2 == null || map3 == null)
				return;

			BinaryWriter writer = new BinaryWriter(new FileStream(filename.Replace(".sv", ".cloud"), FileMode.CreateNew));

			writer.Write(width);
			writer.Write(height);

            writer.Write(map1);
            writer.Write(map2);
            writer.Write(map3);

			writer.Write(time);
			writer.Write(time2);
			writer.Write(time3);
			writer.Write(time4);

			writer.Write(cloudCover);
			writer.Write(rainProb);

			writer.Write(rainDensity);
			writer.Write(raining);
			writer.Write(chanceRain);
			writer.Write(startTime);
			writer.Write(stopTime);
			writer.Write(totalTimeLost);
			writer.Write(checkTimeLost);
			writer.Write(lastProb);

			writer.Write(updatePeriod);

			writer.Write(coverage);
			writer.Write(density);

			writer.Write(freq);
			writer.Write(persist);
			writer.Write(octaves);
			writer.Write(amplitude);

            // A null rain list is written as a count of 0.
            if (rain == null)
                rain = new List<Rain>();

            writer.Write(rain.Count);


			for (int i = 0; i < rain.Count; i++)
                rain[i].Save(writer);

            writer.Close();
        }

        /// <summary>
        /// Set by New and cleared on the quick-sim path of Generate. While it is false, Update
        /// adopts the instance passed to it.
        /// </summary>
        bool running = false;

        /// <summary>
        /// Queues a rebuild job on the active instance's worker queue. This happens only when
        /// dynamic clouds or the first generation allow it, Ignore is off, _ws is at least 0.1, all
        /// maps exist and no from-start simulation is running.
        /// </summary>
        public void UpdateTexture()
        {
            Teardown.FailSoftly(() => {
                if (OptionsManager.Instance.DynamicClouds || firstGen)
                {
                    if (Ignore == false && _ws >= 0.1f && map1Done && map2Done && map3Done && GameInstance.ActiveInstance.SimulateFromStart == false)
                    {

                        GameInstance.ActiveInstance.WorkerQueue.Enqueue(new GameInstance.WorkBundle(null, () =>
                        {
                            // Moves time2 into time in whole _ws steps. For example, _ws 25 and
                            // time2 60 leave time2 at 10 and add 50 to time, and a time2 equal to
                            // _ws is not moved.
                            while (time2 > _ws)
                            {
                                time2 -= _ws;
                                time += _ws;
                            }

                            // Forces a rebuild once time has advanced at least TRANSITION / 20
                            // since the last one.
                            if (time - prev >= Clouds.TRANSITION / 20.0f)
                                runUpdate = true;

                            if (runUpdate)
                            {

                                lock (locker)
                                {
                                    // While raining, each rebuild refreshes the field's water
                                    // texture and asks Update to regenerate the reflection.
                                    if (raining)
                                    {
                                        Field.Instance(_instance).RegenerateWaterTexture();
                                        GenerateReflectionTexture = true;
                                    }
                                }

                                firstRun = false;
                                lock (locker)
                                {
                                    // lerp texture
                                    int i = 0;

                                    // map1Weight falls linearly from 1 to 0 across the transition. For
                                    // example, at time 500 it is 0.75, which is 75% map1 and 25%
                                    // map2.
                                    float map1Weight = (TRANSITION - time) / TRANSITION;

                                    // Once time passes TRANSITION the weight would go negative, so
                                    // map2 is shown alone until the maps shift.
                                    if (map1Weight < 0)
                                        map1Weight = 0;

                                    float map2Weight = 1.0f - map1Weight;

                                    for (int y = 0; y < height; y++)
                                    {
                                        for (int x = 0; x < width; x++)
                                        {
                                            byte v = (byte)(map1[i / 4] * map1Weight + map2[i / 4] * map2Weight);

                                            textureData[i] = textureData[i + 1] = textureData[i + 2] = (byte)Math.Min(255, 200 + ((float)v / 256.0f) * 55);
                                            textureData[i + 3] = v;

                                            i += 4;
                                        }
                                    }
                                }

                                // A wet field that is not being rained on is updated using
                                // lastRatio divided by the frame delta.
                                if (_instance.wet > 0)
                                {
                                    lock (locker)
                                    {
                                        if (!raining)
                                            Field.Instance(_instance).UpdateWater(_instance.lastRatio / TimeManager.Instance.Delta(_instance));
                                    }
                                }

                                lock (locker)
                                {
                                    FilterImage(textureData);
                                    FilterImage(textureData);
                                }

                                updatedTexture = true;

                                runUpdate = false;

                                // At the end of a cross-fade the maps shift down: map2 becomes
                                // map1, map3 becomes map2, and a new map3 is generated from the
                                // current coverage. time restarts, and runUpdate makes the next
                                // job rebuild straight away.
                                if (time >= TRANSITION)
                                {
                                    y = 0;

                                    map2.CopyTo(map1, 0);
                                    map3.CopyTo(map2, 0);

                                    map3 = GenerateTexture(coverage, density);

                                    time = 0;

                                    tex.X = 0;
                                    tex.Y = 0;

                                    prev = 0;

                                    runUpdate = true;
                                }

                                // Records when this rebuild happened, for the 100-unit check
                                // above.
                                prev = time;
                            }
                        }, "Clouds.GenerateTexture", false));
                    }
                }
            });
        }

        /// <summary>
        /// Per-frame step, called with elapsed ms. It returns early without an instance, during
        /// career quick sims of T20 or OneDay games, or before all maps exist. It then moves the
        /// drops, decays or stops rain, drifts coverage and may start rain, uploads the texture,
        /// advances the timers, and finally queues the next texture rebuild.
        /// </summary>
        public void Update(float ms, GameInstance instance)
	    {
			if (_instance == null || (_instance.IsCareer && (_instance.QuickSim || _instance.SimulateFromStart || _instance.SimulateUntilGame) && (_instance.Mode == GameInstance.GameMode.T20 || _instance.Mode == GameInstance.GameMode.OneDay))
				|| map1Done == false || map2Done == false || map3Done == false)
				return;
			if (!running)
                _instance = instance;

            // noise is null after deserialization or before Generate, and nothing runs until it is
            // set.
            if (noise == null)
                return;

            Teardown.FailSoftly(() => {
                // rain, hehe
                if (raining)
                {
                    lock (rain)
                    {
                        for (int j = rain.Count - 1; j >= 0; j--)
                        {

                            // Drops advance ten times faster than ms, except while the current
                            // game state is a rain delay.
                            float speed = 10.0f;

                            if (instance != null && instance.State.Count > 0 && instance.State.Count > 0 && instance.PeekIntoState.GetType() == typeof(GameStateRainDelay))
                            {
                                speed = 1.0f;
                            }

                            rain[j].Update(ms * speed);

                            // A drop that reaches the ground adds water and a splash to the field.
                            // It is then reinitialised, joined by a new drop or removed, which
                            // moves the list toward rainDensity / 2.
                            if (rain[j].IsTouchingGround)
                            {
                                Field.Instance(instance).AddRain(rain[j].Position, rain[j].Velocity.Length(), 3);
                                Field.Instance(instance).AddSplash(rain[j].Position, rain[j].Velocity.Length(), false, instance);

                                if (rain.Count == rainDensity / 2)
                                    rain[j].Init(instance);
                                else if (rain.Count < rainDensity / 2)
                                {
                                    rain.Add(new Rain());
                                    rain[rain.Count - 1].Init(instance);
                                }
                                else
                                    rain.RemoveAt(j);
                            }
                        }
                    }
                }

                // Once time3 passes 16, density shrinks on every frame. With a 20% roll and a
                // second roll passed with probability lastProb, the factor is 0.95 to 1.025, and
                // otherwise 0.975 to 1.0. For example, 1000 * 0.975 gives 975.
                if (raining && time3 > 16)
                {
                    if (Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.8f && Cricket.Resources.Maths.Random.Rand.NextDouble() >= 1.0f - lastProb)
                        rainDensity = (int)(rainDensity * (0.95f + Cricket.Resources.Maths.Random.Rand.NextDouble() * 0.075f));
                    else
                        rainDensity = (int)(rainDensity * (0.975f + Cricket.Resources.Maths.Random.Rand.NextDouble() * 0.025f));

                    // Caps density at the size New gives the cache.
                    if (rainDensity > 16384)
                        rainDensity = 16384;

                    int i = 0;

                    // Tops the list up to half the density and trims it to the full density,
                    // removing the oldest drops first.
                    while (rain.Count < rainDensity / 2)
                    {
                        rain.Add(new Rain());
                        rain[rain.Count - 1].Init(instance);
                    }

                    while (rain.Count > rainDensity)
                        rain.RemoveAt(0);

                    // Rain ends once density falls below 1024. Water and reflection are refreshed,
                    // the spell's length is added to totalTimeLost, and OversLost is armed.
                    if (raining && rainDensity < 1024)
                    {
                        string timestring =
                            Strings.Pad(TimeManager.Instance.Hour(instance), 2, '0') + ":" +
                            Strings.Pad(TimeManager.Instance.Minute(instance), 2, '0') + ":" +
                            Strings.Pad(TimeManager.Instance.Second(instance), 2, '0');


                        Field.Instance(instance).RegenerateWaterTexture();
                        Field.Instance(instance).GenerateReflectionTexture();

                        raining = false;
                        stopTime = TimeManager.Instance.Time(instance);
                        totalTimeLost += stopTime - startTime;
                        checkTimeLost = true;


                    }
                }

                // Every 250 units of time4, chanceRain is scaled by 0.995 * min(1, (1 - rainProb)
                // * 1.5). rainProb 0.1 gives 0.995, while 0.5 gives about 0.746.
                if (time4 > 250)
                {
                    const float MAX = 0.995f;

                    chanceRain *= (MAX * (float)Math.Min(1.0f, (1.0f - rainProb) * 1.5f));

                    time4 -= 250;
                }

                // Every 250 units of time3, coverage grows by up to 10% with probability 0.5 +
                // (temperature - 25) / 10, or otherwise shrinks by up to 10%. At 25 degrees the
                // odds are even, at 30 growth is certain and at 20 shrinking is.
                if (time3 > 250)
                {
                    float rand = Cricket.Resources.Maths.Random.Rand.NextDouble() < (0.5f + (Pitch.Instance(instance).Description.Temperature - 25f) / 10f) ? 1 + (float)Cricket.Resources.Maths.Random.Rand.NextDouble() * 0.1f : 1 - (float)Cricket.Resources.Maths.Random.Rand.NextDouble() * 0.1f;

                    coverage *= rand;

                    if (coverage < 0.1f) coverage = 0.1f;
                    if (coverage > 0.9f) coverage = 0.9f;

                    time3 -= 250;

                    if (!raining)
                    {
                        float rainRoll = (float)Cricket.Resources.Maths.Random.Rand.NextDouble();
                        float rand2 = (float)Cricket.Resources.Maths.Random.Rand.NextDouble();

                        // Rain starts only when the roll is below rainProb, rainProb * 32768
                        // exceeds 1096 (rainProb above about 0.033), and the AllowRain option is
                        // on.
                        if (rainRoll < rainProb && rainProb * 1024 * 32 > 1096 && OptionsManager.Instance.AllowRain)
                        {
                            first = true;
                            lastProb = rainProb;
                            startTime = TimeManager.Instance.Time(instance);

                            raining = true;

                            chanceRain += rand2;

                            // Density is rainProb * 32768, capped at 32768, and half of it is
                            // spawned at once. For example, rainProb 0.1 gives 3276 and 1638
                            // drops.
                            rainDensity = Math.Min(32768, (int)(rainProb * 1024 * 32));

                            rain = new List<Rain>();

                            for (int i = 0; i < rainDensity / 2; i++)
                            {
                                rain.Add(new Rain());
                                rain[rain.Count - 1].Init(instance);
                            }

                            string timestring =
                            Strings.Pad(TimeManager.Instance.Hour(instance), 2, '0') + ":" +
                            Strings.Pad(TimeManager.Instance.Minute(instance), 2, '0') + ":" +
                            Strings.Pad(TimeManager.Instance.Second(instance), 2, '0');
                        }
                    }
                }

                // When no texture name exists, one is created and both flags are forced on, so the
                // next upload happens even with dynamic clouds off.
                if (imapID == null || imapID.Length == 0 || imapID[0] < 1)
                {
                    firstGen = true;
                    GenerateTextures = true;
                    CreateTexture();
                }

                if (OptionsManager.Instance.DynamicClouds || firstGen)
                {
                    if (updatedTexture)
                    {
                        lock (locker)
                        {
                            if (GenerateReflectionTexture)
                            {
                                GenerateReflectionTexture = false;
                                Field.Instance(instance).GenerateReflectionTexture();
                            }

                            // Uploads the pixels and recounts cover and rain probability in the
                            // same way as New.
                            if (GenerateTextures)
                            {
                                GL.BindTexture(All.Texture2D, imapID[0]);
                                GL.TexImage2D(All.Texture2D, 0, (int)All.Rgba, width, height, 0, All.Rgba, All.UnsignedByte, textureData);

                                rainProb = 0;
                                cloudCover = 0;

                                long i = 0;

                                for (int y = 0; y < height; y++)
                                {
                                    for (int x = 0; x < width; x++)
                                    {
                                        if (textureData[i + 3] > 0)
                                        {
                                            rainProb += (1 - (textureData[i] / 255.0f));
                                            cloudCover += textureData[i] > 220 ? 1 : 0;
                                        }

                                        i += 4;
                                    }
                                }

                                cloudCover /= width * height;

                                rainProb /= width * height;

                                // Scales by relative humidity. A raw 0.12 at 50% humidity becomes
                                // 0.06.
                                rainProb *= Pitch.Instance(_instance).Description.Humidity / 100.0f;
                            }

                            canRender = true;

                            // Moves forward 64 rows per upload and wraps to 0 at height.
                            texUpdateY += 64;
                            if (texUpdateY >= height)
                                texUpdateY = 0;

                            updatedTexture = false;
                            firstGen = false;
                        }
                    }
                }

                if (instance != null && Pitch.Instance(instance) != null && Pitch.Instance(instance).Description != null)
                {
                    // apply global wind to local wind
                    if (Pitch.Instance(instance).Description.Wind != null)
                    {
                        // Stronger wind gives a smaller step. See _ws for the worked values.
                        _ws = 45 - (int)(Pitch.Instance(instance).Description.Wind.Length() * 10);
                    }

                    // The timers advance only when the pitch and its description exist.
                    time2 += ms;
					time3 += ms;
					time4 += ms;
				}
            });

            // keep cloud texture up to date
            this.UpdateTexture();
        }

		public int[] IMap { get { return imapID; } }

		/// <summary>
		/// Draws only the rain, as line segments. With canRender false it just resets the colour to
		/// white, and the cloud texture is exposed through IMap instead of being drawn here.
		/// </summary>
		public void Render(GameInstance instance)
		{
			if (map1Done == false || map2Done == false || map3Done == false)
				return;

			if (!canRender)
			{
				OpenGL.SetColour(Color.White);
				return;
			}

			float x = Pitch.Instance(instance).Position.X + PitchDescription.PITCH_WIDTH / 2;
			float y = Pitch.Instance(instance).Position.Y + PitchDescription.PITCH_LENGTH / 2;

			GL.Color4(1f, 1f, 1f, 0.6f);

			if (raining)
			{
				GL.Enable(All.Blend);
				GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);

				// Two vertices per drop: its position, and a point Length along its normalised
				// velocity.
				float[,] verts = new float[rain.Count * 2, 3];

				OpenGL.SetColour(Theme.Rain);

				for (int i = rain.Count - 1; i >= 0; i--)
				{
					Vector3D diff = rain[i].Velocity.Normalize().Multiply(rain[i].Length);

					Vector3D start = rain[i].Position.Add(diff);
					Vector3D end = rain[i].Position;

					verts[i * 2, 0] = end.X;
					verts[i * 2, 1] = end.Y;
					verts[i * 2, 2] = end.Z;

					verts[i * 2 + 1, 0] = start.X;
					verts[i * 2 + 1, 1] = start.Y;
					verts[i * 2 + 1, 2] = start.Z;
				}

				OpenGL.RenderLines3(2.0f, verts);

				OpenGL.SetColour(Color.White);
				GL.Disable(All.Blend);
			}
		}


		/// <summary>
		/// Builds one width * height map. Noise is scaled to 0..255 and clipped, the coverage
		/// threshold is subtracted, and alpha = 255 - density^d * 255. For example, coverage 0.5
		/// and noise 178 give d 50.5, and density 0.95 then gives alpha 235. Noise at or below the
		/// threshold gives d 0 and alpha 0.
		/// </summary>
		public byte[] GenerateTexture(float coverage, float density)
		{
			byte[] map = new byte[width * height];

			int i = 0;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // clip
                    int noiseValue = (int)(255.0f * noise.GetNoise((float)x, (float)y));

                    if (noiseValue < 0) noiseValue = 0;
                    if (noiseValue > 255)
                        noiseValue = 255;

                    float d = noiseValue - coverage * 255f;

                    if (d < 0)
                        d = 0;

                    // A density of 1 or more gives a power of at least 1, so alpha is clamped to 0
                    // there.
                    float alpha = 255.0f - (float)(Math.Pow(density, d) * 255f);

                    if (alpha < 0)
                        alpha = 0;

                    map[i++] = (byte)(alpha);
                }
            }

            return map;
        }

        /// <summary>
        /// Fills h rows starting at row y of map, sampling noise at row coordinates 0 to h - 1 and
        /// applying the same threshold and falloff as the full version.
        /// </summary>
        public void GenerateTexture(ref byte[] map, float coverage, float density, int y, int h)
        {
            int i = y * width;

            for (int sy = 0; sy < h; sy++)
            {
                for (int x = 0; x < width; x++)
                {
                    // clip
                    int noiseValue = (int)(255.0f * noise.GetNoise((float)x, (float)sy));

                    if (noiseValue < 0) noiseValue = 0;
                    if (noiseValue > 255)
                        noiseValue = 255;

                    float d = noiseValue - coverage * 255f;

                    if (d < 0)
                        d = 0;

                    float alpha = 255.0f - (float)(Math.Pow(density, d) * 255f);

                    if (alpha < 0)
                        alpha = 0;

                    map[i++] = (byte)(alpha);
                }
            }
        }
	}
}
