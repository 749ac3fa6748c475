/*
 * Keeps one bowler's figures for an innings. It stores the overs bowled with their balls, running
 * totals of wickets, runs, maidens, wides and no-balls, a set of public float values, and run-cost
 * tables keyed by line, length, delivery type, approach and special. UpdateBall feeds each
 * delivery into the cost tables. Recalculate rebuilds the scalar totals from the stored overs, and
 * derived figures such as Balls, Economy, Byes and Dots are computed on demand from the over list.
 * Serialize and Deserialize carry only the overs and scalar totals, while Save and Read carry
 * everything, with Read skipping lines that older version numbers lacked.
 */
using System.Collections.Generic;
using Cricket.Main.GameObject;

using Cricket.Utility;
using Cricket.Utility.Maths;
using System.Text;
using System.IO;

namespace Cricket.Main {
	[System.Serializable]
	public class BowlerStatistics {
		/// <summary>
		/// Overs in the order bowled. Every derived count walks this list, and BallSequenceMatches
		/// treats the last entry as the current over.
		/// </summary>
		protected List<OverStatistics> over;

		/// <summary>
		/// Running totals that Recalculate overwrites from the over list; both text formats write
		/// and read all five.
		/// </summary>
		protected int wickets;
		protected int runs;
		protected int maidens;
		protected int wides;
		protected int noballs;
	    /// <summary>
	    /// Only Save and Read persist these, and Serialize skips them. Read fills each one only
	    /// when the file version is new enough to contain it.
	    /// </summary>
	    public float qualityOfBatsmen;
	    public float  control;
	    public float swingOff;
	    public float swingLeg;
	    public float seamOff;
	    public float seamLeg;
	    public float spinOff;
	    public float spinLeg;
	    public float reverse;

		/// <summary>
		/// Approach, LastLine and LineCount start empty from the constructor and are not written by
		/// Save or Serialize, so a reloaded instance starts them empty.
		/// </summary>
		protected Dictionary<string, int> approach;
		protected Dictionary<string, bool> lastLine;
		protected Dictionary<string, int> lineCount;

		/// <summary>
		/// Cost tables filled by UpdateBall. Each key gathers runs conceded plus a penalty per
		/// result, so a higher value marks a key that has cost this bowler more, while a wicket
		/// pulls it down.
		/// </summary>
		protected Dictionary<Ball.LineState, float> statLine;
		protected Dictionary<Ball.LengthState, float> statLength;
		protected Dictionary<PlayerDescription.BallType, float> statType;
		protected Dictionary<int, float> statLand;
		protected Dictionary<PlayerDescription.BallType, Dictionary<int, float>> statSpecial;

		/// <summary>
		/// Named lists of points. Save writes each point as X;Y;Z text, and Read replaces the whole
		/// dictionary.
		/// </summary>
		protected Dictionary<string, List<Vector3D>> field;

		/// <summary>
		/// Runs per six valid balls: 30 runs from 36 valid balls gives 30 / 36 * 6 = 5.0. Zero
		/// balls returns 0 rather than dividing by zero, giving the same result as RunRate.
		/// </summary>
		public float Economy {
			get {
				int balls = 0;
				for (int i = 0; i < over.Count; i++) {
					balls += over[i].ValidBalls;
				}
				if (balls == 0) {
					return 0;
				}
				return (float)runs / balls * 6;
			}
		}

		public Dictionary<string, List<Vector3D>> Field {
			get { return this.field; }
			set { this.field = value; }
		}

		public Dictionary<string, int> Approach {
			get {
				return approach;
			}
			set {
				approach = value;
			}
		}

		public Dictionary<string, bool> LastLine {
			get {
				return lastLine;
			}
			set {
				lastLine = value;
			}
		}

		public Dictionary<string, int> LineCount {
			get {
				return lineCount;
			}
			set {
				lineCount = value;
			}
		}

		/// <summary>
		/// Short format, one value per line: over count, each over, then wickets, runs, maidens,
		/// wides and no-balls. Deserialize reads them back in exactly this order.
		/// </summary>
		public void Serialize(StringBuilder dat) {
			dat.AppendLine(over.Count + "");
			for (int i = 0; i < over.Count; i++) {
				over[i].Serialize(dat);
			}
			dat.AppendLine(wickets + "");
			dat.AppendLine(runs + "");
			dat.AppendLine(maidens + "");
			dat.AppendLine(wides + "");
			dat.AppendLine(noballs + "");
		}

