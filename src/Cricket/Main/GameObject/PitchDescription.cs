/*
 * Holds one pitch's settings: surface factors (bounce, spin, seam, swing, deterioration,
 * friction), ranges and current values for weather, and boundary sizes. The GenerateWeather
 * overload taking a mode and instance rolls the weather and surface factors for a new match from
 * options, game type and past tournament results. The overload taking a previous description only
 * lets that weather drift. Copy and DeepClone duplicate a description in different depths. Static
 * colours and pitch dimensions are shared by every instance.
 */
using System;
using System.Drawing;
using Cricket.Resources.Maths;
using Cricket.Utility.Maths;
using Graphics = Utility.Graphics;
using Utility.Graphics;

namespace Cricket.Main.GameObject
{
	[Serializable]
	public class PitchDescription
	{
		public PitchDescription()
		{
			name = "DefaultPitch";
			bounce = 0.95f;
			spin = 0.5f;
			seam = 1;
		}

		/// <summary>
		/// MemberwiseClone copies fields shallowly, so wind is replaced with a fresh vector to keep
		/// the clone's wind independent, while Parent stays shared.
		/// </summary>
		public static PitchDescription DeepClone(PitchDescription obj)
		{
			PitchDescription p = (PitchDescription)obj.MemberwiseClone();
			if (obj.wind != null)
			{
				p.wind = new Vector3D(obj.wind.X, obj.wind.Y, obj.wind.Z);
			}
			return p;
		}

		/// <summary>
		/// Only the Parent link is dropped; nothing else is released.
		/// </summary>
		public void Dispose()
		{
			Parent = null;
		}

		public static string[] ATTRIBUTE = new string[] { "NONE", "MINIMAL", "AVERAGE", "EXTREME" };

		[NonSerialized] public static Graphics.Colour normal = new Graphics.Colour(0.05f, 0.31f, 0.38f, 0.6f);
		[NonSerialized] public static Graphics.Colour select = new Graphics.Colour(0.0f, 0.69f, 0.73f, 0.0f);

		[NonSerialized] public static Graphics.Colour bc1 = new Graphics.Colour(1, 1, 1, 0.5f);
		[NonSerialized] private Graphics.Colour black = new Graphics.Colour(0, 0, 0, 0.25f);
		[NonSerialized] public static Graphics.Colour bc2 = new Graphics.Colour(0.95f, 0.95f, 0.95f, 0.5f);
		[NonSerialized] public static Graphics.Colour bc3 = new Graphics.Colour(0.85f, 0.85f, 0.85f, 0.5f);
		[NonSerialized] public static Graphics.Colour bc4 = new Graphics.Colour(0.9f, 0.9f, 0.9f, 0.5f);

		[NonSerialized] public static int PITCH_WIDTH = 80;
		[NonSerialized] public static int PITCH_LENGTH = 200;
		/// <summary>
		/// OFFSET is fixed at 58 when the statics initialise, and later changes to PITCH_WIDTH do
		/// not update it.
		/// </summary>
		[NonSerialized] public static int OFFSET = PITCH_WIDTH - 22;

		[NonSerialized] private static MersenneTwister r = Cricket.Resources.Maths.Random.Rand;

		public enum PitchType { Grass, Sand, ArtificalTurf }

		public int Type { get; set; }

		string name, spritesheet;
		string location;

		public bool Lockable
		{
			get
			{
				return lockable;
			}
			set
			{
				lockable = value;
			}
		}

		public float Deteriorate
		{
			get
			{
				return deteriorate;
			}
			set
			{
				deteriorate = value;
			}
		}

		public Vector3D Wind
		{
			get
			{
				return wind;
			}
			set
			{
				wind = value;
			}
		}

		public int Layout
		{
			get
			{
				return layout;
			}
			set
			{
				layout = value;
			}
		}

		public float Friction
		{
			get
			{
				return friction;
			}
			set
			{
				friction = value;
			}
		}

		public string Location
		{
			get
			{
				return location;
			}
			set
			{
				location = value;
			}
		}

