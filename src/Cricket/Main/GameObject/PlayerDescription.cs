/*
 * Holds one cricket player's record: ratings, cumulative match statistics, injury, equipment and
 * training state, and relationships with other players by name. Several rating getters (Timing,
 * Skill, Placement, Strength, Power, Stamina, ActualSpeed) build an adjusted value from a raw
 * field, then pass it to ApplyTrait. ApplyTrait runs each attribute's trait script through
 * reflection, applies scripts of other players named by PrepareOthers, and caches the result per
 * trait and player name in a static cache. The getters call PrepareScript first, which sets static
 * globals that decide whether scripts run at all, and ApplyTrait clears the other-player state
 * when it finishes. Train changes ratings once per call and returns the visible changes, while
 * Salary and DefaultStrikeRate read the global team and player managers.
 */
using System.Collections.Generic;
using System;
using CricketHeroesAndroid.Main.GameObject.Career.Traits;
using System.Reflection;
using Cricket.Utility.Maths;
using Cricket.Resources.Maths;

namespace Cricket.Main.GameObject
{

	/// <summary>
	/// Fields marked NonSerialized are not written by DeepClone's binary round trip, and the
	/// formatter runs neither the constructor nor field initializers. A clone therefore has null
	/// lists (awards, career, Equipment and the rest) and zero counters in those fields until they
	/// are set again.
	/// </summary>
	[Serializable]
	public class PlayerDescription
	{
		/// <summary>
		/// Shared by every player: most rating gains in Train are multiplied by it, so changing it
		/// speeds up or slows down training for all players at once. The two form gains and the
		/// bowling form gain do not use it.
		/// </summary>
		public static float TrainFactor = 0.85f;
		/// <summary>
		/// Keyed by another player's name. AdjustRelationship keeps each value within -25 to 25,
		/// and Timing and Skill multiply by 1 + value / 25, so a value of 10 gives a factor of 1.4
		/// and -25 gives 0.
		/// </summary>
		public Dictionary<string, int> Relationship = new Dictionary<string, int>();
		/// <summary>
		/// -1 is the starting value for both preferred positions; Copy passes them on unchanged.
		/// </summary>
		private int preferredBattingPosition = -1;
		private int preferredBowlingPosition = -1;

		public Dictionary<GameInstance.GameMode, List<float>> BowlingFormHistory = new Dictionary<GameInstance.GameMode, List<float>>();
		public Dictionary<GameInstance.GameMode, List<float>> BattingFormHistory = new Dictionary<GameInstance.GameMode, List<float>>();

		/// <summary>
		/// LastHistoryMode, LastHistoryCount and LastCareer cache GetTotalCareer's sum. The cache
		/// is rebuilt only when the mode or the entry count changes, so editing an existing history
		/// entry in place keeps the old total.
		/// </summary>
		public GameInstance.GameMode LastHistoryMode;
		public int LastHistoryCount;
		public CareerDescription LastCareer;

		public List<CareerSponsorship> sponsorship;

		public string LastTeam;
		public float ReverseSwing;
		public string PreferredFieldPosition;
		public bool IsCareerPlayer;
		[NonSerialized]
		public bool Reclassified;
		private PlayerRole role;
		/// <summary>
		/// Everything from here that is marked NonSerialized lives only in memory and is reset by
		/// DeepClone; the unmarked fields, such as age, strength and the statistics counters,
		/// survive it.
		/// </summary>
		[NonSerialized]
		private float nextExperience;
		[NonSerialized]
		private float experience;
		[NonSerialized]
		private float previousExperience;
		[NonSerialized]
		private int level;
		private int age;
		/// <summary>
		/// Kept between 0 and 1 by Train. ApplyInjury compares it with each injury type's
		/// probability threshold, and a higher value gives both more eligible types and longer
		/// injuries.
		/// </summary>
		[NonSerialized]
		private float injury;
		/// <summary>
		/// Countdown that ApplyInjury lowers by its diff argument. While it is 1 or more, Timing
		/// and Skill divide a human player's rating by 1 + InjuryTime.
		/// </summary>
		[NonSerialized]
		private float injuryTime;
		[NonSerialized]
		private int maxInjuryTime;
		[NonSerialized]
		private Dictionary<string, float> deliveryProficiency;
		[NonSerialized]
		private Dictionary<string, float> shotProficiency;
		[NonSerialized]
		private int points;
		/// <summary>
		/// Multiplies the raw skill in the Skill getter; Train keeps it between 0.85 and 1.15.
		/// </summary>
		[NonSerialized]
		private float bowlingForm;
		/// <summary>
		/// Multiplies the raw timing in the Timing getter; Train keeps it between 0.85 and 1.15.
		/// </summary>
		[NonSerialized]
		private float battingForm;
		/// <summary>
		/// Train raises it with diminishing gains and keeps it within 0 to 100.
		/// </summary>
		public float BowlingControl;
		/// <summary>
		/// Raw value behind the Strength getter; Train caps it at 120.
		/// </summary>
		private float strength;
		private string nationality;
		[NonSerialized]
		private int money;
		[NonSerialized]
		public float LastVZ;
		private float vz;
		public string URL;
		public float FullBalls;
		public float SeamPosition;
		[NonSerialized]
		private int fieldRunOuts;
		[NonSerialized]
		private int fieldCatches;
		[NonSerialized]
		private int fieldStumpings;
		[NonSerialized]
		public List<string> awards;

		[NonSerialized]
		public float startBatting, startBowling, startFielding;

		[NonSerialized]
		public float scoreBatting;
		[NonSerialized]
		public float scoreBowling;

		[NonSerialized]
		public Dictionary<GameInstance.GameMode, CareerDescription> career;
		[NonSerialized]
		public Dictionary<GameInstance.GameMode, List<CareerDescription>> careerHistory;

		[NonSerialized]
		public int Missfielded, Fielded, SuccessfulCatches;


		[NonSerialized]
		private bool lockable;
		[NonSerialized]
		private List<string> bats;
		[NonSerialized]
		private List<string> gloves;
		[NonSerialized]
		private List<string> pads;
		[NonSerialized]
		private List<string> helmets;
		protected Cricket.Utility.Maths.Vector3D circle;

		[NonSerialized]
		private int skinColour;

		/// <summary>
		/// Train raises it from fielding sessions and keeps it within 30 to 100.
		/// </summary>
		[NonSerialized]
		private float reflexes;
		/// <summary>
		/// Raw value behind the Placement getter; Train keeps it within 10 to 40 and reports its
		/// change multiplied by 4.
		/// </summary>
		[NonSerialized]
		public float placement;

		private float aggression;
		private string lastShot;

		[NonSerialized]
		public bool IsCaptain, WasSelected;
		[NonSerialized]
		public int CaptainMatches;

		/// <summary>
		/// The counters below are cumulative totals. The average and rate properties divide them
		/// and return -1 when the divisor is zero.
		/// </summary>
		private float rash;
		private int wickets;
		private int balls;
		private int runsConceded;
		private int batPosition;
		private int bowlPosition;
		private int fwHauls;
		private int fwHauls2;
		private int twHauls;
		private int catches;
		private int fours;
		private int sixes;
		private int runs;
		private int innings;
		private int notOuts;
		private int fifties;
		private int hundreds;
		private int ballsFaced;
		private int highestScore;
		private int mostWickets;
		private int mostRuns;
		private bool highestNotOut;
		protected bool slip;

		protected HandType bowlingHand;
		protected BowlerType type;

		/// <summary>
		/// MinSpeed and MaxSpeed are overwritten by the Type setter unless Ignore is set.
		/// </summary>
		protected float minSpeed;
		protected float maxSpeed;
		/// <summary>
		/// Train and Regenerate cap the swing and seam maximums at 20 and the spin maximums at 40.
		/// </summary>
		protected float maxSwingOff;
		protected float maxSwingLeg;
		protected float maxSeamOff;
		protected float maxSeamLeg;
		protected float maxSpinOff;
		protected float maxSpinLeg;
		/// <summary>
		/// Raw bowling rating behind Skill; Train and Regenerate keep it within 0 to 100.
		/// </summary>
		public float skill;
		protected float height;
		protected float weight;
		protected BallType ballType;
		public float actualCut;
		public float actualCrossSeam;
		public float actualSeam;
		public float actualSwing;
		protected float actualSpeed;
		protected float actualMaxSpecial;
		protected float actualElevation;
		protected float actualSpecial;
		protected Cricket.Utility.Maths.Vector3D actualPosition;
		protected bool keeper;
		protected float stamina;
		protected HandType battingHand;
		protected float power;
		/// <summary>
		/// Raw batting rating behind Timing. Train keeps it within 10 to 100, and
		/// DefaultStrikeRateODI falls back to it while no explicit strike rate is set.
		/// </summary>
		public float timing;
		/// <summary>
		/// Train raises it through cardio sessions and caps it at 0.395.
		/// </summary>
		protected float pitchSpeed;
		/// <summary>
		/// The constructor starts it at 3, and Train caps it at 3.5.
		/// </summary>
		protected float throwStrength;
		public float accuracy;
		/// <summary>
		/// Train raises it through cardio sessions and caps it at 0.98.
		/// </summary>
		protected float fieldSpeed;
		protected float fitness;

		/// <summary>
		/// Creates every list so that a new player never holds a null collection, then fits the
		/// default kit.
		/// </summary>
		public PlayerDescription()
		{
			sponsorship = new List<CareerSponsorship>();
			Attributes = new List<string>();
			awards = new List<string>();
			career = new Dictionary<GameInstance.GameMode, CareerDescription>();
			careerHistory = new Dictionary<GameInstance.GameMode, List<CareerDescription>>();
			History = new List<string>();
			InjuryHistory = new List<string>();
			InjuryDate = new List<DateTime>();
			InjuryDuration = new List<int>();
			Equipment = new List<string>();
			Durability = new List<int>();
			MaxDurability = new List<int>();

			// AddEquipment stores items in fixed slots: bat 0, pads 1, gloves 2, helmet 3. The
			// Durability and Effect methods index those slots directly. When the equipment
			// catalogue is empty, AddEquipment returns at once and the slots are never created.
			AddEquipment("Koukaborra Kahuna Prodigy 40 Junior", EquipmentDescription.EQUIPMENT_TYPE.bat);
			AddEquipment("Koukaborra Kahuna 150", EquipmentDescription.EQUIPMENT_TYPE.pad);
			AddEquipment("Honts County Mettle", EquipmentDescription.EQUIPMENT_TYPE.gloves);
			AddEquipment("Gonn & Moare Purist Pro", EquipmentDescription.EQUIPMENT_TYPE.helmet);

			ThrowStrength = 3;
		}