		/// <summary>
		/// Full format read back by Read. The line order here, including reverse sitting between
		/// seamLeg and spinOff, must stay aligned with Read's version checks, or every later value
		/// shifts by a line.
		/// </summary>
		public void Save(StreamWriter dat) {
			dat.WriteLine(over.Count);
			for (int i = 0; i < over.Count; i++) {
				over[i].Save(dat);
			}
			dat.WriteLine(wickets);
		    dat.WriteLine(qualityOfBatsmen);

		    dat.WriteLine(swingOff);
		    dat.WriteLine(swingLeg);
		    dat.WriteLine(seamOff);
		    dat.WriteLine(seamLeg);
		    dat.WriteLine(reverse);
		    dat.WriteLine(spinOff);
		    dat.WriteLine(spinLeg);
		    dat.WriteLine(control);
		    dat.WriteLine(runs);
			dat.WriteLine(maidens);
			dat.WriteLine(wides);
			dat.WriteLine(noballs);

			// Each table is written as its key count followed by key and value pairs, with enum
			// keys stored as their integer values.
			dat.WriteLine(statLine.Keys.Count);
			foreach (Ball.LineState state in statLine.Keys) {
				dat.WriteLine((int)state);
				dat.WriteLine(statLine[state]);
			}
			dat.WriteLine(statLength.Keys.Count);
			foreach (Ball.LengthState state in statLength.Keys) {
				dat.WriteLine((int)state);
				dat.WriteLine(statLength[state]);
			}
			dat.WriteLine(statType.Keys.Count);
			foreach (PlayerDescription.BallType state in statType.Keys) {
				dat.WriteLine((int)state);
				dat.WriteLine(statType[state]);
			}
			dat.WriteLine(statLand.Keys.Count);
			foreach (int state in statLand.Keys) {
				dat.WriteLine(state);
				dat.WriteLine(statLand[state]);
			}
			// Nested table: for each delivery type, the type, then its inner count, then the inner
			// key and value pairs.
			dat.WriteLine(statSpecial.Keys.Count);
			foreach (PlayerDescription.BallType type in statSpecial.Keys) {
				dat.WriteLine((int)type);
				dat.WriteLine(statSpecial[type].Keys.Count);
				foreach (int state in statSpecial[type].Keys) {
					dat.WriteLine(state);
					dat.WriteLine(statSpecial[type][state]);
				}
			}

			dat.WriteLine(field.Keys.Count);
			foreach (string key in field.Keys) {
				dat.WriteLine(key);
				dat.WriteLine(field[key].Count);
				for (int i = 0; i < field[key].Count; i++) {
					// Coordinates are joined by ';' so Read can split them back into three floats
					// with float.Parse.
					dat.WriteLine(field[key][i].X.ToString() + ";" + field[key][i].Y.ToString() + ";" + field[key][i].Z.ToString());
				}
			}
		}