		public float Temperature
		{
			get
			{
				return temperature;
			}
			set
			{
				temperature = value;
			}
		}

		public float Humidity
		{
			get
			{
				return humidity;
			}
			set
			{
				humidity = value;
			}
		}

        public void GenerateWeather(GameInstance.GameMode mode, GameInstance instance)
		{
			// The 0.25 power pushes temperature toward maxTemp: a draw of 0.0625 gives 0.5, the
			// midpoint of the range.
			temperature = minTemp + (float)Math.Pow(r.NextDouble(),0.25) * (maxTemp - minTemp);
			// The 1.5 power pushes humidity toward minHumid: a draw of 0.25 gives 0.125 of the
			// range.
			humidity = minHumid + (float)Math.Pow(r.NextDouble(),1.5) * (maxHumid - minHumid);
            // The exponent falls as temperature rises; at temperature 20 it is 0.5, so a humidity
            // of 0.25 becomes 0.5.
            humidity = (float)Math.Pow(humidity, 1 - (temperature / 40f));

            int pitchVariation = OptionsManager.Instance.PitchVariation;
            // Career games ignore the option and use 4. Simulated career games roll 3 to 5 for
            // Test and 3 to 4 for T20, and other modes get 3 because any number modulo 1 is 0.
            if (instance.IsCareer)
            {
                pitchVariation = 4;
                if (instance.QuickSim || instance.SimulateUntilGame || instance.SimulateUntilNextFormat)
                {
                    if (instance.Mode == GameInstance.GameMode.Test)
                    {
                        pitchVariation = 5 - (r.Next() % 3);
                    }
                    else if (instance.Mode == GameInstance.GameMode.T20)
                    {
                        pitchVariation = 4 - (r.Next() % 2);
                    }
                    else
                    {
                        pitchVariation = 3 - (r.Next() % 1);
                    }
                }
            }

            // The factor (1 + rollFactor) - 0.5 used below is 0.5 at variation 0, about 0.94 at 4
            // and 1.5 at 9, before a 0.95 to 1.05 jitter.
            float rollFactor = (pitchVariation / 9f);

			float rand = (float)r.NextDouble();
			float rand2 = (float)r.NextDouble();

            // The factors are multiplied in place, so they must hold base values before this call,
            // and calling it twice compounds the change. Beach and HongKongSixes halve spin, seam
            // and swing and leave bounce unchanged.
            if (instance.Mode == GameInstance.GameMode.Beach || instance.Mode == GameInstance.GameMode.HongKongSixes)
            {
                spin *= 0.5f;
                seam *= 0.5f;
                swing *= 0.5f;
            }
            else
            {
				spin *= ((0.95f + (0.1f * (float)r.NextDouble()))) * ((1f + rollFactor) - 0.5f);
				seam *= ((0.95f + (0.1f * (float)r.NextDouble()))) * ((1f + rollFactor) - 0.5f);
				swing *= ((0.95f + (0.1f * (float)r.NextDouble()))) * ((1f + rollFactor) - 0.5f);

				bounce *= ((0.95f + (0.1f * (float)r.NextDouble()))) * ((1f + rollFactor) - 0.5f);
            }
            if (instance.IsTournament || instance.IsSeries)
            {
                // Draw adjustment applies only to tournament or series games outside the listed
                // modes that have more than three recorded results.
                if (instance.Mode != GameInstance.GameMode.OneDay && instance.Mode != GameInstance.GameMode.Pro40 && instance.Mode != GameInstance.GameMode.Pro45 && instance.Mode != GameInstance.GameMode.None && instance.Mode != GameInstance.GameMode.Split && instance.Mode != GameInstance.GameMode.T20)
                {
                    int drawCount = 0;
                    int total = instance.TournamentResult.Count;
                    if (total > 3)
                    {
                        for (int i = 0; i < instance.TournamentResult.Count; i++)
                        {
                            if (instance.TournamentResult[i].ToLower().IndexOf("draw") != -1)
                            {
                                drawCount++;
                            }
                        }

                        // drawBonus is positive when the share of draws so far is below
                        // ExpectedFCDraws plus up to 0.17. For example, 0.3 with 2 draws in 8
                        // results gives 0.05 plus the roll, so spin, seam and swing each lose 25%.
                        float drawBonus = OptionsManager.Instance.ExpectedFCDraws + ((float)r.NextDouble() * 0.17f) - (float)drawCount / total;
                        float drawReduction = (drawBonus > 0 ? 0.25f : 0.00f);
                        spin -= spin * drawReduction;
                        seam -= seam * drawReduction;
                        swing -= swing * drawReduction;
                    }
                }
            }

			// With no practice mode active, all four factors are reset to 1, replacing every
			// adjustment above, before the clamp.
			if(instance.IsPracticing == GameInstance.PracticeMode.None)
            {
                bounce = 1;
                spin = 1;
                seam = 1;
                swing = 1;
            }
            
            // All four factors are then held within 0.8 to 1.2.
            if (bounce < 0.8f)
            {
                bounce = 0.8f;
            }
            if (spin < 0.8f)
            {
                spin = 0.8f;
            }
            if (seam < 0.8f)
            {
                seam = 0.8f;
            }
            if (swing < 0.8f)
            {
                swing = 0.8f;
            }
            if (bounce > 1.2f)
            {
                bounce = 1.2f;
            }
            if (spin > 1.2f)
            {
                spin = 1.2f;
            }
            if (seam > 1.2f)
            {
                seam = 1.2f;
            }
            if (swing > 1.2f)
            {
                swing = 1.2f;
            }

			// This runs after the clamp, so variation 0 sets spin, seam and swing to 0.6, below
			// the 0.8 floor.
			if (pitchVariation == 0)
			{
				spin = 0.6f;
				seam = 0.6f;
				swing = 0.6f;
			}

			// Option value 2 leaves deteriorate unchanged; otherwise it becomes deteriorate times
			// (option - 1), so 3 doubles it and 1 sets it to 0.
			if (OptionsManager.Instance.Deterioration != 2)
			{
				deteriorate += deteriorate * (OptionsManager.Instance.Deterioration - 2);
			}

			float windAngle = (float)(r.NextDouble() * Math.PI * 2);
			// Wind magnitude is minWind plus a remainder of r.Next() by the wind range, divided by
			// 20; with minWind 0 and a remainder of 10 it is 0.5. The wind has no Z component.
			float windOff = (minWind + r.Next() % (maxWind - minWind)) / 20f;
			wind = new Vector3D((float)Math.Cos(windAngle) * windOff, (float)Math.Sin(windAngle) * windOff, (float)0);
		}