		public bool DeathBowler { get; set; }
		public float OffBackfoot { get; set; }
		public float OffFrontfoot { get; set; }
		public int Bat { get; set; }
		public int Hair { get; set; }
		public int Brows { get; set; }
		public int Eye { get; set; }
		public int EyeColour { get; set; }
		public int Mouth { get; set; }
		public int FacialHair { get; set; }
		public int Face { get; set; }

		public bool IsPlayer { get; set; }
		/// <summary>
		/// These modifiers are added to the raw timing and skill in the getters and in
		/// OriginalTiming and OriginalSkill. The Long values apply when Mode is Test, the Short
		/// values otherwise.
		/// </summary>
		private int batShortMod;
		private int batLongMod;
		private int bowlShortMod;
		private int bowlLongMod;

		public int BatShortMod { get { return batShortMod; } set { batShortMod = value; } }
		public int BatLongMod { get { return batLongMod; } set { batLongMod = value; } }
		public int BowlShortMod { get { return bowlShortMod; } set { bowlShortMod = value; } }
		public int BowlLongMod { get { return bowlLongMod; } set { bowlLongMod = value; } }

		public int SkinColour { get { return skinColour; } set { skinColour = value; } }

		private bool isIndian;

		public bool IsIndian { get { return isIndian; } set { isIndian = value; } }


		public float Reflexes { get { return reflexes; } set { reflexes = value; } }

		/// <summary>
		/// Uses the raw placement with no form, modifier or injury scaling; only traits change it.
		/// </summary>
		public float Placement
		{
			get
			{
				float adjusted = placement;
				PrepareScript();
				// Passes the first batter of the current innings as the other player when that
				// batter is not this one, or else the second batter. When neither batter is this
				// player, the first batter is chosen.
				if (Instance != null && Instance.IsInningValid(Instance.InningNumber) && Instance.InningStatistics[Instance.InningNumber].Batter1 != Name)
					PrepareOthers(new string[] { Instance.InningStatistics[Instance.InningNumber].Batter1 });
				else
					if (Instance != null && Instance.IsInningValid(Instance.InningNumber) && Instance.InningStatistics[Instance.InningNumber].Batter2 != Name)
						PrepareOthers(new string[] { Instance.InningStatistics[Instance.InningNumber].Batter2 });

				// A cached value for this trait and name is returned as it is, so later changes to
				// placement show only after ClearTraitCache.
				adjusted = ApplyTrait(adjusted, "calc_placement");
				return adjusted;
			}
			set
			{
				placement = value;
			}
		}

		public int PreferredBattingPosition { get { return preferredBattingPosition; } set { preferredBattingPosition = value; } }
		public int PreferredBowlingPosition { get { return preferredBowlingPosition; } set { preferredBowlingPosition = value; } }

		private float versusPace;
		private float versusSpin;

		public int frontFoot;
		public int backFoot;
		public int legSide;
		public int offSide;

		[NonSerialized]
		private float strikeRate;

		/// <summary>
		/// Returns the explicit strike rate once it is above 0. Otherwise it returns the raw
		/// timing, raised to at least 50: with timing 42 the result is 50, with timing 73 it is 73.
		/// </summary>
		public float DefaultStrikeRateODI
		{
			get
			{
				if (strikeRate > 0) return strikeRate;
				return Math.Max(50, timing);
			}
			// Train writes through this setter, so after one Train call the explicit value is set
			// and the timing fallback is no longer used.
			set
			{
				strikeRate = value;
			}
		}

		/// <summary>
		/// Always 1.5 times the one-day rate, for example 80 becomes 120.
		/// </summary>
		public float DefaultStrikeRateT20
		{
			get
			{
				return DefaultStrikeRateODI * 1.5f;
			}
		}

		/// <summary>
		/// Starts from a mode base: Test uses 0.75 times the one-day rate, the short formats use
		/// the T20 rate, and any other mode uses the one-day rate. For a registered career player,
		/// the strike rates from the latest history entries can only raise this value, never lower
		/// it. For example, one-day 80 gives Test 60, and a last Test entry of 45 runs off 90 balls
		/// (50) leaves 60.
		/// </summary>
		public float DefaultStrikeRate(GameInstance.GameMode mode)
		{
			float ret = 0;
			if (mode == GameInstance.GameMode.Test)
				ret = DefaultStrikeRateODI * 0.75f;
			else
				if (mode == GameInstance.GameMode.T20 || mode == GameInstance.GameMode.Beach || mode == GameInstance.GameMode.HongKongSixes || mode == GameInstance.GameMode.Slog)
				ret = DefaultStrikeRateT20;
			else
				ret = DefaultStrikeRateODI;

			// The history comes from the manager's record under this Name, not from this object,
			// so a copy reads the registered player's career.
			if (Name != null && IsCareerPlayer && PlayerDescriptionManager.Instance.List.ContainsKey(Name))
			{
				PlayerDescription pd = PlayerDescriptionManager.Instance.List[Name];
				if (pd.careerHistory.ContainsKey(mode) && pd.careerHistory[mode].Count > 0)
				{
					CareerDescription cd = pd.careerHistory[mode][pd.careerHistory[mode].Count - 1];
					if (cd.ballsFaced > 0)
					{
						float s = (float)cd.runs / cd.ballsFaced * 100;
						if (s > ret) ret = s;
					}
				}
				// In T20 the latest one-day entry is also considered, so a strong one-day strike
				// rate lifts the T20 default too.
				if (mode == GameInstance.GameMode.T20 && pd.careerHistory.ContainsKey(GameInstance.GameMode.OneDay) && pd.careerHistory[GameInstance.GameMode.OneDay].Count > 0)
				{
					CareerDescription cd = pd.careerHistory[GameInstance.GameMode.OneDay][pd.careerHistory[GameInstance.GameMode.OneDay].Count - 1];
					if (cd.ballsFaced > 0)
					{
						float s = (float)cd.runs / cd.ballsFaced * 100;
						if (s > ret) ret = s;

					}
				}
			}
			return ret;
		}

		public float VersusPace { get { return versusPace; } set { versusPace = value; } }
		public float VersusSpin { get { return versusSpin; } set { versusSpin = value; } }
		public float VersusSeamAndSwing { get; set; }
		public float StartExperience { get; set; }

		public float InjuryHigh { get; set; }
		public float InjuryMid { get; set; }
		public float InjuryLow { get; set; }

		public int TrainTime { get; set; }
		public int TrainCardio { get; set; }
		public int TrainWeights { get; set; }
		public int TrainStretch { get; set; }
		public int TrainBatting { get; set; }
		public int TrainBowling { get; set; }
		public int TrainFielding { get; set; }
		
		public float QualityOfLife { get; set; }
		public int RejectCaptaincy { get; set; }

		public float OnOff { get; set; }
		public float OnLeg { get; set; }

		public int TotalTraining
		{
			get { return TrainCardio + TrainWeights + TrainStretch + TrainBatting + TrainBowling + TrainFielding; }
		}

		/// <summary>
		/// Skips results that are 0 or below and moves smaller than 0.001. Dictionary.Add throws on
		/// a repeated key, so Train uses each key at most once per call. Values are taken before
		/// clamping, so a reported change can exceed what remains once a cap applies.
		/// </summary>
		private void RecordChange(Dictionary<string, float> changes, string key, float before, float after)
		{
			if (after > 0 && Math.Abs(before - after) >= 0.001f)
				changes.Add(key, after - before);
		}