		/// <summary>
		/// Mirrors Save line by line. The version decides which optional lines are present:
		/// qualityOfBatsmen above 2795, the swing, seam and spin values from 2797, reverse from
		/// 2822 and control from 2799. With the default of 1000 none of them are read, and skipped
		/// fields keep their current values.
		/// </summary>
		public void Read(FastFileReader dat, int version = 1000) {
			int overCount = int.Parse(dat.ReadLine());
			for (int i = 0; i < overCount; i++) {
				OverStatistics os = new OverStatistics();
				os.Read(dat);
				over.Add(os);
			}
			wickets = int.Parse(dat.ReadLine());
		    if (version > 2795) qualityOfBatsmen = float.Parse(dat.ReadLine());
            if (version >= 2797) {
		        swingOff = float.Parse(dat.ReadLine());
		        swingLeg = float.Parse(dat.ReadLine());
		        seamOff = float.Parse(dat.ReadLine());
		        seamLeg = float.Parse(dat.ReadLine());
                if (version >= 2822) reverse = float.Parse(dat.ReadLine());
		        spinOff = float.Parse(dat.ReadLine());
		        spinLeg = float.Parse(dat.ReadLine());
		    }

		    if (version >= 2799) control = float.Parse(dat.ReadLine());
            runs = int.Parse(dat.ReadLine());
			maidens = int.Parse(dat.ReadLine());
			wides = int.Parse(dat.ReadLine());
			noballs = int.Parse(dat.ReadLine());

			// Dictionary.Add throws on a key already present, so these flat tables must be empty
			// on entry, as the constructor leaves them.
			int count = int.Parse(dat.ReadLine());
			for (int i = 0; i < count; i++) {
				Ball.LineState state = (Ball.LineState)int.Parse(dat.ReadLine());
				float value = float.Parse(dat.ReadLine());
				statLine.Add(state, value);
			}
			count = int.Parse(dat.ReadLine());
			for (int i = 0; i < count; i++) {
				Ball.LengthState state = (Ball.LengthState)int.Parse(dat.ReadLine());
				float value = float.Parse(dat.ReadLine());
				statLength.Add(state, value);
			}
			count = int.Parse(dat.ReadLine());
			for (int i = 0; i < count; i++) {
				PlayerDescription.BallType state = (PlayerDescription.BallType)int.Parse(dat.ReadLine());
				float value = float.Parse(dat.ReadLine());
				statType.Add(state, value);
			}
			count = int.Parse(dat.ReadLine());
			for (int i = 0; i < count; i++) {
				int state = int.Parse(dat.ReadLine());
				float value = float.Parse(dat.ReadLine());
				statLand.Add(state, value);
			}

			// Unlike the flat tables, a repeated type or inner key here merges or overwrites
			// instead of throwing.
			count = int.Parse(dat.ReadLine());
			for (int i = 0; i < count; i++) {
				PlayerDescription.BallType type = (PlayerDescription.BallType)int.Parse(dat.ReadLine());
				int specialCount = int.Parse(dat.ReadLine());
				if (!statSpecial.ContainsKey(type)) {
					statSpecial.Add(type, new System.Collections.Generic.Dictionary<int, float>());
				}
				for (int j = 0; j < specialCount; j++) {
					int state = int.Parse(dat.ReadLine());
					float value = float.Parse(dat.ReadLine());
					if (!statSpecial[type].ContainsKey(state)) {
						statSpecial[type].Add(state, 0);
					}
					statSpecial[type][state] = value;
				}
			}

			// The field map is replaced rather than appended to, though a key repeated within the
			// file still throws from Add.
			field = new Dictionary<string, List<Vector3D>>();
			count = int.Parse(dat.ReadLine());
			for(int i = 0;i < count;i++){
				string fieldKey = dat.ReadLine();
				field.Add(fieldKey,new List<Vector3D>());
				int pointCount = int.Parse(dat.ReadLine());
				for(int j = 0;j < pointCount;j++){
					string pointText = dat.ReadLine();
					string[] coords = pointText.Split (';');
					field[fieldKey].Add(new Vector3D(float.Parse(coords[0]),float.Parse(coords[1]),float.Parse(coords[2])));
				}
			}
		}

		/// <summary>
		/// Counterpart of Serialize. Overs are appended to the existing list, so it expects the
		/// empty list the constructor leaves.
		/// </summary>
		public void Deserialize(StringReader dat) {
			int overCount = int.Parse(dat.ReadLine());
			for (int i = 0; i < overCount; i++) {
				OverStatistics os = new OverStatistics();
				os.Deserialize(dat);
				over.Add(os);
			}
			wickets = int.Parse(dat.ReadLine());
			runs = int.Parse(dat.ReadLine());
			maidens = int.Parse(dat.ReadLine());
			wides = int.Parse(dat.ReadLine());
			noballs = int.Parse(dat.ReadLine());
		}

		/// <summary>
		/// Creates every collection so that Read, Deserialize and UpdateBall can add to them
		/// without null checks.
		/// </summary>
		public BowlerStatistics() {
			statLine = new System.Collections.Generic.Dictionary<Ball.LineState, float>();
			statLength = new System.Collections.Generic.Dictionary<Ball.LengthState, float>();
			statType = new System.Collections.Generic.Dictionary<PlayerDescription.BallType, float>();
			statLand = new System.Collections.Generic.Dictionary<int, float>();
			statSpecial = new System.Collections.Generic.Dictionary<PlayerDescription.BallType, Dictionary<int, float>>();
			field = new System.Collections.Generic.Dictionary<string, List<Vector3D>>();
			approach = new Dictionary<string, int>();
			lastLine = new Dictionary<string, bool>();
			lineCount = new Dictionary<string, int>();
			over = new List<OverStatistics>();
			wickets = 0;
			runs = 0;
			maidens = 0;
			wides = 0;
			noballs = 0;
		}