		public void GenerateWeather(PitchDescription prev)
		{
			// Temperature and humidity drift by a factor of 0.95 to 1.05 from prev and are clamped
			// to this description's ranges: 30 times 1.04 gives 31.2 unless maxTemp is lower. Wind
			// is rolled afresh, and the surface factors are left alone.
			temperature = Math.Min(maxTemp, Math.Max(minTemp, prev.Temperature * (0.95f + (float)(r.NextDouble() * 0.1f))));
			humidity = Math.Min(maxHumid, Math.Max(minHumid, prev.Humidity * (0.95f + (float)(r.NextDouble() * 0.1f))));

			float windAngle = (float)(r.NextDouble() * Math.PI * 2);
			float windOff = (minWind + r.Next() % (maxWind - minWind)) / 20f;
			wind = new Vector3D((float)Math.Cos(windAngle) * windOff, (float)Math.Sin(windAngle) * windOff, (float)0);
		}

		public float MinTemperature
		{
			get
			{
				return minTemp;
			}
			set
			{
				minTemp = value;
			}
		}

		public float MaxTemperature
		{
			get
			{
				return maxTemp;
			}
			set
			{
				maxTemp = value;
			}
		}

		public float MinHumidity
		{
			get
			{
				return minHumid;
			}
			set
			{
				minHumid = value;
			}
		}