		/// <summary>
		/// Each category's share is (sessions - 1, at most 12) / TrainTime. One session therefore
		/// gives 0, and no sessions give a negative share that lowers the ratings a little.
		/// TrainTime divides every share and must be above zero. Non-player characters get a
		/// schedule built here first; human players keep their own.
		/// </summary>
		public Dictionary<string, float> Train()
		{
			MersenneTwister rand = Cricket.Resources.Maths.Random.Rand;

			if (!IsPlayer)
			{
				// Low-level non-players always get 8 sessions; others keep the stored TrainTime.
				if (level < 3)
					TrainTime = 8;

				// With both original ratings above 0.4, the stronger side gets two sessions. When
				// neither is above 0.4, the existing schedule values are kept before the spreading
				// below.
				if (OriginalSkill > 0.4f && OriginalTiming > 0.4f)
				{
					if (OriginalSkill > OriginalTiming)
					{
						TrainBatting = 1; TrainBowling = 2; TrainWeights = 1;
						TrainStretch = 0; TrainCardio = 0; TrainFielding = 0;
					}
					else
					{
						TrainBatting = 2; TrainBowling = 1; TrainWeights = 1;
						TrainStretch = 0; TrainCardio = 0; TrainFielding = 0;
					}
				}
				else if (OriginalTiming > 0.4f)
				{
					TrainBatting = 2; TrainBowling = 0; TrainWeights = 2;
					TrainStretch = 0; TrainCardio = 0; TrainFielding = 0;
				}
				else if (OriginalSkill > 0.4f)
				{
					TrainBatting = 1; TrainBowling = 2; TrainWeights = 1;
					TrainStretch = 0; TrainCardio = 0; TrainFielding = 0;
				}

				// spread the remaining sessions over the other kinds of training
				int remaining = TrainTime - TrainBatting - TrainBowling - TrainWeights;
				// The guard stops the loop after 100 passes when every capped category is full and
				// no session can be placed. If the fixed assignments already exceed TrainTime,
				// remaining is negative and the loop does not run.
				int guard = 0;
				while (remaining > 0 && guard < 100)
				{
					guard++;
					// Each pass adds at most one session to stretch, cardio and fielding (each up
					// to 2), then one to batting or bowling, then one to weights (up to 2). With
					// TrainTime 8 and 1 batting, 2 bowling and 1 weights, the remaining 4 become
					// one stretch, one cardio, one fielding and one batting or bowling.
					if (TrainStretch < 2)
					{
						TrainStretch++;
						if (--remaining == 0) break;
					}
					if (remaining > 0 && TrainCardio < 2)
					{
						TrainCardio++;
						if (--remaining == 0) break;
					}
					if (remaining > 0 && TrainFielding < 2)
					{
						TrainFielding++;
						if (--remaining == 0) break;
					}
					// A batting session is given only when bowling is the stronger side, with
					// probability OriginalTiming. Otherwise any player with a positive skill gets
					// a bowling session, including players whose timing is higher.
					if (remaining > 0 && OriginalSkill > OriginalTiming && rand.NextDouble() < OriginalTiming)
					{
						TrainBatting++;
						if (--remaining == 0) break;
					}
					else if (remaining > 0 && OriginalSkill > 0)
					{
						TrainBowling++;
						if (--remaining == 0) break;
					}
					if (remaining > 0 && TrainWeights < 2)
					{
						TrainWeights++;
						if (--remaining == 0) break;
					}
				}
			}

			Dictionary<string, float> changes = new Dictionary<string, float>();
			// Sums the positive shares as they are computed. A negative share subtracts a quarter
			// of itself, which lowers the strain, and the total drives the injury roll at the end.
			float strain = 0;

			// cardio
			float cardio = (float)Math.Min(TrainCardio - 1, 12) / TrainTime;
			// Each change is recorded with the same expression that applies it below, in the
			// units shown.
			RecordChange(changes, "PITCH SPEED", pitchSpeed, pitchSpeed * (1 + 0.002f * cardio / (1 + pitchSpeed / 0.395f) * TrainFactor));
			RecordChange(changes, "FIELD SPEED", fieldSpeed / 0.4f, fieldSpeed / 0.4f * (1 + 0.0002f * cardio / (1 + fieldSpeed / 0.98f) * TrainFactor));
			// Gains shrink as the value nears its cap. With cardio 3 of 8 sessions, the share is
			// 0.25, and pitchSpeed 0.3 grows by a factor of about 1.00024.
			pitchSpeed *= 1 + 0.002f * cardio / (1 + pitchSpeed / 0.395f) * TrainFactor;
			fieldSpeed *= 1 + 0.0002f * cardio / (1 + fieldSpeed / 0.98f) * TrainFactor;
			if (pitchSpeed > 0.395f)
				pitchSpeed = 0.395f;
			if (fieldSpeed > 0.98f)
				fieldSpeed = 0.98f;
			strain += cardio > 0 ? cardio : cardio * 0.25f;

			// weights
			float weights = (float)Math.Min(TrainWeights - 1, 12) / TrainTime;
			// The weights share is computed like cardio: for example, 3 of 8 sessions gives 0.25.
			RecordChange(changes, "THROWING", throwStrength / 3.5f, throwStrength / 3.5f * (1 + 0.002f * weights / (1 + throwStrength / 3.5f) * TrainFactor));
			RecordChange(changes, "STRENGTH", strength / 1.2f, (strength + weights / (1 + strength / 120) * 3 * TrainFactor) / 1.2f);
			throwStrength *= 1 + 0.002f * weights / (1 + throwStrength / 3.5f) * TrainFactor;
			// Strength gain divides by 1 + strength / 120. For strength 60 and share 0.25 the gain
			// is 0.25 / 1.5 * 3 * 0.85 = 0.425, reported as 0.354 after dividing by 1.2.
			strength += weights / (1 + strength / 120) * 3 * TrainFactor;
			strength = Math.Min(strength, 120);
			throwStrength = Math.Min(throwStrength, 3.5f);
			strain += weights > 0 ? weights : weights * 0.25f;

			// batting
			float batting = (float)Math.Min(TrainBatting - 1, 12) / TrainTime;
			// Batting figures are shown at a different scale from storage: timing doubled,
			// placement times 4. Timing 60 with share 0.25 grows by about 0.06, reported as 0.12.
			RecordChange(changes, "BATTING", timing * 2, timing * 2 * (1 + 0.01f * batting / (1 + timing / 100) * 0.75f * TrainFactor));
			RecordChange(changes, "PLACEMENT", placement * 4, (placement + batting / 3 / (1 + placement / 40) * 0.75f * TrainFactor) * 4);
			RecordChange(changes, "BATTING FORM", battingForm, battingForm * (1 + 0.02f * batting * 0.75f));
			// Reads and writes through the DefaultStrikeRateODI property, so the derived fallback
			// value becomes the stored explicit rate after this call.
			RecordChange(changes, "HAND/EYE", DefaultStrikeRateODI, DefaultStrikeRateODI + batting / (1 + DefaultStrikeRateODI / 150) * 3 * 0.75f * TrainFactor);
			RecordChange(changes, "SPIN", versusSpin, versusSpin + batting / (1 + versusSpin / 1.1f) * 0.1f * 0.75f * TrainFactor);
			RecordChange(changes, "PACE", versusPace, versusPace + batting / (1 + versusPace / 1.1f) * 0.1f * 0.75f * TrainFactor);
			RecordChange(changes, "MOVEMENT", VersusSeamAndSwing, VersusSeamAndSwing + batting / (1 + VersusSeamAndSwing / 1.1f) * 0.1f * 0.75f * TrainFactor);
			RecordChange(changes, "OFF", OnOff, OnOff + batting / (1 + OnOff / 100) * 3 * 0.75f * TrainFactor);
			RecordChange(changes, "LEG", OnLeg, OnLeg + batting / (1 + OnLeg / 100) * 3 * 0.75f * TrainFactor);
			RecordChange(changes, "BACK", OffBackfoot, OffBackfoot + batting / (1 + OffBackfoot / 100) * 3 * 0.75f * TrainFactor);
			RecordChange(changes, "FRONT", OffFrontfoot, OffFrontfoot + batting / (1 + OffFrontfoot / 100) * 3 * 0.75f * TrainFactor);
			timing *= 1 + 0.01f * batting / (1 + timing / 100) * 0.75f * TrainFactor;
			// Placement 20 with share 0.25 gains 0.25 / 3 / 1.5 * 0.6375, about 0.035.
			placement += batting / 3 / (1 + placement / 40) * 0.75f * TrainFactor;
			battingForm *= 1 + 0.02f * batting * 0.75f;
			DefaultStrikeRateODI += batting / (1 + DefaultStrikeRateODI / 150) * 3 * 0.75f * TrainFactor;
			versusSpin += batting / (1 + versusSpin / 1.1f) * 0.1f * 0.75f * TrainFactor;
			versusPace += batting / (1 + versusPace / 1.1f) * 0.1f * 0.75f * TrainFactor;
			VersusSeamAndSwing += batting / (1 + VersusSeamAndSwing / 1.1f) * 0.1f * 0.75f * TrainFactor;
			OnOff += batting / (1 + OnOff / 100) * 3 * 0.75f * TrainFactor;
			OnLeg += batting / (1 + OnLeg / 100) * 3 * 0.75f * TrainFactor;
			OffBackfoot += batting / (1 + OffBackfoot / 100) * 3 * 0.75f * TrainFactor;
			OffFrontfoot += batting / (1 + OffFrontfoot / 100) * 3 * 0.75f * TrainFactor;

			// The clamps run after all the batting updates, so a rating can pass its limit during
			// the update and be pulled back only here.
			Clamp(ref battingForm, 0.85f, 1.15f);
			Clamp(ref placement, 10, 40);
			Clamp(ref timing, 10, 100);
			if (DefaultStrikeRateODI > 150)
				DefaultStrikeRateODI = 150;
			if (DefaultStrikeRateODI < 50)
				DefaultStrikeRateODI = 50;
			// A property cannot be passed by ref in C#, so the auto-properties are clamped with
			// explicit comparisons instead of Clamp.
			if (VersusSeamAndSwing > 1.1f)
				VersusSeamAndSwing = 1.1f;
			if (VersusSeamAndSwing < 0.5f)
				VersusSeamAndSwing = 0.5f;
			Clamp(ref versusSpin, 0.5f, 1.1f);
			Clamp(ref versusPace, 0.5f, 1.1f);
			if (OnOff < 0)
				OnOff = 0;
			if (OnOff > 100)
				OnOff = 100;
			if (OnLeg < 0)
				OnLeg = 0;
			if (OnLeg > 100)
				OnLeg = 100;
			if (OffFrontfoot < 0)
				OffFrontfoot = 0;
			if (OffFrontfoot > 100)
				OffFrontfoot = 100;
			if (OffBackfoot < 0)
				OffBackfoot = 0;
			if (OffBackfoot > 100)
				OffBackfoot = 100;
			strain += batting > 0 ? batting : batting * 0.25f;

			// bowling
			float bowling = (float)Math.Min(TrainBowling - 1, 12) / TrainTime;
			// Skill grows by a flat 1% times the share times TrainFactor, with no diminishing
			// term; the change is shown doubled.
			RecordChange(changes, "BOWLING", skill * 2, skill * 2 * (1 + 0.01f * bowling * TrainFactor));
			// The form change is scaled by skill, as the line below applies it.
			RecordChange(changes, "BOWLING FORM", bowlingForm, bowlingForm * (1 + 0.02f * bowling / (1 + skill / 100)));
			RecordChange(changes, "CONTROL", BowlingControl, BowlingControl + bowling / (1 + BowlingControl / 100) * 3 * 0.75f * TrainFactor);
			// The bowler type decides which deliveries improve: off spinners train the off break,
			// leg spinners the leg break and the googly, and every other type trains reverse
			// swing, swing and seam.
			if (type == BowlerType.OffSpin)
			{
				// The main break gains twice the share; a leg spinner's googly gains it once.
				RecordChange(changes, "OFFIE", maxSpinOff, maxSpinOff + bowling / 3 / (1 + maxSpinOff / 40) * 2 * 0.75f * TrainFactor);
				maxSpinOff += bowling / 3 / (1 + maxSpinOff / 40) * 2 * 0.75f * TrainFactor;
				Clamp(ref maxSpinOff, 0, 40);
			}
			else if (type == BowlerType.LegSpin)
			{
				RecordChange(changes, "LEGGIE", maxSpinLeg, maxSpinLeg + bowling / 3 / (1 + maxSpinLeg / 40) * 2 * 0.75f * TrainFactor);
				maxSpinLeg += bowling / 3 / (1 + maxSpinLeg / 40) * 2 * 0.75f * TrainFactor;
				Clamp(ref maxSpinLeg, 0, 40);

				RecordChange(changes, "GOOGLY", maxSpinOff, maxSpinOff + bowling / 3 / (1 + maxSpinOff / 40) * 0.75f * TrainFactor);
				maxSpinOff += bowling / 3 / (1 + maxSpinOff / 40) * 0.75f * TrainFactor;
				Clamp(ref maxSpinOff, 0, 40);
			}
			else
			{
				// Pace deliveries improve only when they are already above 0, so training never
				// gives a bowler a delivery they lack.
				if (ReverseSwing > 0)
				{
					RecordChange(changes, "REVERSE", ReverseSwing, ReverseSwing + bowling / 3 / (1 + ReverseSwing / 100) * 0.75f * TrainFactor);
					ReverseSwing += bowling / 3 / (1 + ReverseSwing / 100) * 0.75f * TrainFactor;
					Clamp(ref ReverseSwing, 0, 100);
				}
				if (maxSwingOff > 0)
				{
					RecordChange(changes, "SWING OFF", maxSwingOff, maxSwingOff + bowling / 3 / (1 + maxSwingOff / 20) * 0.75f * TrainFactor);
					maxSwingOff += bowling / 3 / (1 + maxSwingOff / 20) * 0.75f * TrainFactor;
					Clamp(ref maxSwingOff, 0, 20);
				}
				if (maxSwingLeg > 0)
				{
					RecordChange(changes, "SWING LEG", maxSwingLeg, maxSwingLeg + bowling / 3 / (1 + maxSwingLeg / 20) * 0.75f * TrainFactor);
					maxSwingLeg += bowling / 3 / (1 + maxSwingLeg / 20) * 0.75f * TrainFactor;
					Clamp(ref maxSwingLeg, 0, 20);
				}
				if (maxSeamOff > 0)
				{
					RecordChange(changes, "SEAM OFF", maxSeamOff, maxSeamOff + bowling / 3 / (1 + maxSeamOff / 20) * 0.75f * TrainFactor);
					maxSeamOff += bowling / 3 / (1 + maxSeamOff / 20) * 0.75f * TrainFactor;
					Clamp(ref maxSeamOff, 0, 20);
				}
				if (maxSeamLeg > 0)
				{
					RecordChange(changes, "SEAM LEG", maxSeamLeg, maxSeamLeg + bowling / 3 / (1 + maxSeamLeg / 20) * 0.75f * TrainFactor);
					maxSeamLeg += bowling / 3 / (1 + maxSeamLeg / 20) * 0.75f * TrainFactor;
					Clamp(ref maxSeamLeg, 0, 20);
				}
			}
			// The form update runs before skill changes on the next line, so it uses the same
			// skill value as the recorded BOWLING FORM change.
			bowlingForm *= 1 + 0.02f * bowling / (1 + skill / 100);
			skill *= 1 + 0.01f * bowling * TrainFactor;
			BowlingControl += bowling / (1 + BowlingControl / 100) * 3 * 0.75f * TrainFactor;
			Clamp(ref bowlingForm, 0.85f, 1.15f);
			Clamp(ref skill, 0, 100);
			Clamp(ref BowlingControl, 0, 100);
			strain += bowling > 0 ? bowling : bowling * 0.25f;

			// fielding
			float fielding = (float)Math.Min(TrainFielding - 1, 12) / TrainTime;
			// Fielding trains both accuracy and reflexes with the same diminishing gain, each kept
			// within 30 to 100.
			RecordChange(changes, "FIELDING", accuracy, accuracy + fielding / (1 + accuracy / 100) * 3 * 0.75f * TrainFactor);
			RecordChange(changes, "REFLEXES", reflexes, reflexes + fielding / (1 + reflexes / 100) * 3 * 0.75f * TrainFactor);
			accuracy += fielding / (1 + accuracy / 100) * 3 * 0.75f * TrainFactor;
			reflexes += fielding / (1 + reflexes / 100) * 3 * 0.75f * TrainFactor;
			Clamp(ref accuracy, 30, 100);
			Clamp(ref reflexes, 30, 100);
			strain += fielding > 0 ? fielding : fielding * 0.25f;

			// stretching lowers the injury level, hard training may raise it
			float stretch = (float)Math.Min(TrainStretch, 12) / TrainTime * 0.125f;
			// The stretching reduction has no one-session deduction, unlike the other shares. Two
			// stretch sessions of 8 give 2 / 8 * 0.125 = 0.03125 off the injury level, which stays
			// at 0 or above.
			injury = Math.Max(0, injury - stretch);
			// An injury rise needs strain of at least 0.1 and a random 0 to 99 value below strain
			// times 100. Strain 0.5 gives about even odds of adding 0.05.
			if (rand.Next() % 100 < strain * 100 && strain >= 0.1f)
			{
				injury += strain * 0.1f;
				Clamp(ref injury, 0, 1);
			}

			return changes;
		}