		/// <summary>
		/// These properties hand out the live dictionaries, so changes made by callers go straight
		/// into this instance and into what Save writes.
		/// </summary>
		public Dictionary<Ball.LineState, float> StatLine {
			get {
				return statLine;
			}
		}
		public Dictionary<Ball.LengthState, float> StatLength {
			get {
				return statLength;
			}
		}
		public Dictionary<PlayerDescription.BallType, float> StatType {
			get {
				return statType;
			}
		}
		public Dictionary<PlayerDescription.BallType, Dictionary<int, float>> StatSpecial {
			get {
				return statSpecial;
			}
		}
		public Dictionary<int, float> StatLand {
			get {
				return statLand;
			}
		}

		/// <summary>
		/// Charges one delivery to the cost tables. It takes line, length, approach and special
		/// from the current Ball and the delivery type from the active bowler's description.
		/// Missing keys are first created at 0, then every entry gains ball.Runs plus a result
		/// penalty: +10 for any wide or no-ball kind, +1 for a bye or leg bye, and -5 for a wicket.
		/// For example, a wide with 1 run adds 11 to each of the five entries.
		/// </summary>
		public void UpdateBall(BallStatistics ball, GameInstance instance) {
			if (!statLine.ContainsKey(Ball.Instance(instance).LastLine)) {
				statLine.Add(Ball.Instance(instance).LastLine, 0);
			}

			if (!statLength.ContainsKey(Ball.Instance(instance).LastLength)) {
				statLength.Add(Ball.Instance(instance).LastLength, 0);
			}

			// The statType key is created only when an active bowler exists.
			if (PlayerDescriptionManager.Instance.ActiveBowler(instance) != null && !statType.ContainsKey(PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType)) {
				statType.Add(PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType, 0);
			}

			if (!statLand.ContainsKey(Ball.Instance(instance).Approach)) {
				statLand.Add(Ball.Instance(instance).Approach, 0);
			}

			if (!statSpecial.ContainsKey(PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType)) {
				statSpecial.Add(PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType, new System.Collections.Generic.Dictionary<int, float>());
			}
			if (!statSpecial[PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType].ContainsKey(Ball.Instance(instance).Special)) {
				statSpecial[PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType].Add(Ball.Instance(instance).Special, 0);
			}

			statLine[Ball.Instance(instance).LastLine] += ball.Runs;
			statLength[Ball.Instance(instance).LastLength] += ball.Runs;
			statType[PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType] += ball.Runs;
			statLand[Ball.Instance(instance).Approach] += ball.Runs;
			statSpecial[PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType][Ball.Instance(instance).Special] += ball.Runs;

			// Results not listed, such as Default, add only the runs.
			switch (ball.Result) {
				case BallStatistics.BallResult.Wide:
				case BallStatistics.BallResult.NoBall:
				case BallStatistics.BallResult.WideLegBye:
				case BallStatistics.BallResult.WideBye:
				case BallStatistics.BallResult.NoBallLegBye:
				case BallStatistics.BallResult.NoBallBye:
					statLine[Ball.Instance(instance).LastLine] += 10;
					statLength[Ball.Instance(instance).LastLength] += 10;
					statType[PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType] += 10;
					statLand[Ball.Instance(instance).Approach] += 10;
					statSpecial[PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType][Ball.Instance(instance).Special] += 10;
					break;
				case BallStatistics.BallResult.Bye:
				case BallStatistics.BallResult.LegBye:
					statLine[Ball.Instance(instance).LastLine] += 1;
					statLength[Ball.Instance(instance).LastLength] += 1;
					statType[PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType] += 1;
					statLand[Ball.Instance(instance).Approach] += 1;
					statSpecial[PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType][Ball.Instance(instance).Special] += 1;
					break;
				case BallStatistics.BallResult.Wicket:
					statLine[Ball.Instance(instance).LastLine] -= 5;
					statLength[Ball.Instance(instance).LastLength] -= 5;
					statType[PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType] -= 5;
					statLand[Ball.Instance(instance).Approach] -= 5;
					statSpecial[PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).DeliveryType][Ball.Instance(instance).Special] -= 5;
					break;
			}
		}