		public float MaxHumidity
		{
			get
			{
				return maxHumid;
			}
			set
			{
				maxHumid = value;
			}
		}

		public float MinWind
		{
			get
			{
				return minWind;
			}
			set
			{
				minWind = value;
			}
		}

		public float MaxWind
		{
			get
			{
				return maxWind;
			}
			set
			{
				maxWind = value;
			}
		}

		public float BoundarySize
		{
			get
			{
				return boundarySize;
			}
			set
			{
				boundarySize = value;
			}
		}

		public float BSW
		{
			get
			{
				return boundarySizeW;
			}
			set
			{
				boundarySizeW = value;
			}
		}

		public float BSH
		{
			get
			{
				return boundarySizeH;
			}
			set
			{
				boundarySizeH = value;
			}
		}

		/// <summary>
		/// OBW and OBH are read-only views of the stored width and height, the same values BSW and
		/// BSH return.
		/// </summary>
		public float OBW
		{
			get
			{
				return boundarySizeW;
			}
		}

		public float OBH
		{
			get
			{
				return boundarySizeH;
			}
		}

		public GameInstance Parent
		{
			get;
			set;
		}

		public float BoundarySizeW
		{
			// Unlike BSW, this getter ignores the stored value and reads the Field for Parent, so
			// Parent must be set. The setter stores the value and recomputes boundarySize as the
			// hypotenuse of the stored width and height.
			get
			{
				return Field.Instance(Parent).BoundaryRadiusW;
			}
			set
			{
				boundarySizeW = value;
				boundarySize = (float)Math.Sqrt(boundarySizeW * boundarySizeW + boundarySizeH * boundarySizeH);
			}
		}

		public float BoundarySizeH
		{
			get
			{
				return Field.Instance(Parent).BoundaryRadiusH;
			}
			set
			{
				boundarySizeH = value;
				boundarySize = (float)Math.Sqrt(boundarySizeW * boundarySizeW + boundarySizeH * boundarySizeH);
			}
		}

        private float minTemp, maxTemp, minWind, maxWind, minHumid, maxHumid;
        private float bounce, spin, seam, swing, deteriorate, friction, boundarySize, boundarySizeW, boundarySizeH;
        public float pace;

        private float temperature;
        private Vector3D wind;
        private float humidity;

        private bool lockable;

        private int layout;

        /// <summary>
        /// Copy carries only the settings set below. Temperature, humidity, location, layout,
        /// deteriorate, lockable, pace and Type keep their defaults, and wind must be non-null. The
        /// BoundarySizeH and BoundarySizeW setters recompute boundarySize, so the copied value is
        /// overwritten: with W 3 and H 4 it ends as 5.
        /// </summary>
        public PitchDescription Copy()
		{
			PitchDescription p = new PitchDescription();
			p.Parent = Parent;
			p.Name = name;
			p.Spritesheet = spritesheet;
			p.Bounce = bounce;
			p.Spin = spin;
			p.Seam = seam;
			p.Swing = swing;
			p.BoundarySize = boundarySize;
			p.BoundarySizeH = boundarySizeH;
			p.BoundarySizeW = boundarySizeW;
			p.MinTemperature = minTemp;
			p.MaxTemperature = maxTemp;
			p.MinWind = minWind;
			p.MaxWind = maxWind;
			p.MinHumidity = minHumid;
			p.MaxHumidity = maxHumid;
			p.Friction = friction;
			p.Wind = new Vector3D(wind.X, wind.Y, wind.Z);
			return p;
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string Spritesheet
		{
			get
			{
				return spritesheet;
			}
			set
			{
				spritesheet = value;
			}
		}

		public float Bounce
		{
			get
			{
				return bounce;
			}
			set
			{
				bounce = value;
			}
		}

		public float Swing
		{
			get
			{
				return swing;
			}
			set
			{
				swing = value;
			}
		}

		public float Spin
		{
			get
			{
				return spin;
			}
			set
			{
				spin = value;
			}
		}

		public float Seam
		{
			get
			{
				return seam;
			}
			set
			{
				seam = value;
			}
		}
	}
}