		public Cricket.Utility.Maths.Vector3D Circle { get { return circle; } set { circle = value; } }

		public List<string> Bats { get { return bats; } set { bats = value; } }

		public List<string> Gloves { get { return gloves; } set { gloves = value; } }

		public List<string> Pads { get { return pads; } set { pads = value; } }

		public List<string> Helmets { get { return helmets; } set { helmets = value; } }

		public bool Refresh { get; set; }

		public int Money { get { return money; } set { money = value; } }

		public bool Lockable { get { return lockable; } set { lockable = value; } }

		public float BowlingForm { get { return bowlingForm; } set { bowlingForm = value; } }

		public float BattingForm { get { return battingForm; } set { battingForm = value; } }

		public int Stumpings { get { return fieldStumpings; } set { fieldStumpings = value; } }

		public int Catches { get { return fieldCatches; } set { fieldCatches = value; } }

		public int Runouts { get { return fieldRunOuts; } set { fieldRunOuts = value; } }

		public int FieldingWickets { get { return Runouts + Catches + Stumpings; } }

		public float VZ { get { return vz; } set { vz = value; } }

		public PlayerRole Role { get { return role; } set { role = value; } }

		/// <summary>
		/// The setter floors negative values at 0.
		/// </summary>
		public int Points
		{
			get { return points; }
			set { points = value;  if (points < 0) points = 0; }
		}

		public string Nationality { get { return nationality; } set { nationality = value; } }

		/// <summary>
		/// Reads with no other-player context: DoneOther clears any pending setup before the trait
		/// is applied.
		/// </summary>
		public float Strength { get
			{
				float adjusted = strength;
				PrepareScript();
				DoneOther();
				adjusted = ApplyTrait(adjusted, "calc_strength");
				return adjusted;
			} set { strength = value; } }




		public float Weight { get { return weight; } set { weight = value; } }


		public Dictionary<string, float> DeliveryProficiency { get { return deliveryProficiency; } set { deliveryProficiency = value; } }


		public Dictionary<string, float> ShotProficiency { get { return shotProficiency; } set { shotProficiency = value; } }

		/// <summary>
		/// Scans domestic teams, skipping keys that contain "net_". It averages the timing and
		/// skill of players rated above 49, per team and over all qualifying players. The home
		/// team's place between the weakest and strongest team averages scales the pay. The result
		/// is 1500 plus the overall average / 400 times the truncated 6416 times that place. The
		/// batting figure is returned when Timing exceeds Skill, the bowling figure otherwise.
		/// </summary>
		public int Salary(string home)
		{
			float homeTiming = 0, homeSkill = 0;
			float minTiming = float.MaxValue, minSkill = float.MaxValue;
			float maxTeamTiming = 0, maxTeamSkill = 0;
			float sumTiming = 0, sumSkill = 0;
			int countTiming = 0, countSkill = 0;
			foreach (string k in TeamManager.Instance.TeamList.Keys)
				if (TeamManager.Instance.TeamList[k].Type == Team.TeamType.Domestic && k.IndexOf("net_") == -1)
				{
					float teamTiming = 0, teamSkill = 0;
					int teamTimingCount = 0, teamSkillCount = 0;
					for (int j = 0; j < TeamManager.Instance.TeamList[k].Players.Count; j++)
					{
						// Team players are read through the adjusted Timing and Skill getters, so
						// form, modifiers, relationships, options and traits all affect the
						// averages.
						PlayerDescription pd = PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[k].Players[j]];
						if (pd.Timing > 49)
						{
							sumTiming += pd.Timing;
							countTiming++;
							teamTiming += pd.Timing;
							teamTimingCount++;
						}
						if (pd.Skill > 49)
						{
							sumSkill += pd.Skill;
							countSkill++;
							teamSkill += pd.Skill;
							teamSkillCount++;
						}
					}
					teamTiming /= teamTimingCount;
					teamSkill /= teamSkillCount;

					if (teamTiming < minTiming)
						minTiming = teamTiming;
					if (teamSkill < minSkill)
						minSkill = teamSkill;

					if (teamTiming > maxTeamTiming)
						maxTeamTiming = teamTiming;
					if (teamSkill > maxTeamSkill)
						maxTeamSkill = teamSkill;

					if (k == home)
					{
						homeTiming = teamTiming;
						homeSkill = teamSkill;
					}
				}

			sumTiming /= countTiming;
			sumSkill /= countSkill;

			int timingPlace = (int)((homeTiming - minTiming) / (maxTeamTiming - minTiming) * TeamManager.Instance.TeamList.Keys.Count);
			int skillPlace = (int)((homeSkill - minSkill) / (maxTeamSkill - minSkill) * TeamManager.Instance.TeamList.Keys.Count);

			int res = (int)(Math.Max(Timing - 50, 0) / 50.0f * timingPlace + Math.Max(Skill - 50, 0) / 50.0f * skillPlace);
			// With an overall timing average of 70 and the home team halfway between the weakest
			// and strongest, this gives 1500 + (int)(70 / 400 * 3208) = 2061.
			int battingSalary = 1500 + (int)(Math.Max(sumTiming, 0) / 400.0f * (int)(6416 * ((homeTiming - minTiming) / (maxTeamTiming - minTiming))));
			int bowlingSalary = 1500 + (int)(Math.Max(sumSkill, 0) / 400.0f * (int)(6416 * ((homeSkill - minSkill) / (maxTeamSkill - minSkill))));
			if (Timing > Skill)
				return battingSalary;
			return bowlingSalary;
		}


		public List<string> History { get; set; }
		public List<string> InjuryHistory { get; set; }
		public List<DateTime> InjuryDate { get; set; }
		public List<int> InjuryDuration { get; set; }

		public string InjuryType { get; set; }