		/// <summary>
		/// Sum of each over's ValidBalls; a null over list gives 0.
		/// </summary>
		public int Balls {
			get {
				int count = 0;
				if (over != null)
					for (int i = 0; i < over.Count; i++) {
						count += over[i].ValidBalls;
					}

				return count;
			}
		}

		public List<OverStatistics> Over {
			get {
				return over;
			}
			set {
				over = value;
			}
		}

		public int Wickets {
			get {
				return wickets;
			}
			set {
				wickets = value;
			}
		}

		public int Runs {
			get {
				return runs;
			}
			set {
				runs = value;
			}
		}

		/// <summary>
		/// Runs per six valid balls, read through the Runs and Balls properties; zero balls returns
		/// 0.
		/// </summary>
		public float RunRate {
			get {
				if (Balls <= 0) {
					return 0;
				}
				return (float)Runs / (float)Balls * 6f;
			}
		}

		/// <summary>
		/// Overs in cricket notation, always including the ball part: 20 valid balls gives "3.2"
		/// and 12 gives "2.0".
		/// </summary>
		public string OverSummary {
			get {
				int balls = 0;
				for (int i = 0; i < over.Count; i++) {
					balls += over[i].ValidBalls;
				}
				return (balls / 6) + "." + (balls % 6);
			}
		}

		public int Maidens {
			get {
				return maidens;
			}
			set {
				maidens = value;
			}
		}

		public int Wides {
			get {
				return wides;
			}
			set {
				wides = value;
			}
		}

		/// <summary>
		/// Adds the runs of Bye and WideBye balls; every other result contributes nothing.
		/// </summary>
		public int Byes {
			get {
				int count = 0;
				for (int i = 0; i < over.Count; i++) {
					for (int j = 0; j < over[i].Ball.Count; j++) {
						count += over[i].Ball[j].Result == BallStatistics.BallResult.Bye || over[i].Ball[j].Result == BallStatistics.BallResult.WideBye ? over[i].Ball[j].Runs : 0;
					}
				}
				return count;
			}
		}

		/// <summary>
		/// Adds the runs of LegBye and NoBallLegBye balls; every other result contributes nothing.
		/// </summary>
		public int LegByes {
			get {
				int count = 0;
				for (int i = 0; i < over.Count; i++) {
					for (int j = 0; j < over[i].Ball.Count; j++) {
						count += over[i].Ball[j].Result == BallStatistics.BallResult.LegBye || over[i].Ball[j].Result == BallStatistics.BallResult.NoBallLegBye ? over[i].Ball[j].Runs : 0;
					}
				}
				return count;
			}
		}

		public int NoBalls {
			get {
				return noballs;
			}
			set {
				noballs = value;
			}
		}

		/// <summary>
		/// Like OverSummary, but drops a zero ball part and appends a word: 20 valid balls gives
		/// "3.2 overs" and 12 gives "2 overs". The plural is used only when whole overs exceed one,
		/// so 7 balls gives "1.1 over".
		/// </summary>
		public string Summary() {
			string summary = "";
			int balls = 0;
			for (int i = 0; i < over.Count; i++) {
				balls += over[i].ValidBalls;
			}
			int overs = balls / 6;
			balls %= 6;
			summary = overs + "";
			if (balls > 0) {
				summary += "." + balls;
			}
			summary += overs > 1 ? " overs" : " over";
			return summary;
		}

