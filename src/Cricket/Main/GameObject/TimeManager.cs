using System;
using System.Collections.Generic;
using Utility.Graphics;

namespace Cricket.Main.GameObject
{
    /// <summary>
    /// The match clock. Each game instance keeps its own time of day in seconds; the states move
    /// it forward by hand (a ball, a changeover, a break), and SetTime puts it to the start of a
    /// day's play. A day is three two-hour sessions from its start, with 30 and 15 minute breaks.
    /// </summary>
    public class TimeManager
    {
        private static TimeManager instance = null;

        public static TimeManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TimeManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Light for the menu scenes that draw lit models.
        /// </summary>
        public static Colour Ambient = new Colour(0.5f, 0.5f, 0.5f, 1.0f);

        /// <summary>
        /// Three sessions of two hours plus the lunch and tea intervals.
        /// </summary>
        public const float DAY_LENGTH = 7200 * 3 + 1800 + 900;

        private Dictionary<GameInstance, float> times = new Dictionary<GameInstance, float>();
        private float startingTime = 10 * 3600;

        /// <summary>
        /// Resources (percent of a full 50-over innings) by overs left, then wickets lost.
        /// </summary>
        public float[][] DuckworthLewis;

        // Exponential resource curve: the decay per over and the share of resources each number
        // of wickets lost leaves.
        private const float DL_DECAY = 0.0275f;
        private static readonly float[] DL_WICKETS = { 1.0f, 0.885f, 0.7606f, 0.631f, 0.5006f, 0.3758f, 0.2621f, 0.1644f, 0.0889f, 0.0351f };

        public TimeManager()
        {
            DuckworthLewis = new float[101][];
            for (int overs = 0; overs < DuckworthLewis.Length; overs++)
            {
                DuckworthLewis[overs] = new float[DL_WICKETS.Length];
                for (int wickets = 0; wickets < DL_WICKETS.Length; wickets++)
                {
                    DuckworthLewis[overs][wickets] = GetDuckworthLewisResources(wickets, overs);
                }
            }
        }

        public float GetDuckworthLewisResources(int wickets, int overs)
        {
            if (wickets >= DL_WICKETS.Length || overs <= 0)
            {
                return 0;
            }
            float f = DL_WICKETS[Math.Max(0, wickets)];
            return 100f * f * (1f - (float)Math.Exp(-DL_DECAY * overs / f)) / (1f - (float)Math.Exp(-DL_DECAY * 50));
        }

        /// <summary>
        /// An instance that has no time yet starts at its StartTime (hhmm).
        /// </summary>
        public float Time(GameInstance instance)
        {
            lock (times)
            {
                if (!times.ContainsKey(instance))
                {
                    times.Add(instance, (instance.StartTime / 100) * 3600 + (instance.StartTime % 100) * 60);
                }
                return times[instance];
            }
        }

        public void Time(GameInstance instance, float time)
        {
            lock (times)
            {
                times[instance] = time;
            }
        }

        public float GetTime(GameInstance instance)
        {
            return Time(instance);
        }

        /// <summary>
        /// Starts the day's play at the given time; the sessions are counted from it.
        /// </summary>
        public void SetTime(GameInstance instance, int hour, int minute, int second = 0)
        {
            startingTime = hour * 3600 + minute * 60 + second;
            Time(instance, startingTime);
        }

        /// <summary>
        /// Start of the current day's play in seconds.
        /// </summary>
        public float StartingTime(string location)
        {
            return startingTime;
        }

        /// <summary>
        /// Close of play in seconds, plus the given extra hours.
        /// </summary>
        public float EndTime(string location, float extraHours = 0)
        {
            return StartingTime(location) + DAY_LENGTH + extraHours * 3600;
        }

        public int Hour(GameInstance instance)
        {
            return (int)(Time(instance) / 3600) % 24;
        }

        public int Minute(GameInstance instance)
        {
            return (int)(Time(instance) / 60) % 60;
        }

        public int Second(GameInstance instance)
        {
            return (int)Time(instance) % 60;
        }

        public int AsMinutes(GameInstance instance)
        {
            return (int)(Time(instance) / 60);
        }

        public int GetMinutes(float seconds)
        {
            return (int)(seconds / 60);
        }

        /// <summary>
        /// Milliseconds of one frame step of the instance.
        /// </summary>
        public float Delta(GameInstance instance)
        {
            return instance.TimeDiff * 1000f;
        }

        /// <summary>
        /// Daylight tint for the models: full at the brightest hours, darker as the light falls;
        /// a start after 14:00 is played under lights, which keep it at the floodlit level.
        /// </summary>
        public Colour Diffuse(GameInstance instance)
        {
            float lumels = instance.Lumels;
            if (instance.StartTime > 1400)
            {
                lumels = Math.Max(lumels, 10);
            }
            float level = Math.Max(0.3f, Math.Min(1.0f, lumels / 12f));
            return new Colour(level, level, level, 1.0f);
        }

        public void ClearInstances(GameInstance instance)
        {
            lock (times)
            {
                times.Remove(instance);
            }
        }
    }
}