		public float Injury { get { return injury; } set { injury = value; } }

		public float InjuryTime { get { return injuryTime; } set { injuryTime = value; } }

		public int MaxInjuryTime { get { return maxInjuryTime; } set { maxInjuryTime = value; } }

		public int Age { get { return age; } set { age = value; } }

		public float NextExperience { get { return nextExperience; } set { nextExperience = value; } }

		public int Level { get { return level; } set { level = value; } }

		public float PreviousExperience { get { return previousExperience; } set { previousExperience = value; } }

		public float Experience { get { return experience; } set { experience = value; } }

		public float Aggression { get { return aggression; } set { aggression = value; } }

		public string LastShot { get { return lastShot; } set { lastShot = value; } }

		public float Rash { get { return rash; } set { rash = value; } }

		public int BatPosition { get { return batPosition; } set { batPosition = value; } }

		public int BowlPosition { get { return bowlPosition; } set { bowlPosition = value; } }

		public int Wickets { get { return wickets; } set { wickets = value; } }

		public int Balls { get { return balls; } set { balls = value; } }

		public int RunsConceded { get { return runsConceded; } set { runsConceded = value; } }

		/// <summary>
		/// Runs conceded per six balls: 30 runs off 36 balls gives 5.0.
		/// </summary>
		public float BowlingEconomy
		{
			get
			{
				if (balls > 0)
					return (float)runsConceded / (float)balls * 6;
				return -1;
			}
		}

		/// <summary>
		/// Runs per wicket, or -1 before the first wicket.
		/// </summary>
		public float BowlingAverage
		{
			get
			{
				if (wickets > 0)
					return (float)runsConceded / (float)wickets;
				return -1;
			}
		}

		/// <summary>
		/// Adds this match's figures for this Name from every innings, plus the extra runs and
		/// wickets passed in, then puts the counters back. Career 300 for 10, a match spell of 40
		/// for 2 and an extra 10 for 1 give 350 / 13, about 26.9. With no wickets at all, the total
		/// runs are returned instead of an average.
		/// </summary>
		public float BowlingAverageWithRunsAndWickets(int _runs, int _wickets, GameInstance instance)
		{
			int savedWickets = wickets, savedRunsConceded = runsConceded;
			for (int l = 0; l < instance.InningStatistics.Length; l++)
				if (instance.InningStatistics[l] != null && instance.InningStatistics[l].Bowler != null)
					foreach (string k in instance.InningStatistics[l].Bowler.Keys)
						if (k == Name)
						{
							BowlerStatistics bs = instance.InningStatistics[l].Bowler[k];
							runsConceded += bs.Runs;
							wickets += bs.Wickets;
						}
			float ret;

			if (wickets + _wickets > 0)
				ret = (float)(runsConceded + _runs) / (float)(wickets + _wickets);
			else
				ret = _runs + runsConceded;

			// Restoring the saved counters keeps the stored career totals unchanged by this
			// preview.
			wickets = savedWickets;
			runsConceded = savedRunsConceded;

			return ret;
		}

		public float RPO
		{
			get
			{
				if (balls > 0)
					return (float)runsConceded / (float)balls * 6;
				return -1;
			}
		}

		/// <summary>
		/// Balls per wicket, or -1 before the first wicket.
		/// </summary>
		public float BowlingStrikeRate
		{
			get
			{
				if (wickets > 0)
					return (float)balls / (float)wickets;
				return -1;
			}
		}

		public int FourWicketHauls { get { return fwHauls; } set { fwHauls = value; } }

		public int TenWicketHauls { get { return twHauls; } set { twHauls = value; } }

		public int FiveWicketHauls { get { return fwHauls2; } set { fwHauls2 = value; } }

		public int Fours { get { return fours; } set { fours = value; } }

		public int Sixes { get { return sixes; } set { sixes = value; } }

		public int MostWickets { get { return mostWickets; } set { mostWickets = value; } }

		public int MostRuns { get { return mostRuns; } set { mostRuns = value; } }

		/// <summary>
		/// Runs per 100 balls faced, or -1 before the first ball.
		/// </summary>
		public float StrikeRate
		{
			get
			{
				if (ballsFaced > 0)
					return (float)runs / (float)ballsFaced * 100;
				return -1;
			}
		}

		public int BallsFaced { get { return ballsFaced; } set { ballsFaced = value; } }

		public int Fifties { get { return fifties; } set { fifties = value; } }

		public int Hundreds { get { return hundreds; } set { hundreds = value; } }

		public int HighestScore { get { return highestScore; } set { highestScore = value; } }

		public bool HighestNotOut { get { return highestNotOut; } set { highestNotOut = value; } }

		/// <summary>
		/// Batting average minus bowling average, or -9999 when either average is the -1
		/// placeholder. An average of exactly 0 still counts.
		/// </summary>
		public float Diff
		{
			get
			{
				float battingAve = BattingAverage;
				float bowlingAve = BowlingAverage;

				if (battingAve >= 0 && bowlingAve >= 0)
					return battingAve - bowlingAve;
				return -9999;
			}
		}

		public int Runs { get { return runs; } set { runs = value; } }

		public int Innings { get { return innings; } set { innings = value; } }

		public int NotOuts { get { return notOuts; } set { notOuts = value; } }

		/// <summary>
		/// Runs per dismissal, so not-out innings add runs but not divisors; -1 while never
		/// dismissed.
		/// </summary>
		public float BattingAverage
		{
			get
			{
				if (innings - notOuts > 0)
					return (float)runs / (float)(innings - notOuts);
				return -1;
			}
		}

		/// <summary>
		/// Adds this match's innings for this Name, counting only innings with at least one ball
		/// faced, and an empty HowOut as not out. Career 500 runs in 12 innings with 2 not outs,
		/// plus a match 30 out and an extra 20, give 550 / 11 = 50. With no dismissals, only _runs
		/// is returned.
		/// </summary>
		public float BattingAverageWithRuns(int _runs, GameInstance instance)
		{
			int savedInnings = innings, savedNotOuts = notOuts, savedRuns = runs;
			for (int l = 0; l < instance.InningStatistics.Length; l++)
				if (instance.InningStatistics[l] != null && instance.InningStatistics[l].Batsman != null)
					foreach (string k in instance.InningStatistics[l].Batsman.Keys)
						if (k == Name)
						{
							BatsmanStatistics bs = instance.InningStatistics[l].Batsman[k];
							if (bs.Balls > 0)
							{
								innings++;
								if (string.IsNullOrEmpty(bs.HowOut))
									notOuts++;
								runs += bs.Runs;
							}
						}
			float ret;


			if (innings - notOuts > 0)
				ret = (float)(runs + _runs) / (float)(innings - notOuts);
			else
				ret = _runs;

			innings = savedInnings;
			notOuts = savedNotOuts;
			runs = savedRuns;

			return ret;
		}

		public bool Slip { get { return slip; } set { slip = value; } }

		public float Popularity { get; set; }