		/// <summary>
		/// Share of zero-run entries among up to maxBalls recorded balls, counting every entry in
		/// Ball, extras included. Overs are walked newest first, but each over from its first ball.
		/// So with maxBalls 8 and a six-ball last over, the two earliest balls of the previous over
		/// are added. One ball is counted whenever any exist, even for a maxBalls of 0, and no
		/// balls at all returns 0.
		/// </summary>
		public float Dots(int maxBalls) {
			int dots = 0;
			int total = 0;
			for (int i = over.Count - 1; i >= 0; i--) {
				for (int j = 0; j < over[i].Ball.Count; j++) {
					if (over[i].Ball[j].Runs == 0) {
						dots++;
					}
					total++;
					if (total >= maxBalls) {
						break;
					}
				}
				if (total >= maxBalls) {
					break;
				}
			}

			if (total > 0) {
				return (float)dots / (float)total;
			}
			return 0;
		}

		/// <summary>
		/// Compares the latest balls of the last over with a comma-separated list whose first item
		/// is the newest ball, matching each item against that ball's ToString. For example, "1,0"
		/// matches when the last ball prints as 1 and the one before it as 0. Returns false when
		/// there are no overs or when the last over has fewer valid balls than items.
		/// </summary>
		public bool BallSequenceMatches(string expected) {
			if (Over.Count > 0) {
				string[] expectedBalls = expected.Split(',');
				int expectedCount = expectedBalls.Length;
				OverStatistics lastOver = Over[Over.Count - 1];
				if (lastOver.ValidBalls >= expectedCount) {
					int expectedIndex = 0;
					for (int j = lastOver.Ball.Count-1; j >= lastOver.Ball.Count - expectedCount; j--) {
						if (expectedBalls[expectedIndex] != lastOver.Ball[j].ToString()) {
							return false;
						}
						expectedIndex++;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the five totals from scratch out of the stored balls, so it can be called
		/// repeatedly; the cost tables and float values are left untouched.
		/// </summary>
		public void Recalculate() {
			wickets = 0;
			runs = 0;
			maidens = 0;
			wides = 0;
			noballs = 0;

			for (int i = 0; i < over.Count; i++) {
				int dots = 0;

				for (int j = 0; j < over[i].Ball.Count; j++) {
					switch (over[i].Ball[j].Result) {
						case BallStatistics.BallResult.Dot:
							dots++;
							break;
						// A no-ball whose runs came as byes or leg byes counts as a no-ball but
						// charges no runs to the bowler.
						case BallStatistics.BallResult.NoBallLegBye:
						case BallStatistics.BallResult.NoBallBye:
							noballs++;
							break;
						// A plain no-ball charges its runs plus one, so 2 runs off the bat gives
						// 3.
						case BallStatistics.BallResult.NoBall:
							noballs++;
							runs += over[i].Ball[j].Runs + 1;
							break;
						// A wide with byes or leg byes charges only the one wide run.
						case BallStatistics.BallResult.WideLegBye:
						case BallStatistics.BallResult.WideBye:
							wides++;
							runs++;
							break;
						case BallStatistics.BallResult.Wide:
							wides++;
							runs += over[i].Ball[j].Runs + 1;
							break;
						// FourNoBalls and FourWides add five to the tally, not four. FourNoBalls
						// adds nothing to runs; FourWides adds the same five, as a wide does.
						case BallStatistics.BallResult.FourNoBalls:
							noballs+=5;
							break;
						case BallStatistics.BallResult.FourWides:
							wides += 5;
							runs += 5;
							break;
						// A scoring ball adds its runs and counts as a dot when it scores zero.
						case BallStatistics.BallResult.Default:
							runs += over[i].Ball[j].Runs;
							if (over[i].Ball[j].Runs == 0) {
								dots++;
							}
							break;
						// Run outs and retirements, judged by the Aux prefix, still add runs and
						// dots but no wicket. A zero-run wicket on a no-ball is not counted as a
						// dot.
						case BallStatistics.BallResult.Wicket:
							runs += over[i].Ball[j].Runs;
							if (over[i].Ball[j].Runs == 0 && !over[i].Ball[j].IsNoBall) {
								dots++;
							}
							if (!over[i].Ball[j].Aux.StartsWith("run out") && !over[i].Ball[j].Aux.StartsWith("retired")) {
								wickets++;
							}
							break;
					}
				}
				// A maiden needs exactly six entries that all counted as dots. Any extra in the
				// over rules it out, and so does a Bye or LegBye result, which has no case in the
				// switch and so never counts as a dot.
				if (dots == 6 && over[i].Ball.Count == 6) {
					maidens++;
				}
			}
		}
	}
}
