/*
 * Accumulates one batsman's innings record and the per-bowler history that drives shot choice, and
 * writes it to and reads it from line-based text. Per-shot tallies in shotBalls, shotRuns and
 * shotHits are filled by AddShotInfo, scaled by ModShotInfo and ReduceSettledness, and cleared by
 * ResetShotProbability. GetShotProbability and the two GetShotInfo overloads read those tallies,
 * turn them into weights and draw a shot with the shared random generator. Movement, lateness,
 * prediction, landing and height histories are kept per bowler and reduced to single numbers by
 * their Get methods and GetConfidence. Save and Read share one field order, as do Serialize and
 * Deserialize, so a change to one of a pair has to be copied to its partner.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Cricket.Utility;
using Cricket.Utility.Maths;
using Cricket.Main.GameObject;
using Cricket.Resources.Maths;

namespace Cricket.Main
{
	[Serializable]
	public class BatsmanStatistics
	{
		
		/// <summary>
		/// Per-instance counters sized by DIRS. Read fills as many entries as the file states, so
		/// that count must not exceed DIRS.
		/// </summary>
		protected int[] wheel = new int[DIRS];

		protected Dictionary<int, int> runBreakdown = new Dictionary<int, int>();

		/// <summary>
		/// Static, so it already holds 8 when the instance initializer for wheel runs, even though
		/// it is declared after it.
		/// </summary>
		private static int DIRS = 8;

		/// <summary>
		/// One generator shared by every instance. Both GetShotInfo overloads draw from it, so
		/// their picks depend on every other draw taken from the same source.
		/// </summary>
		private static MersenneTwister r = Cricket.Resources.Maths.Random.Rand;

        public float headDamage;

		public float qualityOfBowlers;

		public int LegBatPad;

		public int OffBatPad;

		protected int fours;

		protected int sixes;

		protected int runs;

		protected int balls;

		/// <summary>
		/// balls50 and balls100 start at -1 from the constructor, a value no real ball count takes.
		/// BallsFor50 and BallsFor100 expose them unchanged.
		/// </summary>
		protected int balls50;

		protected int balls100;

		protected Dictionary<int, int> runCount;

		protected string howOut;

		protected Dictionary<int, List<List<Vector3D>>> scoringShots;

		protected Dictionary<string, float> runsScored;

		protected Dictionary<string, Dictionary<string, int>> predict2;

		/// <summary>
		/// shotBalls, shotRuns and shotHits are all keyed by bowler, then by shot name. AddShotInfo
		/// creates entries in all three together, and several methods index one of them with keys
		/// taken from another.
		/// </summary>
		protected Dictionary<string, Dictionary<string, int>> shotBalls;

		protected Dictionary<string, Dictionary<string, float>> shotRuns;

		protected Dictionary<string, Dictionary<string, int>> shotHits;

		/// <summary>
		/// Movement readings filed by the ball's line, then its length, then the bowler.
		/// AddMovementInfo appends without a cap, and the readers look only at the seven newest.
		/// </summary>
		protected Dictionary<Ball.LineState, Dictionary<Ball.LengthState, Dictionary<string, List<float>>>> movement;

		/// <summary>
		/// Per-bowler lateness readings, trimmed to the six newest by AddLateness.
		/// </summary>
		protected Dictionary<string, List<float>> lateness;

		/// <summary>
		/// Per-name values, trimmed to the six newest by AddPredict and averaged by GetPredict.
		/// </summary>
		protected Dictionary<string, List<float>> predict;

		/// <summary>
		/// Landing points and heights per bowler, which GetConfidence compares against a new
		/// position. They are filled through Land and Height or by Read.
		/// </summary>
		protected Dictionary<string, List<Vector3D>> land;

		protected Dictionary<string, List<float>> height;

		/// <summary>
		/// Off-side and leg-side run and ball totals, built by AddRatio and turned into RatioOff
		/// and RatioLeg.
		/// </summary>
		protected int offr;

		protected int legr;

		protected int offb;

		protected int legb;

		protected float timeIn;

		public float TimeIn
		{
			get
			{
				return timeIn;
			}
			set
			{
				timeIn = value;
			}
		}

		public int ShotsPlayed;

		public int ShotsControlled;

		public float OffBack;

		public float OffFront;

		public float OnOff;

		public float OnLeg;

		public float VersusPace;

		public float VersusSpin;

		/// <summary>
		/// wheel and runBreakdown come from their field initializers. Every other collection is
		/// made empty here, so the Add and Get methods can test keys without null checks.
		/// </summary>
		public BatsmanStatistics()
		{
			timeIn = 0f;
			howOut = "";
			fours = 0;
			sixes = 0;
			runs = 0;
			balls = 0;
			runCount = new Dictionary<int, int>();
			runsScored = new Dictionary<string, float>();
			shotBalls = new Dictionary<string, Dictionary<string, int>>();
			shotRuns = new Dictionary<string, Dictionary<string, float>>();
			shotHits = new Dictionary<string, Dictionary<string, int>>();
			movement = new Dictionary<Ball.LineState, Dictionary<Ball.LengthState, Dictionary<string, List<float>>>>();
			lateness = new Dictionary<string, List<float>>();
			predict = new Dictionary<string, List<float>>();
			predict2 = new Dictionary<string, Dictionary<string, int>>();
			land = new Dictionary<string, List<Vector3D>>();
			height = new Dictionary<string, List<float>>();
			scoringShots = new Dictionary<int, List<List<Vector3D>>>();
			balls100 = -1;
			balls50 = -1;
		}

		public Dictionary<string, Dictionary<string, int>> Predict2
		{
			get
			{
				return predict2;
			}
			set
			{
				predict2 = value;
			}
		}

		/// <summary>
		/// Sums every shot's ball count for the bowler. That includes the extra balls AddShotInfo
		/// adds for bouncers, so the total can exceed the balls actually faced. An unknown bowler
		/// gives 0.
		/// </summary>
		public int GetShotBalls(string bowler)
		{
			int total = 0;
			if (shotBalls.ContainsKey(bowler))
			{
				foreach (string shot in shotBalls[bowler].Keys)
				{
					total += shotBalls[bowler][shot];
				}
			}
			return total;
		}

		public Dictionary<string, List<float>> Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		public Dictionary<string, List<Vector3D>> Land
		{
			get
			{
				return land;
			}
			set
			{
				land = value;
			}
		}

		public Dictionary<int, List<List<Vector3D>>> ScoringShots
		{
			get
			{
				return scoringShots;
			}
			set
			{
				scoringShots = value;
			}
		}

		public Dictionary<string, List<float>> Predict
		{
			get
			{
				return predict;
			}
			set
			{
				predict = value;
			}
		}

		/// <summary>
		/// Runs per ball on the off side: 12 runs over 8 balls gives 1.5. With no off-side balls it
		/// reports 1 instead of dividing by zero.
		/// </summary>
		public float RatioOff
		{
			get
			{
				if (offb <= 0)
				{
					return 1f;
				}
				return (float)offr / ((float)offb + 0f);
			}
		}

		/// <summary>
		/// Same rule as RatioOff, applied to the leg-side totals.
		/// </summary>
		public float RatioLeg
		{
			get
			{
				if (legb <= 0)
				{
					return 1f;
				}
				return (float)legr / ((float)legb + 0f);
			}
		}

		public int BallsFor50
		{
			get
			{
				return balls50;
			}
			set
			{
				balls50 = value;
			}
		}

		public int BallsFor100
		{
			get
			{
				return balls100;
			}
			set
			{
				balls100 = value;
			}
		}

		/// <summary>
		/// Keeps a rolling window. After each append the oldest values are dropped until six
		/// remain, so the seventh call pushes out the first value.
		/// </summary>
		public void AddPredict(string name, float v)
		{
			if (!predict.ContainsKey(name))
			{
				predict.Add(name, new List<float>());
			}
			predict[name].Add(v);
			while (predict[name].Count > 6)
			{
				predict[name].RemoveAt(0);
			}
		}

		/// <summary>
		/// Plain mean of the stored window: 1, 2 and 6 give 3. An unknown name or an empty list
		/// returns 0.
		/// </summary>
		public float GetPredict(string name)
		{
			if (!predict.ContainsKey(name) || predict[name].Count == 0)
			{
				return 0f;
			}
			float sum = 0f;
			for (int i = 0; i < predict[name].Count; i++)
			{
				sum += predict[name][i];
			}
			return sum / ((float)predict[name].Count + 0f);
		}

		/// <summary>
		/// Assigns a stroke to the off or leg side by the sign of cos(dir), mirrored for the
		/// batting hand. A right-hander's stroke counts as off when cos is at or below 0; a
		/// left-hander's counts as off when cos is at or above 0. For dir = π, cos is -1, so the
		/// stroke is off for a right-hander and leg for a left-hander. A cos of exactly 0 counts as
		/// off for both.
		/// </summary>
		public void AddRatio(bool right, float dir, int runs)
		{
			if (right)
			{
				if ((float)Math.Cos(dir) <= 0f)
				{
					offb++;
					offr += runs;
				}
				else
				{
					legb++;
					legr += runs;
				}
			}
			else if ((float)Math.Cos(dir) >= 0f)
			{
				offb++;
				offr += runs;
			}
			else
			{
				legb++;
				legr += runs;
			}
		}

		public Dictionary<Ball.LineState, Dictionary<Ball.LengthState, Dictionary<string, List<float>>>> Movement
		{
			get
			{
				return movement;
			}
			set
			{
				movement = value;
			}
		}

		public Dictionary<string, List<float>> Lateness
		{
			get
			{
				return lateness;
			}
			set
			{
				lateness = value;
			}
		}

		/// <summary>
		/// Rolling window like AddPredict: at most six readings per bowler are kept.
		/// </summary>
		public void AddLateness(string bowler, float late)
		{
			if (!lateness.ContainsKey(bowler))
			{
				lateness.Add(bowler, new List<float>());
			}
			lateness[bowler].Add(late);
			while (lateness[bowler].Count > 6)
			{
				lateness[bowler].RemoveAt(0);
			}
		}

		/// <summary>
		/// Weighted mean that gives the newest reading weight 6, the one before weight 5, and so
		/// on, so recent lateness counts most. With stored values 1, 2, 3 (oldest first): 3×6 + 2×5
		/// + 1×4 = 32, divided by total weight 15, gives about 2.13. A bowler never recorded
		/// returns -1.
		/// </summary>
		public float GetLatenessInfo(string bowler)
		{
			if (!lateness.ContainsKey(bowler))
			{
				return -1f;
			}
			float weightedSum = 0f;
			int weightTotal = 0;
			int age = 0;
			for (int index = lateness[bowler].Count - 1; index >= Math.Max(0, lateness[bowler].Count - 7); index--)
			{
				weightedSum += lateness[bowler][index] * (6 - age);
				weightTotal += 6 - age;
				age++;
			}
			return weightedSum / ((float)weightTotal + 0f);
		}

		/// <summary>
		/// Averages up to the seven newest entries for the last line and length. A single entry
		/// yields its own value.
		/// </summary>
		public float GetMovementInfo(string bowler, GameInstance Parent)
		{
			// A missing line, length or bowler key, or an empty list, returns 0 instead of an
			// average.
			if (!movement.ContainsKey(Ball.Instance(Parent).LastLine) || !movement[Ball.Instance(Parent).LastLine].ContainsKey(Ball.Instance(Parent).LastLength) || !movement[Ball.Instance(Parent).LastLine][Ball.Instance(Parent).LastLength].ContainsKey(bowler) || movement[Ball.Instance(Parent).LastLine][Ball.Instance(Parent).LastLength][bowler].Count == 0)
			{
				return 0f;
			}
			float sum = 0f;
			int count = 0;
			for (int index = movement[Ball.Instance(Parent).LastLine][Ball.Instance(Parent).LastLength][bowler].Count - 1; index >= Math.Max(0, movement[Ball.Instance(Parent).LastLine][Ball.Instance(Parent).LastLength][bowler].Count - 7); index--)
			{
				sum += movement[Ball.Instance(Parent).LastLine][Ball.Instance(Parent).LastLength][bowler][index];
				count++;
			}
			if (count == 0)
			{
				return 0f;
			}
			return sum / (float)count;
		}

		/// <summary>
		/// Works out the line and length itself rather than using the ball's last values. It then
		/// returns the mean of whichever sign dominates among the seven newest readings.
		/// </summary>
		public float GetMovementInfo(string bowler, string batsman, GameInstance instance)
		{
			// Line comes from the active bowler description's ActualPosition.X compared with the
			// first stump. Below stump X + 2 is Off, above stump X + 5 is Leg, and anything
			// between stays Middle.
			Ball.LineState lineState = Ball.LineState.Middle;
			if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.X < instance.Stumps[0].Position.X + 2f)
			{
				lineState = Ball.LineState.Off;
			}
			else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.X > instance.Stumps[0].Position.X + 5f)
			{
				lineState = Ball.LineState.Leg;
			}
			// For a left-handed batsman Off and Leg swap, so the bucket is relative to the
			// batsman. Middle is unchanged.
			if (PlayerDescriptionManager.Instance.List[batsman].BattingHand == PlayerDescription.HandType.Left)
			{
				if (lineState == Ball.LineState.Off)
				{
					lineState = Ball.LineState.Leg;
				}
				else if (lineState == Ball.LineState.Leg)
				{
					lineState = Ball.LineState.Off;
				}
			}
			// Length comes from ActualPosition.Y compared with PITCH_LENGTH: beyond 35% is Short,
			// beyond 15% is Good, otherwise Full.
			Ball.LengthState lengthState = Ball.LengthState.Full;
			if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.Y > PitchDescription.PITCH_LENGTH * 0.35f)
			{
				lengthState = Ball.LengthState.Short;
			}
			else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.Y > PitchDescription.PITCH_LENGTH * 0.15f)
			{
				lengthState = Ball.LengthState.Good;
			}
			if (movement.ContainsKey(lineState) && movement[lineState].ContainsKey(lengthState) && movement[lineState][lengthState].ContainsKey(bowler))
			{
				float negativeSum = 0f;
				int negativeCount = 0;
				float positiveSum = 0f;
				int positiveCount = 0;
				float zeroSum = 0f;
				int zeroCount = 0;
				// The index runs from Count - 1 down to Count - 7, so up to seven of the newest
				// readings are split into negative, positive and zero groups.
				for (int index = movement[lineState][lengthState][bowler].Count - 1; index >= Math.Max(0, movement[lineState][lengthState][bowler].Count - 1 - 6); index--)
				{
					if (movement[lineState][lengthState][bowler][index] < 0f)
					{
						negativeSum += movement[lineState][lengthState][bowler][index];
						negativeCount++;
					}
					else if (movement[lineState][lengthState][bowler][index] > 0f)
					{
						positiveSum += movement[lineState][lengthState][bowler][index];
						positiveCount++;
					}
					else
					{
						zeroSum += movement[lineState][lengthState][bowler][index];
						zeroCount++;
					}
				}
				if (negativeCount > 0)
				{
					negativeSum /= (float)negativeCount;
				}
				if (positiveCount > 0)
				{
					positiveSum /= (float)positiveCount;
				}
				if (zeroCount > 0)
				{
					zeroSum /= (float)zeroCount;
				}
				// A group wins only with a strict majority over both other groups, and its mean is
				// returned. Readings -1, -2 and 3 give two negatives against one positive, so the
				// result is -1.5. Any tie falls through to the zero group, whose mean is always 0.
				if (negativeCount > positiveCount && negativeCount > zeroCount)
				{
					return negativeSum;
				}
				if (positiveCount > negativeCount && positiveCount > zeroCount)
				{
					return positiveSum;
				}
				return zeroSum;
			}
			// -100 means nothing is stored for this line, length and bowler. It stays distinct
			// from the 0 that a tie or an empty list produces.
			return -100f;
		}

		/// <summary>
		/// Files the reading under Ball's LastLine and LastLength, so it must be called while those
		/// still describe the ball that produced the reading. Lists are never trimmed here.
		/// </summary>
		public void AddMovementInfo(string bowler, float move, GameInstance Parent)
		{
			Ball.LineState lastLine = Ball.Instance(Parent).LastLine;
			Ball.LengthState lastLength = Ball.Instance(Parent).LastLength;
			if (!movement.ContainsKey(lastLine))
			{
				movement.Add(lastLine, new Dictionary<Ball.LengthState, Dictionary<string, List<float>>>());
			}
			if (!movement[lastLine].ContainsKey(lastLength))
			{
				movement[lastLine].Add(lastLength, new Dictionary<string, List<float>>());
			}
			if (!movement[lastLine][lastLength].ContainsKey(bowler))
			{
				movement[lastLine][lastLength].Add(bowler, new List<float>());
			}
			movement[lastLine][lastLength][bowler].Add(move);
		}

		/// <summary>
		/// Scales learned run totals by mod and inflates ball counts by 1 + mod, which lowers every
		/// shot's runs-per-ball weight. With mod 0.5, 8 runs over 10 balls become 4 runs over 15
		/// balls.
		/// </summary>
		public void ModShotInfo(float mod)
		{
			// Keys are copied into lists first, so the values are rewritten outside any
			// enumeration of the dictionaries.
			List<string> bowlers = new List<string>();
			foreach (string bowler in shotRuns.Keys)
			{
				bowlers.Add(bowler);
			}
			foreach (string bowler in bowlers)
			{
				List<string> shots = new List<string>();
				foreach (string shot in shotRuns[bowler].Keys)
				{
					shots.Add(shot);
				}
				foreach (string shot in shots)
				{
					shotRuns[bowler][shot] *= mod;
					// Indexes shotBalls with shotRuns' keys, relying on AddShotInfo creating both
					// entries together. The int cast truncates the scaled count.
					shotBalls[bowler][shot] = (int)((float)shotBalls[bowler][shot] * (1f + mod));
				}
			}
		}

		/// <summary>
		/// Records one ball for this bowler and shot in all three tallies. A null or empty shot
		/// name is ignored.
		/// </summary>
		public void AddShotInfo(string shot, string bowler, int runs, bool solid, bool bouncer, GameInstance Parent)
		{
			if (shot == null || shot.Length == 0)
			{
				return;
			}
			if (!shotBalls.ContainsKey(bowler))
			{
				shotBalls.Add(bowler, new Dictionary<string, int>());
			}
			if (!shotBalls[bowler].ContainsKey(shot))
			{
				shotBalls[bowler].Add(shot, 0);
			}
			shotBalls[bowler][shot]++;
			// A bouncer adds extra balls scaled by the bowler's Skill. Skill 80 gives (int)(1.6 +
			// 0.5) = 2 more; Skill 20 gives (int)(0.9) = 0, which is raised to the minimum of 1.
			if (bouncer)
			{
				shotBalls[bowler][shot] += Math.Max(1, (int)(2f * ((float)PlayerDescriptionManager.Instance.List[bowler].Skill / 100f) + 0.5f));
			}
			if (!shotRuns.ContainsKey(bowler))
			{
				shotRuns.Add(bowler, new Dictionary<string, float>());
			}
			if (!shotRuns[bowler].ContainsKey(shot))
			{
				shotRuns[bowler].Add(shot, 0f);
			}
			shotRuns[bowler][shot] += (float)runs;
			// A dot ball decays the whole running total by a quarter, so 4 runs followed by a dot
			// leaves 3.
			if (runs == 0)
			{
				shotRuns[bowler][shot] *= 0.75f;
			}
			if (!shotHits.ContainsKey(bowler))
			{
				shotHits.Add(bowler, new Dictionary<string, int>());
			}
			if (!shotHits[bowler].ContainsKey(shot))
			{
				shotHits[bowler].Add(shot, 0);
			}
			// Shots whose names contain leave or duck earn a flat 50. Other shots earn Timing ×
			// 200 when Timing is positive and Timing × 50 otherwise, so 0.5 adds 100 and -0.4
			// subtracts 20.
			if (shot.IndexOf("leave") != -1 || shot.IndexOf("duck") != -1)
			{
				shotHits[bowler][shot] += 50;
			}
			else
			{
				shotHits[bowler][shot] += (int)(Ball.Instance(Parent).Timing * (float)((Ball.Instance(Parent).Timing > 0f) ? 200 : 50));
			}
		}

		/// <summary>
		/// Weakens what has been learned. Hits and runs are multiplied by ratio and truncated to
		/// whole numbers, and each ball count grows by (int)(18 × (1 - ratio)). With ratio 0.5, 100
		/// hits become 50, 7.5 runs become 3 and 9 balls are added. Ratio 1 only truncates runs to
		/// whole numbers.
		/// </summary>
		public void ReduceSettledness(float ratio)
		{
			// Writes shotHits while enumerating shotBalls' keys, so every shotBalls entry needs a
			// matching shotHits entry.
			foreach (string bowler in shotBalls.Keys)
			{
				foreach (string shot in shotBalls[bowler].Keys)
				{
					shotHits[bowler][shot] = (int)((float)shotHits[bowler][shot] * ratio);
				}
			}
			foreach (string bowler in shotHits.Keys)
			{
				foreach (string shot in shotHits[bowler].Keys)
				{
					if (shotRuns.ContainsKey(bowler) && shotRuns[bowler].ContainsKey(shot))
					{
						shotRuns[bowler][shot] = (int)(shotRuns[bowler][shot] * ratio);
					}
					if (shotBalls.ContainsKey(bowler) && shotBalls[bowler].ContainsKey(shot))
					{
						shotBalls[bowler][shot] += (int)(18f * (1f - ratio));
					}
				}
			}
		}

		/// <summary>
		/// Zeroes hits and runs for every known shot but keeps the ball counts, so
		/// GetShotProbability then gives 0 for any recorded shot.
		/// </summary>
		public void ResetShotProbability()
		{
			foreach (string bowler in shotBalls.Keys)
			{
				foreach (string shot in shotBalls[bowler].Keys)
				{
					shotHits[bowler][shot] = 0;
				}
			}
			foreach (string bowler in shotHits.Keys)
			{
				foreach (string shot in shotHits[bowler].Keys)
				{
					if (shotRuns.ContainsKey(bowler) && shotRuns[bowler].ContainsKey(shot))
					{
						shotRuns[bowler][shot] = 0f;
					}
				}
			}
		}

		/// <summary>
		/// Run total times hit count, divided by balls, capped at 1: 2 runs with 30 hits over 100
		/// balls gives 0.6. Balls are floored at 1 and negative hits or runs at 0, so the result is
		/// never below 0. It returns 1 when the bowler is unknown or the shot is absent from
		/// shotHits or shotBalls.
		/// </summary>
		public float GetShotProbability(string bowler, string shot)
		{
			if (shotRuns.ContainsKey(bowler) && shotHits.ContainsKey(bowler) && shotBalls.ContainsKey(bowler) && shotHits[bowler].ContainsKey(shot) && shotBalls[bowler].ContainsKey(shot))
			{
				int hitCount = shotHits[bowler][shot];
				float runTotal = shotRuns[bowler][shot];
				int ballCount = shotBalls[bowler][shot];
				if (ballCount < 1)
				{
					ballCount = 1;
				}
				if (hitCount < 0)
				{
					hitCount = 0;
				}
				if (runTotal < 0f)
				{
					runTotal = 0f;
				}
				return Math.Min(1f, runTotal * (float)hitCount / (float)ballCount);
			}
			return 1f;
		}

		/// <summary>
		/// Returns the raw run total rather than a ratio. It gives 0 when the bowler or shot is
		/// absent from shotHits or shotBalls.
		/// </summary>
		public float GetShotProbability2(string bowler, string shot)
		{
			if (shotHits.ContainsKey(bowler) && shotBalls.ContainsKey(bowler) && shotHits[bowler].ContainsKey(shot) && shotBalls[bowler].ContainsKey(shot))
			{
				return shotRuns[bowler][shot];
			}
			return 0f;
		}

		/// <summary>
		/// Chooses one shot from shotList for this bowler: it weights each candidate, sorts by
		/// weight and draws against the shared generator. Defence shots are returned only when no
		/// other candidate is available. right and tdx bias shots by their direction.
		/// </summary>
		public string GetShotInfo(string bowler, List<string> shotList, bool right, float tdx, float aggro)
		{
			List<float> weights = new List<float>();
			List<int> unusedCounts = new List<int>();
			List<string> shotNames = new List<string>();
			// The first pass finds the range of runs / balls² over shots that have history. For 6
			// runs over 4 balls that is 6 / 16 = 0.375.
			float minWeight = float.MaxValue;
			float maxWeight = float.MinValue;
			foreach (string shot in shotList)
			{
				shotNames.Add(shot);
				if (shotRuns.ContainsKey(bowler) && shotRuns[bowler].ContainsKey(shot))
				{
					float weight = shotRuns[bowler][shot] / (float)Math.Pow(shotBalls[bowler][shot], 2.0);
					if (weight < minWeight)
					{
						minWeight = weight;
					}
					if (weight > maxWeight)
					{
						maxWeight = weight;
					}
				}
			}
			// With no history the range becomes 0 to 1, and an equal minimum and maximum is
			// widened by 0.1, so unseen shots still get a random spread.
			if (minWeight == float.MaxValue)
			{
				minWeight = 0f;
			}
			if (maxWeight == float.MinValue)
			{
				maxWeight = 1f;
			}
			if (minWeight == maxWeight)
			{
				maxWeight += 0.1f;
			}
			float totalWeight = 0f;
			foreach (string shot in shotList)
			{
				if (shotRuns.ContainsKey(bowler) && shotRuns[bowler].ContainsKey(shot))
				{
					float weight = shotRuns[bowler][shot] / (float)Math.Pow(shotBalls[bowler][shot], 2.0);
					weights.Add(0.1f + weight);
					totalWeight += weights[weights.Count - 1];
					continue;
				}
				// A shot without history gets 0.1 plus a random share of up to 1.125 times the
				// learned range, so it can outrank every known shot.
				weights.Add(0.1f + (float)r.NextDouble() * 1.125f * (maxWeight - minWeight));
				totalWeight += weights[weights.Count - 1];
			}
			// Weights are normalized to sum to 1 when their total exceeds 0.1. Otherwise each
			// weight is replaced by a fresh random value.
			if (totalWeight > 0.1f)
			{
				for (int i = 0; i < weights.Count; i++)
				{
					weights[i] /= totalWeight;
				}
			}
			else
			{
				if (GameInstance.VERBOSE)
				{
					GameInstance.NOPLn(new object[] { "NONE" });
				}
				for (int j = 0; j < weights.Count; j++)
				{
					weights[j] = (float)r.NextDouble();
				}
			}
			// Each weight is scaled by the shot's hit rate, hits over balls, floored at 0.01 so a
			// zero or negative hit history still leaves a small chance. This uses the shotList
			// index, which matches the weights because they are not yet sorted.
			for (int k = 0; k < weights.Count; k++)
			{
				if (shotHits.ContainsKey(bowler) && shotHits[bowler].ContainsKey(shotList[k]) && shotBalls.ContainsKey(bowler) && shotBalls[bowler].ContainsKey(shotList[k]))
				{
					float hitRate = (float)shotHits[bowler][shotList[k]] / (float)shotBalls[bowler][shotList[k]];
					if (hitRate < 0.01f)
					{
						hitRate = 0.01f;
					}
					weights[k] *= hitRate;
				}
			}
			// For a right-hander, a negative tdx damps shots with positive Direction.X by max(0.1,
			// 1 + tdx)³; the left-handed branch mirrors this with positive tdx. A tdx of -0.5
			// gives a factor of 0.125, and a tdx of -0.9 or below hits the 0.1 floor, giving
			// 0.001.
			if (right)
			{
				for (int l = 0; l < shotNames.Count; l++)
				{
					if (ShotDescriptionManager.Instance.ShotList[shotNames[l]].Direction.X > 0f && tdx < 0f)
					{
						weights[l] *= (float)Math.Pow(Math.Max(0.1f, 1f + tdx), 3.0);
					}
				}
			}
			else
			{
				for (int m = 0; m < shotNames.Count; m++)
				{
					if (ShotDescriptionManager.Instance.ShotList[shotNames[m]].Direction.X > 0f && tdx > 0f)
					{
						weights[m] *= (float)Math.Pow(Math.Max(0.1f, 1f - tdx), 3.0);
					}
				}
			}
			// Swap sort into descending weight order, moving names and weights together, so the
			// draw below tests the heaviest shot first.
			for (int n = 0; n < weights.Count; n++)
			{
				for (int later = n + 1; later < weights.Count; later++)
				{
					if (weights[later] > weights[n])
					{
						string swapName = shotNames[later];
						shotNames[later] = shotNames[n];
						shotNames[n] = swapName;
						float swapWeight = weights[later];
						weights[later] = weights[n];
						weights[n] = swapWeight;
					}
				}
			}
			// Counts names that start with defense, ignoring case.
			int defenceCount = 0;
			for (int index = 0; index < weights.Count; index++)
			{
				if (GameInstance.VERBOSE)
				{
					GameInstance.NOPLn(new object[] { shotNames[index] + " : " + weights[index] });
				}
				if (shotNames[index].ToLower().StartsWith("defense"))
				{
					defenceCount++;
				}
			}
			// Runs when there is more than one candidate and at least one is not a defence shot.
			// Draws repeat until one falls below a non-defence weight, checked heaviest first. The
			// weights are not renormalized after the hit-rate and direction scaling, so several
			// draws may be needed.
			if (weights.Count > 1 && defenceCount != weights.Count)
			{
				while (true)
				{
					float draw = (float)r.NextDouble();
					for (int index = 0; index < weights.Count; index++)
					{
						if (!shotNames[index].StartsWith("defense") && draw < weights[index])
						{
							if (GameInstance.VERBOSE)
							{
								GameInstance.NOPLn(new object[] { "\t" + draw + " < P(" + shotNames[index] + ")\n" });
							}
							return shotNames[index];
						}
					}
				}
			}
			if (GameInstance.VERBOSE)
			{
				GameInstance.NOPLn(new object[] { "SHOTS: " + weights.Count + " / " + shotList.Count + " DEF: " + defenceCount });
			}
			// Fallback for a single candidate or an all-defence list: the heaviest non-defence
			// shot, otherwise the heaviest shot of all.
			for (int index = 0; index < weights.Count; index++)
			{
				if (!shotNames[index].StartsWith("defense"))
				{
					if (GameInstance.VERBOSE)
					{
						GameInstance.NOPLn(new object[] { "DEFAULT: " + shotNames[index] });
					}
					return shotNames[index];
				}
			}
			return shotNames[0];
		}

		/// <summary>
		/// Same selection as the other overload, with three differences. Shots with zero recorded
		/// balls count as unseen, an open-gap weight multiplies each shot, and the draw allows 0.01
		/// of slack. An empty shotList yields defense_front.
		/// </summary>
		public string GetShotInfo(string bowler, List<string> shotList, Dictionary<string, float> gaps, bool right, float tdx, float aggro)
		{
			List<float> weights = new List<float>();
			List<int> unusedCounts = new List<int>();
			List<string> shotNames = new List<string>();
			float minWeight = float.MaxValue;
			float maxWeight = float.MinValue;
			foreach (string shot in shotList)
			{
				shotNames.Add(shot);
				// Here the range includes the 0.1 offset, and the random spread given to unseen
				// shots below lacks the 1.125 factor.
				if (shotRuns.ContainsKey(bowler) && shotRuns[bowler].ContainsKey(shot) && shotBalls[bowler][shot] > 0)
				{
					float weight = 0.1f + shotRuns[bowler][shot] / (float)Math.Pow(shotBalls[bowler][shot], 2.0);
					if (weight < minWeight)
					{
						minWeight = weight;
					}
					if (weight > maxWeight)
					{
						maxWeight = weight;
					}
				}
			}
			if (minWeight == float.MaxValue)
			{
				minWeight = 0f;
			}
			if (maxWeight == float.MinValue)
			{
				maxWeight = 1f;
			}
			if (minWeight == maxWeight)
			{
				maxWeight += 0.1f;
			}
			float totalWeight = 0f;
			foreach (string shot in shotList)
			{
				if (shotRuns.ContainsKey(bowler) && shotRuns[bowler].ContainsKey(shot) && shotBalls[bowler][shot] > 0)
				{
					float weight = shotRuns[bowler][shot] / (float)Math.Pow(shotBalls[bowler][shot], 2.0);
					weights.Add(0.1f + weight);
					totalWeight += weights[weights.Count - 1];
					continue;
				}
				weights.Add(0.1f + (float)r.NextDouble() * (maxWeight - minWeight));
				totalWeight += weights[weights.Count - 1];
			}
			if (totalWeight > 0.1f)
			{
				for (int i = 0; i < weights.Count; i++)
				{
					weights[i] /= totalWeight;
				}
			}
			else
			{
				if (GameInstance.VERBOSE)
				{
					GameInstance.NOPLn(new object[] { "NONE" });
				}
				for (int j = 0; j < weights.Count; j++)
				{
					weights[j] = (float)r.NextDouble();
				}
			}
			for (int k = 0; k < weights.Count; k++)
			{
				if (shotHits.ContainsKey(bowler) && shotHits[bowler].ContainsKey(shotList[k]) && shotBalls.ContainsKey(bowler) && shotBalls[bowler].ContainsKey(shotList[k]) && shotBalls[bowler][shotList[k]] > 0)
				{
					float hitRate = (float)shotHits[bowler][shotList[k]] / (float)shotBalls[bowler][shotList[k]];
					if (hitRate < 0.01f)
					{
						hitRate = 0.01f;
					}
					weights[k] *= hitRate;
				}
			}
			// The gaps entries for the listed shots are summed. A null gaps or a zero total
			// replaces every weight with a fresh random value, discarding the learned weights.
			totalWeight = 0f;
			if (gaps != null)
			{
				for (int l = 0; l < shotList.Count; l++)
				{
					if (gaps.ContainsKey(shotList[l]))
					{
						totalWeight += gaps[shotList[l]];
					}
				}
			}
			// Normalizes the caller's gaps dictionary in place, so its listed entries sum to 1
			// after the call: 2 and 6 become 0.25 and 0.75. Shots absent from gaps keep their
			// weight unscaled.
			if (totalWeight > 0f)
			{
				for (int m = 0; m < shotList.Count; m++)
				{
					if (gaps.ContainsKey(shotList[m]))
					{
						gaps[shotList[m]] /= totalWeight;
						weights[m] *= gaps[shotList[m]];
					}
				}
			}
			else
			{
				for (int j = 0; j < shotList.Count; j++)
				{
					weights[j] = (float)r.NextDouble();
				}
			}
			if (right)
			{
				for (int n = 0; n < shotNames.Count; n++)
				{
					if (ShotDescriptionManager.Instance.ShotList[shotNames[n]].Direction.X > 0f && tdx < 0f)
					{
						weights[n] *= (float)Math.Pow(Math.Max(0.1f, 1f + tdx), 3.0);
					}
				}
			}
			else
			{
				for (int shotIndex = 0; shotIndex < shotNames.Count; shotIndex++)
				{
					if (ShotDescriptionManager.Instance.ShotList[shotNames[shotIndex]].Direction.X > 0f && tdx > 0f)
					{
						weights[shotIndex] *= (float)Math.Pow(Math.Max(0.1f, 1f - tdx), 3.0);
					}
				}
			}
			for (int slot = 0; slot < weights.Count; slot++)
			{
				for (int later = slot + 1; later < weights.Count; later++)
				{
					if (weights[later] > weights[slot])
					{
						string swapName = shotNames[later];
						shotNames[later] = shotNames[slot];
						shotNames[slot] = swapName;
						float swapWeight = weights[later];
						weights[later] = weights[slot];
						weights[slot] = swapWeight;
					}
				}
			}
			int defenceCount = 0;
			for (int index = 0; index < weights.Count; index++)
			{
				if (GameInstance.VERBOSE)
				{
					GameInstance.NOPLn(new object[] { shotNames[index] + " : " + weights[index] });
				}
				if (shotNames[index].ToLower().StartsWith("defense"))
				{
					defenceCount++;
				}
			}
			if (weights.Count > 1 && defenceCount != weights.Count)
			{
				while (true)
				{
					float draw = (float)r.NextDouble();
					for (int index = 0; index < weights.Count; index++)
					{
						// Adding 0.01 lets a shot with a very small weight still be accepted by a
						// low draw.
						if (!shotNames[index].StartsWith("defense") && draw < weights[index] + 0.01f)
						{
							if (GameInstance.VERBOSE)
							{
								GameInstance.NOPLn(new object[] { "\t" + draw + " < P(" + shotNames[index] + ")\n" });
							}
							return shotNames[index];
						}
					}
				}
			}
			if (GameInstance.VERBOSE)
			{
				GameInstance.NOPLn(new object[] { "SHOTS: " + weights.Count + " / " + shotList.Count + " DEF: " + defenceCount });
			}
			for (int index = 0; index < weights.Count; index++)
			{
				if (!shotNames[index].StartsWith("defense"))
				{
					if (GameInstance.VERBOSE)
					{
						GameInstance.NOPLn(new object[] { "DEFAULT: " + shotNames[index] });
					}
					return shotNames[index];
				}
			}
			// An empty shotList leaves nothing to index, so it gets defense_front.
			if (shotNames.Count == 0)
			{
				return "defense_front";
			}
			return shotNames[0];
		}

		public Dictionary<string, Dictionary<string, int>> ShotBalls
		{
			get
			{
				return shotBalls;
			}
			set
			{
				shotBalls = value;
			}
		}

		public Dictionary<string, Dictionary<string, float>> ShotRuns
		{
			get
			{
				return shotRuns;
			}
			set
			{
				shotRuns = value;
			}
		}

		public int[] Wheel
		{
			get
			{
				return wheel;
			}
			set
			{
				wheel = value;
			}
		}

		public Dictionary<int, int> Breakdown
		{
			get
			{
				return runBreakdown;
			}
			set
			{
				runBreakdown = value;
			}
		}

		/// <summary>
		/// Measures how familiar a delivery position is, using this bowler's stored landing points
		/// and heights.
		/// </summary>
		public float GetConfidence(string bowler, Vector3D position)
		{
			float fullCount = 6f;
			float landRadius = 16f;
			float heightRadius = 3f;
			float closeness = 0f;
			float weightCount = 0f;
			if (land.ContainsKey(bowler) && land[bowler].Count > 0)
			{
				for (int i = 0; i < land[bowler].Count; i++)
				{
					float dx = position.X - land[bowler][i].X;
					float dy = position.Y - land[bowler][i].Y;
					float dz = position.Z - land[bowler][i].Z;
					float distance = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
					// Each landing point within 16 units adds (16 - distance) / 16 and one count,
					// so a point 4 away adds 0.75.
					if (distance < landRadius)
					{
						closeness += (landRadius - distance) / landRadius;
						weightCount++;
					}
				}
			}
			if (height.ContainsKey(bowler) && height[bowler].Count > 0)
			{
				for (int j = 0; j < height[bowler].Count; j++)
				{
					float heightGap = Math.Abs(height[bowler][j] - position.Z);
					// Each stored height within 3 of position.Z adds a quarter of (3 - gap) / 3
					// and half a count.
					if (heightGap < heightRadius)
					{
						closeness += (heightRadius - heightGap) / heightRadius * 0.25f;
						weightCount += 0.5f;
					}
				}
			}
			// While there are fewer than six counts, the mean closeness is damped by 1 - 0.5 ×
			// count / 6, so scant history lowers confidence. One landing point 4 away gives 0.75 ×
			// (1 - 1/12) = 0.6875. From six counts on, the plain mean is returned; no nearby data
			// gives 0.
			if (weightCount > 0f)
			{
				if (weightCount < fullCount)
				{
					return closeness / weightCount * (1f - 0.5f * weightCount / fullCount);
				}
				return closeness / weightCount;
			}
			return 0f;
		}

		/// <summary>
		/// Writes one value per line in the order Read expects, starting with the marker A and the
		/// player's Rash and Stamina from PlayerDescriptionManager under name. Each collection is a
		/// count line followed by its entries, with vectors written as X;Y;Z. Numbers use
		/// StreamWriter's default formatting, which follows the current culture, so Read needs the
		/// same culture.
		/// </summary>
		public void Save(string name, StreamWriter dat)
		{
			dat.WriteLine("A");
			dat.WriteLine(PlayerDescriptionManager.Instance.List[name].Rash);
			dat.WriteLine(PlayerDescriptionManager.Instance.List[name].Stamina);
			dat.WriteLine(ShotsPlayed);
			dat.WriteLine(ShotsControlled);
			dat.WriteLine(fours);
			dat.WriteLine(sixes);
			dat.WriteLine(runs);
			dat.WriteLine(balls);
			dat.WriteLine(timeIn);
			dat.WriteLine(runCount.Keys.Count);
			foreach (int runKey in runCount.Keys)
			{
				dat.WriteLine(runKey);
				dat.WriteLine(runCount[runKey]);
			}
			dat.WriteLine(howOut);
			dat.WriteLine(runsScored.Keys.Count);
			foreach (string scoreKey in runsScored.Keys)
			{
				dat.WriteLine(scoreKey);
				dat.WriteLine(runsScored[scoreKey]);
			}
			dat.WriteLine(shotBalls.Keys.Count);
			foreach (string bowler in shotBalls.Keys)
			{
				dat.WriteLine(bowler);
				dat.WriteLine(shotBalls[bowler].Keys.Count);
				foreach (string shot in shotBalls[bowler].Keys)
				{
					dat.WriteLine(shot);
					dat.WriteLine(shotBalls[bowler][shot]);
				}
			}
			dat.WriteLine(shotRuns.Keys.Count);
			foreach (string bowler in shotRuns.Keys)
			{
				dat.WriteLine(bowler);
				dat.WriteLine(shotRuns[bowler].Keys.Count);
				foreach (string shot in shotRuns[bowler].Keys)
				{
					dat.WriteLine(shot);
					dat.WriteLine(shotRuns[bowler][shot]);
				}
			}
			dat.WriteLine(shotHits.Keys.Count);
			foreach (string bowler in shotHits.Keys)
			{
				dat.WriteLine(bowler);
				dat.WriteLine(shotHits[bowler].Keys.Count);
				foreach (string shot in shotHits[bowler].Keys)
				{
					dat.WriteLine(shot);
					dat.WriteLine(shotHits[bowler][shot]);
				}
			}
			dat.WriteLine(wheel.Length);
			for (int i = 0; i < wheel.Length; i++)
			{
				dat.WriteLine(wheel[i]);
			}
			dat.WriteLine(runBreakdown.Keys.Count);
			foreach (int breakdownKey in runBreakdown.Keys)
			{
				dat.WriteLine(breakdownKey);
				dat.WriteLine(runBreakdown[breakdownKey]);
			}
			dat.WriteLine(predict.Keys.Count);
			foreach (string predictName in predict.Keys)
			{
				dat.WriteLine(predictName);
				dat.WriteLine(predict[predictName].Count);
				for (int j = 0; j < predict[predictName].Count; j++)
				{
					dat.WriteLine(predict[predictName][j]);
				}
			}
			dat.WriteLine(lateness.Keys.Count);
			foreach (string bowler in lateness.Keys)
			{
				dat.WriteLine(bowler);
				dat.WriteLine(lateness[bowler].Count);
				for (int k = 0; k < lateness[bowler].Count; k++)
				{
					dat.WriteLine(lateness[bowler][k]);
				}
			}
			dat.WriteLine(movement.Keys.Count);
			foreach (Ball.LineState line in movement.Keys)
			{
				dat.WriteLine((int)line);
				dat.WriteLine(movement[line].Keys.Count);
				foreach (Ball.LengthState length in movement[line].Keys)
				{
					dat.WriteLine((int)length);
					dat.WriteLine(movement[line][length].Keys.Count);
					foreach (string bowler in movement[line][length].Keys)
					{
						dat.WriteLine(bowler);
						dat.WriteLine(movement[line][length][bowler].Count);
						for (int index = 0; index < movement[line][length][bowler].Count; index++)
						{
							dat.WriteLine(movement[line][length][bowler][index]);
						}
					}
				}
			}
			dat.WriteLine(scoringShots.Keys.Count);
			foreach (int scoringKey in scoringShots.Keys)
			{
				dat.WriteLine(scoringKey);
				dat.WriteLine(scoringShots[scoringKey].Count);
				for (int k = 0; k < scoringShots[scoringKey].Count; k++)
				{
					// A null shot writes a point count of 0, which Read loads as an empty point
					// list.
					if (scoringShots[scoringKey] != null && scoringShots[scoringKey][k] != null)
					{
						dat.WriteLine(scoringShots[scoringKey][k].Count);
						for (int l = 0; l < scoringShots[scoringKey][k].Count; l++)
						{
							dat.WriteLine(scoringShots[scoringKey][k][l].X + ";" + scoringShots[scoringKey][k][l].Y + ";" + scoringShots[scoringKey][k][l].Z);
						}
					}
					else
					{
						dat.WriteLine(0);
					}
				}
			}
			dat.WriteLine(land.Keys.Count);
			foreach (string bowler in land.Keys)
			{
				dat.WriteLine(bowler);
				dat.WriteLine(land[bowler].Count);
				for (int l = 0; l < land[bowler].Count; l++)
				{
					dat.WriteLine(land[bowler][l].X + ";" + land[bowler][l].Y + ";" + land[bowler][l].Z);
				}
			}
			dat.WriteLine(height.Keys.Count);
			foreach (string bowler in height.Keys)
			{
				dat.WriteLine(bowler);
				dat.WriteLine(height[bowler].Count);
				for (int l = 0; l < height[bowler].Count; l++)
				{
					dat.WriteLine(height[bowler][l]);
				}
			}
			dat.WriteLine(predict2.Keys.Count);
			foreach (string predictKey in predict2.Keys)
			{
				dat.WriteLine(predictKey);
				dat.WriteLine(predict2[predictKey].Keys.Count);
				foreach (string innerKey in predict2[predictKey].Keys)
				{
					dat.WriteLine(innerKey);
					dat.WriteLine(predict2[predictKey][innerKey]);
				}
			}
			// Read loads these trailing values only for versions 2795, 2796 and 2844 and later.
			dat.WriteLine(OffBack);
			dat.WriteLine(OffFront);
			dat.WriteLine(OnOff);
			dat.WriteLine(OnLeg);
			dat.WriteLine(VersusPace);
			dat.WriteLine(VersusSpin);
			dat.WriteLine(qualityOfBowlers);
			dat.WriteLine(headDamage);
		}

		/// <summary>
		/// Writes a shorter summary than Save. The innings counts, runCount, howOut, runsScored,
		/// the wheel and runBreakdown are written in full, but each shot tally gets only each
		/// bowler's entry count. Deserialize reads this exact order.
		/// </summary>
		public void Serialize(StringBuilder dat)
		{
			dat.AppendLine(string.Concat(fours));
			dat.AppendLine(string.Concat(sixes));
			dat.AppendLine(string.Concat(runs));
			dat.AppendLine(string.Concat(balls));
			dat.AppendLine(string.Concat(runCount.Keys.Count));
			foreach (int runKey in runCount.Keys)
			{
				dat.AppendLine(string.Concat(runKey));
				dat.AppendLine(string.Concat(runCount[runKey]));
			}
			dat.AppendLine(howOut);
			dat.AppendLine(string.Concat(runsScored.Keys.Count));
			foreach (string scoreKey in runsScored.Keys)
			{
				dat.AppendLine(scoreKey);
				dat.AppendLine(string.Concat(runsScored[scoreKey]));
			}
			dat.AppendLine(string.Concat(shotBalls.Keys.Count));
			foreach (string bowler in shotBalls.Keys)
			{
				dat.AppendLine(bowler);
				dat.AppendLine(string.Concat(shotBalls[bowler].Count));
			}
			dat.AppendLine(string.Concat(shotRuns.Keys.Count));
			foreach (string bowler in shotRuns.Keys)
			{
				dat.AppendLine(bowler);
				dat.AppendLine(string.Concat(shotRuns[bowler].Count));
			}
			dat.AppendLine(string.Concat(shotHits.Keys.Count));
			foreach (string bowler in shotHits.Keys)
			{
				dat.AppendLine(bowler);
				dat.AppendLine(string.Concat(shotHits[bowler].Count));
			}
			dat.AppendLine(string.Concat(wheel.Length));
			for (int i = 0; i < wheel.Length; i++)
			{
				dat.AppendLine(string.Concat(wheel[i]));
			}
			dat.AppendLine(string.Concat(runBreakdown.Keys.Count));
			foreach (int breakdownKey in runBreakdown.Keys)
			{
				dat.AppendLine(string.Concat(breakdownKey));
				dat.AppendLine(string.Concat(runBreakdown[breakdownKey]));
			}
		}

		/// <summary>
		/// Loads the layout Save writes into this instance. runCount, runsScored, the three shot
		/// tallies, runBreakdown, predict and lateness are filled with Dictionary.Add, which throws
		/// on a key already present, so a fresh instance is expected. scoringShots, land, height
		/// and predict2 are replaced, and movement is merged.
		/// </summary>
		public void Read(string name, FastFileReader dat, int version = 1000)
		{
			string firstLine = dat.ReadLine();
			// The A marker means Rash, Stamina, ShotsPlayed, ShotsControlled and fours follow.
			// Without it the first line is already fours, and the next two lines are ShotsPlayed
			// and ShotsControlled.
			if (firstLine == "A")
			{
				PlayerDescriptionManager.Instance.List[name].Rash = float.Parse(dat.ReadLine());
				PlayerDescriptionManager.Instance.List[name].Stamina = float.Parse(dat.ReadLine());
				ShotsPlayed = int.Parse(dat.ReadLine());
				ShotsControlled = int.Parse(dat.ReadLine());
				fours = int.Parse(dat.ReadLine());
			}
			else
			{
				ShotsPlayed = int.Parse(dat.ReadLine());
				ShotsControlled = int.Parse(dat.ReadLine());
				fours = int.Parse(firstLine);
			}
			sixes = int.Parse(dat.ReadLine());
			runs = int.Parse(dat.ReadLine());
			balls = int.Parse(dat.ReadLine());
			timeIn = float.Parse(dat.ReadLine());
			int count = int.Parse(dat.ReadLine());
			for (int i = 0; i < count; i++)
			{
				int runKey = int.Parse(dat.ReadLine());
				int runTally = int.Parse(dat.ReadLine());
				runCount.Add(runKey, runTally);
			}
			howOut = dat.ReadLine();
			// Turns the &amp; entity back into & and strips &dagger; from the dismissal text.
			howOut = howOut.Replace("&amp;", "&");
			howOut = howOut.Replace("&dagger;", "");
			count = int.Parse(dat.ReadLine());
			for (int j = 0; j < count; j++)
			{
				string scoreKey = dat.ReadLine();
				float score = float.Parse(dat.ReadLine());
				runsScored.Add(scoreKey, score);
			}
			count = int.Parse(dat.ReadLine());
			for (int k = 0; k < count; k++)
			{
				string bowler = dat.ReadLine();
				int shotCount = int.Parse(dat.ReadLine());
				shotBalls.Add(bowler, new Dictionary<string, int>());
				for (int l = 0; l < shotCount; l++)
				{
					string shot = dat.ReadLine();
					int ballCount = int.Parse(dat.ReadLine());
					shotBalls[bowler].Add(shot, ballCount);
				}
			}
			count = int.Parse(dat.ReadLine());
			for (int m = 0; m < count; m++)
			{
				string bowler = dat.ReadLine();
				int shotCount = int.Parse(dat.ReadLine());
				shotRuns.Add(bowler, new Dictionary<string, float>());
				for (int n = 0; n < shotCount; n++)
				{
					string shot = dat.ReadLine();
					float runTotal = float.Parse(dat.ReadLine());
					shotRuns[bowler].Add(shot, runTotal);
				}
			}
			count = int.Parse(dat.ReadLine());
			for (int bowlerIndex = 0; bowlerIndex < count; bowlerIndex++)
			{
				string bowler = dat.ReadLine();
				int shotCount = int.Parse(dat.ReadLine());
				shotHits.Add(bowler, new Dictionary<string, int>());
				for (int shotIndex = 0; shotIndex < shotCount; shotIndex++)
				{
					string shot = dat.ReadLine();
					int hitCount = int.Parse(dat.ReadLine());
					shotHits[bowler].Add(shot, hitCount);
				}
			}
			// The stored count drives this loop, so a file listing more than DIRS wheel values
			// would index past the array.
			count = int.Parse(dat.ReadLine());
			for (int wheelIndex = 0; wheelIndex < count; wheelIndex++)
			{
				wheel[wheelIndex] = int.Parse(dat.ReadLine());
			}
			count = int.Parse(dat.ReadLine());
			for (int entryIndex = 0; entryIndex < count; entryIndex++)
			{
				int breakdownKey = int.Parse(dat.ReadLine());
				runBreakdown.Add(breakdownKey, int.Parse(dat.ReadLine()));
			}
			count = int.Parse(dat.ReadLine());
			for (int entryIndex = 0; entryIndex < count; entryIndex++)
			{
				string predictName = dat.ReadLine();
				int valueCount = int.Parse(dat.ReadLine());
				predict.Add(predictName, new List<float>());
				for (int valueIndex = 0; valueIndex < valueCount; valueIndex++)
				{
					float predictValue = float.Parse(dat.ReadLine());
					predict[predictName].Add(predictValue);
				}
			}
			count = int.Parse(dat.ReadLine());
			for (int entryIndex = 0; entryIndex < count; entryIndex++)
			{
				string bowler = dat.ReadLine();
				lateness.Add(bowler, new List<float>());
				int valueCount = int.Parse(dat.ReadLine());
				for (int valueIndex = 0; valueIndex < valueCount; valueIndex++)
				{
					float lateValue = float.Parse(dat.ReadLine());
					lateness[bowler].Add(lateValue);
				}
			}
			count = int.Parse(dat.ReadLine());
			for (int lineIndex = 0; lineIndex < count; lineIndex++)
			{
				// Save stores the enum values as integers, and they are cast straight back here.
				Ball.LineState line = (Ball.LineState)int.Parse(dat.ReadLine());
				int lengthCount = int.Parse(dat.ReadLine());
				for (int lengthIndex = 0; lengthIndex < lengthCount; lengthIndex++)
				{
					Ball.LengthState length = (Ball.LengthState)int.Parse(dat.ReadLine());
					int bowlerCount = int.Parse(dat.ReadLine());
					for (int bowlerIndex = 0; bowlerIndex < bowlerCount; bowlerIndex++)
					{
						string bowler = dat.ReadLine();
						if (!movement.ContainsKey(line))
						{
							movement.Add(line, new Dictionary<Ball.LengthState, Dictionary<string, List<float>>>());
						}
						if (!movement[line].ContainsKey(length))
						{
							movement[line].Add(length, new Dictionary<string, List<float>>());
						}
						if (!movement[line][length].ContainsKey(bowler))
						{
							movement[line][length].Add(bowler, new List<float>());
						}
						int valueCount = int.Parse(dat.ReadLine());
						for (int valueIndex = 0; valueIndex < valueCount; valueIndex++)
						{
							movement[line][length][bowler].Add(float.Parse(dat.ReadLine()));
						}
					}
				}
			}
			scoringShots = new Dictionary<int, List<List<Vector3D>>>();
			count = int.Parse(dat.ReadLine());
			for (int entryIndex = 0; entryIndex < count; entryIndex++)
			{
				int scoringKey = int.Parse(dat.ReadLine());
				if (!scoringShots.ContainsKey(scoringKey))
				{
					scoringShots.Add(scoringKey, new List<List<Vector3D>>());
				}
				int shotCount = int.Parse(dat.ReadLine());
				for (int shotIndex = 0; shotIndex < shotCount; shotIndex++)
				{
					List<Vector3D> points = new List<Vector3D>();
					int pointCount = int.Parse(dat.ReadLine());
					for (int pointIndex = 0; pointIndex < pointCount; pointIndex++)
					{
						string pointText = dat.ReadLine();
						string[] coords = pointText.Split(';');
						points.Add(new Vector3D(float.Parse(coords[0]), float.Parse(coords[1]), float.Parse(coords[2])));
					}
					scoringShots[scoringKey].Add(points);
				}
			}
			land = new Dictionary<string, List<Vector3D>>();
			height = new Dictionary<string, List<float>>();
			count = int.Parse(dat.ReadLine());
			for (int entryIndex = 0; entryIndex < count; entryIndex++)
			{
				string bowler = dat.ReadLine();
				land.Add(bowler, new List<Vector3D>());
				int pointCount = int.Parse(dat.ReadLine());
				for (int pointIndex = 0; pointIndex < pointCount; pointIndex++)
				{
					string[] coords = dat.ReadLine().Split(';');
					land[bowler].Add(new Vector3D(float.Parse(coords[0]), float.Parse(coords[1]), float.Parse(coords[2])));
				}
			}
			count = int.Parse(dat.ReadLine());
			for (int entryIndex = 0; entryIndex < count; entryIndex++)
			{
				string bowler = dat.ReadLine();
				height.Add(bowler, new List<float>());
				int valueCount = int.Parse(dat.ReadLine());
				for (int valueIndex = 0; valueIndex < valueCount; valueIndex++)
				{
					height[bowler].Add(float.Parse(dat.ReadLine()));
				}
			}
			count = int.Parse(dat.ReadLine());
			predict2 = new Dictionary<string, Dictionary<string, int>>();
			for (int entryIndex = 0; entryIndex < count; entryIndex++)
			{
				string predictKey = dat.ReadLine();
				predict2.Add(predictKey, new Dictionary<string, int>());
				int innerCount = int.Parse(dat.ReadLine());
				for (int innerIndex = 0; innerIndex < innerCount; innerIndex++)
				{
					string innerKey = dat.ReadLine();
					predict2[predictKey].Add(innerKey, int.Parse(dat.ReadLine()));
				}
			}
			// Newer files carry extra trailing values. version, 1000 by default, decides which of
			// them are read, so it must match the file; otherwise these lines are left unread in
			// dat or read from the wrong place.
			if (version >= 2795)
			{
				OffBack = float.Parse(dat.ReadLine());
				OffFront = float.Parse(dat.ReadLine());
				OnOff = float.Parse(dat.ReadLine());
				OnLeg = float.Parse(dat.ReadLine());
				VersusPace = float.Parse(dat.ReadLine());
				VersusSpin = float.Parse(dat.ReadLine());
			}
			if (version >= 2796)
			{
				qualityOfBowlers = float.Parse(dat.ReadLine());
			}
			if (version >= 2844)
			{
				headDamage = float.Parse(dat.ReadLine());
			}
		}

		/// <summary>
		/// Reads what Serialize writes. The three shot-tally sections are consumed and discarded,
		/// so those dictionaries stay unchanged. The same Dictionary.Add rule as in Read applies.
		/// </summary>
		public void Deserialize(StringReader dat)
		{
			fours = int.Parse(dat.ReadLine());
			sixes = int.Parse(dat.ReadLine());
			runs = int.Parse(dat.ReadLine());
			balls = int.Parse(dat.ReadLine());
			int count = int.Parse(dat.ReadLine());
			for (int i = 0; i < count; i++)
			{
				int runKey = int.Parse(dat.ReadLine());
				int runTally = int.Parse(dat.ReadLine());
				runCount.Add(runKey, runTally);
			}
			howOut = dat.ReadLine();
			howOut = howOut.Replace("&amp;", "&");
			howOut = howOut.Replace("&dagger;", "");
			count = int.Parse(dat.ReadLine());
			for (int j = 0; j < count; j++)
			{
				string scoreKey = dat.ReadLine();
				int score = int.Parse(dat.ReadLine());
				runsScored.Add(scoreKey, score);
			}
			count = int.Parse(dat.ReadLine());
			for (int k = 0; k < count; k++)
			{
				string bowler = dat.ReadLine();
				int shotCount = int.Parse(dat.ReadLine());
			}
			count = int.Parse(dat.ReadLine());
			for (int l = 0; l < count; l++)
			{
				string bowler = dat.ReadLine();
				int shotCount = int.Parse(dat.ReadLine());
			}
			count = int.Parse(dat.ReadLine());
			for (int m = 0; m < count; m++)
			{
				string bowler = dat.ReadLine();
				int shotCount = int.Parse(dat.ReadLine());
			}
			count = int.Parse(dat.ReadLine());
			for (int wheelIndex = 0; wheelIndex < count; wheelIndex++)
			{
				wheel[wheelIndex] = int.Parse(dat.ReadLine());
			}
			count = int.Parse(dat.ReadLine());
			for (int entryIndex = 0; entryIndex < count; entryIndex++)
			{
				int breakdownKey = int.Parse(dat.ReadLine());
				runBreakdown.Add(breakdownKey, int.Parse(dat.ReadLine()));
			}
		}

		public Dictionary<string, float> RunsScored
		{
			get
			{
				return runsScored;
			}
			set
			{
				runsScored = value;
			}
		}

		public string HowOut
		{
			get
			{
				return howOut;
			}
			set
			{
				howOut = value;
			}
		}

		public int Fours
		{
			get
			{
				return fours;
			}
			set
			{
				fours = value;
			}
		}

		public int Sixes
		{
			get
			{
				return sixes;
			}
			set
			{
				sixes = value;
			}
		}

		/// <summary>
		/// Runs per hundred balls: 45 off 30 gives 150. It returns 0 before any ball is faced.
		/// </summary>
		public float StrikeRate
		{
			get
			{
				if (balls <= 0)
				{
					return 0f;
				}
				return (float)runs / (float)balls * 100f;
			}
		}

		public int Runs
		{
			get
			{
				return runs;
			}
			set
			{
				runs = value;
			}
		}

		public int Balls
		{
			get
			{
				return balls;
			}
			set
			{
				balls = value;
			}
		}

		public Dictionary<int, int> RunCount
		{
			get
			{
				return runCount;
			}
			set
			{
				runCount = value;
			}
		}
	}
}