		/// <summary>
		/// First counts down a running injury. At recovery, the injury level is cut by that type's
		/// recovery share and InjuryType is cleared, so the player can be injured again in the same
		/// call. A free player may then pick up at most one new injury from the manager's list.
		/// </summary>
		public void ApplyInjury(GameInstance.GameMode mode, float diff, GameInstance instance)
		{
			MersenneTwister rand = Cricket.Resources.Maths.Random.Rand;
			if (injuryTime > 0)
			{
				injuryTime -= diff;
				if (injuryTime <= 0)
				{
					injuryTime = 0;
					// InjuryType must still name a catalogue entry when the countdown ends,
					// because it is looked up here.
					Injury *= (1.0f - InjuryDescriptionManager.Instance.List[InjuryType].recovery);
					InjuryType = "";
				}
			}
			if (injuryTime <= 0)
			{
				foreach (string name in InjuryDescriptionManager.Instance.List.Keys)
				{
					// An injury type qualifies only when the injury level has reached its
					// probability; it then fires with one tenth of that probability. The scan
					// stops at the first one that fires, so list order matters.
					if (Injury >= InjuryDescriptionManager.Instance.List[name].probability && rand.NextDouble() < InjuryDescriptionManager.Instance.List[name].probability * 0.1f)
					{
						// Severity scales with how far the injury level exceeds the threshold and
						// is doubled outside Test. For level 0.6, threshold 0.2 and a random 0.5,
						// f is 0.25, or 0.5 in a one-day game. With min 5 and max 15 that gives
						// 10. Outside Test, f can exceed 1, which puts the duration above max.
						float f = (float)rand.NextDouble() * (Injury - InjuryDescriptionManager.Instance.List[name].probability) / (1.0f - InjuryDescriptionManager.Instance.List[name].probability);

						f *= mode == GameInstance.GameMode.Test ? 1 : 2;
						InjuryTime += (int)((InjuryDescriptionManager.Instance.List[name].min + (InjuryDescriptionManager.Instance.List[name].max - InjuryDescriptionManager.Instance.List[name].min) * f));
						InjuryType = name;
						InjuryHistory.Add(name);
						// Records the game calendar date of the injury, not the system date.
						InjuryDate.Add(new DateTime(instance.calendarYear, instance.calendarMonth, instance.calendarDay));
						InjuryDuration.Add((int)InjuryTime);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Remaining durability above a quarter of the maximum, as a share of the maximum. A new
		/// item gives 0.75, a quarter-worn-out item 0, and below a quarter the value turns
		/// negative.
		/// </summary>
		public float DurabilityBat()
		{
			return (((float)Durability[0]) - ((float)MaxDurability[0]) * 0.25f) / ((float)MaxDurability[0]);
		}

		public float DurabilityHelmet()
		{
			return (((float)Durability[3]) - ((float)MaxDurability[3]) * 0.25f) / ((float)MaxDurability[3]);
		}

		public float DurabilityPads()
		{
			return (((float)Durability[1]) - ((float)MaxDurability[1]) * 0.25f) / ((float)MaxDurability[1]);
		}

		public float DurabilityGloves()
		{
			return (((float)Durability[2]) - ((float)MaxDurability[2]) * 0.25f) / ((float)MaxDurability[2]);
		}

		/// <summary>
		/// 1 plus a quarter of the item's modifier, minus wear once durability drops below a
		/// quarter. A modifier of 0.4 gives 1.1; at 10% durability the wear is -0.15, giving 0.95.
		/// </summary>
		public float EffectBat()
		{
			float effect = 1.0f + EquipmentDescriptionManager.Instance.List[EquipmentDescription.EQUIPMENT_TYPE.bat][Equipment[0]].Modifier * 0.25f;

			float wear = Math.Min(DurabilityBat(), 0.0f);

			return effect + wear;
		}

		public float EffectHelmet()
		{
			float effect = 1.0f + EquipmentDescriptionManager.Instance.List[EquipmentDescription.EQUIPMENT_TYPE.helmet][Equipment[3]].Modifier * 0.25f;

			float wear = Math.Min(DurabilityHelmet(), 0.0f);

			return effect + wear;
		}

		public float EffectPads()
		{
			float effect = 1.0f + EquipmentDescriptionManager.Instance.List[EquipmentDescription.EQUIPMENT_TYPE.pad][Equipment[1]].Modifier * 0.25f;

			float wear = Math.Min(DurabilityPads(), 0.0f);

			return effect + wear;
		}

		/// <summary>
		/// Equipment, Durability and MaxDurability are parallel lists indexed by slot, and the
		/// constructor and Regenerate replace them before fitting items.
		/// </summary>
		[NonSerialized]
		public List<string> Equipment = new List<string>();
		[NonSerialized]
		public List<int> Durability = new List<int>();
		[NonSerialized]
		public List<int> MaxDurability = new List<int>();
		/// <summary>
		/// Durability scales with the item's modifier: a better bat wears faster, while better
		/// pads, gloves and helmets last longer. A modifier of 0.5 gives 0.95 for a bat and 1.05
		/// for the others. Fitting a bat also sets the Bat texture, and the name must exist in the
		/// catalogue for that type.
		/// </summary>
		public void AddEquipment(string name, EquipmentDescription.EQUIPMENT_TYPE type)
		{
			if (EquipmentDescriptionManager.Instance.List.Count == 0)
				return;

			int index = -1;

			float durabilityFactor = 1.0f;

			switch (type)
			{
				case EquipmentDescription.EQUIPMENT_TYPE.bat:
					index = 0;
					durabilityFactor = 1.0f - EquipmentDescriptionManager.Instance.List[EquipmentDescription.EQUIPMENT_TYPE.bat][name].Modifier * 0.10f;
					Bat = EquipmentDescriptionManager.Instance.List[EquipmentDescription.EQUIPMENT_TYPE.bat][name].texture;
					break;
				case EquipmentDescription.EQUIPMENT_TYPE.pad:
					index = 1;
					durabilityFactor = 1.0f + EquipmentDescriptionManager.Instance.List[EquipmentDescription.EQUIPMENT_TYPE.pad][name].Modifier * 0.10f;
					break;
				case EquipmentDescription.EQUIPMENT_TYPE.gloves:
					index = 2;
					durabilityFactor = 1.0f + EquipmentDescriptionManager.Instance.List[EquipmentDescription.EQUIPMENT_TYPE.gloves][name].Modifier * 0.10f;
					break;
				case EquipmentDescription.EQUIPMENT_TYPE.helmet:
					index = 3;
					durabilityFactor = 1.0f + EquipmentDescriptionManager.Instance.List[EquipmentDescription.EQUIPMENT_TYPE.helmet][name].Modifier * 0.10f;
					break;
			}

			// Fills missing lower slots with empty placeholders, so a helmet fitted first still
			// lands at index 3.
			while (Equipment.Count <= index)
			{
				Equipment.Add("");
				Durability.Add(0);
				MaxDurability.Add(0);
			}

			Equipment[index] = name;
			// The maximum is set to the new durability, so a freshly fitted item starts at full
			// wear value.
			Durability[index] = (int)(((float)(EquipmentDescription.BASE_DURABILITY[index])) * durabilityFactor);
			MaxDurability[index] = Durability[index];
		}

		/// <summary>
		/// A null key applies the change to every player already in Relationship; the keys are
		/// copied first so the dictionary is not enumerated while it changes. The optional filters
		/// need the other player to be registered with an original rating of at least 40.
		/// </summary>
		public void AdjustRelationship(string key, int diff, bool onlyBatsman = false, bool onlyBowler = false)
		{
			if (key == null)
			{
				List<string> keys = new List<string>();

				foreach (string k in Relationship.Keys)
					keys.Add(k);

				foreach (string k in keys)
					AdjustRelationship(k, diff, onlyBatsman, onlyBowler);
				return;
			}

			// A new key is stored at 0 before the filters run, so a filtered-out player still gets
			// an entry.
			if (!Relationship.ContainsKey(key))
				Relationship.Add(key, 0);

			if (onlyBatsman)
				if (!PlayerDescriptionManager.Instance.List.ContainsKey(key) || PlayerDescriptionManager.Instance.List[key].OriginalTiming < 40)
					return;
			if (onlyBowler)
				if (!PlayerDescriptionManager.Instance.List.ContainsKey(key) || PlayerDescriptionManager.Instance.List[key].OriginalSkill < 40)
					return;

			Relationship[key] += diff;
			// For example, 20 plus 10 ends at 25.
			if (Relationship[key] < -25)
				Relationship[key] = -25;
			if (Relationship[key] > 25)
				Relationship[key] = 25;
		}

		public static void Clamp(ref float v, float min, float max)
		{
			v = Math.Max(min, Math.Min(max, v));
		}

		public static void Clamp(ref int v, int min, int max)
		{
			v = Math.Max(min, Math.Min(max, v));
		}

		
		/// <summary>
		/// Reuses this object as a newly generated player. The country is the one with the most
		/// domestic teams, the first to reach the top count winning ties. The name is drawn from
		/// that country's generators until no registered player has it. Ratings are scaled by 0.89
		/// and clamped; statistics counters, relationships and age keep their values.
		/// </summary>
		public void Regenerate(string _name)
		{
			string bestCountry = "";
			int bestCount = 0;
			Dictionary<string, int> teamsByCountry = new Dictionary<string, int>();
			foreach (var key in TeamManager.Instance.TeamList.Keys)
				if (TeamManager.Instance.TeamList[key].Type == Team.TeamType.Domestic)
				{
					string country = TeamManager.Instance.FindCareerCountry(key);
					if (!teamsByCountry.ContainsKey(country))
						teamsByCountry.Add(country, 0);
					teamsByCountry[country]++;
					if (teamsByCountry[country] > bestCount)
					{
						bestCount = teamsByCountry[country];
						bestCountry = country;
					}
				}
			string surname;
			string name;
			// Draws again whenever the full name is already registered.
			do
			{
				surname = SurnameManager.Instance.GetName(bestCountry);
				name = NameManager.Instance.GenerateName(bestCountry) + " " + surname;
			} while (PlayerDescriptionManager.Instance.List.ContainsKey(name));
			Name = name;
			var mt = Cricket.Resources.Maths.Random.Rand;
			float newFactor = 0.10f;
			// Every rating is multiplied by 0.99 - 0.10 = 0.89, for example timing 80 becomes
			// 71.2.
			timing *= 0.99f - newFactor;
			Clamp(ref timing, 0, 100);
			skill *= 0.99f - newFactor;
			Clamp(ref skill, 0, 100);
			maxSwingOff *= 0.99f - newFactor;
			Clamp(ref maxSwingOff, 0, 20);
			maxSwingLeg *= 0.99f - newFactor;
			Clamp(ref maxSwingLeg, 0, 20);
			maxSeamOff *= 0.99f - newFactor;
			Clamp(ref maxSeamOff, 0, 20);
			maxSeamLeg *= 0.99f - newFactor;
			Clamp(ref maxSeamLeg, 0, 20);
			maxSpinOff *= 0.99f - newFactor; Clamp(ref maxSpinOff, 0, 40);
			maxSpinLeg *= 0.99f - newFactor; Clamp(ref maxSpinLeg, 0, 40);

			OffBackfoot *= 0.99f - newFactor;
			if (OffBackfoot < 0)
				OffBackfoot = 0;
			if (OffBackfoot > 100)
				OffBackfoot = 100;
			OffFrontfoot *= 0.99f - newFactor;
			if (OffFrontfoot < 0)
				OffFrontfoot = 0;
			if (OffFrontfoot > 100)
				OffFrontfoot = 100;
			OnLeg *= 0.99f - newFactor;
			if (OnLeg < 0)
				OnLeg = 0;
			if (OnLeg > 100)
				OnLeg = 100;
			OnOff *= 0.99f - newFactor;
			if (OnOff < 0)
				OnOff = 0;
			if (OnOff > 100)
				OnOff = 100;
			// The versus ratings use a 0.9 floor here, narrower than Train's 0.5, so 1.0 times
			// 0.89 is raised back to 0.9.
			versusSpin *= 0.99f - newFactor;    Clamp(ref versusSpin, 0.9f, 1.1f);
			versusPace *= 0.99f - newFactor;    Clamp(ref versusPace, 0.9f, 1.1f);
			VersusSeamAndSwing *= 0.99f - newFactor;
			if (VersusSeamAndSwing < 0.9f)
				VersusSeamAndSwing = 0.9f;
			if (VersusSeamAndSwing > 1.1f)
				VersusSeamAndSwing = 1.1f;
			IsPlayer = false;
			sponsorship = new List<CareerSponsorship>();
			Attributes = new List<string>();

			awards = new List<string>();
			career = new Dictionary<GameInstance.GameMode, CareerDescription>();
			careerHistory = new Dictionary<GameInstance.GameMode, List<CareerDescription>>();
			History = new List<string>();
			InjuryHistory = new List<string>();
			InjuryDate = new List<DateTime>();
			InjuryDuration = new List<int>();
			Equipment = new List<string>();
			Durability = new List<int>();
			MaxDurability = new List<int>();

			AddEquipment("Koukaborra Kahuna Prodigy 40 Junior", EquipmentDescription.EQUIPMENT_TYPE.bat);
			AddEquipment("Koukaborra Kahuna 150", EquipmentDescription.EQUIPMENT_TYPE.pad);
			AddEquipment("Honts County Mettle", EquipmentDescription.EQUIPMENT_TYPE.gloves);
			AddEquipment("Gonn & Moare Purist Pro", EquipmentDescription.EQUIPMENT_TYPE.helmet);

			// Career maps are replaced again after the equipment is fitted, leaving empty maps as
			// the final state.
			career = new Dictionary<GameInstance.GameMode, CareerDescription>();
			careerHistory = new Dictionary<GameInstance.GameMode, List<CareerDescription>>();
		}

		public bool CanDelete { get; set; }

		/// <summary>
		/// Returns null when this mode has no history. Otherwise it returns the cached sum of every
		/// entry, rebuilt when the mode or the entry count changes. An empty list gives a fresh,
		/// empty CareerDescription. Callers share the cached object, so changing it changes later
		/// results.
		/// </summary>
		public CareerDescription GetTotalCareer(GameInstance.GameMode mode)
		{
			if (careerHistory == null || !careerHistory.ContainsKey(mode))
				return null;

			if (mode != LastHistoryMode || careerHistory[mode].Count != LastHistoryCount)
				LastCareer = null;

			LastHistoryMode = mode;

			if (LastCareer == null)
			{
				LastHistoryCount = careerHistory[mode].Count;
				CareerDescription cd = new CareerDescription();
				for (int i = 0; i < careerHistory[mode].Count; i++)
					cd = CareerDescription.Add(cd, careerHistory[mode][i]);
				LastCareer = cd;
			}
			return LastCareer;
		}

		/// <summary>
		/// Serializes to memory and reads back a separate object graph; every serialized field's
		/// type must be marked serializable. NonSerialized fields come back as null or zero.
		/// </summary>
		public static PlayerDescription DeepClone(PlayerDescription obj)
		{
			using (var ms = new global::System.IO.MemoryStream())
			{
				var formatter = new global::System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Serialize(ms, obj);
				ms.Position = 0L;
				return (PlayerDescription)formatter.Deserialize(ms);
			}
		}

		/// <summary>
		/// Divides by 5.3125: 170 gives 32, which HeightScale maps to 1.0.
		/// </summary>
		public static float ConvertHeight(int cm)
		{
			return cm / 5.3125f;
		}

		public float HeightScale
		{
			get { return height / 32.0f; }
		}

		public float WidthScale
		{
			// Weight over height, divided by 2.03125 and scaled by 0.9, kept within 0.9 to 1.1.
			// Weight 65 at height 32 gives exactly 0.9.
			get { return Math.Max(0.9f, Math.Min(1.1f, weight / height / 2.03125f * 0.9f)); }
		}

		public string Name { get; set; }

		public int BowlingAction { get; set; }

		/// <summary>
		/// Only drops the game instance link; trait scripts stop running for this player until
		/// Instance is set again.
		/// </summary>
		public void Dispose()
		{
            Instance = null;
		}

		/// <summary>
		/// Weight over height below 2.03125 raises the factor above 1, heavier builds stay at 1.
		/// Weight 52 at height 32 gives a ratio of 1.625 and a factor of 1.25.
		/// </summary>
		public float SpeedAdjust
		{
			get {
				float ratio = Weight / Height;
				return Math.Max(1,2.03125f/ratio);
			}
		}
		public float AdjustedPitchSpeed
		{
			get
			{
				float ratio = Weight/Height;

				return PitchSpeed  * Math.Max(1, 2.03125f / ratio);
			}
		}

		/// <summary>
		/// Uses the same build factor as AdjustedPitchSpeed, plus a flat 5%.
		/// </summary>
		public float AdjustedFieldSpeed
		{
			get
			{
				float ratio = Weight / Height;

				return FieldSpeed * Math.Max(1, 2.03125f / ratio)*1.05f;
			}
		}

		public List<string> Attributes { get; set; }

		public float Power
		{
			get
			{
				float adjusted = power;
				PrepareScript();
				DoneOther();
				adjusted = ApplyTrait(adjusted, "calc_power");
				return adjusted;
			}
			set
			{
				power = value;
			}
		}

		// Special Traits

		public static Dictionary<string, Dictionary<string, float>> traitCache = new Dictionary<string, Dictionary<string, float>>();
		/// <summary>
		/// The cache maps trait name to player name to result. It is static, so every player and
		/// every copy sharing a Name shares one entry, and values stay until this is called.
		/// </summary>
		public static void ClearTraitCache()
		{
			traitCache.Clear();
		}

		/// <summary>
		/// Backs the Instance property; the getters test it to decide whether innings context
		/// exists.
		/// </summary>
		[NonSerialized]
		public GameInstance instance = null;

		/// <summary>
		/// When set, the Type setter stores the type without resetting the speed band.
		/// </summary>
		public static bool Ignore = false;

		/// <summary>
		/// Six labels, one per BowlerType member in declaration order.
		/// </summary>
		public static string[] BOWLER_TEXT = new string[] { "PACE", "PACE", "PACE", "MEDIUM", "OFF SPIN", "LEG SPIN" };

		/// <summary>
		/// Reads stamina with no other-player context; DoneOther clears any pending setup first.
		/// </summary>
		public float Stamina
		{
			get
			{
				float adjusted = stamina;
				PrepareScript();

				DoneOther();
				adjusted = ApplyTrait(adjusted, "calc_stamina");
				return adjusted;
			}
			set
			{
				stamina = value;
			}
		}

		/// <summary>
		/// Copies only nationality, attributes, form, fitness and awards into a fresh player with
		/// default equipment. Name, statistics, career and relationships are not copied.
		/// </summary>
		public PlayerDescription Copy()
		{
			PlayerDescription ret = new PlayerDescription();

			// A new list is built so the copy's awards can change without affecting this player.
			ret.awards = new List<string>();

			for (int i = 0; i < awards.Count; i++)
				ret.awards.Add(awards[i]);

			ret.stamina = stamina;
			ret.BowlingHand = bowlingHand;
			// Type is assigned before MinSpeed and MaxSpeed because its setter overwrites both; in
			// the opposite order the copied speeds would be lost.
			ret.Type = type;
			ret.MinSpeed = minSpeed;
			ret.MaxSpeed = maxSpeed;
			ret.MaxSwingOff = maxSwingOff;
			ret.MaxSeamOff = maxSeamOff;
			ret.MaxSpinOff = maxSpinOff;
			ret.MaxSwingLeg = maxSwingLeg;
			ret.MaxSeamLeg = maxSeamLeg;
			ret.MaxSpinLeg = maxSpinLeg;
			ret.Skill = skill;
			ret.preferredBowlingPosition = preferredBowlingPosition;
			ret.ReverseSwing = ReverseSwing;
			ret.BowlingControl = BowlingControl;
			ret.Height = height;
			ret.Weight = weight;
			ret.Nationality = nationality;
			ret.Keeper = keeper;
			ret.BattingHand = battingHand;
			ret.Power = power;
			ret.Timing = timing;
			ret.PitchSpeed = pitchSpeed;
			ret.OnOff = OnOff;
			ret.OnLeg = OnLeg;
			ret.OffBackfoot = OffBackfoot;
			ret.OffFrontfoot = OffFrontfoot;
			ret.Placement = placement;
			// Copies the getter's value, so a source still using the timing fallback gives the
			// copy a fixed explicit strike rate.
			ret.DefaultStrikeRateODI = DefaultStrikeRateODI;
			ret.VersusPace = VersusPace;
			ret.VersusSpin = VersusSpin;
			ret.PreferredBattingPosition = preferredBattingPosition;
			ret.ThrowStrength = throwStrength;
			ret.Accuracy = accuracy;
			ret.FieldSpeed = fieldSpeed;
			ret.Reflexes = reflexes;
			ret.Rash = rash;
			ret.BattingForm = battingForm;
			ret.BowlingForm = bowlingForm;
			ret.Fitness = fitness;
			return ret;
		}

		public float ActualMaxSpecial { get { return actualMaxSpecial; } set { actualMaxSpecial = value; } }

		public Cricket.Utility.Maths.Vector3D OldActual
		{
			get; set;
		}
		public Cricket.Utility.Maths.Vector3D ActualPosition { get { return actualPosition; } set { actualPosition = value; } }

		/// <summary>
		/// Applies the speed trait to the raw value without form or other-player context.
		/// </summary>
		public float ActualSpeed { get
			{
				float adjusted = actualSpeed;
				PrepareScript();
				DoneOther();
				adjusted = ApplyTrait(adjusted, "calc_speed");
				return adjusted;
			}
			set
			{
				actualSpeed = value;
			} }

		public float ActualElevation { get { return actualElevation; } set { actualElevation = value; } }

		public float ActualSpecial { get { return actualSpecial; } set { actualSpecial = value; } }

		public bool Keeper { get { return keeper; } set { keeper = value; } }

		/// <summary>
		/// Static, so the names apply to the next ApplyTrait call by any player, and that call
		/// clears them through DoneOther.
		/// </summary>
		public static void PrepareOthers(string[] players)
		{
			otherPlayer = players;
			affectOther = true;
		}

		/// <summary>
		/// Global switch: when false, every ApplyTrait call returns its input unchanged and caches
		/// nothing.
		/// </summary>
		public static bool AllowTraits = true;
		/// <summary>
		/// ApplyTrait skips any attribute whose name equals this value, and DoneOther resets it to
		/// null right after the other-player step.
		/// </summary>
		public static string LastTrait = null;
		public static bool affectOther = false;
		public static string[] otherPlayer = null;
		public static GameInstance globalInstance = null;

		public static PlayerDescription globalDescription = null;

		/// <summary>
		/// Returns early, uncached, when traits are off or the player has no name or attributes. A
		/// cache hit returns the stored result regardless of the value passed in. Otherwise each
		/// attribute's script runs the method named by trait, other players' scripts follow, and
		/// the result is stored under trait and Name.
		/// </summary>
		public float ApplyTrait(float value, string trait)
		{
			if (!AllowTraits) return value;

			if (Name == null || trait == null || Attributes.Count == 0)
				return value;

			if (traitCache.ContainsKey(trait) && traitCache[trait].ContainsKey(Name))
				return traitCache[trait][Name];

			foreach (string attr in Attributes)
			{
				if (attr == LastTrait) continue;
				string key = attr + "_attr";
				Object obj = null;
				// Each script object is made once per attribute key by the factory and kept in the
				// static Scripts map for every later player.
				if (Scripts.ContainsKey(key)) obj = Scripts[key];
				else
				{
					obj = CricketHeroesAndroid.Main.GameObject.Career.Traits.Factory.Make(key);
					Scripts.Add(key, obj);
				}
				// Scripts run only while PrepareScript has set a game instance. Without one, the
				// unchanged value is still cached and later reads return it.
				MethodInfo mi = globalInstance != null ? obj.GetType().GetMethod(trait) : null;
				if (mi != null)
				{
					try
					{
						Object result = mi.Invoke(obj, new Object[] { value });
						// A script may return any type; the result goes through its string form
						// and is parsed back to a float. A failure in the call or the parse leaves
						// value as it was.
						value = float.Parse(result.ToString());
					}
					catch (Exception e)
					{

					}
				}
			}

			// Set just before the other-player step; DoneOther clears it again right after.
			LastTrait = trait;
			value = ApplyOtherTrait(value, trait);
			DoneOther();

			if (!traitCache.ContainsKey(trait))
				traitCache.Add(trait, new Dictionary<string, float>());
			if (!traitCache[trait].ContainsKey(Name))
				traitCache[trait].Add(Name, value);
			else
				traitCache[trait][Name]=value;
			return value;
		}

		public static Dictionary<string, Object> Scripts = new Dictionary<string, Object>();

		/// <summary>
		/// Runs only after PrepareOthers. For each registered player named there, each attribute
		/// script whose canAffectOthers returns true applies its method for this trait to the
		/// value. Unknown or empty names are skipped.
		/// </summary>
		public float ApplyOtherTrait(float value, string trait)
		{
			if (affectOther)
			{
				if (otherPlayer != null)
				{
					foreach (string player in otherPlayer)
					{
						if (player == null || player.Length == 0)
							continue;

						if (!PlayerDescriptionManager.Instance.List.ContainsKey(player))
							continue;

						foreach (string attr in PlayerDescriptionManager.Instance.List[player].Attributes)
						{
							string key = attr + "_attr";
							Object obj = null;
							if (Scripts.ContainsKey(key)) obj = Scripts[key];
							else
							{
								obj = CricketHeroesAndroid.Main.GameObject.Career.Traits.Factory.Make(key);
								Scripts.Add(key, obj);
							}
							MethodInfo mi = globalInstance != null ? obj.GetType().GetMethod("canAffectOthers") : null;
							if (mi != null)
							{
								// canAffectOthers is called with the argument 1, and its result
								// must be a bool.
								bool canAffectOthers = (bool)mi.Invoke(obj,new object[]{1});
								if (canAffectOthers)
								{							
									mi = globalInstance != null ? obj.GetType().GetMethod(trait) : null;
									if (mi != null)
									{
										try
										{						
											Object result = mi.Invoke(obj, new Object[] { value });
											value = float.Parse(result.ToString());
										}
										catch (Exception e)
										{

										}
									}
								}
							}
						}
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Clears all three static settings so a later read does not apply stale other-player
		/// scripts.
		/// </summary>
		public static void DoneOther()
		{
			LastTrait = null;
			affectOther = false;			
			otherPlayer = null;
		}

		/// <summary>
		/// Static, so it must run before each ApplyTrait. It points the globals at this player and
		/// its game instance, and a null Instance turns scripts off for that call.
		/// </summary>
		public void PrepareScript()
		{
			globalInstance = Instance;		
			globalDescription = this;
		}

		public enum HandType { Left, Right, None };

		public enum BallType { Normal, SeamLeg, SeamOff, SwingLeg, SwingOff, OffSpin, LegSpin, TopSpin, ArmBall, Flipper };

		public enum PlayerRole { Batsman, Bowler, AllRounder };

		public enum BowlerType { Fast, MediumFast, FastMedium, Medium, OffSpin, LegSpin };

		public HandType BowlingHand { get { return bowlingHand; } set { bowlingHand = value; } }

		public BallType DeliveryType { get { return ballType; } set { ballType = value; } }

		public float Height { get { return height; } set { height = value; } }

		/// <summary>
		/// Assigning a type resets the speed band; for example, Medium gives 96 to 119. Custom
		/// speeds must be set after the type, or Ignore set first.
		/// </summary>
		public BowlerType Type { get { return type; } set {
				type = value;
				if (Ignore) return;
				switch (type)
				{
					case BowlerType.Fast:
						minSpeed = 130.0f;
						maxSpeed = 152.0f;
						break;
					case BowlerType.MediumFast:
						minSpeed = 120.0f;
						maxSpeed = 129.0f;
						break;
					case BowlerType.FastMedium:
						minSpeed = 130.0f;
						maxSpeed = 141.0f;
						break;
					case BowlerType.Medium:
						minSpeed = 96.0f;
						maxSpeed = 119.0f;
						break;
					case BowlerType.OffSpin:
					case BowlerType.LegSpin:
						minSpeed = 70.0f;
						maxSpeed = 100.0f;
						break;
				}
		} }

		public float MinSpeed { get { return minSpeed; } set { minSpeed = value; } }

		public float MaxSpeed { get { return maxSpeed; } set { maxSpeed = value; } }

		public float MaxSeamOff { get { return maxSeamOff; } set { maxSeamOff = value; } }

		public float MaxSeamLeg { get { return maxSeamLeg; } set { maxSeamLeg = value; } }

		public float MaxSwingOff { get { return maxSwingOff; } set { maxSwingOff = value; } }

		public float MaxSwingLeg { get { return maxSwingLeg; } set { maxSwingLeg = value; } }

		public float MaxSpinOff { get { return maxSpinOff; } set { maxSpinOff = value; } }

		public float MaxSpinLeg { get { return maxSpinLeg; } set { maxSpinLeg = value; } }

		/// <summary>
		/// Raw skill plus the mode modifier, times bowling form. For a human player injured for 1
		/// or more, the result is divided by 1 + InjuryTime: 70 at form 1.1 gives 77, and
		/// InjuryTime 3 brings it to 19.25. A career player's relationship with the previous bowler
		/// and the options multiplier follow, then traits with the previous bowler as other player.
		/// </summary>
		public float Skill
		{
			get {
				
				float adjusted = (skill + (Mode == GameInstance.GameMode.Test ? BowlLongMod : BowlShortMod)) * (bowlingForm);
                if (IsPlayer && InjuryTime >= 1)
                    adjusted *= 1.0f/(1+InjuryTime);
				if (instance != null && IsCareerPlayer && Instance.IsInningValid(Instance.InningNumber))
				{
					string prevBowler = Instance.InningStatistics[Instance.InningNumber].prevBowler;
					if (!String.IsNullOrEmpty(prevBowler))
						if (PlayerDescriptionManager.Instance.List.ContainsKey(prevBowler))
							if (Relationship.ContainsKey(prevBowler))
								adjusted *= (1.0f + Relationship[prevBowler] / 25.0f);
				}
				adjusted *= OptionsManager.Instance.GetSpecial("SKILL_BOWLING");
				PrepareScript();

				if (Instance != null && Instance.IsInningValid(Instance.InningNumber))
					if (Instance.InningStatistics[Instance.InningNumber].prevBowler != null)
						PrepareOthers(new string[] { Instance.InningStatistics[Instance.InningNumber].prevBowler });

				adjusted = ApplyTrait(adjusted, "calc_bowling_skill");
				return adjusted;
			}
			set { skill = value; } }

		public HandType BattingHand { get { return battingHand; } set { battingHand = value; } }

		public GameInstance.GameMode Mode { get; set; }

		public GameInstance Instance
		{
			get { return instance; }
			set
			{
				instance = value;
			}
		}
        /// <summary>
        /// Built like Skill from timing and batting form, with the partner at the crease giving the
        /// relationship factor. A relationship of 5 multiplies by 1.2, and the same partner is
        /// passed to the batting trait.
        /// </summary>
        public float Timing
        {
            get{
               
                float adjusted = (timing + (Mode == GameInstance.GameMode.Test ? BatLongMod : BatShortMod)) * (battingForm );
                if (IsPlayer && InjuryTime >= 1)
                    adjusted *= 1.0f / (1 + InjuryTime);
                if (instance != null && IsCareerPlayer && Instance.Batsman != null && Instance.Batsman.Length == 2)
				{
					// With exactly two batsmen, the partner is the one whose name differs from
					// this player's: index 0 when index 1 is this player, otherwise index 1.
					string nextBatsman = Instance.Batsman[1].Name.CompareTo(Name) == 0 ? Instance.Batsman[0].Name : Instance.Batsman[1].Name;
					if (!String.IsNullOrEmpty(nextBatsman))
						if (PlayerDescriptionManager.Instance.List.ContainsKey(nextBatsman))
							if (Relationship.ContainsKey(nextBatsman))
								adjusted *= (1.0f + Relationship[nextBatsman] / 25.0f);
				}
				adjusted *= OptionsManager.Instance.GetSpecial("SKILL_BATTING");
				
				PrepareScript();
				if (Instance != null && Instance.IsInningValid(Instance.InningNumber) && Instance.InningStatistics[Instance.InningNumber].Batter1 != Name)
					PrepareOthers(new string[] { Instance.InningStatistics[Instance.InningNumber].Batter1 });
				else
					if (Instance != null && Instance.IsInningValid(Instance.InningNumber) && Instance.InningStatistics[Instance.InningNumber].Batter2 != Name)
						PrepareOthers(new string[] { Instance.InningStatistics[Instance.InningNumber].Batter2 });

				adjusted = ApplyTrait(adjusted, "calc_batting_skill");
				return adjusted;
			}
			set { timing = value; }
		}

		/// <summary>
		/// Raw access with no modifier, form, injury, relationship or trait adjustment.
		/// </summary>
		public float _Skill { get { return skill; } set { skill = value; } }
		public float _Timing { get { return timing; } set { timing = value; } }

		/// <summary>
		/// Raw value plus the mode modifier only. The setters store the raw field without removing
		/// the modifier, so reading back a written value adds the modifier again.
		/// </summary>
		public float OriginalSkill { get { return skill + (Mode == GameInstance.GameMode.Test ? BowlLongMod : BowlShortMod); } set { skill = value; } }
		public float OriginalTiming { get { return timing + (Mode == GameInstance.GameMode.Test ? BatLongMod : BatShortMod); } set { timing = value; } }

		public float PitchSpeed { get { return pitchSpeed; } set { pitchSpeed = value; } }

		public float ThrowStrength { get { return throwStrength; } set { throwStrength = value; } }

		public float Accuracy { get { return accuracy; } set { accuracy = value; } }

		public float Fitness { get { return fitness; } set { fitness = value; } }

		public float FieldSpeed { get {
				return fieldSpeed;
			} set { fieldSpeed = value; } } 

    }
}
