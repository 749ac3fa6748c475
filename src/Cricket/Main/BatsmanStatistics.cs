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
		
		protected int[] wheel = new int[DIRS];

		protected Dictionary<int, int> runBreakdown = new Dictionary<int, int>();

		private static int DIRS = 8;

		private static MersenneTwister r = Cricket.Resources.Maths.Random.Rand;

        public float headDamage;

		public float qualityOfBowlers;

		public int LegBatPad;

		public int OffBatPad;

		protected int fours;

		protected int sixes;

		protected int runs;

		protected int balls;

		protected int balls50;

		protected int balls100;

		protected Dictionary<int, int> runCount;

		protected string howOut;

		protected Dictionary<int, List<List<Vector3D>>> scoringShots;

		protected Dictionary<string, float> runsScored;

		protected Dictionary<string, Dictionary<string, int>> predict2;

		protected Dictionary<string, Dictionary<string, int>> shotBalls;

		protected Dictionary<string, Dictionary<string, float>> shotRuns;

		protected Dictionary<string, Dictionary<string, int>> shotHits;

		protected Dictionary<Ball.LineState, Dictionary<Ball.LengthState, Dictionary<string, List<float>>>> movement;

		protected Dictionary<string, List<float>> lateness;

		protected Dictionary<string, List<float>> predict;

		protected Dictionary<string, List<Vector3D>> land;

		protected Dictionary<string, List<float>> height;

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
			// -1 means the batsman has not yet reached 100, or 50 on the next line.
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
		/// Sums this bowler's ball counts over every shot, and returns 0 for an unknown bowler.
		/// </summary>
		public int GetShotBalls(string bowler)
		{
			int num = 0;
			if (shotBalls.ContainsKey(bowler))
			{
				foreach (string item in shotBalls[bowler].Keys)
				{
					num += shotBalls[bowler][item];
				}
			}
			return num;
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
		/// This is runs per ball on the off side, or 1 before any off-side ball has been recorded.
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
		/// Only the newest six values are kept, so GetPredict averages at most six.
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

		public float GetPredict(string name)
		{
			if (!predict.ContainsKey(name) || predict[name].Count == 0)
			{
				return 0f;
			}
			float num = 0f;
			for (int i = 0; i < predict[name].Count; i++)
			{
				num += predict[name][i];
			}
			return num / ((float)predict[name].Count + 0f);
		}

		/// <summary>
		/// For a right-hander, cos(dir) ≤ 0 counts as the off side; for a left-hander the test is
		/// mirrored. A cosine of exactly 0 counts as off for both.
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
		/// Only the newest six lateness values are kept.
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
		/// Gives a weighted mean of the newest entries, with weights 6, 5, 4 and so on. The
		/// seventh-newest entry gets weight 0. For example, a list [a, b, c] gives (6c + 5b + 4a) /
		/// 15. An unknown bowler returns -1, and a present but empty list gives 0 / 0, which is
		/// NaN.
		/// </summary>
		public float GetLatenessInfo(string bowler)
		{
			if (!lateness.ContainsKey(bowler))
			{
				return -1f;
			}
			float num = 0f;
			int num2 = 0;
			int num3 = 0;
			for (int num4 = lateness[bowler].Count - 1; num4 >= Math.Max(0, lateness[bowler].Count - 7); num4--)
			{
				num += lateness[bowler][num4] * (6 - num3);
				num2 += 6 - num3;
				num3++;
			}
			return num / ((float)num2 + 0f);
		}

		/// <summary>
		/// Averages up to the seven newest entries for the last line and length. A single entry
		/// yields its own value.
		/// </summary>
		public float GetMovementInfo(string bowler, GameInstance Parent)
		{
			if (!movement.ContainsKey(Ball.Instance(Parent).LastLine) || !movement[Ball.Instance(Parent).LastLine].ContainsKey(Ball.Instance(Parent).LastLength) || !movement[Ball.Instance(Parent).LastLine][Ball.Instance(Parent).LastLength].ContainsKey(bowler) || movement[Ball.Instance(Parent).LastLine][Ball.Instance(Parent).LastLength][bowler].Count == 0)
			{
				return 0f;
			}
			float num = 0f;
			int num2 = 0;
			for (int num3 = movement[Ball.Instance(Parent).LastLine][Ball.Instance(Parent).LastLength][bowler].Count - 1; num3 >= Math.Max(0, movement[Ball.Instance(Parent).LastLine][Ball.Instance(Parent).LastLength][bowler].Count - 7); num3--)
			{
				num += movement[Ball.Instance(Parent).LastLine][Ball.Instance(Parent).LastLength][bowler][num3];
				num2++;
			}
			if (num2 == 0)
			{
				return 0f;
			}
			return num / (float)num2;
		}

		/// <summary>
		/// Classifies the current delivery from the bowler's actual position relative to the first
		/// stump. X below stump + 2 is Off, X above stump + 5 is Leg, and anything between is
		/// Middle. Off and Leg are mirrored for a left-handed batsman.
		/// </summary>
		public float GetMovementInfo(string bowler, string batsman, GameInstance instance)
		{
			Ball.LineState lineState = Ball.LineState.Middle;
			if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.X < instance.Stumps[0].Position.X + 2f)
			{
				lineState = Ball.LineState.Off;
			}
			else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.X > instance.Stumps[0].Position.X + 5f)
			{
				lineState = Ball.LineState.Leg;
			}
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
			Ball.LengthState lengthState = Ball.LengthState.Full;
			// For length, Y beyond 35% of the pitch is Short, beyond 15% is Good, and anything
			// nearer is Full.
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
				float num = 0f;
				int num2 = 0;
				float num3 = 0f;
				int num4 = 0;
				float num5 = 0f;
				int num6 = 0;
				// The newest seven entries are split by sign, and the mean of the largest group is
				// returned. Ties fall through to the zero group, whose mean is always 0.
				for (int num7 = movement[lineState][lengthState][bowler].Count - 1; num7 >= Math.Max(0, movement[lineState][lengthState][bowler].Count - 1 - 6); num7--)
				{
					if (movement[lineState][lengthState][bowler][num7] < 0f)
					{
						num += movement[lineState][lengthState][bowler][num7];
						num2++;
					}
					else if (movement[lineState][lengthState][bowler][num7] > 0f)
					{
						num3 += movement[lineState][lengthState][bowler][num7];
						num4++;
					}
					else
					{
						num5 += movement[lineState][lengthState][bowler][num7];
						num6++;
					}
				}
				if (num2 > 0)
				{
					num /= (float)num2;
				}
				if (num4 > 0)
				{
					num3 /= (float)num4;
				}
				if (num6 > 0)
				{
					num5 /= (float)num6;
				}
				if (num2 > num4 && num2 > num6)
				{
					return num;
				}
				if (num4 > num2 && num4 > num6)
				{
					return num3;
				}
				return num5;
			}
			// -100 means there is no record for this line, length and bowler.
			return -100f;
		}

		/// <summary>
		/// Files the movement under the ball's last line and length. Unlike lateness and predict,
		/// this list has no size cap.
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
		/// The keys are copied out first because assigning through the indexer while enumerating
		/// Keys invalidates the enumerator. Each shotRuns pair must also exist in shotBalls.
		/// </summary>
		public void ModShotInfo(float mod)
		{
			List<string> list = new List<string>();
			foreach (string key in shotRuns.Keys)
			{
				list.Add(key);
			}
			foreach (string key in list)
			{
				List<string> list2 = new List<string>();
				foreach (string key2 in shotRuns[key].Keys)
				{
					list2.Add(key2);
				}
				foreach (string key2 in list2)
				{
					// For mod = 0.5, runs are halved and balls grow by 1.5×. Both changes lower
					// the runs / balls² weight.
					shotRuns[key][key2] *= mod;
					shotBalls[key][key2] = (int)((float)shotBalls[key][key2] * (1f + mod));
				}
			}
		}

		/// <summary>
		/// Records one stroke against a bowler and keeps shotBalls, shotRuns and shotHits keyed by
		/// the same bowler and shot pairs. The other shot methods index all three tables by those
		/// pairs.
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
			if (bouncer)
			{
				// A bouncer adds extra balls in proportion to the bowler's skill, never fewer than
				// 1. Skill 100 adds 2 and skill 50 adds 1.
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
			// A dot ball decays the shot's run total by a quarter, so 4 runs followed by a dot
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
			// A leave or duck always adds 50 hits. A played shot adds timing × 200 when the timing
			// is positive and timing × 50 when it is not. For example, timing 0.5 adds 100, and
			// timing -0.4 subtracts 20.
			if (shot.IndexOf("leave") != -1 || shot.IndexOf("duck") != -1)
			{
				shotHits[bowler][shot] += 50;
			}
			else
			{
				Dictionary<string, int> dictionary;
				string key;
				(dictionary = shotHits[bowler])[key = shot] = dictionary[key] + (int)(Ball.Instance(Parent).Timing * (float)((Ball.Instance(Parent).Timing > 0f) ? 200 : 50));
			}
		}

		/// <summary>
		/// Scales hits and runs by ratio and pads balls by 18 × (1 − ratio). For ratio 0.5, hits
		/// and runs halve and balls gain 9. Every pair in shotBalls must also exist in shotHits.
		/// </summary>
		public void ReduceSettledness(float ratio)
		{
			foreach (string key in shotBalls.Keys)
			{
				foreach (string key2 in shotBalls[key].Keys)
				{
					shotHits[key][key2] = (int)((float)shotHits[key][key2] * ratio);
				}
			}
			foreach (string key in shotHits.Keys)
			{
				foreach (string key3 in shotHits[key].Keys)
				{
					if (shotRuns.ContainsKey(key) && shotRuns[key].ContainsKey(key3))
					{
						// The scaled value is truncated to a whole number even though runs are
						// stored as floats.
						shotRuns[key][key3] = (int)(shotRuns[key][key3] * ratio);
					}
					if (shotBalls.ContainsKey(key) && shotBalls[key].ContainsKey(key3))
					{
						shotBalls[key][key3] += (int)(18f * (1f - ratio));
					}
				}
			}
		}

		/// <summary>
		/// Zeroes hits and runs but keeps the balls counts, so every seen shot drops to zero
		/// probability.
		/// </summary>
		public void ResetShotProbability()
		{
			foreach (string key in shotBalls.Keys)
			{
				foreach (string key2 in shotBalls[key].Keys)
				{
					shotHits[key][key2] = 0;
				}
			}
			foreach (string key in shotHits.Keys)
			{
				foreach (string key4 in shotHits[key].Keys)
				{
					if (shotRuns.ContainsKey(key) && shotRuns[key].ContainsKey(key4))
					{
						shotRuns[key][key4] = 0f;
					}
				}
			}
		}

		/// <summary>
		/// Returns runs × hits / balls, clamped to between 0 and 1, with balls floored at 1. For
		/// example, 2 runs, 30 hits and 120 balls gives 0.5. An unknown shot returns 1.
		/// </summary>
		public float GetShotProbability(string bowler, string k)
		{
			if (shotRuns.ContainsKey(bowler) && shotHits.ContainsKey(bowler) && shotBalls.ContainsKey(bowler) && shotHits[bowler].ContainsKey(k) && shotBalls[bowler].ContainsKey(k))
			{
				int num = shotHits[bowler][k];
				float num2 = shotRuns[bowler][k];
				int num3 = shotBalls[bowler][k];
				if (num3 < 1)
				{
					num3 = 1;
				}
				if (num < 0)
				{
					num = 0;
				}
				if (num2 < 0f)
				{
					num2 = 0f;
				}
				return Math.Min(1f, num2 * (float)num / (float)num3);
			}
			return 1f;
		}

		public float GetShotProbability2(string bowler, string k)
		{
			if (shotHits.ContainsKey(bowler) && shotBalls.ContainsKey(bowler) && shotHits[bowler].ContainsKey(k) && shotBalls[bowler].ContainsKey(k))
			{
				return shotRuns[bowler][k];
			}
			return 0f;
		}

		/// <summary>
		/// Picks the next stroke from shotList against this bowler. The base weight is runs /
		/// balls², plus 0.1. It is then scaled by hits / balls, by a cubic penalty for shots going
		/// against tdx, and finally sampled.
		/// </summary>
		public string GetShotInfo(string bowler, List<string> shotList, bool right, float tdx, float aggro)
		{
			List<float> list = new List<float>();
			List<int> list2 = new List<int>();
			List<string> list3 = new List<string>();
			float num = float.MaxValue;
			float num2 = float.MinValue;
			foreach (string shot in shotList)
			{
				list3.Add(shot);
				if (shotRuns.ContainsKey(bowler) && shotRuns[bowler].ContainsKey(shot))
				{
					// The shot's balls count is squared, so repeated use pulls the weight down
					// fast. For example, 6 runs over 3 balls gives 6/9 ≈ 0.67.
					float num3 = shotRuns[bowler][shot] / (float)Math.Pow(shotBalls[bowler][shot], 2.0);
					if (num3 < num)
					{
						num = num3;
					}
					if (num3 > num2)
					{
						num2 = num3;
					}
				}
			}
			if (num == float.MaxValue)
			{
				num = 0f;
			}
			if (num2 == float.MinValue)
			{
				num2 = 1f;
			}
			if (num == num2)
			{
				num2 += 0.1f;
			}
			float num4 = 0f;
			foreach (string shot in shotList)
			{
				if (shotRuns.ContainsKey(bowler) && shotRuns[bowler].ContainsKey(shot))
				{
					float num3 = shotRuns[bowler][shot] / (float)Math.Pow(shotBalls[bowler][shot], 2.0);
					list.Add(0.1f + num3);
					num4 += list[list.Count - 1];
					continue;
				}
				// A shot with no record gets a random weight inside the observed range, stretched
				// by 1.125 so untried shots can outscore tried ones.
				list.Add(0.1f + (float)r.NextDouble() * 1.125f * (num2 - num));
				num4 += list[list.Count - 1];
			}
			// The weights are normalised to sum to 1. If the total is tiny, every weight is
			// replaced by pure randomness instead.
			if (num4 > 0.1f)
			{
				for (int i = 0; i < list.Count; i++)
				{
					List<float> list4;
					int index;
					(list4 = list)[index = i] = list4[index] / num4;
				}
			}
			else
			{
				if (GameInstance.VERBOSE)
				{
					GameInstance.NOPLn(new object[] { "NONE" });
				}
				for (int j = 0; j < list.Count; j++)
				{
					list[j] = (float)r.NextDouble();
				}
			}
			for (int k = 0; k < list.Count; k++)
			{
				if (shotHits.ContainsKey(bowler) && shotHits[bowler].ContainsKey(shotList[k]) && shotBalls.ContainsKey(bowler) && shotBalls[bowler].ContainsKey(shotList[k]))
				{
					// The weight is multiplied by the hit rate, which is floored at 0.01 so a
					// poorly hit shot keeps a small chance.
					float num5 = (float)shotHits[bowler][shotList[k]] / (float)shotBalls[bowler][shotList[k]];
					if (num5 < 0.01f)
					{
						num5 = 0.01f;
					}
					List<float> list4;
					int index;
					(list4 = list)[index = k] = list4[index] * num5;
				}
			}
			if (right)
			{
				for (int l = 0; l < list3.Count; l++)
				{
					// A shot with positive X direction is penalised by (1 + tdx)³ when tdx points
					// the other way, with a floor of 0.1³. For example, tdx = -0.5 gives 0.125.
					if (ShotDescriptionManager.Instance.ShotList[list3[l]].Direction.X > 0f && tdx < 0f)
					{
						List<float> list4;
						int index;
						(list4 = list)[index = l] = list4[index] * (float)Math.Pow(Math.Max(0.1f, 1f + tdx), 3.0);
					}
				}
			}
			else
			{
				for (int m = 0; m < list3.Count; m++)
				{
					if (ShotDescriptionManager.Instance.ShotList[list3[m]].Direction.X > 0f && tdx > 0f)
					{
						List<float> list4;
						int index;
						(list4 = list)[index = m] = list4[index] * (float)Math.Pow(Math.Max(0.1f, 1f - tdx), 3.0);
					}
				}
			}
			// This sorts shots by weight, highest first, and swaps the names alongside so the two
			// lists stay aligned.
			for (int n = 0; n < list.Count; n++)
			{
				for (int num6 = n + 1; num6 < list.Count; num6++)
				{
					if (list[num6] > list[n])
					{
						string value = list3[num6];
						list3[num6] = list3[n];
						list3[n] = value;
						float num7 = list[num6];
						list[num6] = list[n];
						list[n] = num7;
					}
				}
			}
			int num8 = 0;
			for (int num9 = 0; num9 < list.Count; num9++)
			{
				if (GameInstance.VERBOSE)
				{
					GameInstance.NOPLn(new object[] { list3[num9] + " : " + list[num9] });
				}
				if (list3[num9].ToLower().StartsWith("defense"))
				{
					num8++;
				}
			}
			// Weights are not cumulative, so each draw returns the first non-defence shot whose
			// weight beats it. The loop repeats until one does, which needs at least one
			// non-defence shot with a positive weight.
			if (list.Count > 1 && num8 != list.Count)
			{
				while (true)
				{
					float num10 = (float)r.NextDouble();
					for (int num11 = 0; num11 < list.Count; num11++)
					{
						if (!list3[num11].StartsWith("defense") && num10 < list[num11])
						{
							if (GameInstance.VERBOSE)
							{
								GameInstance.NOPLn(new object[] { "\t" + num10 + " < P(" + list3[num11] + ")\n" });
							}
							return list3[num11];
						}
					}
				}
			}
			if (GameInstance.VERBOSE)
			{
				GameInstance.NOPLn(new object[] { "SHOTS: " + list.Count + " / " + shotList.Count + " DEF: " + num8 });
			}
			// With a single shot or only defence shots, this returns the first non-defence entry
			// in sorted order, or else the top entry.
			for (int num12 = 0; num12 < list.Count; num12++)
			{
				if (!list3[num12].StartsWith("defense"))
				{
					if (GameInstance.VERBOSE)
					{
						GameInstance.NOPLn(new object[] { "DEFAULT: " + list3[num12] });
					}
					return list3[num12];
				}
			}
			return list3[0];
		}

		/// <summary>
		/// This is the same selection as the overload above, with two differences: shots also need
		/// a positive balls count, and each weight is scaled by its share of the gaps values.
		/// </summary>
		public string GetShotInfo(string bowler, List<string> shotList, Dictionary<string, float> gaps, bool right, float tdx, float aggro)
		{
			List<float> list = new List<float>();
			List<int> list2 = new List<int>();
			List<string> list3 = new List<string>();
			float num = float.MaxValue;
			float num2 = float.MinValue;
			foreach (string shot in shotList)
			{
				list3.Add(shot);
				if (shotRuns.ContainsKey(bowler) && shotRuns[bowler].ContainsKey(shot) && shotBalls[bowler][shot] > 0)
				{
					float num3 = 0.1f + shotRuns[bowler][shot] / (float)Math.Pow(shotBalls[bowler][shot], 2.0);
					if (num3 < num)
					{
						num = num3;
					}
					if (num3 > num2)
					{
						num2 = num3;
					}
				}
			}
			if (num == float.MaxValue)
			{
				num = 0f;
			}
			if (num2 == float.MinValue)
			{
				num2 = 1f;
			}
			if (num == num2)
			{
				num2 += 0.1f;
			}
			float num4 = 0f;
			foreach (string shot in shotList)
			{
				if (shotRuns.ContainsKey(bowler) && shotRuns[bowler].ContainsKey(shot) && shotBalls[bowler][shot] > 0)
				{
					float num3 = shotRuns[bowler][shot] / (float)Math.Pow(shotBalls[bowler][shot], 2.0);
					list.Add(0.1f + num3);
					num4 += list[list.Count - 1];
					continue;
				}
				// Unlike the other overload, the random weight for an untried shot spans exactly
				// the observed range, with no 1.125 stretch.
				list.Add(0.1f + (float)r.NextDouble() * (num2 - num));
				num4 += list[list.Count - 1];
			}
			if (num4 > 0.1f)
			{
				for (int i = 0; i < list.Count; i++)
				{
					List<float> list4;
					int index;
					(list4 = list)[index = i] = list4[index] / num4;
				}
			}
			else
			{
				if (GameInstance.VERBOSE)
				{
					GameInstance.NOPLn(new object[] { "NONE" });
				}
				for (int j = 0; j < list.Count; j++)
				{
					list[j] = (float)r.NextDouble();
				}
			}
			for (int k = 0; k < list.Count; k++)
			{
				if (shotHits.ContainsKey(bowler) && shotHits[bowler].ContainsKey(shotList[k]) && shotBalls.ContainsKey(bowler) && shotBalls[bowler].ContainsKey(shotList[k]) && shotBalls[bowler][shotList[k]] > 0)
				{
					float num5 = (float)shotHits[bowler][shotList[k]] / (float)shotBalls[bowler][shotList[k]];
					if (num5 < 0.01f)
					{
						num5 = 0.01f;
					}
					List<float> list4;
					int index;
					(list4 = list)[index = k] = list4[index] * num5;
				}
			}
			num4 = 0f;
			if (gaps != null)
			{
				for (int l = 0; l < shotList.Count; l++)
				{
					if (gaps.ContainsKey(shotList[l]))
					{
						num4 += gaps[shotList[l]];
					}
				}
			}
			// The gaps entries are divided by their total in place, so the caller's dictionary
			// comes back normalised. With no gap weight at all, every weight becomes random.
			if (num4 > 0f)
			{
				for (int m = 0; m < shotList.Count; m++)
				{
					if (gaps.ContainsKey(shotList[m]))
					{
						gaps[shotList[m]] /= num4;
						List<float> list4;
						int index;
						(list4 = list)[index = m] = list4[index] * gaps[shotList[m]];
					}
				}
			}
			else
			{
				for (int j = 0; j < shotList.Count; j++)
				{
					list[j] = (float)r.NextDouble();
				}
			}
			if (right)
			{
				for (int n = 0; n < list3.Count; n++)
				{
					if (ShotDescriptionManager.Instance.ShotList[list3[n]].Direction.X > 0f && tdx < 0f)
					{
						List<float> list4;
						int index;
						(list4 = list)[index = n] = list4[index] * (float)Math.Pow(Math.Max(0.1f, 1f + tdx), 3.0);
					}
				}
			}
			else
			{
				for (int num6 = 0; num6 < list3.Count; num6++)
				{
					if (ShotDescriptionManager.Instance.ShotList[list3[num6]].Direction.X > 0f && tdx > 0f)
					{
						List<float> list4;
						int index;
						(list4 = list)[index = num6] = list4[index] * (float)Math.Pow(Math.Max(0.1f, 1f - tdx), 3.0);
					}
				}
			}
			for (int num7 = 0; num7 < list.Count; num7++)
			{
				for (int num8 = num7 + 1; num8 < list.Count; num8++)
				{
					if (list[num8] > list[num7])
					{
						string value = list3[num8];
						list3[num8] = list3[num7];
						list3[num7] = value;
						float num9 = list[num8];
						list[num8] = list[num7];
						list[num7] = num9;
					}
				}
			}
			int num10 = 0;
			for (int num11 = 0; num11 < list.Count; num11++)
			{
				if (GameInstance.VERBOSE)
				{
					GameInstance.NOPLn(new object[] { list3[num11] + " : " + list[num11] });
				}
				if (list3[num11].ToLower().StartsWith("defense"))
				{
					num10++;
				}
			}
			if (list.Count > 1 && num10 != list.Count)
			{
				while (true)
				{
					float num12 = (float)r.NextDouble();
					for (int num13 = 0; num13 < list.Count; num13++)
					{
						// The 0.01 added to each weight makes small weights a little easier to
						// pick.
						if (!list3[num13].StartsWith("defense") && num12 < list[num13] + 0.01f)
						{
							if (GameInstance.VERBOSE)
							{
								GameInstance.NOPLn(new object[] { "\t" + num12 + " < P(" + list3[num13] + ")\n" });
							}
							return list3[num13];
						}
					}
				}
			}
			if (GameInstance.VERBOSE)
			{
				GameInstance.NOPLn(new object[] { "SHOTS: " + list.Count + " / " + shotList.Count + " DEF: " + num10 });
			}
			for (int num14 = 0; num14 < list.Count; num14++)
			{
				if (!list3[num14].StartsWith("defense"))
				{
					if (GameInstance.VERBOSE)
					{
						GameInstance.NOPLn(new object[] { "DEFAULT: " + list3[num14] });
					}
					return list3[num14];
				}
			}
			// An empty shot list falls back to "defense_front".
			if (list3.Count == 0)
			{
				return "defense_front";
			}
			return list3[0];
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
		/// Scores how familiar a position is from this bowler's past landings and heights.
		/// </summary>
		public float GetConfidence(string bowler, Vector3D position)
		{
			float num = 6f;
			float num2 = 16f;
			float num3 = 3f;
			float num4 = 0f;
			float num5 = 0f;
			if (land.ContainsKey(bowler) && land[bowler].Count > 0)
			{
				for (int i = 0; i < land[bowler].Count; i++)
				{
					float num6 = position.X - land[bowler][i].X;
					float num7 = position.Y - land[bowler][i].Y;
					float num8 = position.Z - land[bowler][i].Z;
					float num9 = (float)Math.Sqrt(num6 * num6 + num7 * num7 + num8 * num8);
					if (num9 < num2)
					{
						// Each landing within 16 units adds (16 − d) / 16 with a count of 1. Each
						// height within 3 units adds a quarter of its closeness with a count of
						// 0.5.
						num4 += (num2 - num9) / num2;
						num5++;
					}
				}
			}
			if (height.ContainsKey(bowler) && height[bowler].Count > 0)
			{
				for (int j = 0; j < height[bowler].Count; j++)
				{
					float num10 = Math.Abs(height[bowler][j] - position.Z);
					if (num10 < num3)
					{
						num4 += (num3 - num10) / num3 * 0.25f;
						num5 += 0.5f;
					}
				}
			}
			if (num5 > 0f)
			{
				// Below 6 counts, the mean is damped by (1 − 0.5 × count / 6). For example, one
				// landing at distance 4 gives 0.75 × 11/12 ≈ 0.69.
				if (num5 < num)
				{
					return num4 / num5 * (1f - 0.5f * num5 / num);
				}
				return num4 / num5;
			}
			return 0f;
		}

		public void Save(string name, StreamWriter dat)
		{
			// Every line here must match Read field for field, in the same order. Adding a value
			// means appending it at the end and gating its read on a new version number.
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
			foreach (int key in runCount.Keys)
			{
				dat.WriteLine(key);
				dat.WriteLine(runCount[key]);
			}
			dat.WriteLine(howOut);
			dat.WriteLine(runsScored.Keys.Count);
			foreach (string key2 in runsScored.Keys)
			{
				dat.WriteLine(key2);
				dat.WriteLine(runsScored[key2]);
			}
			dat.WriteLine(shotBalls.Keys.Count);
			foreach (string key3 in shotBalls.Keys)
			{
				dat.WriteLine(key3);
				dat.WriteLine(shotBalls[key3].Keys.Count);
				foreach (string key4 in shotBalls[key3].Keys)
				{
					dat.WriteLine(key4);
					dat.WriteLine(shotBalls[key3][key4]);
				}
			}
			dat.WriteLine(shotRuns.Keys.Count);
			foreach (string key5 in shotRuns.Keys)
			{
				dat.WriteLine(key5);
				dat.WriteLine(shotRuns[key5].Keys.Count);
				foreach (string key6 in shotRuns[key5].Keys)
				{
					dat.WriteLine(key6);
					dat.WriteLine(shotRuns[key5][key6]);
				}
			}
			dat.WriteLine(shotHits.Keys.Count);
			foreach (string key7 in shotHits.Keys)
			{
				dat.WriteLine(key7);
				dat.WriteLine(shotHits[key7].Keys.Count);
				foreach (string key8 in shotHits[key7].Keys)
				{
					dat.WriteLine(key8);
					dat.WriteLine(shotHits[key7][key8]);
				}
			}
			dat.WriteLine(wheel.Length);
			for (int i = 0; i < wheel.Length; i++)
			{
				dat.WriteLine(wheel[i]);
			}
			dat.WriteLine(runBreakdown.Keys.Count);
			foreach (int key9 in runBreakdown.Keys)
			{
				dat.WriteLine(key9);
				dat.WriteLine(runBreakdown[key9]);
			}
			dat.WriteLine(predict.Keys.Count);
			foreach (string key10 in predict.Keys)
			{
				dat.WriteLine(key10);
				dat.WriteLine(predict[key10].Count);
				for (int j = 0; j < predict[key10].Count; j++)
				{
					dat.WriteLine(predict[key10][j]);
				}
			}
			dat.WriteLine(lateness.Keys.Count);
			foreach (string key11 in lateness.Keys)
			{
				dat.WriteLine(key11);
				dat.WriteLine(lateness[key11].Count);
				for (int k = 0; k < lateness[key11].Count; k++)
				{
					dat.WriteLine(lateness[key11][k]);
				}
			}
			dat.WriteLine(movement.Keys.Count);
			foreach (Ball.LineState key12 in movement.Keys)
			{
				dat.WriteLine((int)key12);
				dat.WriteLine(movement[key12].Keys.Count);
				foreach (Ball.LengthState key13 in movement[key12].Keys)
				{
					dat.WriteLine((int)key13);
					dat.WriteLine(movement[key12][key13].Keys.Count);
					foreach (string key14 in movement[key12][key13].Keys)
					{
						dat.WriteLine(key14);
						dat.WriteLine(movement[key12][key13][key14].Count);
						for (int i2 = 0; i2 < movement[key12][key13][key14].Count; i2++)
						{
							dat.WriteLine(movement[key12][key13][key14][i2]);
						}
					}
				}
			}
			dat.WriteLine(scoringShots.Keys.Count);
			foreach (int key15 in scoringShots.Keys)
			{
				dat.WriteLine(key15);
				dat.WriteLine(scoringShots[key15].Count);
				for (int k = 0; k < scoringShots[key15].Count; k++)
				{
					if (scoringShots[key15] != null && scoringShots[key15][k] != null)
					{
						dat.WriteLine(scoringShots[key15][k].Count);
						for (int l = 0; l < scoringShots[key15][k].Count; l++)
						{
							// Points are stored as "X;Y;Z" on one line, and Read splits on ';' to
							// rebuild them.
							dat.WriteLine(scoringShots[key15][k][l].X + ";" + scoringShots[key15][k][l].Y + ";" + scoringShots[key15][k][l].Z);
						}
					}
					else
					{
						// A null inner list is written as a count of 0. Read turns it back into an
						// empty list, not null.
						dat.WriteLine(0);
					}
				}
			}
			dat.WriteLine(land.Keys.Count);
			foreach (string key16 in land.Keys)
			{
				dat.WriteLine(key16);
				dat.WriteLine(land[key16].Count);
				for (int l = 0; l < land[key16].Count; l++)
				{
					dat.WriteLine(land[key16][l].X + ";" + land[key16][l].Y + ";" + land[key16][l].Z);
				}
			}
			dat.WriteLine(height.Keys.Count);
			foreach (string key17 in height.Keys)
			{
				dat.WriteLine(key17);
				dat.WriteLine(height[key17].Count);
				for (int l = 0; l < height[key17].Count; l++)
				{
					dat.WriteLine(height[key17][l]);
				}
			}
			dat.WriteLine(predict2.Keys.Count);
			foreach (string key18 in predict2.Keys)
			{
				dat.WriteLine(key18);
				dat.WriteLine(predict2[key18].Keys.Count);
				foreach (string key19 in predict2[key18].Keys)
				{
					dat.WriteLine(key19);
					dat.WriteLine(predict2[key18][key19]);
				}
			}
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
		/// This is a shorter layout than Save. Its order must match Deserialize exactly.
		/// </summary>
		public void Serialize(StringBuilder dat)
		{
			dat.AppendLine(string.Concat(fours));
			dat.AppendLine(string.Concat(sixes));
			dat.AppendLine(string.Concat(runs));
			dat.AppendLine(string.Concat(balls));
			dat.AppendLine(string.Concat(runCount.Keys.Count));
			foreach (int key in runCount.Keys)
			{
				dat.AppendLine(string.Concat(key));
				dat.AppendLine(string.Concat(runCount[key]));
			}
			dat.AppendLine(howOut);
			dat.AppendLine(string.Concat(runsScored.Keys.Count));
			foreach (string key2 in runsScored.Keys)
			{
				dat.AppendLine(key2);
				dat.AppendLine(string.Concat(runsScored[key2]));
			}
			dat.AppendLine(string.Concat(shotBalls.Keys.Count));
			foreach (string key3 in shotBalls.Keys)
			{
				dat.AppendLine(key3);
				// This writes a single line per bowler for the shot table, and Deserialize reads
				// exactly one line back for each bowler.
				dat.AppendLine(string.Concat(shotBalls[key3].Count));
			}
			dat.AppendLine(string.Concat(shotRuns.Keys.Count));
			foreach (string key4 in shotRuns.Keys)
			{
				dat.AppendLine(key4);
				dat.AppendLine(string.Concat(shotRuns[key4].Count));
			}
			dat.AppendLine(string.Concat(shotHits.Keys.Count));
			foreach (string key5 in shotHits.Keys)
			{
				dat.AppendLine(key5);
				dat.AppendLine(string.Concat(shotHits[key5].Count));
			}
			dat.AppendLine(string.Concat(wheel.Length));
			for (int i = 0; i < wheel.Length; i++)
			{
				dat.AppendLine(string.Concat(wheel[i]));
			}
			dat.AppendLine(string.Concat(runBreakdown.Keys.Count));
			foreach (int key6 in runBreakdown.Keys)
			{
				dat.AppendLine(string.Concat(key6));
				dat.AppendLine(string.Concat(runBreakdown[key6]));
			}
		}

		public void Read(string name, FastFileReader dat, int version = 1000)
		{
			// A first line of "A" marks the layout that also stores the player's Rash and Stamina.
			// Otherwise that first line is already the fours count, and ShotsPlayed and
			// ShotsControlled follow it.
			string text = dat.ReadLine();
			if (text == "A")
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
				fours = int.Parse(text);
			}
			sixes = int.Parse(dat.ReadLine());
			runs = int.Parse(dat.ReadLine());
			balls = int.Parse(dat.ReadLine());
			timeIn = float.Parse(dat.ReadLine());
			// Read adds into the existing dictionaries with Add, so it expects a fresh instance. A
			// key already present throws ArgumentException.
			int num = int.Parse(dat.ReadLine());
			for (int i = 0; i < num; i++)
			{
				int key = int.Parse(dat.ReadLine());
				int value = int.Parse(dat.ReadLine());
				runCount.Add(key, value);
			}
			howOut = dat.ReadLine();
			// The how-out text is turned from stored entity form back to plain text, and the
			// dagger entity is dropped entirely.
			howOut = howOut.Replace("&amp;", "&");
			howOut = howOut.Replace("&dagger;", "");
			num = int.Parse(dat.ReadLine());
			for (int j = 0; j < num; j++)
			{
				string key2 = dat.ReadLine();
				float value2 = float.Parse(dat.ReadLine());
				runsScored.Add(key2, value2);
			}
			num = int.Parse(dat.ReadLine());
			for (int k = 0; k < num; k++)
			{
				string text2 = dat.ReadLine();
				int num2 = int.Parse(dat.ReadLine());
				shotBalls.Add(text2, new Dictionary<string, int>());
				for (int l = 0; l < num2; l++)
				{
					string key3 = dat.ReadLine();
					int value3 = int.Parse(dat.ReadLine());
					shotBalls[text2].Add(key3, value3);
				}
			}
			num = int.Parse(dat.ReadLine());
			for (int m = 0; m < num; m++)
			{
				string text3 = dat.ReadLine();
				int num3 = int.Parse(dat.ReadLine());
				shotRuns.Add(text3, new Dictionary<string, float>());
				for (int n = 0; n < num3; n++)
				{
					string key4 = dat.ReadLine();
					float value4 = float.Parse(dat.ReadLine());
					shotRuns[text3].Add(key4, value4);
				}
			}
			num = int.Parse(dat.ReadLine());
			for (int num4 = 0; num4 < num; num4++)
			{
				string text4 = dat.ReadLine();
				int num5 = int.Parse(dat.ReadLine());
				shotHits.Add(text4, new Dictionary<string, int>());
				for (int num6 = 0; num6 < num5; num6++)
				{
					string key5 = dat.ReadLine();
					int value5 = int.Parse(dat.ReadLine());
					shotHits[text4].Add(key5, value5);
				}
			}
			// The stored count indexes straight into wheel, so it must not exceed DIRS (8). A
			// larger count throws IndexOutOfRangeException.
			num = int.Parse(dat.ReadLine());
			for (int num7 = 0; num7 < num; num7++)
			{
				wheel[num7] = int.Parse(dat.ReadLine());
			}
			num = int.Parse(dat.ReadLine());
			for (int num8 = 0; num8 < num; num8++)
			{
				int key6 = int.Parse(dat.ReadLine());
				runBreakdown.Add(key6, int.Parse(dat.ReadLine()));
			}
			num = int.Parse(dat.ReadLine());
			for (int num9 = 0; num9 < num; num9++)
			{
				string key7 = dat.ReadLine();
				int num10 = int.Parse(dat.ReadLine());
				predict.Add(key7, new List<float>());
				for (int num11 = 0; num11 < num10; num11++)
				{
					float item = float.Parse(dat.ReadLine());
					predict[key7].Add(item);
				}
			}
			num = int.Parse(dat.ReadLine());
			for (int num12 = 0; num12 < num; num12++)
			{
				string key8 = dat.ReadLine();
				lateness.Add(key8, new List<float>());
				int num13 = int.Parse(dat.ReadLine());
				for (int num14 = 0; num14 < num13; num14++)
				{
					float item2 = float.Parse(dat.ReadLine());
					lateness[key8].Add(item2);
				}
			}
			num = int.Parse(dat.ReadLine());
			for (int num15 = 0; num15 < num; num15++)
			{
				Ball.LineState key9 = (Ball.LineState)int.Parse(dat.ReadLine());
				int num16 = int.Parse(dat.ReadLine());
				for (int num17 = 0; num17 < num16; num17++)
				{
					Ball.LengthState key10 = (Ball.LengthState)int.Parse(dat.ReadLine());
					int num18 = int.Parse(dat.ReadLine());
					for (int num19 = 0; num19 < num18; num19++)
					{
						string text5 = dat.ReadLine();
						if (!movement.ContainsKey(key9))
						{
							movement.Add(key9, new Dictionary<Ball.LengthState, Dictionary<string, List<float>>>());
						}
						if (!movement[key9].ContainsKey(key10))
						{
							movement[key9].Add(key10, new Dictionary<string, List<float>>());
						}
						if (!movement[key9][key10].ContainsKey(text5))
						{
							movement[key9][key10].Add(text5, new List<float>());
						}
						int num20 = int.Parse(dat.ReadLine());
						for (int num21 = 0; num21 < num20; num21++)
						{
							movement[key9][key10][text5].Add(float.Parse(dat.ReadLine()));
						}
					}
				}
			}
			// Unlike the tables above, these collections are replaced rather than filled, so any
			// earlier contents are discarded.
			scoringShots = new Dictionary<int, List<List<Vector3D>>>();
			num = int.Parse(dat.ReadLine());
			for (int num22 = 0; num22 < num; num22++)
			{
				int key11 = int.Parse(dat.ReadLine());
				if (!scoringShots.ContainsKey(key11))
				{
					scoringShots.Add(key11, new List<List<Vector3D>>());
				}
				int num23 = int.Parse(dat.ReadLine());
				for (int num24 = 0; num24 < num23; num24++)
				{
					List<Vector3D> list = new List<Vector3D>();
					int num25 = int.Parse(dat.ReadLine());
					for (int num26 = 0; num26 < num25; num26++)
					{
						string text6 = dat.ReadLine();
						string[] array = text6.Split(';');
						list.Add(new Vector3D(float.Parse(array[0]), float.Parse(array[1]), float.Parse(array[2])));
					}
					scoringShots[key11].Add(list);
				}
			}
			land = new Dictionary<string, List<Vector3D>>();
			height = new Dictionary<string, List<float>>();
			num = int.Parse(dat.ReadLine());
			for (int num27 = 0; num27 < num; num27++)
			{
				string text7 = dat.ReadLine();
				land.Add(text7, new List<Vector3D>());
				int num28 = int.Parse(dat.ReadLine());
				for (int num29 = 0; num29 < num28; num29++)
				{
					string[] array2 = dat.ReadLine().Split(';');
					land[text7].Add(new Vector3D(float.Parse(array2[0]), float.Parse(array2[1]), float.Parse(array2[2])));
				}
			}
			num = int.Parse(dat.ReadLine());
			for (int num30 = 0; num30 < num; num30++)
			{
				string text8 = dat.ReadLine();
				height.Add(text8, new List<float>());
				int num31 = int.Parse(dat.ReadLine());
				for (int num32 = 0; num32 < num31; num32++)
				{
					height[text8].Add(float.Parse(dat.ReadLine()));
				}
			}
			num = int.Parse(dat.ReadLine());
			predict2 = new Dictionary<string, Dictionary<string, int>>();
			for (int num33 = 0; num33 < num; num33++)
			{
				string text9 = dat.ReadLine();
				predict2.Add(text9, new Dictionary<string, int>());
				int num34 = int.Parse(dat.ReadLine());
				for (int num35 = 0; num35 < num34; num35++)
				{
					string key12 = dat.ReadLine();
					predict2[text9].Add(key12, int.Parse(dat.ReadLine()));
				}
			}
			// These fields come last in the file, so older versions simply end before them. Each
			// threshold must match the order Save writes them in.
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

		public void Deserialize(StringReader dat)
		{
			fours = int.Parse(dat.ReadLine());
			sixes = int.Parse(dat.ReadLine());
			runs = int.Parse(dat.ReadLine());
			balls = int.Parse(dat.ReadLine());
			int num = int.Parse(dat.ReadLine());
			for (int i = 0; i < num; i++)
			{
				int key = int.Parse(dat.ReadLine());
				int value = int.Parse(dat.ReadLine());
				runCount.Add(key, value);
			}
			howOut = dat.ReadLine();
			howOut = howOut.Replace("&amp;", "&");
			howOut = howOut.Replace("&dagger;", "");
			num = int.Parse(dat.ReadLine());
			for (int j = 0; j < num; j++)
			{
				string key2 = dat.ReadLine();
				int num2 = int.Parse(dat.ReadLine());
				runsScored.Add(key2, num2);
			}
			// The three shot tables are read only to move past their lines; their values are not
			// kept.
			num = int.Parse(dat.ReadLine());
			for (int k = 0; k < num; k++)
			{
				string text = dat.ReadLine();
				int num3 = int.Parse(dat.ReadLine());
			}
			num = int.Parse(dat.ReadLine());
			for (int l = 0; l < num; l++)
			{
				string text2 = dat.ReadLine();
				int num4 = int.Parse(dat.ReadLine());
			}
			num = int.Parse(dat.ReadLine());
			for (int m = 0; m < num; m++)
			{
				string text3 = dat.ReadLine();
				int num5 = int.Parse(dat.ReadLine());
			}
			num = int.Parse(dat.ReadLine());
			for (int num6 = 0; num6 < num; num6++)
			{
				// As in Read, the count must not exceed the length of wheel.
				wheel[num6] = int.Parse(dat.ReadLine());
			}
			num = int.Parse(dat.ReadLine());
			for (int num7 = 0; num7 < num; num7++)
			{
				int key3 = int.Parse(dat.ReadLine());
				runBreakdown.Add(key3, int.Parse(dat.ReadLine()));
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
		/// For example, 45 runs off 30 balls gives 150. With no balls faced, this returns 0.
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
