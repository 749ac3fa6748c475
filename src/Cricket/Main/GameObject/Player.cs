/*
 * Models one figure on the field, a fielder, keeper, batsman, bowler or umpire, as a game object
 * that moves, animates, renders a 3D model and gets a texture built from its looks. Setting State,
 * SubState, Role or Animation runs SwitchAnimation, which picks an animation name from role, state
 * and sub-state and then calls UpdateSheets. UpdateSheets derives a texture path from the player's
 * looks and team. When that path is neither known nor on disk, it queues _CreateTexture, which
 * paints face, kit and bat images and recolours key colours; the static check and fileCache
 * collections share this record across every player. Each tick, Update moves the position, steers
 * toward targetPosition and advances the frame by a per-animation frame time, and Render turns the
 * model toward a chosen direction, draws it and stores the modelview matrix and bounding boxes.
 * AddReplay and the SetReplay overloads record and restore per-tick snapshots, and two text
 * formats save and load the state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using Android.Media;
using Cricket.Main.UI;
using Cricket.Resources.Maths;
using Microsoft.AppCenter.Crashes;
using OpenTK;
using OpenTK.Graphics.ES11;

using Utility.Graphics;

using OpenTK.Graphics.ES20;
using Resources.Models;
using Resources.Textures;
using Resources.Sprites;
using Cricket.Utility.Maths;
using Resources;

using Bitmap = Utility.Graphics.Bitmap;
using Colour = Utility.Graphics.Colour;

namespace Cricket.Main.GameObject
{
	[Serializable]
	public class Player : GameObject
	{
        /// <summary>
        /// Maps each texture path to a flag, and also serves as the lock for building. UpdateSheets
        /// queues a build only when the path is missing here or maps to false. _CreateTexture sets
        /// the entry on success and also on failure, so a failed build is not queued again until
        /// ClearFileCache or RemoveTexture drops the entry.
        /// </summary>
        [NonSerialized]
        static Dictionary<string, bool> check = new Dictionary<string, bool>();

        /// <summary>
        /// Texture paths known to be ready, either found on disk by UpdateSheets or built by
        /// _CreateTexture. A listed path makes UpdateSheets return true at once, before it sets the
        /// sheet or sprite, and blocks any further build for that path.
        /// </summary>
        [NonSerialized]
        static List<string> fileCache = new List<string>();

	    /// <summary>
	    /// Eighteen skin tones ordered from lightest to darkest. _CreateTexture maps a skin value
	    /// of 0 to 100 onto this table and blends the two nearest tones, so reordering or resizing
	    /// the table changes every generated skin.
	    /// </summary>
	    public static Color[] baseSkin = new Color[] {
            Color.FromArgb(0xFF, 0xE5, 0xC8),
            Color.FromArgb(0xFF, 0xDA, 0xBE),
            Color.FromArgb(0xFF, 0xCE, 0xB4),
            Color.FromArgb(0xFF, 0xC3, 0xAa),
            Color.FromArgb(0xF0, 0xB8, 0xA0),
            Color.FromArgb(0xE1, 0xAC, 0x96),
            Color.FromArgb(0xD2, 0xA1, 0x8C),
            Color.FromArgb(0xC3, 0x95, 0x82),
            Color.FromArgb(0xB4, 0x8a, 0x78),
            Color.FromArgb(0xA5, 0x7E, 0x6E),
            Color.FromArgb(0x96, 0x72, 0x64),
            Color.FromArgb(0x87, 0x67, 0x5a),
            Color.FromArgb(0x78, 0x5C, 0x50),
            Color.FromArgb(0x69, 0x50, 0x46),
            Color.FromArgb(0x5A, 0x45, 0x3c),
            Color.FromArgb(0x4B, 0x39, 0x32),
            Color.FromArgb(0x3C, 0x2e, 0x28),
            Color.FromArgb(0x2D, 0x22, 0x1e),
        };

	    /// <summary>
	    /// Eye colours picked directly by the eye colour index. _CreateTexture indexes without a
	    /// bounds check, so valid indices are 0 to 4.
	    /// </summary>
	    public static Color[] baseEye = new Color[] {
	        Color.FromArgb(0x00, 0x00, 0x00),
	        Color.FromArgb(0x8C, 0x68, 0x4A),
	        Color.FromArgb(0xA1, 0xCA, 0xF1),
	        Color.FromArgb(0x02, 0x84, 0x82),
	        Color.FromArgb(0xCC, 0xCC, 0xCC),
	    };

	    /// <summary>
	    /// Hair colours picked by the hair index. An index of 4 or more selects no entry here, and
	    /// the hair key is then painted in the skin colour instead.
	    /// </summary>
	    public static Color[] baseHair = new Color[] {
	        Color.FromArgb(0x00, 0x00, 0x00),
	        Color.FromArgb(0x8C, 0x68, 0x4A),
	        Color.FromArgb(0xB0, 0x65, 0x00),
            Color.FromArgb(0xFA, 0xF0, 0xBE),
	    };

		/// <summary>
		/// Key colours, written on a 0 to 255 scale, that mark regions in the face and kit images.
		/// _CreateTexture compares each pixel against these with IsSimilar or IsSimilarShade and
		/// swaps a match for the team, skin, hair or eye colour, so any change here must still
		/// match the pixels in the image files.
		/// </summary>
		public static Colour KEY_SHIRT = new Colour(65f, 86f, 79f, 1f);
		public static Colour KEY_COLLAR = new Colour(178f, 210f, 0f, 1f);
		public static Colour KEY_SHOULDER_PATCH = new Colour(255f, 127f, 182f, 1f);
		public static Colour KEY_SHIRT_SLEEVE = new Colour(249f, 211f, 37f, 1f);
		public static Colour KEY_SHIRT_STRIPE = new Colour(0f, 127f, 127f, 1f);
		public static Colour KEY_SHIRT_SIDE = new Colour(255f, 70f, 0f, 1f);
		public static Colour KEY_PANTS = new Colour(65f, 151f, 79f, 1f);
		public static Colour KEY_PANTS_STRIPE = new Colour(33f, 0f, 127f, 1f);
		public static Colour KEY_HELMET = new Colour(56f, 86f, 39f, 1f);
		public static Colour KEY_EYE = new Colour(91f, 169f, 216f, 1f);
		public static Colour KEY_HAIR = new Colour(121f, 61f, 114f, 1f);
		public static Colour KEY_SKIN = new Colour(255f, 0f, 0f, 1f);

		/// <summary>
		/// Static flags handed unchanged to every Render3D, GetMatrix and EndRender3D call in
		/// Render. When stopCache is set and a frame is not visible, Render also ends the model's
		/// render and reports this through its return value.
		/// </summary>
		public static bool startCache = false;
		public static bool cache = false;
		public static bool stopCache = false;

        /// <summary>
        /// Serialize and both Deserialize methods store these enums as their integer values, so
        /// inserting or reordering members changes what saved data means.
        /// </summary>
        public enum PlayerRole { Fielder, Keeper, Batsman, Bowler, Umpire }
        /// <summary>
        /// Stored as integers like the roles. SwitchAnimation maps most members to one animation
        /// name; Celebrate, Jog, Run and RunBattingPace all share the celebrate animation, and
        /// states with no case keep the current name.
        /// </summary>
        public enum PlayerState { Waiting, Waiting2, Waiting3, Running, Throwing, Bowling, Hitting, Hit, FumbleLow, FumbleHigh, Celebrating, Celebrate, Celebrate2, Celebrate3, Pickup, Catch, CatchSlip, CatchOutfield, CatchReverse, Taunt, Jog, Shuffle, Run, RunBattingPace };
        public enum PlayerSubRole { Seamer, Spinner };

        // Finer grained control of movement
        public enum PlayerSubState {
            /// <summary>
            /// SwitchAnimation reads these only for roles other than Fielder. The Shot, Hit, Bowl,
            /// Runup, Appeal and Fumble members each set an animation, while the Direction and
            /// Celebrate members set none. Update treats any member whose lower-case name contains
            /// shot as a shot in progress.
            /// </summary>
            DirectionNorth, DirectionSouth, DirectionEast, DirectionWest,
            Runup, Bowl, AppealArms, AppealKneel, 
            ShotCut, ShotPull, 
            ShotCoverDrive, ShotStraightDrive, ShotOnDrive, 
            ShotCoverDriveBack, ShotStraightDriveBack, ShotOnDriveBack, 
            ShotSweep, ShotReverseSweep, 
            ShotForwardDefensive, ShotBackfootDefensive, 
            ShotSquareDrive, ShotHook, ShotLegGlance, ShotUpperCut, ShotLateCut,
            ShotLeave, ShotDuck, ShotScoop, 
            HitHigh, HitMid, HitLow, 
            Celebrate, Celebrate2, Celebrate3,
            FumbleLow, FumbleHigh,
        };

		/// <summary>
		/// Direction of the batsman's hit. Render reads its X sign together with the batting hand
		/// to pick the rotation origin and to decide whether to scale the turn by the shot's
		/// direction. Reset sets it to null before each new movement.
		/// </summary>
		public Vector3D HitDir { get; set; }

        /// <summary>
        /// Stored and restored by the comma-separated Serialize and Deserialize, and exposed
        /// read-only through Angle.
        /// </summary>
        public float angle;

        public float Angle
        {
            get { return angle; }
        }

        /// <summary>
        /// Set by every shot and hit sub-state in SwitchAnimation. When the facing batsman returns
        /// to idle, this makes him use idle4 instead of idle.
        /// </summary>
        public bool playedShot = false;

		public int FullBalls;

        /// <summary>
        /// Set by DiveTo when the dive target is more than 5 units above the ground; saved by
        /// Serialize.
        /// </summary>
        public bool inAir;

		/// <summary>
		/// Ball position captured the first time SwitchAnimation sees the Hitting state while this
		/// is null. Render turns the batsman toward it during a hit. Reset clears it, so the next
		/// shot captures a fresh point.
		/// </summary>
		public Vector3D atDefense = new Vector3D();

        /// <summary>
        /// Facing direction worked out by Render for fielders, keepers and bowlers on each call and
        /// then fed to Atan2 for the model's turn; the values are also saved by Serialize.
        /// </summary>
        public float dx;
        public float dy;

        protected string fieldPosition;

        /// <summary>
        /// Time, in timer units, that one animation frame lasts. Update recomputes it every tick
        /// before stepping, and Render and UpdateBoundingBox divide by it to get the fraction
        /// between frames, so it must not be zero when they run.
        /// </summary>
        protected float maxTimer;

        protected float power;

        /// <summary>
        /// Assigning these fields directly skips SwitchAnimation; the State and SubState properties
        /// run it after storing.
        /// </summary>
        public PlayerState state;
        public PlayerSubState subState;

		public PlayerRole role;
        protected PlayerSubRole subRole;

        /// <summary>
        /// animationDone ends frame stepping in Update for non-repeating animations.
        /// repeatAnimation makes Update clear that flag and keep looping. moving is cleared by Stop
        /// and ForceStop and drives the re-aim and arrival checks.
        /// </summary>
        protected bool animationDone;
        protected bool repeatAnimation;
        protected bool moving;

        /// <summary>
        /// Position where the current dive started; set by DiveTo and saved by Serialize.
        /// </summary>
        Vector3D divePosition;

        /// <summary>
        /// Start of the current move, set by MoveTo, WalkTo, WalkInto and DiveTo.
        /// </summary>
        protected Vector3D sourcePosition;

		/// <summary>
		/// Destination of the current move; null means there is none. Update re-aims velocity
		/// toward it and stops the player within 1 unit of it or once he passes it, and Stop and
		/// ForceStop set it back to null.
		/// </summary>
		protected Vector3D targetPosition;

        /// <summary>
        /// Animation name chosen by the last MoveTo, WalkTo, WalkInto or DiveTo.
        /// </summary>
        protected string targetAnimation;

        /// <summary>
        /// Displacement per unit of ratio: Update adds velocity times ratio to the position each
        /// tick, so a velocity of 2 with a ratio of 0.5 moves the player 1 unit.
        /// </summary>
        protected Vector3D velocity;
        protected Vector3D originalPos;

	    /// <summary>
	    /// Exposed as LastApproach and saved by both Serialize forms; starts at -10.
	    /// </summary>
	    protected float lastApproachX;

		Vector3D pp = new Vector3D();
        /// <summary>
        /// Selects the test-kit variant of the texture name in UpdateSheets and _CreateTexture.
        /// </summary>
        protected bool test;

        protected float score;
        protected int scoreCount;

        protected int hit;
        protected int faced;

        public bool InReplay;

        /// <summary>
        /// Texture path for the current role and looks. UpdateSheets and SetTextureName refresh it,
        /// and _CreateTexture uses it as both the cache key and the save path.
        /// </summary>
        string dst1 = string.Empty;
        string tn = string.Empty;

        /// <summary>
        /// State held before the last ForceStop, Stop or finished batsman animation replaced it;
        /// saved by both Serialize forms.
        /// </summary>
        protected PlayerState prevState;
        public PlayerState PrevState {
            get { return prevState; }
            set { prevState = value; }
        }

        /// <summary>
        /// Restores the snapshot at index as is, without blending. The index must hold a stored
        /// PlayerReplay, not one of the null repeat markers that AddReplay writes, and that
        /// snapshot's position and dive must be set.
        /// </summary>
        public override void SetReplay(int index)
        {
            var rpl = (PlayerReplay)replay[index];
            previousPosition = rpl.PreviousPosition != null ? rpl.PreviousPosition.Copy() : null;
            abt = rpl.Position.Copy();
            animation = rpl.Animation;
            frame = rpl.Frame;
            diveVector = rpl.Dive.Copy();
            if (Velocity == null)
                Velocity = new Vector3D();
            Velocity.X = rpl.DX;
            Velocity.Y = rpl.DY;
            Velocity.Z = rpl.DZ;
            // A restored player counts as moving exactly when the stored velocity has non-zero
            // length, so replayed runners keep their run handling in Update and Render.
            moving = Velocity != null && Velocity.Length() > 0;
            prevAnimation = rpl.PrevAnimation;
            prevFrame = rpl.PrevFrame;
        }

        /// <summary>
        /// Restores a state between two snapshots for a fractional index. The whole part picks the
        /// first snapshot and the next index the second, and only the positions are blended, with a
        /// weight of 1 minus the fraction; animation, frame, velocity and dive come from the first
        /// snapshot alone. For index 4.25, from is 4, to is 5 and the weight is 0.75.
        /// </summary>
        public void SetReplay(float index)
        {
            int from = (int)index;
            // An index past the end is pulled back to the last entry: with 10 entries and index
            // 12.5, from becomes 9 and to stays 9.
            while (from > 0 && from > replay.Count - 1)
                from--;
            float weight = 1f - (index - from);
            int to = from < replay.Count - 1 ? from + 1 : from;

            // Null entries mark ticks that repeated the previous snapshot, so both ends walk back
            // to the nearest stored one. to never goes below from, so when entry 5 is null in the
            // 4.25 case, both ends use snapshot 4.
            while (from > replay.Count - 1 || (from > 0 && replay[from] == null))
                from--;
            while (to > replay.Count - 1 || (to > from && replay[to] == null))
                to--;

            // An empty list drives from to -1 in the loop above, so the method returns with
            // nothing changed.
            if (from < 0 || to < 0 || from > replay.Count - 1 || to > replay.Count - 1)
                return;

            var first = (PlayerReplay)replay[from];
            var second = (PlayerReplay)replay[to];
            // previousPosition is blended only when the first snapshot has one; otherwise it
            // becomes null.
            previousPosition = first.PreviousPosition != null ? GameObjectReplay.Tween(first.PreviousPosition, second.PreviousPosition, weight) : null;
            abt = GameObjectReplay.Tween(first.Position, second.Position, weight);
            diveVector = first.Dive != null ? first.Dive.Copy() : null;
            animation = first.Animation;
            frame = first.Frame;
            if (Velocity == null)
                Velocity = new Vector3D();
            Velocity.X = first.DX;
            Velocity.Y = first.DY;
            Velocity.Z = first.DZ;
            moving = Velocity != null && Velocity.Length() > 0;
            prevAnimation = first.PrevAnimation;
            prevFrame = first.PrevFrame;
        }

        /// <summary>
        /// Restores a snapshot handed in directly. It sets the same fields as the index overload,
        /// with the dive taken straight from the snapshot.
        /// </summary>
        public override void SetReplay(GameObjectReplay r)
        {
            var rpl = (PlayerReplay)r;
            previousPosition = rpl.PreviousPosition != null ? rpl.PreviousPosition.Copy() : null;
            abt = rpl.Position.Copy();
            animation = rpl.Animation;
            frame = rpl.Frame;
            if (Velocity == null)
                Velocity = new Vector3D();
            Velocity.X = rpl.DX;
            Velocity.Y = rpl.DY;
            Velocity.Z = rpl.DZ;
            moving = Velocity != null && Velocity.Length() > 0;
            diveVector = rpl.Dive;
            prevAnimation = rpl.PrevAnimation;
            prevFrame = rpl.PrevFrame;
        }

        /// <summary>
        /// Records one entry per tick while GameObjectReplay.DoUpdate is set. A snapshot equal to
        /// the latest stored one is recorded as a null marker; this keeps one slot per tick, so the
        /// float SetReplay can map time to index, while readers walk back over the nulls. Storing a
        /// new snapshot clears catchDir, so Render looks the catch direction up again from the
        /// replay.
        /// </summary>
        public override void AddReplay()
        {
            if (!GameObjectReplay.DoUpdate)
                return;

            PlayerReplay rpl = new PlayerReplay(this);
            // The first entry is always a real snapshot, never a null marker.
            if (replay.Count == 0) {
                replay.Add(rpl);
                catchDir = null;
                return;
            }

            bool same = true;
            // Compares only with the newest non-null entry. If every earlier entry is null, same
            // stays true and another marker is added.
            for (int i = replay.Count - 1; i >= 0; i--) {
                if (replay[i] == null)
                    continue;
                same = rpl.IsSame((PlayerReplay)replay[i]);
                break;
            }

            if (same) {
                replay.Add(null);
            } else {
                replay.Add(rpl);
                catchDir = null;
            }
        }

        /// <summary>
        /// Writes X,Y,Z with the invariant culture, or the placeholder when the vector is null: A
        /// in the comma format, 0,0,0 in the line format.
        /// </summary>
        static string VectorText(Vector3D v, string empty)
        {
            return v != null ? v.X.ToString(CultureInfo.InvariantCulture) + "," + v.Y.ToString(CultureInfo.InvariantCulture) + "," + v.Z.ToString(CultureInfo.InvariantCulture) : empty;
        }

        /// <summary>
        /// Reads one vector from the comma fields and advances index. An A placeholder consumes one
        /// field and returns the current value, so a vector that was null when saved keeps whatever
        /// the object holds now. Otherwise three fields are parsed, so (1,2,3) advances index by 3.
        /// </summary>
        static Vector3D ReadVector(string[] parts, ref int index, Vector3D current)
        {
            if (parts[index] == "A") {
                index++;
                return current;
            }
            var v = new Vector3D(float.Parse(parts[index], CultureInfo.InvariantCulture), float.Parse(parts[index + 1], CultureInfo.InvariantCulture), float.Parse(parts[index + 2], CultureInfo.InvariantCulture));
            index += 3;
            return v;
        }

        /// <summary>
        /// Parses an X,Y,Z line into an existing vector; v must not be null, and the line needs at
        /// least three comma parts.
        /// </summary>
        static void ReadInto(Vector3D v, string line)
        {
            string[] parts = line.Split(',');
            v.X = float.Parse(parts[0], CultureInfo.InvariantCulture);
            v.Y = float.Parse(parts[1], CultureInfo.InvariantCulture);
            v.Z = float.Parse(parts[2], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the comma list written by Serialize(). The field order must match that method
        /// exactly, since positions are not labelled. Numbers use the invariant culture, so a save
        /// parses the same under any culture.
        /// </summary>
        public void Deserialize(string data)
        {
            // Text fields such as the name must hold no comma, since one would shift every later
            // field. The trailing comma that Serialize writes leaves an empty last element, which
            // is never read.
            string[] parts = data.Split(',');
            int i = 0;
            Name = parts[i++];
            id = parts[i++];
            sheet = parts[i++];
            sprite = parts[i++];
            prevAnimation = parts[i++];
            animation = parts[i++];
            prevFrame = int.Parse(parts[i++]);
            abt = ReadVector(parts, ref i, abt);
            previousPosition = ReadVector(parts, ref i, previousPosition);
            frame = int.Parse(parts[i++]);
            timer = float.Parse(parts[i++], CultureInfo.InvariantCulture);
            alpha = float.Parse(parts[i++], CultureInfo.InvariantCulture);
            angle = float.Parse(parts[i++], CultureInfo.InvariantCulture);
            atDefense = ReadVector(parts, ref i, atDefense);
            // Flags come back true only for the text 1; any other text, including A, reads as
            // false.
            inAir = parts[i++] == "1";
            dx = float.Parse(parts[i++], CultureInfo.InvariantCulture);
            dy = float.Parse(parts[i++], CultureInfo.InvariantCulture);
            fieldPosition = parts[i++];
            maxTimer = float.Parse(parts[i++], CultureInfo.InvariantCulture);
            power = float.Parse(parts[i++], CultureInfo.InvariantCulture);
            state = (PlayerState)int.Parse(parts[i++]);
            subState = (PlayerSubState)int.Parse(parts[i++]);
            role = (PlayerRole)int.Parse(parts[i++]);
            subRole = (PlayerSubRole)int.Parse(parts[i++]);
            animationDone = parts[i++] == "1";
            repeatAnimation = parts[i++] == "1";
            moving = parts[i++] == "1";
            divePosition = ReadVector(parts, ref i, divePosition);
            diveVector = ReadVector(parts, ref i, diveVector);
            sourcePosition = ReadVector(parts, ref i, sourcePosition);
            targetPosition = ReadVector(parts, ref i, targetPosition);
            targetAnimation = parts[i++];
            velocity = ReadVector(parts, ref i, velocity);
            originalPos = ReadVector(parts, ref i, originalPos);
            lastApproachX = float.Parse(parts[i++], CultureInfo.InvariantCulture);
            test = parts[i++] == "1";
            score = float.Parse(parts[i++], CultureInfo.InvariantCulture);
            scoreCount = int.Parse(parts[i++]);
            hit = int.Parse(parts[i++]);
            faced = int.Parse(parts[i++]);
            prevState = (PlayerState)int.Parse(parts[i++]);
            throwDir = ReadVector(parts, ref i, throwDir);
            catchDir = ReadVector(parts, ref i, catchDir);
        }

        /// <summary>
        /// Writes the fields that Deserialize(string) reads, in the same order, each followed by a
        /// comma, the last one included. Vectors take three fields or a single A, so the field
        /// count varies: a position of (1,2,3) with no previous position gives 1,2,3,A, for those
        /// two values.
        /// </summary>
        public string Serialize()
        {
            var sb = new StringBuilder();
            var values = new object[] {
                Name, id, sheet, sprite, prevAnimation, animation, prevFrame,
                VectorText(abt, "A"), VectorText(previousPosition, "A"),
                frame, timer, alpha, angle,
                VectorText(atDefense, "A"),
                inAir ? "1" : "0", dx, dy,
                fieldPosition, maxTimer, power, (int)state, (int)subState, (int)role, (int)subRole,
                animationDone ? "1" : "0", repeatAnimation ? "1" : "0", moving ? "1" : "0",
                VectorText(divePosition, "A"), VectorText(diveVector, "A"), VectorText(sourcePosition, "A"), VectorText(targetPosition, "A"),
                targetAnimation,
                VectorText(velocity, "A"), VectorText(originalPos, "A"),
                lastApproachX, test ? "1" : "A", score, scoreCount, hit, faced, (int)prevState,
                VectorText(throwDir, "A"), VectorText(catchDir, "A"),
            };
            // Every value goes through the invariant culture, so 1.5 is written as 1.5 and not
            // 1,5, which would split into two fields and shift all the rest.
            foreach (var value in values)
                sb.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture)).Append(',');
            return sb.ToString();
        }

        /// <summary>
        /// Writes a shorter save with one value per line, read back by Deserialize(StringReader) in
        /// the same order. Null vectors become 0,0,0, and numbers use the current culture's
        /// ToString, matching the plain parses on reading, so a save should be read under the
        /// culture it was written in.
        /// </summary>
        public void Serialize(StringBuilder dat)
        {
            dat.AppendLine(VectorText(abt, "0,0,0"));
            dat.AppendLine(animation);
            dat.AppendLine(frame.ToString());
            dat.AppendLine(fieldPosition);
            dat.AppendLine(power.ToString());
            // The five enums share one line as integers, in the order state, sub-state, role,
            // sub-role, previous state.
            dat.AppendLine((int)state + "," + (int)subState + "," + (int)role + "," + (int)subRole + "," + (int)prevState);
            dat.AppendLine(animationDone ? "1" : "0");
            dat.AppendLine(repeatAnimation ? "1" : "0");
            dat.AppendLine(moving ? "1" : "0");
            dat.AppendLine(VectorText(sourcePosition, "0,0,0"));
            dat.AppendLine(VectorText(targetPosition, "0,0,0"));
            dat.AppendLine(targetAnimation);
            dat.AppendLine(VectorText(velocity, "0,0,0"));
            dat.AppendLine(VectorText(originalPos, "0,0,0"));
            dat.AppendLine(lastApproachX.ToString());
            dat.AppendLine(test ? "1" : "0");
            dat.AppendLine(score.ToString());
            dat.AppendLine(scoreCount.ToString());
            dat.AppendLine(hit.ToString());
            dat.AppendLine(faced.ToString());
        }

        /// <summary>
        /// Reads in place into the position, source, target, velocity and originalPos vectors. The
        /// position, velocity and originalPos must already be non-null; a missing source or target
        /// is created first.
        /// </summary>
        public void Deserialize(System.IO.StringReader dat)
        {
            // The position must not be null here. A 0,0,0 line written for a null vector comes
            // back as a zero vector, not null.
            ReadInto(abt, dat.ReadLine());
            animation = dat.ReadLine();
            frame = int.Parse(dat.ReadLine());
            fieldPosition = dat.ReadLine();
            power = float.Parse(dat.ReadLine());
            string[] states = dat.ReadLine().Split(',');
            state = (PlayerState)int.Parse(states[0]);
            subState = (PlayerSubState)int.Parse(states[1]);
            role = (PlayerRole)int.Parse(states[2]);
            subRole = (PlayerSubRole)int.Parse(states[3]);
            prevState = (PlayerState)int.Parse(states[4]);
            animationDone = dat.ReadLine().CompareTo("1") == 0;
            repeatAnimation = dat.ReadLine().CompareTo("1") == 0;
            moving = dat.ReadLine().CompareTo("1") == 0;
            // A null source or target is created before reading, so after loading neither is null
            // even if it was null when saved.
            ReadInto(sourcePosition ?? (sourcePosition = new Vector3D()), dat.ReadLine());
            ReadInto(targetPosition ?? (targetPosition = new Vector3D()), dat.ReadLine());
            targetAnimation = dat.ReadLine();
            ReadInto(velocity, dat.ReadLine());
            ReadInto(originalPos, dat.ReadLine());
            lastApproachX = float.Parse(dat.ReadLine());
            test = dat.ReadLine().CompareTo("1") == 0;
            score = float.Parse(dat.ReadLine());
            scoreCount = int.Parse(dat.ReadLine());
            hit = int.Parse(dat.ReadLine());
            faced = int.Parse(dat.ReadLine());
        }

        /// <summary>
        /// Returns a batsman caught in a shot, or any animation other than idle, walk or run, to
        /// the waiting state. Each property assignment runs SwitchAnimation, and the last line then
        /// overrides its pick with an idle name. Since playedShot has just been cleared, the facing
        /// batsman gets idle rather than idle4.
        /// </summary>
        public void FinalReset() {
			playedShot = false;
            if (role == PlayerRole.Batsman && animation.IndexOf("idle") == -1 && animation.IndexOf("walk") == -1 && animation.IndexOf("run") == -1)
            {
                SubState = PlayerSubState.DirectionNorth;
                State = PlayerState.Waiting;
                // A batsman facing the ball gets idle, or idle4 after a shot. The other batsman
                // gets idle3 when NextDouble exceeds 0.75, about one time in four, and idle2
                // otherwise.
                animation = Instance != null && Instance.IsFacing(Name) ? (playedShot ? "idle4" : "idle") : (Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.75 ? "idle3" : "idle2");
                RepeatAnimation = false;
            }
        }

		/// <summary>
		/// Emptied by Reset before each new movement.
		/// </summary>
		protected List<Vector3D> tail = new List<Vector3D>();

		/// <summary>
		/// Clears the per-shot data before a new movement: with atDefense null, the next Hitting
		/// state captures the ball position afresh.
		/// </summary>
		public void Reset()
		{
			atDefense = null;
			HitDir = null;
			tail.Clear();
		}

        /// <summary>
        /// Creates the velocity, position and original position that Deserialize(StringReader) and
        /// ReadInto write into. It also sets maxTimer to 10, so the frame fraction timer / maxTimer
        /// stays finite before the first Update.
        /// </summary>
        public Player()
            : base()
        {
            id = "Player";
            sheet = "";
            sprite = "";
            animation = "";
            frame = 0;
            velocity = new Vector3D();
            abt = new Vector3D();
            originalPos = new Vector3D();
            maxTimer = 10;
            lastApproachX = -10;
            // The replay list starts empty, so AddReplay's first call stores a real snapshot.
            replay = new List<GameObjectReplay>();
		}

        /// <summary>
        /// Reads this player's description by name. A name missing from the description list fails
        /// the lookup here, as it does in BowlsRight and IsSpinner.
        /// </summary>
        public bool IsOrthodoxSpinner()
        {
            return PlayerDescriptionManager.Instance.List[Name].Type == PlayerDescription.BowlerType.OffSpin;
        }

        public bool BowlsRight()
        {
            return PlayerDescriptionManager.Instance.List[Name].BowlingHand == PlayerDescription.HandType.Right;
        }

        /// <summary>
        /// True for any field position whose name contains slip; a null position counts as not a
        /// slip.
        /// </summary>
        public bool IsSlip()
        {
            return FieldPosition != null && FieldPosition.IndexOf("slip") != -1;
        }

        public string FieldPosition
        {
            get { return fieldPosition; }
            set { fieldPosition = value; }
        }

        /// <summary>
        /// Reads and writes the description's stamina. A name without a description reads as 10 and
        /// ignores writes. Values are clamped to 0 to 10 first, so 12 is stored as 10 and -3 as 0.
        /// </summary>
        public float Stamina
        {
            get
            {
                if (PlayerDescriptionManager.Instance.List.ContainsKey(Name))
                    return PlayerDescriptionManager.Instance.List[Name].Stamina;
                return 10;
            }
            set
            {
                float val = value;
                if (val < 0)
                    val = 0;
                if (val > 10)
                    val = 10;
                if (PlayerDescriptionManager.Instance.List.ContainsKey(Name))
                    PlayerDescriptionManager.Instance.List[Name].Stamina = val;
            }
        }

        /// <summary>
        /// True once the player is more than 1 unit from his original spot on X or on Y; height is
        /// ignored.
        /// </summary>
        public bool HasMoved()
        {
            return (Math.Abs(OriginalPosition.X - Position.X) > 1 || Math.Abs(OriginalPosition.Y - Position.Y) > 1);
        }

        public Vector3D FromPosition { get; set; }

        public Vector3D OriginalPosition
        {
            get { return originalPos; }
            set { originalPos = value; }
        }

        /// <summary>
        /// Stores a copy of the current position as the spot that ResetPosition returns to and
        /// HasMoved measures from.
        /// </summary>
        public void SetPosition()
        {
			originalPos = abt.Copy();
        }

        public void ResetPosition()
        {
			abt = originalPos.Copy();
		}

        public float Power
        {
            get { return power; }
            set { power = value; }
        }

        public Vector3D Position
        {
			get { return abt; }
			set { abt = value; }
        }

		Vector3D actualPosition;
		/// <summary>
		/// Position shifted by 8 on X and 16 on Y. One shared vector is refilled on every read, so
		/// a caller holding an earlier result sees it change.
		/// </summary>
		public Vector3D ActualPosition {
			get {
                if (actualPosition == null) actualPosition = new Vector3D();
				actualPosition.X = Position.X + 8;
				actualPosition.Y = Position.Y + 16;
				actualPosition.Z = Position.Z;
				return actualPosition;
			}
		}

		public Vector3D Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }


		/// <summary>
		/// Fumble states first run ForceStop, which stops movement unless the current animation is
		/// a dive, catch, stump, fumble, high five or celebration. The new state is then stored,
		/// and SwitchAnimation picks its animation.
		/// </summary>
		public PlayerState State
        {
			get { return state; }
			set { 
				if (value == PlayerState.FumbleHigh || value == PlayerState.FumbleLow) {
					ForceStop();
				}
				state = value;
				SwitchAnimation();
			}
        }

        public PlayerSubState SubState
        {
            get { return subState; }
            set { 
				subState = value;
				SwitchAnimation();
			}
        }

        /// <summary>
        /// SwitchSpritesheet resets sheet, sprite and animation for the new role before
        /// SwitchAnimation chooses from the state. Both end with UpdateSheets, so the team-specific
        /// sheet and texture follow the role.
        /// </summary>
        public PlayerRole Role
        {
            get { return role; }
            set { 
				role = value;
				SwitchSpritesheet();
				SwitchAnimation();
				UpdateSheets(true);
			}
        }

        public PlayerSubRole SubRole
        {
            get { return subRole; }
            set { 
				subRole = value;
				SwitchAnimation();
			}
        }

        public bool RepeatAnimation
        {
            get { return repeatAnimation; }
            set { repeatAnimation = value; }
        }


		/// <summary>
		/// Scales all channels so that the weighted root-mean-square brightness, with weights
		/// 0.299, 0.587 and 0.114, equals b. A grey of 0.5 has brightness 0.5, so a b of 1 doubles
		/// every channel to 1. Black is returned unchanged, which avoids dividing by zero.
		/// </summary>
		Colour Brighten(Colour c, float b) {
			// brightness
			var redWeight = 0.299f;
			var greenWeight = 0.587f;
			var blueWeight = 0.114f;

			var brightness = (float)Math.Sqrt(c.Red * c.Red * redWeight + c.Green * c.Green * greenWeight + c.Blue * c.Blue * blueWeight);

			if (brightness > 0) {
				var mult = b / brightness;

				return new Colour(c.Red * mult, c.Green * mult, c.Blue * mult);
			}

			return c;
		}

		/// <summary>
		/// Moves each channel away from the same weighted grey by the factor s: 0 gives the grey, 1
		/// returns the colour, and values above 1 strengthen it. For pure red the grey is about
		/// 0.547, and s of 0.5 gives about 0.77, 0.27, 0.27.
		/// </summary>
		Colour Saturate(Colour c, float s) {
			//saturation
			var redWeight = 0.299f;
			var greenWeight = 0.587f;
			var blueWeight = 0.114f;

			var grey = (float)Math.Sqrt(c.Red * c.Red * redWeight + c.Green * c.Green * greenWeight + c.Blue * c.Blue * blueWeight);
			return new Colour(grey + (c.Red - grey) * s, grey + (c.Green - grey) * s, grey + (c.Blue - grey) * s);
		}

		/// <summary>
		/// Turns 0 to 1 channels into an opaque Color, scaling by 255, truncating and clamping to 0
		/// to 255: 0.5 becomes 127 and 1.2 becomes 255.
		/// </summary>
		Color Convert(Colour c) {
			return Color.FromArgb(255, Math.Max(0, Math.Min(255, (int)(c.Red * 255))), Math.Max(0, Math.Min(255, (int)(c.Green * 255))), Math.Max(0, Math.Min(255, (int)(c.Blue * 255))));
		}

        /// <summary>
        /// Forgets every known and built texture path, so each player's next UpdateSheets looks on
        /// disk again and may queue a new build.
        /// </summary>
        public static void ClearFileCache() {
			check.Clear();
            fileCache.Clear();
        }

		[NonSerialized]
		public GameInstance instance;
		/// <summary>
		/// Held outside serialization. UpdateSheets returns false while it is null, which makes
		/// Update and Render skip the tick, and the Animation setter then just stores the name
		/// without switching.
		/// </summary>
		public GameInstance Instance {
			get { return instance; }
			set { instance = value; }
		}

		/// <summary>
		/// Set by UpdateSheets when it queues a build and cleared when _CreateTexture ends, on any
		/// path. While it is set, UpdateSheets and Render return false and the progress loader
		/// keeps running.
		/// </summary>
		public bool Creating;

		/// <summary>
		/// Only drops the game instance reference; models and textures are not touched.
		/// </summary>
		public void Dispose() {
			instance = null;
		}

		/// <summary>
		/// Direction of the current dive, set by DiveTo. Render uses its X and Y to turn the model
		/// for dives and high fives, and replays store it.
		/// </summary>
		public Vector3D diveVector;

		/// <summary>
		/// While set, the Animation setter stores the name without running SwitchAnimation;
		/// SetAnimation uses this to keep an exact name.
		/// </summary>
		public bool IgnoreSwitch;

		/// <summary>
		/// Builds the texture for dst1 under the check lock. It fills a square bitmap, 1024 times
		/// scale on a side, with the skin colour; draws face, kit, bat and facial parts; recolours
		/// the key colours in the left half; and adds the result to the TextureManager. When store
		/// is set, it also saves the bitmap on the worker queue. Creating is cleared at the end.
		/// </summary>
		public void _CreateTexture(float scale = 0.25f, bool store = true) {
			// dst1 is derived here only when no caller has set it already.
			if (String.IsNullOrEmpty(dst1))
				dst1 = TextureName(test);

			// A player whose name was cleared (his innings over) before the queued build ran has nothing to build.
			if (TextureManager.Instance.GetTexture(dst1) != null || string.IsNullOrEmpty(Name)) { Creating = false; return; }
			
			// Seeded from the clock. It drives the grain applied to every processed pixel, so two
			// builds of the same player may differ slightly.
			System.Random rnd = new System.Random((int)DateTime.Now.Ticks);
            // Holding the check lock keeps builds from running at the same time and from racing
            // UpdateSheets' own check lookup.
            lock (check) {
				// Umpires read their looks from the umpire list and everyone else from the
				// description list. Both store skin on a 0 to 100 scale, which is turned here into
				// 0 to 1.
				float skinShade = role == PlayerRole.Umpire ? (UmpireManager.Instance.UmpireList[Name].skin / 100f) : (PlayerDescriptionManager.Instance.List[Name].SkinColour / 100f);

				// Linear interpolation between neighbouring skin tones. For a skin value of 50,
				// skinShade is 0.5, its place on the table is 8.5, so p is 8, q is 9 and t is 0.5.
				int p = (int)Math.Min(skinShade * (baseSkin.Length - 1), baseSkin.Length - 1);
				// q is clamped to the last tone, so a skin value of 100 gives p and q of 17 and t
				// of 0: the darkest tone, unblended.
				int q = Math.Min(p + 1, baseSkin.Length - 1);
				float t = skinShade * (baseSkin.Length - 1) - p;
				int skR = (int)(baseSkin[p].R * (1 - t) + baseSkin[q].R * t);
				int skG = (int)(baseSkin[p].G * (1 - t) + baseSkin[q].G * t);
				int skB = (int)(baseSkin[p].B * (1 - t) + baseSkin[q].B * t);

				Color skin = Color.FromArgb(skR, skG, skB);

				int hairIndex = role == PlayerRole.Umpire ? UmpireManager.Instance.UmpireList[Name].hair : PlayerDescriptionManager.Instance.List[Name].Hair;
                Color hair = hairIndex < baseHair.Length ? baseHair[hairIndex] : skin;

                int eyeColourIndex = role == PlayerRole.Umpire ? UmpireManager.Instance.UmpireList[Name].eyeColour : PlayerDescriptionManager.Instance.List[Name].EyeColour;
                // The eye colour index is used without a range check, so it must lie within
                // baseEye.
                Color eye = baseEye[eyeColourIndex];

				// Batsmen wear the batting team's colours; fielders, keepers, bowlers and umpires
				// look up the bowling team. Instance must be set here.
				Team team = TeamManager.Instance.TeamList[role == PlayerRole.Batsman ? Instance.BattingTeam : Instance.BowlingTeam];

				SkiaSharp.SKBitmap bmp = null;
				try {
					// Layout coordinates below are in unscaled 1024 units; the canvas matrix
					// applies scale when drawing.
					int w = 1024;
					int h = 1024;

					// kit0 is the batsman's kit image, and kit1 is used for every other role.
					int kitIndex = role == PlayerRole.Batsman ? 0 : 1;

					bmp = new SkiaSharp.SKBitmap((int)(w * scale), (int)(h * scale), SkiaSharp.SKColorType.Rgba8888, SkiaSharp.SKAlphaType.Opaque);
					SkiaSharp.SKBitmap face = Bitmap.Load(Game.APPFOLDER + "models" + Game.PATH_SEPARATOR + "face0.png");
					SkiaSharp.SKBitmap kit = Bitmap.Load(Game.APPFOLDER + "models" + Game.PATH_SEPARATOR + "kit" + kitIndex + ".png");

					SkiaSharp.SKBitmap bat = null;
					// Umpires get no bat. In career mode the bat file is chosen from the bat in
					// the description's first equipment slot, named by a brand code and a grade;
					// otherwise it comes from the description's Bat index.
					if (role != PlayerRole.Umpire) {
						if (instance.IsCareer) {
							string brand;
							PlayerDescription desc = PlayerDescriptionManager.Instance.List[Name];
							string batId = desc.Equipment[0];
							EquipmentDescription batDesc = EquipmentDescriptionManager.Instance.List[EquipmentDescription.EQUIPMENT_TYPE.bat][batId];
							// The brand code comes from the first substring found in the bat's
							// name. Several names map to an empty code, and any unmatched name
							// falls back to the same code as the first test.
							if (batDesc.Name.IndexOf("Gonn") != -1) {
								brand = "gm";
							} else if (batDesc.Name.IndexOf("Kouk") != -1) {
								brand = "kb";
							} else if (batDesc.Name.IndexOf("Poma") != -1) {
								brand = "pm";
							} else if (batDesc.Name.IndexOf("Adedas") != -1) {
								brand = "ad";
							} else if (batDesc.Name.IndexOf("Mongeese") != -1) {
								brand = "";
							} else if (batDesc.Name.IndexOf("Selox") != -1) {
								brand = "sx";
							} else if (batDesc.Name.IndexOf("Groy") != -1) {
								brand = "gn";
							} else if (batDesc.Name.IndexOf("Sloz") != -1) {
								brand = "";
							} else if (batDesc.Name.IndexOf("Honts") != -1) {
								brand = "";
							} else if (batDesc.Name.IndexOf("Albean") != -1) {
								brand = "";
							} else if (batDesc.Name.IndexOf("Mesori") != -1) {
								brand = "";
							} else {
								brand = "gm";
							}
							// The grade is twice the modifier, truncated: a modifier of 1.6 gives
							// 3, so the file is bat_ plus the code plus 3.png.
							int grade = (int)(batDesc.Modifier * 2);
							bat = Bitmap.Load(Game.APPFOLDER + "models" + Game.PATH_SEPARATOR + "bat_" + brand + grade + ".png");
						} else {
							bat = Bitmap.Load(Game.APPFOLDER + "models" + Game.PATH_SEPARATOR + "bat" + PlayerDescriptionManager.Instance.List[Name].Bat + ".png");
						}
					}

					// The fill shows through wherever the part images leave the bitmap uncovered,
					// so those areas read as skin.
					bmp.Erase(skin.ToSK());
					var canvas = new SkiaSharp.SKCanvas(bmp);
					canvas.SetMatrix(SkiaSharp.SKMatrix.MakeScale(scale, scale));

					int x2 = 0;
					int y2 = 0;
					int x1 = 0;
					int y1 = 0;
					// Batsmen, bowlers and umpires have the face in the top half and the kit in
					// the bottom half; for fielders and keepers the halves are swapped. x1,y1 and
					// x2,y2 record the face and kit origins in scaled pixels for the recolour
					// pass: at scale 0.25, the lower half starts at 128.
					if (role == PlayerRole.Batsman || role == PlayerRole.Bowler || role == PlayerRole.Umpire) {
						canvas.DrawBitmap(face, 0, 0);
						canvas.DrawBitmap(kit, 0, 512);
						if (bat != null)
							canvas.DrawBitmap(bat, 36, 0);
						x2 = 0;
						y2 = (int)(512 * scale);
						x1 = 0;
						y1 = 0;
					} else {
						canvas.DrawBitmap(face, 0, 512);
						canvas.DrawBitmap(kit, 0, 0);
						if (bat != null)
							canvas.DrawBitmap(bat, 36, 512);
						x2 = 0;
						y2 = 0;
						x1 = 0;
						y1 = (int)(512 * scale);
					}

					int faceIndex = role == PlayerRole.Umpire ? UmpireManager.Instance.UmpireList[Name].face : PlayerDescriptionManager.Instance.List[Name].Face;
					// Feature indices 1 and 2 are drawn here, under the eyes, brows, mouth and
					// beard. Indices 3 and above are drawn after them, on top. 0 draws none.
					if (faceIndex > 0 && faceIndex < 3) {
						SkiaSharp.SKBitmap feature = Bitmap.Load(Game.APPFOLDER + "models" + Game.PATH_SEPARATOR + "feature" + faceIndex + ".png");
						// y1 / scale turns the scaled origin back into unscaled units, and each
						// part is then centred on a fixed anchor by subtracting half its size. For
						// a fielder at scale 0.25, y1 is 128, so the feature centre lies 512 units
						// lower than for a batsman.
						canvas.DrawBitmap(feature, x1 / scale + 186 + 158 - feature.Width / 2, y1 / scale + 226 + 99 - feature.Height / 2);
						feature.Dispose();
					}

					int eyesIndex = role == PlayerRole.Umpire ? UmpireManager.Instance.UmpireList[Name].eyes : PlayerDescriptionManager.Instance.List[Name].Eye;
					SkiaSharp.SKBitmap eyes = Bitmap.Load(Game.APPFOLDER + "models" + Game.PATH_SEPARATOR + "eyes" + eyesIndex + ".png");
					canvas.DrawBitmap(eyes, x1 / scale + 271 + 72 - eyes.Width / 2, y1 / scale + 295 + 21 - eyes.Height / 2);
					eyes.Dispose();
					int browsIndex = role == PlayerRole.Umpire ? UmpireManager.Instance.UmpireList[Name].brows : PlayerDescriptionManager.Instance.List[Name].Brows;
					SkiaSharp.SKBitmap brow = Bitmap.Load(Game.APPFOLDER + "models" + Game.PATH_SEPARATOR + "brows" + browsIndex + ".png");
					canvas.DrawBitmap(brow, x1 / scale + 256 + 77 - brow.Width / 2, y1 / scale + 272 + 15 - brow.Height / 2);
					brow.Dispose();
					int mouthIndex = role == PlayerRole.Umpire ? UmpireManager.Instance.UmpireList[Name].mouth : PlayerDescriptionManager.Instance.List[Name].Mouth;
					SkiaSharp.SKBitmap mouth = Bitmap.Load(Game.APPFOLDER + "models" + Game.PATH_SEPARATOR + "mouth" + mouthIndex + ".png");
					canvas.DrawBitmap(mouth, x1 / scale + 297 + 43 - mouth.Width / 2, y1 / scale + 370 + 14 - mouth.Height / 2);
					mouth.Dispose();
					int facialHairIndex = role == PlayerRole.Umpire ? UmpireManager.Instance.UmpireList[Name].facialHair : PlayerDescriptionManager.Instance.List[Name].FacialHair;
					// Facial hair indices of 7 or more draw no beard.
					if (facialHairIndex < 7) {
						SkiaSharp.SKBitmap beard = Bitmap.Load(Game.APPFOLDER + "models" + Game.PATH_SEPARATOR + "beard" + facialHairIndex + ".png");
						canvas.DrawBitmap(beard, x1 / scale + 290 + 50 - beard.Width / 2, y1 / scale + 360 + 29 - beard.Height / 2);
						beard.Dispose();
					}

					if (faceIndex > 2) {
						SkiaSharp.SKBitmap feature = Bitmap.Load(Game.APPFOLDER + "models" + Game.PATH_SEPARATOR + "feature" + faceIndex + ".png");
						canvas.DrawBitmap(feature, x1 / scale + 186 + 158 - feature.Width / 2, y1 / scale + 226 + 99 - feature.Height / 2);
						feature.Dispose();
					}

					// The matrix is cleared before the per-pixel pass and set again only for the
					// batsman's bat at the end.
					canvas.ResetMatrix();

					face.Dispose();
					kit.Dispose();

					// The pixel array is edited in the loop and written back to the bitmap in one
					// assignment after it.
					var pixels = bmp.Pixels;
					int k = 0;

					// Umpires and Test matches use soft white for every kit key except collar and
					// helmet, which keep the team's tweaked colours.
					bool sports = role == PlayerRole.Umpire || Instance.Mode == GameInstance.GameMode.Test;
					Colour cl1 = sports ? Colour.SoftWhite : Colour.Tweak(team.C1, 0.3f, 0.25f, 0);
					Colour c2 = sports ? Colour.SoftWhite : Colour.Tweak(team.C2, 0.3f, 0.25f, 0);
					Colour cShirt = sports ? Colour.SoftWhite : Colour.Tweak(team.Shirt, 0.3f, 0.25f, 0);
					Colour cCollar = Colour.Tweak(team.Collar, 0.3f, 0.25f, 0);
					Colour cShoulderPatch = sports ? Colour.SoftWhite : Colour.Tweak(team.ShoulderPatch, 0.3f, 0.25f, 0);
					Colour cShirtSleeve = sports ? Colour.SoftWhite : Colour.Tweak(team.ShirtSleeve, 0.3f, 0.25f, 0);
					Colour cShirtStripe = sports ? Colour.SoftWhite : Colour.Tweak(team.ShirtStripe, 0.3f, 0.25f, 0);
					Colour cShirtSide = sports ? Colour.SoftWhite : Colour.Tweak(team.ShirtSide, 0.3f, 0.25f, 0);
					Colour cPants = sports ? Colour.SoftWhite : Colour.Tweak(team.Pants, 0.3f, 0.25f, 0);
					Colour cPantStripe = sports ? Colour.SoftWhite : Colour.Tweak(team.PantsStripe, 0.3f, 0.25f, 0);
					Colour cHel = Colour.Tweak(team.Helmet, 0.3f, 0.25f, 0);


					// A bowler's helmet-key pixels take the hair colour.
					if (role == PlayerRole.Bowler) {
						cHel = new Colour(hair);
					}

					// Match tolerances for the key colours. Skin matches loosely, at 90, because
					// its key is pure red with soft edges. The eye shade uses the tight shade
					// tolerance, 10, and the kit keys use 48.
					int keyTol = 48;
					int skinTol = 90;
					int shadeTol = 10;

					Colour c = new Colour();

					// Rows cover the full height, but only the left half of each row is processed,
					// with k stepping through the array row by row. At scale 0.25 the bitmap is
					// 256 wide, so each row handles 128 pixels and then skips 128, leaving the
					// right half as drawn and without grain.
					for (int y = 0; y < bmp.Height; ++y) {
						for (int x = 0; x < bmp.Width / 2; ++x) {
							byte r = pixels[k].Red;
							byte g = pixels[k].Green;
							byte b = pixels[k].Blue;
							c.Red = r / 255f;
							c.Green = g / 255f;
							c.Blue = b / 255f;
							c.Alpha = 1f;

							// m turns the 0 to 1 kit colours into bytes; it is reused below as the
							// grain factor.
							float m = 255f;

							//Shirt
							if (x >= x2 && x <= x2 + 512 * scale && y >= y2 && y <= y2 + 512 * scale) {
								// The first key within tolerance wins, so the order of the tests
								// decides between close keys.
								if (c.IsSimilar(KEY_SHIRT, keyTol)) {
									b = (byte)(cShirt.Blue * m);
									g = (byte)(cShirt.Green * m);
									r = (byte)(cShirt.Red * m);
								} else if (c.IsSimilar(KEY_COLLAR, keyTol)) {
									b = (byte)(cCollar.Blue * m);
									g = (byte)(cCollar.Green * m);
									r = (byte)(cCollar.Red * m);
								} else if (c.IsSimilar(KEY_SHOULDER_PATCH, keyTol)) {
									b = (byte)(cShoulderPatch.Blue * m);
									g = (byte)(cShoulderPatch.Green * m);
									r = (byte)(cShoulderPatch.Red * m);
								} else if (c.IsSimilar(KEY_SHIRT_SLEEVE, keyTol)) {
									b = (byte)(cShirtSleeve.Blue * m);
									g = (byte)(cShirtSleeve.Green * m);
									r = (byte)(cShirtSleeve.Red * m);
								} else if (c.IsSimilar(KEY_SHIRT_STRIPE, keyTol)) {
									b = (byte)(cShirtStripe.Blue * m);
									g = (byte)(cShirtStripe.Green * m);
									r = (byte)(cShirtStripe.Red * m);
								} else if (c.IsSimilar(KEY_SHIRT_SIDE, keyTol)) {
									b = (byte)(cShirtSide.Blue * m);
									g = (byte)(cShirtSide.Green * m);
									r = (byte)(cShirtSide.Red * m);
								} else if (c.IsSimilar(KEY_PANTS, keyTol)) {
									b = (byte)(cPants.Blue * m);
									g = (byte)(cPants.Green * m);
									r = (byte)(cPants.Red * m);
								} else if (c.IsSimilar(KEY_PANTS_STRIPE, keyTol)) {
									b = (byte)(cPantStripe.Blue * m);
									g = (byte)(cPantStripe.Green * m);
									r = (byte)(cPantStripe.Red * m);
								} else if (c.IsSimilar(KEY_HELMET, keyTol)) {
									b = (byte)(cHel.Blue * m);
									g = (byte)(cHel.Green * m);
									r = (byte)(cHel.Red * m);
								}
							} else if (x >= x1 && x <= x1 + 512 * scale && y >= y1 && y <= y1 + 512 * scale) {
								if (c.IsSimilar(KEY_HAIR, keyTol)) {
									b = hair.B;
									g = hair.G;
									r = hair.R;
								} else if (c.IsSimilar(KEY_SKIN, skinTol)) {
									b = skin.B;
									g = skin.G;
									r = skin.R;
								} else if (c.IsSimilarShade(KEY_EYE, shadeTol)) {
									b = eye.B;
									g = eye.G;
									r = eye.R;
								}
							}
							float grain = 0.05f;
							// Each channel is multiplied by a random factor from 0.95 up to 1, so
							// a channel of 200 ends between 190 and 200.
							m = 1f - grain + (float)rnd.NextDouble() * grain;
							bool r1 = r != 0 && r*m <= 0f;
							bool g1 = g != 0 && g*m <= 0f;
							bool b1 = b != 0 && b*m <= 0f;
							if (!(r1 || g1 || b1)) {
								r = (byte)(r * m);
								g = (byte)(g * m);
								b = (byte)(b * m);
							}

							pixels[k] = new SkiaSharp.SKColor(r, g, b);
							k++;
						}
						// Skips the right half of the row.
						k += bmp.Width / 2;
					}
					bmp.Pixels = pixels;

					// The batsman's bat is drawn again over the recoloured pixels, so its colours
					// are not altered by key matching or grain.
					if (role == PlayerRole.Batsman) {
						canvas.SetMatrix(SkiaSharp.SKMatrix.MakeScale(scale, scale));
						canvas.DrawBitmap(bat, 36, 0);
						canvas.ResetMatrix();
					}

					bat?.Dispose();
					canvas.Dispose();

					// Records the path in both caches, so UpdateSheets will neither reload nor
					// rebuild it.
					if (!fileCache.Contains(dst1)) {
						fileCache.Add(dst1);
						check.Add(dst1, true);
					}

					// The bitmap goes to the TextureManager only when no texture is loaded under
					// this path yet.
					if (TextureManager.Instance.GetTexture(dst1, false, 1f) == null) {
						TextureManager.Instance.AddTexture(dst1, bmp, new TextureDescription());
					}

					// With store, the bitmap is written to dst1 on the worker queue and disposed
					// there; otherwise it is disposed at once.
					if (store) {
						GameInstance.ActiveInstance.WorkerQueue.Enqueue(new GameInstance.WorkBundle(null, () => { 
							Bitmap.Save(bmp, dst1);
							bmp?.Dispose();
						}, "Player[" + Name + "]._CreateTexture"));
					} else {
						bmp?.Dispose();
					}
				} catch (Exception ex) {
					Crashes.TrackError(ex);
					bmp?.Dispose();
					check[dst1] = true;
				}
			}

			// Cleared after the lock on every path, which lets UpdateSheets, Render and the
			// progress loader move on.
			Creating = false;
		}

		/// <summary>
		/// With sync, builds on the calling thread and returns afterwards. Otherwise it queues the
		/// build on the active instance's job queue and returns at once. Neither path sets
		/// Creating; UpdateSheets does that before calling.
		/// </summary>
		public void CreateTexture(float scale = 0.25f, bool store = true, bool sync = false) {
			if (sync) {
				_CreateTexture(scale, store);
				return;
			}
			GameInstance.ActiveInstance.JobQueue.Enqueue(new GameInstance.WorkBundle(null, () => _CreateTexture(scale, store), "Player[" + Name + "].CreateTexture"));
		}

		/// <summary>
		/// Fixes the path that _CreateTexture will use, for a test or a normal kit.
		/// </summary>
		public void SetTextureName(bool test) {
			dst1 = TextureName(test);
		}

		/// <summary>
		/// Builds the texture path under the write folder from the role prefix, the team's
		/// animation and kit, the skin value and each appearance index, so players who look alike
		/// on the same team share one file. Fielders and keepers use the same pattern; umpires use
		/// only their own looks. The name must be in the description list, or in the umpire list
		/// for an umpire.
		/// </summary>
		public string TextureName(bool test) {
			var skC = role == PlayerRole.Umpire ? UmpireManager.Instance.UmpireList[Name].skin : PlayerDescriptionManager.Instance.List[Name].SkinColour;

			string dst = null;
			if (role == PlayerRole.Batsman) {
				PlayerDescription type = Name == "Player" ? null : PlayerDescriptionManager.Instance.List[Name];
				dst = Game.WriteFolder + "Cricketer_skin_character1_" + (test ? "_test_" : "") + "_" +
						TeamManager.Instance.TeamList[Instance.BattingTeam].Animation + skC + "_" +
						type.Face + "_" + type.Hair + "_" + type.Eye + "_" + type.EyeColour + "_" + type.Brows + "_" + type.Mouth + "_" + type.FacialHair + "_" + type.Bat + "_" + TeamManager.Instance.TeamList[Instance.BattingTeam].Kit + ".png";
			} else if (role == PlayerRole.Fielder) {
				PlayerDescription type = Name == "Player" ? null : PlayerDescriptionManager.Instance.List[Name];
				dst = Game.WriteFolder + "Cricketer_clothing_team1_" + (test ? "_test_" : "") + "_" +
						TeamManager.Instance.TeamList[Instance.BowlingTeam].Animation + skC + "_" +
						type.Face + "_" + type.Hair + "_" + type.Eye + "_" + type.EyeColour + "_" + type.Brows + "_" + type.Mouth + "_" + type.FacialHair + "_" + type.Bat + "_" + TeamManager.Instance.TeamList[Instance.BowlingTeam].Kit + ".png";
			} else if (role == PlayerRole.Keeper) {
				PlayerDescription type = Name == "Player" ? null : PlayerDescriptionManager.Instance.List[Name];
				dst = Game.WriteFolder + "Cricketer_clothing_team1_" + (test ? "_test_" : "") + "_" +
						TeamManager.Instance.TeamList[Instance.BowlingTeam].Animation + skC + "_" +
						type.Face + "_" + type.Hair + "_" + type.Eye + "_" + type.EyeColour + "_" + type.Brows + "_" + type.Mouth + "_" + type.FacialHair + "_" + type.Bat + "_" + TeamManager.Instance.TeamList[Instance.BowlingTeam].Kit + ".png";
			} else if (role == PlayerRole.Bowler) {
				PlayerDescription type = Name == "Player" ? null : PlayerDescriptionManager.Instance.List[Name];
				dst = Game.WriteFolder + "Cricketer_skin_bowler1_" + (test ? "_test_" : "") + "_" +
						TeamManager.Instance.TeamList[Instance.BowlingTeam].Animation + skC + "_" +
						type.Face + "_" + type.Hair + "_" + type.Eye + "_" + type.EyeColour + "_" + type.Brows + "_" + type.Mouth + "_" + type.FacialHair + "_" + type.Bat + "_" + TeamManager.Instance.TeamList[Instance.BowlingTeam].Kit + ".png";
			} else {
				Umpire type = UmpireManager.Instance.UmpireList[Name];
				dst = Game.WriteFolder + "Cricketer_skin_character1_" + type.skin + "_" + type.eyeColour + "_" + type.eyes + "_" + type.face + "_" + type.facialHair + "_" + type.mouth + "_" + type.hair + "_" + type.brows + ".png";
			}
			return dst;
		}

		/// <summary>
		/// Picks the sheet and sprite for the role and makes sure a texture is loaded or being
		/// built. It returns false while replaying, for child instances, while a build
		/// is running, or for the default "Player" name. Update and Render skip the frame when it
		/// returns false.
		/// </summary>
		public bool UpdateSheets(bool useLoader = true)
		{
			// Only a top-level instance, with a negative Index and no children, handles sheets and
			// textures.
			if (Instance == null || (Instance.Index > -1 || Instance.Child.Count > 0))
				return false;
			if (Creating)
				return false;

			// The default name has no description to build from.
			if (string.IsNullOrEmpty(Name) || Name.CompareTo("Player") == 0)
				return false;

			// Recomputed on each call, so a change of role, team or kit yields a new path.
			dst1 = TextureName(test);

			if (fileCache.Contains(dst1))
				return true;
			
			// The sheet name is the role prefix plus the team abbreviation. Any role other than
			// the three named, umpires included, gets the keeper prefix and sprite.
			string sheetPrefix = "";
			if (role == PlayerRole.Batsman) {
				sheetPrefix = "batsman_";
				sprite = "batsman";
			} else if (role == PlayerRole.Bowler) {
				sheetPrefix = "bowler_";
				sprite = "bowler";
			} else if (role == PlayerRole.Fielder) {
				 sheetPrefix = "fielder_";
				sprite = "fielder";
			} else {
				sheetPrefix = "keeper_";
				sprite = "keeper";
			}

			if (Instance == null) {
				return false;
			}

			// Finds which of the two playing teams lists this name. A name in neither returns
			// false, so the tick is skipped.
			var team = TeamManager.Instance.FindTeam(Name, Instance.BattingTeam, Instance.BowlingTeam);
			tn = TeamManager.Instance.FindTeamName(Name, Instance.BattingTeam, Instance.BowlingTeam);
			if (team == null) return false;

			var abbrev = TeamManager.Instance.TeamList[team].Abbrev;

			sheet = sheetPrefix + abbrev;

			// Without 3D no texture is needed, and the sprite sheet is enough.
			if (!OptionsManager.Instance.Use3D)
			{
				return true;
			}

			// A file already on disk is recorded at once and loaded later on the job queue, so the
			// build check below skips it.
			if (!fileCache.Contains(dst1) && System.IO.File.Exists(dst1)) {
				fileCache.Add(dst1);
				GameInstance.ActiveInstance.JobQueue.Enqueue(new GameInstance.WorkBundle(null, () => {
					if (TextureManager.Instance.GetTexture(dst1, true) == null) {
						TextureManager.Instance.AddTexture(dst1, new TextureDescription(), 1f);
					}
				}, "Player.AddTexture"));
			}

			// A build starts only when check has no true entry, the path is not known and no build
			// is running for this player.
			lock (check) {
				if (!check.ContainsKey(dst1) || !check[dst1])
				{
					if (!fileCache.Contains(dst1) && !Creating) {
						Creating = true;
						if (useLoader) {
							CreateTexture(0.25f, true, false);

							Action loader1 = null;
							// loader1 is declared before it is assigned, so the callback can
							// remove its own registration. Each call skips rendering during a
							// quick simulation or otherwise shows the progress text, and the
							// callback removes itself once Creating is false.
							loader1 = Game.AddLoader(() => {
								if (Instance != null && Instance.QuickSim) {
									Instance.SkipRender();
								} else {
									UICore.ShowProgress(0, 10, "Generating player texture");
								}

								if (!Creating) {
									Game.RemoveLoader(loader1);
								}
							}, true);
						} else {
							// Without the loader, the build is still queued, but no progress is
							// shown.
							CreateTexture(0.25f, true, false);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Drops the path from both caches, so the next UpdateSheets can reload or rebuild it; a
		/// texture already in the TextureManager stays there.
		/// </summary>
		public void RemoveTexture(string dst) {
			if (fileCache.Contains(dst))
				fileCache.Remove(dst);

			if (check.ContainsKey(dst))
				check.Remove(dst);
		}
		
        public string Sheet
        {
            get { return sheet; }
            set { sheet = value; }
        }

        public string Sprite
        {
			get { return sprite; }
            set { sprite = value; }
        }

		/// <summary>
		/// Resets the generic sheet, sprite, first animation and frame for batsmen, bowlers and
		/// fielders; keepers and umpires keep theirs. UpdateSheets then replaces the sheet with the
		/// team-specific name unless it returns early.
		/// </summary>
		void SwitchSpritesheet()
		{
			switch (role)
			{
				case PlayerRole.Batsman:
					sheet = "batsman";
					sprite = "batsman";
					animation = "base";
					frame = 0;
					break;
				case PlayerRole.Bowler:
					sheet = "bowler";
					sprite = "bowler";
					animation = "base";
					frame = 0;
					break;
				case PlayerRole.Fielder:
					sheet = "fielder";
					sprite = "fielder";
					animation = "run_right";
					frame = 0;
					break;
			}

			UpdateSheets();
		}

		
		/// <summary>
		/// Picks the dominant axis from the pitch centre to the player. It returns 0 when he lies
		/// further along positive X, 1 for negative X, 2 for negative Y, and 3 for positive or zero
		/// Y. Offsets of 30 and -10 give 0; equal magnitudes fall to the Y test.
		/// </summary>
		int GetDirection() {
			var pitchPos = Pitch.Instance(Instance).Position.Copy();
			pitchPos.X += PitchDescription.PITCH_WIDTH / 2;
			pitchPos.Y += PitchDescription.PITCH_LENGTH / 2;

			var difX = Position.X - pitchPos.X;
			var difY = Position.Y - pitchPos.Y;

			if (Math.Abs(difX) > Math.Abs(difY)) {
				if (difX > 0) {
					return 0;
				} else {
					return 1;
				}
			} else {
				if (difY < 0) {
					return 2;
				} else {
					return 3;
				}
			}
		}

        /// <summary>
        /// Chooses the animation from the state and then, for non-fielders, from the sub-state,
        /// which overwrites the state's pick. Walk animations, and celebrations by fielders,
        /// keepers and umpires, are left alone. The frame restarts at 0 unless the name is
        /// unchanged, in which case the old frame is kept.
        /// </summary>
        void SwitchAnimation()
        {
            if (animation.IndexOf("walk") != -1 || (animation.IndexOf("celebrate") != -1 && role != PlayerRole.Batsman && role != PlayerRole.Bowler))
                return;

			// Each switch cancels any frame speed-up.
			SpeedUp = 1;
			int oframe = frame;
			var ohanim = animation;
			repeatAnimation = false;

			// Unless the setter skips it, assigning through the Animation property runs this
			// method once more with base before this call goes on. The old name and frame were
			// saved first, for the comparison at the end.
			if (animation.StartsWith("dive")) {
				Animation = "base";
			}

			switch (state)
			{
				case PlayerState.Waiting:
					animation = "base";
					break;
				case PlayerState.Waiting2:
					animation = "base2";
					break;
				case PlayerState.Waiting3:
					animation = "base3";
					break;
				case PlayerState.FumbleHigh:
					animation = "fumble_high";
					subState = PlayerSubState.FumbleHigh;
					break;
				case PlayerState.FumbleLow:
					animation = "fumble_low";
					subState = PlayerSubState.FumbleLow;
					break;
				case PlayerState.Hitting:
					animation = "base";
					break;
				case PlayerState.Celebrate3:
					animation = "celebrate3";
					break;
				case PlayerState.Celebrate2:
					animation = "celebrate2";
					break;
				case PlayerState.Celebrate:
				case PlayerState.Jog:
				case PlayerState.Run:
				case PlayerState.RunBattingPace:
					animation = "celebrate";
					break;
				case PlayerState.Taunt:
					animation = "celebrate2";
					break;
				case PlayerState.Shuffle:
					animation = "celebrate3";
					break;
				// In 3D the single throw animation is used. The 2D sprites pick one of four
				// directions from GetDirection. In both cases the sub-state goes back to
				// DirectionNorth.
				case PlayerState.Throwing:
					subState = PlayerSubState.DirectionNorth;
					animation = "throw";
					RepeatAnimation = false;
					if (!OptionsManager.Instance.Use3D) {
						var d = GetDirection();
						switch (d) {
							case 0:
								animation = "throw_left";
								break;
							case 1:
								animation = "throw_right";
								break;
							case 2:
								animation = "throw_down";
								break;
							case 3:
								animation = "throw_up";
								break;
						}
					}
					break;
				// Pick-ups and catches first stop a moving player through ForceStop.
				case PlayerState.Pickup:
					if (Moving)
						ForceStop();

					subState = PlayerSubState.DirectionNorth;
					animation = "pickup";
					RepeatAnimation = false;
					if (!OptionsManager.Instance.Use3D) {
						var d = GetDirection();
						switch (d) {
							case 0:
								animation = "pickup_left";
								break;
							case 1:
								animation = "pickup_right";
								break;
							case 2:
								animation = "pickup_down";
								break;
							case 3:
								animation = "pickup_up";
								break;
						}
					}
					break;
				case PlayerState.Catch:
					if (Moving)
						ForceStop();

					subState = PlayerSubState.DirectionNorth;
					animation = "catch";
					RepeatAnimation = false;
					break;
				case PlayerState.CatchSlip:
					subState = PlayerSubState.DirectionNorth;
					animation = "catch_slip";
					RepeatAnimation = false;
					break;
				case PlayerState.CatchOutfield:
					subState = PlayerSubState.DirectionNorth;
					animation = "catch_outfield";
					RepeatAnimation = false;
					break;
				case PlayerState.CatchReverse:
					subState = PlayerSubState.DirectionNorth;
					animation = "catch_reverse";
					RepeatAnimation = false;
					break;
			}

			// For non-fielders the sub-state overrides the state's animation. Shot and hit
			// sub-states also set playedShot and write Hitting to the state field directly,
			// without a second switch.
			if (role != PlayerRole.Fielder)
			{
				switch (subState) {
					case PlayerSubState.Runup:
						switch (subRole) {
							case PlayerSubRole.Seamer:
								animation = "runup_fast";
								break;
							case PlayerSubRole.Spinner:
								animation = "runup_slow";
								break;
						}
						RepeatAnimation = true;
						break;
					case PlayerSubState.AppealArms:
						Stop();
						animation = "appeal_stand";
						break;
					case PlayerSubState.AppealKneel:
						Stop();
						animation = "appeal_kneel";
						break;
					case PlayerSubState.Bowl:
						switch (subRole) {
							case PlayerSubRole.Seamer:
								animation = "bowl_fast";
								break;
							case PlayerSubRole.Spinner:
								animation = "bowl_slow";
								break;
						}

						// After the seam or spin choice, the active bowler's type decides: leg
						// spin gives bowl_leg, off spin gives bowl_off, and anything else gives
						// bowl_fast. The type comes from ActiveBowlerDescription, not from this
						// player's own description.
						if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Instance).Type == PlayerDescription.BowlerType.LegSpin) {
							animation = "bowl_leg";
						} else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Instance).Type == PlayerDescription.BowlerType.OffSpin) {
							animation = "bowl_off";
						} else {
							animation = "bowl_fast";
						}
						RepeatAnimation = false;
						break;
					case PlayerSubState.HitHigh:
						playedShot = true;
						animation = "hit_head";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					// Fumble sub-states stop a moving player and set the state to Catch.
					case PlayerSubState.FumbleLow:
						if (Moving)
							ForceStop();
						animation = "fumble_low";
						state = PlayerState.Catch;
						RepeatAnimation = false;
						break;
					case PlayerSubState.FumbleHigh:
						if (Moving)
							ForceStop();
						animation = "fumble_high";
						state = PlayerState.Catch;
						RepeatAnimation = false;
						break;
					case PlayerSubState.HitMid:
						playedShot = true;
						animation = "hit_arm";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.HitLow:
						playedShot = true;
						animation = "hit_mid";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotBackfootDefensive:
						playedShot = true;
						animation = "defense_back";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotScoop:
						playedShot = true;
						animation = "scoop";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotCoverDrive:
						playedShot = true;
						animation = "drive_off";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotStraightDrive:
						playedShot = true;
						animation = "drive_straight";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotOnDrive:
						playedShot = true;
						animation = "drive_on";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotCoverDriveBack:
						playedShot = true;
						animation = "drive_off_back";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotStraightDriveBack:
						playedShot = true;
						animation = "drive_straight_back";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotOnDriveBack:
						playedShot = true;
						animation = "drive_on_back";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotCut:
						playedShot = true;
						animation = "cut";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotUpperCut:
						playedShot = true;
						animation = "upper_cut";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotLateCut:
						playedShot = true;
						animation = "late_cut";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotSquareDrive:
						playedShot = true;
						animation = "square_drive";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotForwardDefensive:
						playedShot = true;
						animation = "defense_front";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotLeave:
						playedShot = true;
						animation = "leave";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotDuck:
						playedShot = true;
						animation = "duck";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotPull:
						playedShot = true;
						animation = "pull";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotHook:
						playedShot = true;
						animation = "hook";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotSweep:
						playedShot = true;
						animation = "sweep";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotReverseSweep:
						playedShot = true;
						animation = "reverse_sweep";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
					case PlayerSubState.ShotLegGlance:
						playedShot = true;
						animation = "leg_glance";
						state = PlayerState.Hitting;
						RepeatAnimation = false;
						break;
				}
			}

			// Only the first switch into Hitting after a Reset captures the ball position.
			if (state == PlayerState.Hitting && atDefense == null)
				atDefense = Ball.Instance(Instance).Position.Copy();

			Frame = 0;
			AnimationDone = false;
			if (ohanim.CompareTo(animation) == 0)
				Frame = oframe;
			UpdateSheets();
		}

        /// <summary>
        /// Sets velocity to v times factor and marks the player as moving. Fielders and keepers
        /// pick run_left or run_right when X dominates, and run_up or run_down otherwise; they
        /// switch to run when their 3D model is loaded. For v of (-2,1), the sprite pick is
        /// run_left. Other roles get only the new velocity.
        /// </summary>
        public void SetVelocity(Vector3D v, float factor)
        {
			velocity = v.Copy().Multiply(factor);

            Moving = true;

			switch (role)
			{
				case PlayerRole.Fielder:
				case PlayerRole.Keeper:
					if (Math.Abs(velocity.X) > Math.Abs(velocity.Y))
					{
						if (velocity.X < 0) {
							animation = "run_left";
							RepeatAnimation = true;
						} else {
							animation = "run_right";
							RepeatAnimation = true;
						}
					}
					else
					{
						if (velocity.Y < 0) {
							animation = "run_up";
							RepeatAnimation = true;
						} else {
							animation = "run_down";
							RepeatAnimation = true;
						}
					}
					AnimatedModel model = null;
					if (role == PlayerRole.Fielder) {
						model = ModelCache.FetchModel("fielder");
						if (model != null) {
							animation = "run";
							RepeatAnimation = true;
						}
					} else if (role == PlayerRole.Keeper) {
						model = ModelCache.FetchModel("keeper");
						if (model != null) {
							animation = "run";
							RepeatAnimation = true;
						}
					} else if (role == PlayerRole.Bowler) {
						model = ModelCache.FetchModel("bowler");
						if (model != null) {
							animation = "run";
							RepeatAnimation = true;
						}
					}
					break;
			}
			AnimationDone = false;
        }

		public void Face() {

		}

        /// <summary>
        /// Starts a run toward end unless a guard rejects it: a fielder target beyond 1.1 times the
        /// boundary ellipse, a keeper already moving, a dive, an unfinished action animation or a
        /// celebration. Within the arrival margin the player stops instead. Speed is factor units
        /// per unit of ratio, cut by 10% when running outward under a rising, unbounced ball and
        /// again on the beach, 0.81 when both apply.
        /// </summary>
        public void MoveTo(float ms, Vector3D end, float factor, GameInstance.GameMode mode, GameInstance Parent)
        {
			if (role == PlayerRole.Fielder && !Cricket.Resources.Maths.Maths.IsPointInsideEllipse(end.X, end.Y, Parent.PitchDescription.BoundarySizeW * MAX_OUTSIDE, Parent.PitchDescription.BoundarySizeH * MAX_OUTSIDE, Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2)) {
				return;
			}

			if (role == PlayerRole.Keeper && Moving)
				return; // Don't interrupt the keeper's movement.
			if (animation.IndexOf("dive") != -1)
				return; // Don't interrupt diving

			if (!animationDone && (animation.IndexOf("throw") != -1 || animation.IndexOf("pick") != -1 || animation.IndexOf("catch") != -1 || animation.IndexOf("appeal") != -1 || animation.IndexOf("fumble") != -1 || animation.IndexOf("high5") != -1)) {
				return;
			}
            if (animation.IndexOf("celebrate") != -1) {
                return;
            }

			// The arrival margin is 4 units on each of X and Y, or 2 while the ball is at rest.
			var factor1 = 4;
			if (Ball.Instance(Parent).State == Ball.BallState.AtRest)
				factor1 = 2;

            if (Math.Abs(end.X - abt.X) < factor1 && Math.Abs(end.Y - abt.Y) < factor1)
			{
				Stop();
				Face();
				return;
			}

			var pitchPos = Pitch.Instance(Parent).Position.Copy();
			pitchPos.X += PitchDescription.PITCH_WIDTH / 2;
			pitchPos.Y += PitchDescription.PITCH_LENGTH / 2;
			var d = Position.Sub(pitchPos).Length();
			var d1 = end.Sub(pitchPos).Length();
			// d < d1 means the target lies further from the pitch centre than the player does.
			if (d < d1 && !Ball.Instance(Parent).Bounced && Ball.Instance(Parent).Velocity.Z > 0.5f)
				factor *= 0.9f;
            if (mode == GameInstance.GameMode.Beach)
                factor *= 0.9f;

            Reset();
            
			Moving = true;

            sourcePosition = abt;
			targetPosition = end;
            // The direction is normalised, so speed depends only on factor: a factor of 3 moves 3
            // units per unit of ratio.
            Velocity = end.Sub(abt).Normalize().Multiply(factor);

            var oanim = animation;

			{ 
				if (!animation.StartsWith("dive")) {
					switch (role)
					{
						case PlayerRole.Fielder:
						case PlayerRole.Keeper:
						case PlayerRole.Bowler:
							if (Math.Abs(velocity.X) >= Math.Abs(velocity.Y))
							{
								if (velocity.X <= 0) {
									animation = "run_left";
									RepeatAnimation = true;
								} else {
									animation = "run_right";
									RepeatAnimation = true;
								}
							}
							else
							{
								if (velocity.Y <= 0) {
									animation = "run_up";
									RepeatAnimation = true;
								} else {
									animation = "run_down";
									RepeatAnimation = true;
								}
							}

							AnimatedModel model = null;
							if (role == PlayerRole.Fielder) {
								model = ModelCache.FetchModel("fielder");
								if (model != null) {
									animation = "run";
									RepeatAnimation = true;
								}
							} else if (role == PlayerRole.Keeper) {
								model = ModelCache.FetchModel("keeper");
								if (model != null) {
									animation = "run";
									RepeatAnimation = true;
								}
							} else if (role == PlayerRole.Bowler) {
								model = ModelCache.FetchModel("bowler");
								if (model != null) {
									animation = "run";
									RepeatAnimation = true;
								}
							}

							break;
					}
				}
			}

            AnimationDone = false;
            RepeatAnimation = true;
            targetAnimation = animation;

			// A batsman moving during a shot sub-state plays the shot animation once rather than
			// looping it.
			if (role == PlayerRole.Batsman) {
				if (subState.ToString().ToLower().IndexOf("shot") != -1) {
					RepeatAnimation = false;
				}
			}

            // When the name changed, the frame is wrapped into the new animation's range: frame 12
            // under an 8-frame animation becomes 4. The sprite lookup is used when the role's
            // model is not loaded.
            if (animation.CompareTo(oanim) != 0) {
				AnimatedModel model = null;
				if (role == PlayerRole.Fielder) {
					model = ModelCache.FetchModel("fielder");
				} else if (role == PlayerRole.Batsman) {
					model = ModelCache.FetchModel("batsman");
				} else if (role == PlayerRole.Keeper) {
					model = ModelCache.FetchModel("keeper");
				} else if (role == PlayerRole.Bowler) {
					model = ModelCache.FetchModel("bowler");
				}

				if (model == null) {
					frame = frame % SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount;
				} else {
					frame = frame % model.Animations[animation].Frames.Count;
				}
			}
        }

        /// <summary>
        /// Walks toward end at factor divided by ms per unit of ratio, so a factor of 2 with ms of
        /// 4 gives 0.5. walk_up is used when moving toward negative Y, and walk otherwise. A
        /// batsman's frame restarts when it lies beyond the new animation's length.
        /// </summary>
        public void WalkTo(float ms, Vector3D end, float factor, GameInstance.GameMode mode)
        {
            if (mode == GameInstance.GameMode.Beach)
                factor *= 0.9f;

            Reset();

            Moving = true;

            sourcePosition = abt;
			targetPosition = end;
            Velocity = end.Sub(abt).Normalize().Multiply(factor/ms);

			string s;
			if (velocity.Y < 0) {
				s = "walk_up";
			} else {
				s = "walk";
			}
            animation = s;
            AnimationDone = false;
            RepeatAnimation = true;
            targetAnimation = animation;

			AnimatedModel model = null;
			if (role == PlayerRole.Batsman) {
				model = ModelCache.FetchModel("batsman");
				if (model != null && frame >= model.Animations[animation].Frames.Count) {
					Frame = 0;
				}
			}
        }

		/// <summary>
		/// Works like WalkTo, but picks walk_left or walk_right from the sign of X.
		/// </summary>
		public void WalkInto(float ms, Vector3D end, float factor, GameInstance.GameMode mode)
        {
            if (mode == GameInstance.GameMode.Beach)
                factor *= 0.9f;

            Reset();

            Moving = true;

            sourcePosition = abt;
			targetPosition = end;
			Velocity = end.Sub(abt).Normalize().Multiply(factor/ms);

			string s;
			if (velocity.X < 0) {
				s = "walk_left";
			} else {
				s = "walk_right";
			}
            animation = s;
            AnimationDone = false;
            RepeatAnimation = true;
            targetAnimation = animation;

			AnimatedModel model = null;
			if (role == PlayerRole.Batsman) {
				model = ModelCache.FetchModel("batsman");
				if (model != null && frame >= model.Animations[animation].Frames.Count) {
					Frame = 0;
				}
			}
        }

		/// <summary>
		/// Starts a dive toward end. A target within 16 units horizontally and lower than 32
		/// becomes an ordinary MoveTo at factor2. Horizontal speed scales by factor and vertical
		/// speed by factor3. The end vector passed in is changed in place.
		/// </summary>
		public void DiveTo(float ms, Vector3D end, float factor, GameInstance.GameMode mode, GameInstance Parent, float factor2 = 1) {
            if (animation.IndexOf("dive") != -1)
                return;

			var xx = end.X - abt.X;
			var yy = end.Y - abt.Y;
			if (Math.Sqrt(xx * xx + yy * yy) < 16 && end.Z < 32) {
				MoveTo(ms, end, factor2, mode, Parent);
				return;
			}

            Reset();

            Moving = true;

			sourcePosition = abt;
			targetPosition = end;

			divePosition = abt.Copy();

			float factor3 = 1;
			// Higher targets rise faster: factor3 is the height, capped at 30, divided by 10, so
			// 20 gives 2 and 50 gives 3. The target's X is nudged 1 unit in the ball's X
			// direction. Targets of 4 or lower are flattened to the ground.
			if (end.Z > 4) {
				factor3 = Math.Min(30, end.Z) / 10;
				if (Ball.Instance(Parent).Velocity.X < 0) {
					end.X -= 1;
				} else if (Ball.Instance(Parent).Velocity.X > 0) {
					end.X += 1;
				}
			} else {
				end.Z = 0;
			}

            velocity = end.Sub(abt).Normalize();
            velocity.X *= factor;
            velocity.Y *= factor;
			velocity.Z *= factor3;

            diveVector = velocity.Copy();

			// Targets above 5 count as in the air.
			inAir = false;
			if (end.Z > 5) {
				inAir = true;
			}

			var pitchPos = Pitch.Instance(Parent).Position.Copy();
			pitchPos.X += PitchDescription.PITCH_WIDTH / 2;
			pitchPos.Y += PitchDescription.PITCH_LENGTH / 2;

			var oanim = animation;

				// A run animation is chosen first, as in MoveTo; the sheet checks below then
				// replace it with dive where the sheet allows.
				if (!animation.StartsWith("dive")) {
					switch (role) {
						case PlayerRole.Fielder:
						case PlayerRole.Keeper:
						case PlayerRole.Bowler:
							if (Math.Abs(velocity.X) >= Math.Abs(velocity.Y))
							{
								if (velocity.X <= 0)
								{
									animation = "run_left";
									RepeatAnimation = true;
								}
								else
								{
									animation = "run_right";
									RepeatAnimation = true;
								}
							}
							else
							{
								if (velocity.Y <= 0) {
									animation = "run_up";
									RepeatAnimation = true;
								} else {
									animation = "run_down";
									RepeatAnimation = true;
								}
							}

							AnimatedModel model = null;
							if (role == PlayerRole.Fielder) {
								model = ModelCache.FetchModel("fielder");
								if (model != null) {
									animation = "run";
									RepeatAnimation = true;
								}
							} else if (role == PlayerRole.Keeper) {
								model = ModelCache.FetchModel("keeper");
								if (model != null) {
									animation = "run";
									RepeatAnimation = true;
								}
							} else if (role == PlayerRole.Bowler) {
								model = ModelCache.FetchModel("bowler");
								if (model != null) {
									animation = "run";
									RepeatAnimation = true;
								}
							}
							break;
					}
				}

            AnimationDone = false;
            RepeatAnimation = true;
			targetAnimation = animation;

			// The frame restarts only when the name changed.
			if (animation.CompareTo(oanim) != 0) {
				Frame = 0;
			}

            // Keeper sheets always dive, in either direction, from frame 0 and looping.
            if (sheet.StartsWith("keeper"))
            {
                if (Velocity.X < 0)
                {
					frame = 0;
					animation = "dive";
                    animationDone = false;
                    RepeatAnimation = true;
                }
                else
                {
					frame = 0;
					animation = "dive";
                    animationDone = false;
                    RepeatAnimation = true;
                }
				AnimatedModel model = null;
				if (role == PlayerRole.Keeper) {
					model = ModelCache.FetchModel("keeper");
					if (model != null) {
						animation = "dive";
                        animationDone = false;
                        RepeatAnimation = true;
					}
				}
			} else if (!sheet.StartsWith("bowler") && !sheet.StartsWith("batsman")) {
                // On sheets other than bowler and batsman, fielders and keepers dive and bowlers
                // run, whether or not the field position is a slip.
                if (fieldPosition != null && fieldPosition.IndexOf("slip") != -1)
                {
                    if (role == PlayerRole.Fielder)
                    {
                        animation = "dive";
                        animationDone = false;
                        RepeatAnimation = true;
                    }
                    else if (role == PlayerRole.Keeper)
                    {
                        animation = "dive";
                        animationDone = false;
                        RepeatAnimation = true;
                    }
                    else if (role == PlayerRole.Bowler)
                    {
                        animation = "run";
                        RepeatAnimation = true;
                    }
                }
                else
                {
                    if (role == PlayerRole.Fielder)
                    {
                            animation = "dive";
                            animationDone = false;
                            RepeatAnimation = true;
                    }
                    else if (role == PlayerRole.Keeper)
                    {
                        animation = "dive";
                        animationDone = false;
                        RepeatAnimation = true;
                    }
                    else if (role == PlayerRole.Bowler)
                    {
                        animation = "run";
                        RepeatAnimation = true;
                    }
                }
            }
        }

        /// <summary>
        /// throwDir, when set, decides which way Render turns the thrower. Render fills catchDir
        /// from the latest replay direction for pick, catch and fumble animations, and clears it
        /// outside them; AddReplay also clears it on each new snapshot.
        /// </summary>
        public Vector3D throwDir = null;
		public Vector3D catchDir = null;

		/// <summary>
		/// Multiplies the timer advance in Update, never by less than 1; SwitchAnimation resets it
		/// to 1.
		/// </summary>
		public float SpeedUp = 1;

        public bool Moving
        {
			get { return moving; }
			set { moving = value; }
        }

        public float MaxTimer
        {
            get { return maxTimer; }
            set { maxTimer = value; }
        }

        /// <summary>
        /// With no instance, only the name is stored. Otherwise stump and fumble names force a stop
        /// first. For non-umpires, SwitchAnimation then runs unless IgnoreSwitch is set, and it may
        /// replace the assigned name with one derived from the state. A frame outside the new
        /// animation's range restarts at 0.
        /// </summary>
        public override string Animation
        {
            get { return animation; }
            set { 
				if (instance == null) {
					animation = value;
					return;
				}

				if (value.IndexOf("stump") != -1 || value.IndexOf("fum") != -1) {
					ForceStop();
				}

				animation = value;
				AnimationDone = false;
				if (role != PlayerRole.Umpire && !IgnoreSwitch) {
					SwitchAnimation();
				}
				if (frame >= Frames || frame < 0)
					Frame = 0;
			}
        }

        public float Timer
        {
			get { return timer; }
			set { timer = value; }
        }

        /// <summary>
        /// Stops movement and returns to a resting animation, unless the current animation is a
        /// dive, catch, stump, fumble, high five or celebration, which are left to finish. It saves
        /// prevState and resets state and sub-state, then picks waiting if the role's model has it,
        /// or base otherwise. Fielding roles then get pose about one time in four and idle
        /// otherwise, and batsmen get an idle name. The role's model must be loaded.
        /// </summary>
        public void ForceStop()
        {
            if (animation.IndexOf("dive") != -1 || animation.IndexOf("catch") != -1 || animation.IndexOf("stump") != -1 || animation.IndexOf("fumble") != -1 || animation.IndexOf("high5") != -1 || animation.IndexOf("celebrate") != -1)
                return;
			prevState = state;

            state = PlayerState.Waiting;
			subState = PlayerSubState.DirectionNorth;
            repeatAnimation = false;
            AnimationDone = true;
			animation = "waiting";
            AnimatedModel model = null;
			if (role == PlayerRole.Fielder) {
				model = ModelCache.FetchModel("fielder");
			} else if (role == PlayerRole.Keeper) {
				model = ModelCache.FetchModel("keeper");
			} else if (role == PlayerRole.Bowler) {
				model = ModelCache.FetchModel("bowler");
			} else if (role == PlayerRole.Batsman) {
				model = ModelCache.FetchModel("batsman");
			} else if (role == PlayerRole.Umpire) {
				model = ModelCache.FetchModel("umpire");
			}

			if (!model.Animations.ContainsKey(animation))
				animation = "base";

			// Fielding roles end up on pose or idle, whatever the step above chose.
			if (role == PlayerRole.Bowler || role == PlayerRole.Keeper || role == PlayerRole.Fielder) {
				animation = Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.75 ? "pose" : "idle";
				RepeatAnimation = false;
			}

            if (role == PlayerRole.Batsman && animation.IndexOf("idle") == -1 && animation.IndexOf("walk") == -1 && animation.IndexOf("run") == -1)
            {
				animation = Instance != null && Instance.IsFacing(Name) ? (playedShot ? "idle4" : "idle") : (Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.75 ? "idle3" : "idle2");
            }

            // Clears movement, so Update neither moves nor re-aims the player.
            velocity = new Vector3D();
            targetPosition = null;
            moving = false;
            timer = 0;
            Frame = 0;
			Face();
        }

        public bool IsSpinner()
        {
            return PlayerDescriptionManager.Instance.List[Name].Type == PlayerDescription.BowlerType.OffSpin || PlayerDescriptionManager.Instance.List[Name].Type == PlayerDescription.BowlerType.LegSpin;
        }

        /// <summary>
        /// Reference equality with the instance's current bowler.
        /// </summary>
        public bool IsBowler() {
            return Instance.Bowler == this;
        }

        public bool IsKeeper()
        {
            return Instance.WicketKeeper == this;
        }

        public bool IsPickingUp()
        {
            return animation.IndexOf("pick") != -1 || animation.IndexOf("catch") != -1;
        }

        /// <summary>
        /// A dive counts only while the player is still moving.
        /// </summary>
        public bool IsDiving()
        {
            return Animation.IndexOf("div") != -1 && Moving;
        }

        /// <summary>
        /// A softer stop than ForceStop. Animations whose names contain any listed word, such as
        /// idle, throw or catch, are left completely alone, velocity included. Others become pose
        /// or idle for fielding roles and an idle name for batsmen; fumble sub-states return to
        /// Waiting; and movement, timer and frame are cleared.
        /// </summary>
        public override void Stop()
        {
			
            if (animation.IndexOf("no") == -1 && animation.IndexOf("pose") == -1 && animation.IndexOf("idle") == -1 && animation.IndexOf("div") == -1 && animation.IndexOf("throw") == -1 && animation.IndexOf("pick") == -1 && animation.IndexOf("catch") == -1 && animation.IndexOf("appeal") == -1 && animation.IndexOf("fumble") == -1 && animation.IndexOf("stump") == -1 && animation.IndexOf("high5") == -1 && animation.IndexOf("celebrate") == -1)
            { 
			prevState = state;
			RepeatAnimation = false;

            AnimationDone = true;
				if (role == PlayerRole.Bowler || role == PlayerRole.Keeper || role == PlayerRole.Fielder) {
					animation = Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.75 ? "pose" : "idle";
					RepeatAnimation = false;
				}

            if (role == PlayerRole.Batsman && animation.IndexOf("idle") == -1 && animation.IndexOf("walk") == -1 && animation.IndexOf("run") == -1)
            {
				animation = Instance != null && Instance.IsFacing(Name) ? (playedShot ? "idle4" : "idle") : (Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.75 ? "idle3" : "idle2");
            }
            if (subState == PlayerSubState.FumbleLow || subState == PlayerSubState.FumbleHigh)
            {
                subState = PlayerSubState.DirectionNorth;
                state = PlayerState.Waiting;
            }

                velocity = new Vector3D();
                targetPosition = null;
                moving = false;
                timer = 0;
			Frame = 0;
				Face();
            }
        }

        public bool AnimationDone
        {
	        get { return animationDone; }
	        set { animationDone = value; }
		}

        public int Frame
        {
	        get { return frame; }
	        set { frame = value; }
		}

		/// <summary>
		/// Frame count of the current animation in the role's 3D model, or 0 when the model has no
		/// such animation. The model must be loaded.
		/// </summary>
		public override int Frames {
			get { 
				AnimatedModel model = null;
				if (role == PlayerRole.Fielder) {
					model = ModelCache.FetchModel("fielder");
				}
				if (role == PlayerRole.Keeper) {
					model = ModelCache.FetchModel("keeper");
				}
				if (role == PlayerRole.Batsman) {
					model = ModelCache.FetchModel("batsman");
				}
				if (role == PlayerRole.Umpire) {
					model = ModelCache.FetchModel("umpire");
				}
				if (role == PlayerRole.Bowler) {
					model = ModelCache.FetchModel("bowler");
				}

				if (model.Animations.ContainsKey(animation))
					return model.Animations[animation].Frames.Count;
				return 0;
			}
		}
			
		/// <summary>
		/// Set while Update's body runs, so a nested call returns at once.
		/// </summary>
		public bool Updating = false;

		/// <summary>
		/// Advances one tick scaled by ratio. It steers and moves the player, picks a frame time
		/// for the current animation, steps the frame when the timer reaches that time, and handles
		/// finished animations. It returns early when UpdateSheets fails or when a finished
		/// non-dive animation has nothing left to do.
		/// </summary>
		public override void Update(float ratio, bool constrain = false) {
			if (Updating) {
				return;
			}

			// Only dives leave the ground.
			if (animation.IndexOf("div") == -1) {
				abt.Z = 0;
			}

			if (!UpdateSheets(true)) return;

			// A still player in a wait or pose animation, with no idle in its name, is held on
			// frame 0.
			if (!moving && animation.IndexOf("idle") == -1 && (animation.IndexOf("wait") != -1 || animation.IndexOf("pose") != -1) && (velocity == null || velocity.Length() == 0))
				Frame = 0;
			// Finished animations stop updating, except dives and a batsman who is moving.
			if ((animationDone && !animation.StartsWith("div")) && !(role == PlayerRole.Batsman && moving)) return;

			Updating = true;

			Teardown.FailSoftly(() => {

				// Only fielders and umpires are re-aimed toward the target each tick, and fielders
				// move at least at their FieldSpeed unless constrain is set. A fielder at speed
				// 0.5 with a FieldSpeed of 1.2 heads for the target at 1.2.
				if (moving && targetPosition != null && !animation.StartsWith("div") && (role != PlayerRole.Bowler && role != PlayerRole.Keeper && role != PlayerRole.Batsman)) {
					float speed = velocity.Length();
					if (role == PlayerRole.Batsman && speed < 0.01f && state == PlayerState.Running) {
						var runSpeed = PlayerDescriptionManager.Instance.List[Name].PitchSpeed;
						if (speed < runSpeed) {
							speed = runSpeed;
						}
					} else if (role == PlayerRole.Fielder && !constrain) {
						var runSpeed = PlayerDescriptionManager.Instance.List[Name].FieldSpeed;
						if (speed < runSpeed) {
							speed = runSpeed;
						}
					}
					velocity = targetPosition.Sub(abt);
					velocity = velocity.Normalize();
					velocity = velocity.Multiply(speed);
				}

				if (role == PlayerRole.Batsman && !moving) {
					if (velocity == null) velocity = new Vector3D(0, 0, 0);
					else velocity.X = velocity.Y = velocity.Z = 0;
				}

				// The timer advances by ratio, and faster when SpeedUp is above 1.
				timer += ratio * Math.Max(1, SpeedUp);
				// A grounded, non-rising dive slides to a halt, losing 2.5% of its velocity per
				// tick; after 28 ticks, about 49% remains. An airborne keeper keeps 99% per tick.
				if (animation.StartsWith("dive")) {
					float slideFactor = 1;
					if (abt.Z <= 0 && velocity.Z <= 0) {
						if (role == PlayerRole.Keeper) {
							slideFactor = 0.975f;
						} else {
							slideFactor = 0.975f;
						}
					} else if (abt.Z > 0 && role == PlayerRole.Keeper) {
						slideFactor = 0.99f;
					}

					if (animation.CompareTo("dive_left") == 0 || animation.CompareTo("dive_right") == 0) {
						Velocity = velocity.Multiply(slideFactor);
					} else {
						Velocity = velocity.Multiply(slideFactor);
					}
				}

				// Above the ground, the vector from ApplyGravity(0.0982f), scaled by ratio, is
				// added to the velocity, except during the Bowl sub-state.
				if (SubState != PlayerSubState.Bowl) {
					if (Position.Z > 0) {
						Velocity = velocity.Add(Physics.Physics.ApplyGravity(0.0982f).Multiply(ratio));
					}
				}

				// The ground clamps the height and the vertical speed at 0.
				if (Position.Z < 0) {
					Position.Z = 0;
					velocity.Z = 0;
				}

				var stepStart = abt.Copy();
				var positionBefore = Position.Copy();

				// PreviousPosition is updated only for steps longer than 1 unit, so slow steps
				// keep the older point.
				Position = Position.Add(velocity.Multiply(ratio));
				if (Position.Sub(positionBefore).Length() > 1) {
					PreviousPosition = positionBefore;
				}

				// between flags an overshoot: the step ended further from the target than it
				// began, measured in X and Y. Starting 1 unit short with a 3-unit step ends 2
				// past, so between is true. Batsmen skip this test.
				bool between = false;
				if (targetPosition != null && role != PlayerRole.Batsman)
				{
					// vector from sourcepos -> target pos
					var p1 = stepStart.Copy();
					p1.Z = 0;
					var p3 = abt.Copy();
					p3.Z = 0;
					var t = targetPosition.Copy();
					t.Z = 0;

					var d1 = p1.Sub(t).Length();
					var d2 = p3.Sub(t).Length();
					if (d2 > d1) {
						between = true;
					}
				}

				if (role != PlayerRole.Umpire)
            {
					// Non-umpires outside a shot or bowl stop within 1 unit of the target or on an
					// overshoot; a diver stops only once grounded and slower than 1.
					if (subState.ToString().ToLower().IndexOf("shot") == -1 && subState != PlayerSubState.Bowl && moving && targetPosition != null) {
						if ((abt.Sub(targetPosition).Length() < (role == PlayerRole.Batsman ? 1 : 1))
					       || between)
					    {
							if (!Animation.StartsWith("div") || !(abt.Z > 0))
						    {
							if (!Animation.StartsWith("div") || Velocity.Length() < 1)
								{
								Velocity = Vector3D.Zero;
						        targetPosition = null;
						        Stop();
								}
						    }
					    }
					}
					// A dive that has landed and slowed below 0.25 horizontally turns into
					// dive_stand for fielders and keepers. Other roles, or a finished stand, go
					// back through SwitchAnimation.
					if (moving && animation.StartsWith("div") && abt.Z < 1 && velocity.Z <= 0 && Math.Sqrt(velocity.X * velocity.X + velocity.Y * velocity.Y) < 0.25) {
						if (animation != "dive_stand" && (role == PlayerRole.Fielder || role == PlayerRole.Keeper)) {
							animation = "dive_stand";
							Frame = 0;
							RepeatAnimation = false;
							AnimationDone = false;
							velocity = Vector3D.Zero;
							Stop();
						} else if (!animation.Contains("stand") || animationDone) {
							SwitchAnimation();
						}
					} else if (animation.StartsWith("div") && animation.Contains("stand") && animationDone) {
						SwitchAnimation();
					}
            }

			// The model is null when the role's model is not loaded; the sprite sheet is then used
			// below.
			AnimatedModel model = null;
				if (role == PlayerRole.Fielder) {
					model = ModelCache.FetchModel("fielder");
				}
				if (role == PlayerRole.Keeper) {
					model = ModelCache.FetchModel("keeper");
				}
				if (role == PlayerRole.Batsman) {
					model = ModelCache.FetchModel("batsman");
				}
				if (role == PlayerRole.Umpire) {
					model = ModelCache.FetchModel("umpire");
				}
				if (role == PlayerRole.Bowler) {
					model = ModelCache.FetchModel("bowler");
				}
				// frameTime is the number of timer units per frame, so a larger value means slower
				// playback; maxTimer is the default when no rule below applies.
				var frameTime = maxTimer;
				if (role == PlayerRole.Batsman) {
					if (model != null && model.Animations.ContainsKey(animation)) {
						var mid = model.Animations[animation].Frames.Count / 2;
						float offset = 0f;
						if (animation.IndexOf("hit") != -1) {
							if (frame < mid) {
								offset = -35f / (mid + 1);
							} else {
								offset = 35f / (mid + 1);
							}
						} else {
							if (mid + 2 == frame) {
								offset = 30f;
							} else if (frame < mid + 2) {
								offset = -100f / (mid + 1);
							}
						}

						// Batsman hit reactions run quickly in their first half, at 4, and slowly
						// in the second, at 15.
						if (animation.IndexOf("hit") != -1) {
							if (frame < mid) {
								frameTime = 4;
							} else {
								frameTime = 15;
							}
						} else if (SubState.ToString().ToLower().IndexOf("shot") != -1) {
							// Shots are paced by thirds. Frame and Frames are integers, so each
							// quotient is whole: with 9 frames, sp is 0 for frames 0 to 2, 0.5 for
							// 3 to 5 and 1 for 6 to 8, giving frame times of 3, 3.5 and 4.
							float sp = 0;
							if (Frame < Frames / 3) {
								sp = Frame / (Frames / 3);
								sp *= 0.5f;
							} else if (Frame < Frames * 2 / 3) {
								sp = (Frame - Frames / 3) / (Frames / 3);
								sp = 0.5f + sp * 0.5f;
							} else {
								sp = (Frame - Frames * 2 / 3) / (Frames / 3);
								sp = 1f - sp * 0.5f;
							}

							frameTime = 3 + 1 * sp;
						} else {
							frameTime = 4;
						}
					} else {
						var mid = Frames / 2;
						float offset = 0f;
						if (mid + 2 == frame) {
							offset = 30f;
						} else if (frame < mid + 2) {
							if (animation.IndexOf("reverse") == -1) {
								offset = -60f / (mid + 1);
							} else {
								offset = -80f / (mid + 1);
							}
						}

						const float orig = 4;
						int shotOffset = 12;

						if (Ball.Instance(Instance).State == Ball.BallState.Hit && animation.IndexOf("defense") == -1) {
							offset = -((float)shotOffset * 0.75f);
						}

						if (animation.IndexOf("leave") != -1 || animation.IndexOf("duck") != -1) {
							shotOffset = 10;
						}

						if (Frames != -1 && SubState.ToString().ToLower().IndexOf("shot") != -1) {
							frameTime = ((float)shotOffset + offset);
							float sp = 0;
							if (Frame < Frames / 3) {
								sp = Frame / (Frames / 3);
								sp *= 0.5f;
							} else if (Frame < Frames * 2 / 3) {
								sp = (Frame - Frames / 3) / (Frames / 3);
								sp = 0.5f + sp * 0.5f;
							} else {
								sp = (Frame - Frames * 2 / 3) / (Frames / 3);
								sp = 1f - sp * 0.5f;
							}

							frameTime = orig * sp;
						} else {
							frameTime = orig;
						}

						if (SubState.ToString().ToLower().IndexOf("shot") != -1) {
							float fa = 0.75f;
							frameTime *= fa;
						}
					}

					// A batsman's walk_left frames are fixed at 1.5.
					if (animation.IndexOf("walk_left") != -1) {
						frameTime = 1.5f;
					}
				} else if (role == PlayerRole.Fielder || role == PlayerRole.Keeper || role == PlayerRole.Bowler) {
					// For fielding roles, earlier tests win, so idle_stump is matched before stump
					// and catch_reverse before catch. Dive stand-ups and throws speed up with
					// accuracy: a throw at accuracy 80 takes 1.75 - 0.55 * 0.8 = 1.31 before the
					// 0.75 factor below.
					if (animation.IndexOf("idle_stump") != -1) {
						frameTime = 6;
					} else if (animation.IndexOf("fumble") != -1) {
						frameTime = 2.5f;
					} else if (animation.IndexOf("stump") != -1) {
						frameTime = 2f;
					} else if (animation.IndexOf("celebrate") != -1) {
						frameTime = 2;
					} else if (animation.IndexOf("pick") != -1) {
						frameTime = 1.75f;
					} else if (animation.IndexOf("catch_reverse") != -1) {
						frameTime = 2.5f;
					} else if (animation.IndexOf("catch") != -1) {
						frameTime = 1;
					} else if (animation.IndexOf("throw") == -1 && animation.IndexOf("dive") == -1) {
						frameTime = 3;
					} else if (animation.IndexOf("dive_stand") != -1) {
						frameTime = 6 - 1.5f * (Name != null && PlayerDescriptionManager.Instance.List.ContainsKey(Name) ? (PlayerDescriptionManager.Instance.List[Name].Accuracy / 100f) : 0);
					} else if (animation.IndexOf("dive") != -1) {
						// Dives slow down as they go: frame 5 of 10 takes 2.5 * 1.5 = 3.75.
						frameTime = 2.5f * (1 + (float)frame / Frames);
					} else if (animation.IndexOf("throw") != -1) {
						frameTime = 1.75f - 0.55f * (Name != null && PlayerDescriptionManager.Instance.List.ContainsKey(Name) ? (PlayerDescriptionManager.Instance.List[Name].Accuracy / 100f) : 0);
					} else if (Velocity != null && Velocity.Length() > 0) {
						frameTime = Math.Max(1, (3f - Velocity.Length()) * 10);
					} else {
						frameTime = 1;
					}

					// All fielding-role times are then cut to three quarters, so the 1.31 throw
					// becomes about 0.98.
					float ws = 0.75f;
					frameTime *= ws;
				}

				// Bowlers then replace that value outright. A fast delivery at an ActualSpeed of
				// 150 takes 2.75 - 0.25 = 2.5, and other deliveries at 100 take 4.75. The speed is
				// the active bowler's.
				if (role == PlayerRole.Bowler) {
					if (animation.IndexOf("pick") != -1) {
						frameTime = 2.5f;
					} else if (animation.IndexOf("catch_reverse") != -1) {
						frameTime = 2.5f;
					} else if (animation.IndexOf("catch") != -1) {
						frameTime = 1;
					} else if (animation.IndexOf("bowl_fast") != -1) {
						frameTime = 2.75f - 0.25f * PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualSpeed / 150;
					} else if (animation.IndexOf("bowl") != -1) {
						frameTime = 5f - 0.25f * PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualSpeed / 100;
					} else if (animation.IndexOf("runup_fast") != -1) {
						frameTime = 2.75f;
					} else if (animation.IndexOf("throw") == -1 && animation.IndexOf("dive") == -1) {
						frameTime = 4f;
					} else if (animation.IndexOf("dive") != -1) {
						frameTime = 5f;
					} else {
						frameTime = 1f;
					}
				}

				// Any bowl animation ramps by thirds: the frame time minus 1, plus the stepped sp.
				// A fast delivery at 2.5 therefore runs at 1.5, 2 and 2.5.
				if (animation.IndexOf("bowl") != -1) {
					float sp = 0;
					if (Frame < Frames / 3) {
						sp = Frame / (Frames / 3);
						sp *= 0.5f;
					} else if (Frame < Frames * 2 / 3) {
						sp = (Frame - Frames / 3) / (Frames / 3);
						sp = 0.5f + sp * 0.5f;
					} else {
						sp = (Frame - Frames * 2 / 3) / (Frames / 3);
						sp = 1f - sp * 0.5f;
					}

					frameTime = (frameTime - 1) + 1 * sp;
				}

				// These fixed values override everything above: run 2.5, high five 3, and
				// celebrations 5, with frames 14 and 15 held at 100. Umpires get 2.5, applied last
				// of all.
				if (animation == "run") {
	            	frameTime = 2.5f;
	        	}

				if (animation.IndexOf("high5") != -1) {
					frameTime = 3f;
				}

				if (animation.IndexOf("celebrate") != -1) {
					if (frame >= 14 && frame <= 15) {
						frameTime = 100;
					} else { 
						frameTime = 5;
					}
				}

				if (role == PlayerRole.Umpire) {
					frameTime = 2.5f;
				}

				// Stored so that Render and UpdateBoundingBox interpolate with the same frame
				// time.
				maxTimer = frameTime;
				var previousFrame = frame;

				// Wraps a frame left over from another animation into this one's range before
				// stepping.
				if (model != null && model.Animations.ContainsKey(animation)) {
					frame = frame % model.Animations[animation].Frames.Count;
				} else if (SpritesheetManager.Instance.FindSpriteSheet(sheet) && frame > SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount - 1) {
					frame = frame % SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount;
				}

				// A still fielding player in a plain animation, one not excluded by this list, is
				// marked done; a stopped plain dive becomes dive_stand.
				if (!moving) {
			    	if (role == PlayerRole.Fielder || role == PlayerRole.Bowler || role == PlayerRole.Keeper) {
						if (animation.IndexOf("no") == -1 && animation.IndexOf("pose") == -1 && animation.IndexOf("throw") == -1  && animation.IndexOf("pick") == -1 && animation.IndexOf("catch") == -1 && animation.IndexOf("appeal") == -1 && animation.IndexOf("idle") == -1 && animation.IndexOf("celebrate") == -1 && animation.IndexOf("stump") == -1 && animation.IndexOf("fumble") == -1  && animation.IndexOf("high5") == -1 && animation.IndexOf("celebrate") == -1) {
							AnimationDone = true;
							
							if (animation == "dive") {
								if (animation != "dive_stand" && (role == PlayerRole.Fielder || role == PlayerRole.Keeper)) {
									animation = "dive_stand";
									Frame = 0;
									RepeatAnimation = false;
									AnimationDone = false;
									velocity = Vector3D.Zero;
									Stop();
								} else if (!animation.Contains("stand") || animationDone) {
									SwitchAnimation();
								}
							}
							if (subState == PlayerSubState.FumbleLow || subState == PlayerSubState.FumbleHigh)
								subState = PlayerSubState.DirectionNorth;
						}
                }
		    }

				// A batsman whose frame wraps to 0 after a shot, duck or leave animation finishes
				// it and returns to Waiting with the DirectionSouth sub-state.
				if (role == PlayerRole.Batsman && frame == 0 && previousFrame != 0) {
					if (animation.IndexOf("shot") != -1 || animation.IndexOf("duck") != -1 || animation.IndexOf("leave") != -1) {
						AnimationDone = true;
						subState = PlayerSubState.DirectionSouth;
						state = PlayerState.Waiting;
					}
				}

                // A pose holds on its frame for practically ever.
                if (animation == "pose") {
                    frameTime = 100000f;
                }
				
            // Steps one frame when the timer reaches the frame time. Past the end, a non-repeating
            // idle, any dive and an umpire's animation hold the last frame; everything else wraps
            // to 0. The sprite path has no idle rule.
            if (!animationDone && timer >= frameTime)
            {
                timer = 0;

					if (model != null) {
						if (model.Animations.ContainsKey(animation)) {
							frame ++;
							if (frame >= model.Animations[animation].Frames.Count) {
								if (animation.IndexOf("idle") != -1 && !RepeatAnimation) {
									Frame = model.Animations[animation].Frames.Count - 1;
								} else if (animation.IndexOf("dive") == -1 && role != PlayerRole.Umpire) {
									Frame = 0;
								} else {
									Frame = model.Animations[animation].Frames.Count - 1;
								}
							}
						}
					} else {
                    frame++;
						if (frame >= SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount) {
						if (animation.IndexOf("dive") == -1 && role != PlayerRole.Umpire)
							Frame = 0;
						else
							Frame = SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount - 1;
					}
					}

				// The last frame comes from the model when it has this animation, otherwise from
				// the sprite sheet.
				int lastFrame = model != null ? (model.Animations.ContainsKey(animation) ? model.Animations[animation].Frames.Count - 1 : -1) : SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount - 1;
				// A non-repeating animation at its first or last frame is done. Action animations
				// such as pick, catch, throw or celebrations then call Stop; dives and idles do
				// not.
				if (frame == 0 || frame == lastFrame) {
                    if (!repeatAnimation)
                    {
						AnimationDone = true;
						if (animation.IndexOf("idle") == -1) {
							if (subState == PlayerSubState.FumbleLow || subState == PlayerSubState.FumbleHigh)
								subState = PlayerSubState.DirectionNorth;

							if (animation.IndexOf("div") == -1) {
							if (animation.IndexOf("pick") != -1 || animation.IndexOf("catch") != -1 || animation.IndexOf("throw") != -1 || animation.IndexOf("appeal") != -1 || animation.IndexOf("stump") != -1 || animation.IndexOf("celebrate") != -1 || animation.IndexOf("fumble") != -1 || animation.IndexOf("high5") != -1 || animation.IndexOf("celebrate") != -1) {
								Stop();
							}
							}
					}
                    }
                }
            }
				// A repeating animation never stays done: the flag is cleared and the tick ends
				// before the handling below.
				if (animationDone && repeatAnimation) {
				animationDone = false;
				return;
			}

            // A finished action animation returns non-umpires to base, or to pose or idle for
            // fielding roles, and Stop then runs in every case. A batsman who is still not idle,
            // walking or running goes back to Waiting with an idle name. Otherwise his state is
            // set again through the properties, keeping Waiting or Waiting2 and mapping anything
            // else to Waiting3.
            if (animationDone)
            {
					if (animation.IndexOf("idle") == -1 &&
					    (animation.IndexOf("throw") != -1 || animation.IndexOf("catch") != -1 || animation.IndexOf("pick") != -1 || animation.IndexOf("appeal") != -1 || animation.IndexOf("stump") != -1 || animation.IndexOf("fumble") != -1 || animation.IndexOf("high5") != -1 || animation.IndexOf("celebrate") != -1)) {
					if (role != PlayerRole.Umpire) {
						animation = "base";

						if (role == PlayerRole.Fielder || role == PlayerRole.Keeper || role == PlayerRole.Bowler) {
							animation = Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.75 ? "pose" : "idle";
							RepeatAnimation = false;
						}
					}
					}
					Stop();

                if (role == PlayerRole.Batsman && animation.IndexOf("idle") == -1 && animation.IndexOf("walk") == -1 && animation.IndexOf("run") == -1)
                {
					prevState = state;
                    SubState = PlayerSubState.DirectionNorth;
                    State = PlayerState.Waiting;
                    RepeatAnimation = false;
					animation = Instance != null && Instance.IsFacing(Name) ? (playedShot ? "idle4" : "idle") : (Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.75 ? "idle3" : "idle2");
                }
                else if (role == PlayerRole.Batsman)
                {
					prevState = state;
					if (state == PlayerState.Waiting)
					{
						SubState = PlayerSubState.DirectionNorth;
                        State = PlayerState.Waiting;
                        RepeatAnimation = false;
                    }
                    else if (state == PlayerState.Waiting2)
                    {
						SubState = PlayerSubState.DirectionNorth;
                        State = PlayerState.Waiting2;
                        RepeatAnimation = false;
                    }
                    else
                    {
						SubState = PlayerSubState.DirectionNorth;
                        State = PlayerState.Waiting3;
                        RepeatAnimation = false;
                    }
                }
            }
			});
			Updating = false;
		}

		/// <summary>
		/// Fielders may target up to 10% beyond the boundary ellipse; MoveTo ignores targets
		/// further out.
		/// </summary>
		static float MAX_OUTSIDE = 1.1f;


		/// <summary>
		/// Height from the description, or 32 for umpires and unknown names.
		/// </summary>
		public override float Height
        {
            get
            {
				if (role != PlayerRole.Umpire && Name != null && PlayerDescriptionManager.Instance.List.ContainsKey(Name))
                    return PlayerDescriptionManager.Instance.List[Name].Height;
                return 32;
            }
        }
        public override float Width { get { return 16; } }

        /// <summary>
        /// Per-region boxes, filled only for batsmen by Render and UpdateBoundingBox. bounds holds
        /// two corner vectors for the whole model and is refilled in place; sbounds is only handed
        /// out by GetSBoundingBox.
        /// </summary>
        public Dictionary<string, Vector3D[]> rbounds = new Dictionary<string, Vector3D[]>();
		public Vector3D[] bounds = new Vector3D[2];
        public Vector3D[] sbounds = new Vector3D[2];

        Vector3D default_rotation = new Vector3D(0, 0, 0);

        /// <summary>
        /// Angle gap in radians, folded into 0 to pi. For 0 and 3pi/2 the gap is 4.71; minus 2pi
        /// gives -1.57, so the result is 1.57.
        /// </summary>
        public float Diff(float a1, float a2)
        {
            float diff = Math.Abs(a1 - a2);
            while (diff < -Math.PI)
                diff += (float)(Math.PI * 2);
            while (diff > Math.PI)
                diff -= (float)(Math.PI * 2);
            return Math.Abs(diff);
        }

		public float[] modelview = new float[16];

		Vector3D tmpPos = new Vector3D(), tmpDiff = new Vector3D(), tmpPos2 = new Vector3D(), tmpDiff2 = new Vector3D();

		public Vector3D center = new Vector3D();
		public Vector3D tmpRotation = new Vector3D();

		public bool wasVis;

		/// <summary>
		/// Returns the angle of (dx, dy) in radians, as Math.Atan2 does; a zero vector gives 0.
		/// </summary>
		public float Atan2(float dy, float dx) {
			float dist = (float)Math.Sqrt(dy*dy+dx*dx);
			if (dist != 0) {
				dy /= dist;
				dx /= dist;
			}
			dx *= dist;
			dy *= dist;
			return (float)Math.Atan2(dy, dx);
        }

        /// <summary>
        /// Throws for a region that has not been filled yet; only batsmen get regions.
        /// </summary>
        public Vector3D[] GetBoundingBox(string region)
        {

            return rbounds[region];
        }

        /// <summary>
        /// Needs both bounds corners, which are set once Render or UpdateBoundingBox has run with a
        /// model.
        /// </summary>
        public float MinY
        {
            get { return Math.Min(bounds[0].Y, bounds[1].Y); }
        }

        public float MaxY
        {
            get { return Math.Max(bounds[0].Y, bounds[1].Y); }
        }

        public Vector3D[] GetBoundingBox()
        {
            return bounds;
        }

		/// <summary>
		/// Centre of the current frame in the role's model. The model must be loaded, and umpires
		/// have no case here.
		/// </summary>
		public Vector3D GetCenter() {
			AnimatedModel model = null;
			if (role == PlayerRole.Fielder) {
				model = ModelCache.FetchModel("fielder");
			} else if (role == PlayerRole.Keeper) {
				model = ModelCache.FetchModel("keeper");
			} else if (role == PlayerRole.Bowler) {
				model = ModelCache.FetchModel("bowler");
			} else if (role == PlayerRole.Batsman) {
				model = ModelCache.FetchModel("batsman");
			}

			return model.GetCenter(animation, frame);
		}

        public Vector3D[] GetSBoundingBox()
        {
            return sbounds;
        }

		/// <summary>
		/// Copies two corner vectors value by value into the existing ones, creating missing
		/// corners, so references to bounds held elsewhere stay current.
		/// </summary>
		public void CopyBounds(Vector3D[] dst, Vector3D[] src) {
			if (dst == null) {
				dst = new Vector3D[2];
			}
			if (dst[0] == null) {
				dst[0] = new Vector3D();
			}
			if (dst[1] == null) {
				dst[1] = new Vector3D();
			}

			for (int i = 0; i < 2; ++i) {
				dst[i].X = src[i].X;
				dst[i].Y = src[i].Y;
				dst[i].Z = src[i].Z;
			}
		}

		/// <summary>
		/// Adds any region missing from dst and copies each region's corners by value; regions that
		/// exist only in dst are kept.
		/// </summary>
		public void CopyBounds(Dictionary<string, Vector3D[]> dst, Dictionary<string, Vector3D[]> src) {
			if (dst == null) {
				dst = new Dictionary<string, Vector3D[]>();
			}

			foreach (var key in src.Keys) {
				if (!dst.ContainsKey(key)) {
					dst.Add(key, new Vector3D[2]);
				}
			}

			foreach (var key in src.Keys) {
				if (dst[key][0] == null) {
					dst[key][0] = new Vector3D();
				}
				if (dst[key][1] == null) {
					dst[key][1] = new Vector3D();
				}

				for (int i = 0; i < 2; ++i) {
					dst[key][i].X = src[key][i].X;
					dst[key][i].Y = src[key][i].Y;
					dst[key][i].Z = src[key][i].Z;
				}
			}
		}

        /// <summary>
        /// Computes the modelview matrix and bounds for the current frame without drawing, for
        /// batsmen, bowlers, fielders and keepers whose model is loaded. The frame is clamped to
        /// the last one, and the position is shifted by 8 and 20, as Render does, and shifted back
        /// afterwards. The fraction frame + timer / maxTimer blends between frames.
        /// </summary>
        public void UpdateBoundingBox()
        {
			AnimatedModel model = null;
			if (role == PlayerRole.Fielder) {
				model = ModelCache.FetchModel("fielder");
			} else if (role == PlayerRole.Keeper) {
				model = ModelCache.FetchModel("keeper");
			} else if (role == PlayerRole.Bowler) {
				model = ModelCache.FetchModel("bowler");
			} else if (role == PlayerRole.Batsman) {
				model = ModelCache.FetchModel("batsman");
			}

			if (model != null && model.Animations.ContainsKey(animation)) {
				Frame = Math.Min(frame, Frames - 1);

				abt.X += 8;
				abt.Y += 20;
				var leftHanded = PlayerDescriptionManager.Instance.List.ContainsKey(Name) ? (PlayerDescriptionManager.Instance.List[Name].BattingHand == PlayerDescription.HandType.Left) : false;
				float[] m = model.UpdateBoundingBox(default_rotation, abt, null, animation, frame + timer/maxTimer, leftHanded, prevAnimation, prevFrame, 0);
				for (int i = 0; i < 16; i++)
					modelview[i] = m[i];
				CopyBounds(bounds, model.GetBoundingBox(animation, frame, modelview));
				if (role == PlayerRole.Batsman) {
					CopyBounds(rbounds, model.GetRegionsBoundingBox(animation, frame, modelview));
				}
				abt.X -= 8;
				abt.Y -= 20;
			}
        }

        /// <summary>
        /// None, Thrown, Held and Caught count as fielded.
        /// </summary>
        public bool IsFieldedState(Ball.BallState state)
        {
            switch (state)
            {
                case Ball.BallState.None:
                case Ball.BallState.Thrown:
                case Ball.BallState.Held:
                case Ball.BallState.Caught:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Names containing base count too, along with pick, catch, fumble and throw.
        /// </summary>
        public bool IsFieldedAnimation(string animation)
        {
            return animation.IndexOf("pick") != -1 || animation.IndexOf("catch") != -1 || animation.IndexOf("fumble") != -1 || animation.IndexOf("base") != -1 || animation.IndexOf("throw") != -1;
        }

		public bool Rendering;
		
		/// <summary>
		/// Draws the player's model for the current frame and stores its modelview matrix and
		/// bounds; frames judged invisible get only the matrix and bounds. Returns true only when
		/// stopCache is set and an invisible frame ended the model's render. Skips the call while
		/// re-entered, while a texture build runs, or when UpdateSheets fails.
		/// </summary>
		public bool Render(float ratio, bool isTest, GameInstance instance = null) {
			if (instance == null) instance = this.instance;
			bool ended = false;
			if (Rendering) {
				return false;
			}

			if (Creating) {
				return false;
			}

			var b = UpdateSheets(true);
			if (!b) return false;

			Rendering = true;

			Teardown.FailSoftly(() => {
				// Each call starts from the default rotation, and the turns below add to it.
				tmpRotation.X = default_rotation.X;
				tmpRotation.Y = default_rotation.Y;
				tmpRotation.Z = default_rotation.Z;
				tmpRotation.W = default_rotation.W;

				if (role == PlayerRole.Fielder || role == PlayerRole.Keeper || role == PlayerRole.Bowler) {
					AnimatedModel model = null;
					if (role == PlayerRole.Fielder) {
						model = ModelCache.FetchModel("fielder");
					} else if (role == PlayerRole.Keeper) {
						model = ModelCache.FetchModel("keeper");
					} else if (role == PlayerRole.Bowler) {
						model = ModelCache.FetchModel("bowler");
					}

					if (model != null && model.Animations.ContainsKey(animation)) {
						if (frame < 0 || frame > model.Animations[animation].Frames.Count - 1) {
							frame = 0;
						}

						var savedRotationX = tmpRotation.X;
						// Adds half a turn about X for fielding roles; the saved values restore it
						// after drawing.
						tmpRotation.X += MathHelper.Pi;

						var savedRotationY = tmpRotation.Y;
						var savedRotationZ = tmpRotation.Z;
						bool flip = false;

						// Outside pick, catch and fumble animations, the stored catch direction is
						// dropped.
						if (animation.IndexOf("pick") == -1 && animation.IndexOf("catch") == -1 && animation.IndexOf("fumble") == -1) {
							catchDir = null;
						}

						// dx and dy take the first matching case: a high five follows the dive
						// vector, a stumping works from the nearer stumps, a pick or catch follows
						// catchDir, and a running player follows his velocity. A still player
						// faces pp or the ball, and otherwise the direction comes from replay
						// history.
						dx = 0; dy = 0;
						if (animation.IndexOf("high5") != -1) {
							dx = diveVector.X;
							dy = diveVector.Y;
						} else if (animation.IndexOf("stump") != -1 && animation.IndexOf("idle") == -1) {
							// Chooses the nearer of the two stumps; the Y offset is mirrored when
							// the player stands past them in Y.
							var p = Position.Sub(instance.Stumps[0].Position).Length() < Position.Sub(instance.Stumps[1].Position).Length() ? 0 : 1;
							dx = Position.X - instance.Stumps[p].Position.X;
							dy = Position.Y - instance.Stumps[p].Position.Y;
							if (Position.Y > instance.Stumps[p].Position.Y)
								dy *= -1;
						} else if (animation.IndexOf("pick") != -1 || animation.IndexOf("catch") != -1 || animation.IndexOf("fumble") != -1) {
							if (catchDir == null) {
								// Finds the newest replay entry with a direction, stopping at
								// index 0.
								int i = Replay.Count - 1;
								for (; i > 0; i--) {
									if (Replay[i] != null && Replay[i].Direction != null)
										break;
								}
								catchDir = Replay[i].Direction;
							}

							if (catchDir != null) {
								dx = catchDir.X;
								dy = catchDir.Y;
							} else {
								dx = Ball.Instance(Instance).Position.X - Position.X;
								dy = Ball.Instance(Instance).Position.Y - Position.Y;
							}
							// Keepers negate the direction here; a further half turn is added for
							// keepers before drawing.
							if (role == PlayerRole.Keeper) {
								dx = -dx;
								dy = -dy;
							}
						} else if (velocity != null && velocity.Length() > 0.0001f && !(animation.IndexOf("pick") != -1 || animation.IndexOf("throw") != -1 || animation.IndexOf("catch") != -1 || animation.IndexOf("appeal") != -1 || animation.IndexOf("fumble") != -1 || animation.IndexOf("dive") != -1 || animation.IndexOf("high5") != -1 || animation.IndexOf("celebrate") != -1)) {

							dx = velocity.X;
							dy = velocity.Y;
							if (role == PlayerRole.Keeper) {
								dx = -dx;
								dy = -dy;
							}
						} else if ((Ball.Instance(instance).State == Ball.BallState.Thrown) || (!Moving || (velocity != null && velocity.Length() < 0.1f)) && (!(animation.IndexOf("pick") != -1 || animation.IndexOf("throw") != -1 || animation.IndexOf("catch") != -1 || animation.IndexOf("appeal") != -1 || animation.IndexOf("fumble") != -1 || animation.IndexOf("high5") != -1 || animation.IndexOf("celebrate") != -1)) &&
						           (role == PlayerRole.Fielder || role == PlayerRole.Bowler || role == PlayerRole.Keeper)) {
							// Before the ball bounces, the player faces pp; after it bounces, he
							// faces the ball position from PrevPosition(10).
							if (!Ball.Instance(instance).Bounced) {
								dx = pp.X - abt.X;
								dy = pp.Y - abt.Y;
							} else {
								Vector3D pos = Ball.Instance(instance).PrevPosition(10);

								dx = pos.X - abt.X;
								dy = pos.Y - abt.Y;
							}
							if (role == PlayerRole.Keeper)
								dy *= -1;
						} else if (animation.IndexOf("appeal") == -1) {
							// With enough history, the direction runs from this player's snapshot
							// at index 20 to the ball's snapshot about 20 entries before its
							// newest, each walking back past null markers.
							if (Ball.Instance(instance).Replay.Count > 0 && Replay.Count > 20) {
								int endNext = Ball.Instance(instance).Replay.Count - 1;
								int startNext = Math.Max(0, endNext - 20);
								for (; startNext > 0 && Ball.Instance(instance).Replay[startNext] == null; startNext--) { }
								var nextrpl = Ball.Instance(instance).Replay[startNext];
								tmpPos = nextrpl.Position;

								int startPrv = 20;
								for (; startPrv > 0 && Replay[startPrv] == null; startPrv--) { }
								var prvrpl = Replay[startPrv];
								tmpPos2 = prvrpl.Position;
								dx = tmpPos.X - tmpPos2.X;
								dy = tmpPos.Y - tmpPos2.Y;
								// Y is flipped except for keepers, and for a bowler while the ball
								// is in the Bowled state.
								if (role != PlayerRole.Keeper && (role != PlayerRole.Bowler || Ball.Instance(instance).State != Ball.BallState.Bowled))
									dy *= -1;
							} else {
								dx = pp.X - abt.X;
								dy = -(pp.Y - abt.Y);
							}
						}


						// Throws override all earlier choices with throwDir, or face toward pp
						// when it is unset.
						if (animation.IndexOf("throw") != -1) {
							if (throwDir != null) {
								dx = throwDir.X;
								dy = throwDir.Y;
							} else {
								dx = pp.X - abt.X;
								dy = pp.Y - abt.Y;
							}
							if (role == PlayerRole.Keeper) {
								dx = -dx;
								dy = -dy;
							}
						}
						// Bowlers and keepers in a base animation face the ball position from
						// PrevPosition(10) until the ball is held.
						if (Ball.Instance(instance).State != Ball.BallState.Held && animation.IndexOf("pick") == -1 && animation.IndexOf("catch") == -1 && animation.IndexOf("base") != -1) {
							if (role == PlayerRole.Bowler || role == PlayerRole.Keeper) {

								Vector3D pos = Ball.Instance(instance).PrevPosition(10);

								dx = pos.X - abt.X;
								dy = -(pos.Y - abt.Y);
								if (role == PlayerRole.Keeper) {
									dx = -dx;
								}
							}
						}

						// The rotation is set unless the player is appealing, running up or
						// bowling, which keep the default turn.
						if (animation.IndexOf("appeal") == -1 && animation.IndexOf("runup") == -1 && animation.IndexOf("bowl") == -1) {
							// Divers lie on their side with a quarter turn about Y. Depending on
							// which side of pp they are and the quadrant of their dive direction,
							// the model is flipped and turned half about Z, then turned by the
							// dive angle. Slip fielders and keepers dive straight along X.
							if (animation.IndexOf("dive") != -1) {
								dx = diveVector.X;
								dy = diveVector.Y;

								if (fieldPosition != null && fieldPosition.IndexOf("slip") != -1) {
									dy = 0;
								}
								if (role == PlayerRole.Keeper) {
									dy = 0;
								}

								if (role != PlayerRole.Keeper) {
										tmpRotation.Y += MathHelper.PiOver2;
										if (abt.X < pp.X) {
											if (dx > 0 && dy < 0) {
												flip = true;
												tmpRotation.Z += MathHelper.Pi;
											} else if (dx < 0 && dy < 0) {
												flip = true;
												tmpRotation.Z += MathHelper.Pi;
											} else if (dx < 0 && dy > 0) {
											} else if (dx > 0 && dy > 0) {
												if (abt.Y < pp.Y && Math.Abs(dx) > Math.Abs(dy)) {	// Diving to left
													flip = true;
													tmpRotation.Z += MathHelper.Pi;
												}
											} else if (Math.Abs(dy) < 0.001f && dx < 0) {
											} else if (Math.Abs(dy) < 0.001f && dx > 0) {
												flip = true;
												tmpRotation.Z += MathHelper.Pi;
											}
										} else if (abt.X > pp.X) {
											if (dx < 0 && dy > 0) {
												flip = true;
												tmpRotation.Z += MathHelper.Pi;
											} else if (dx > 0 && dy > 0) {
												flip = true;
												tmpRotation.Z += MathHelper.Pi;
											} else if (dx < 0 && dy < 0) {
												if (abt.Y > pp.Y) {
													flip = true; tmpRotation.Z += MathHelper.Pi;
												}
											} else if (dx > 0 && dy < 0) {
											} else if (Math.Abs(dy) < 0.001f && dx > 0) {
												flip = true; tmpRotation.Z += MathHelper.Pi;
											}
										}
								} else {
									if (dx < 0) {
										tmpRotation.Y += MathHelper.PiOver2;
										tmpRotation.Z -= MathHelper.Pi;
									} else {
										tmpRotation.Y += MathHelper.PiOver2;
										flip = true;
									}
								}

								var a = Atan2(dy, dx);
									tmpRotation.Z += a;
							} else {
								// Upright players face along the direction: the angle plus a
								// quarter turn, so dx 0 and dy 1 give pi.
								tmpRotation.Z = MathHelper.PiOver2 + (float)Atan2(dy, dx);
							}
						}

						// A still player who is not throwing, diving or holding a catch direction
						// watches a thrown ball.
						if (Ball.Instance(instance).State == Ball.BallState.Thrown && animation.IndexOf("throw") == -1 && !moving && animation.IndexOf("dive") == -1 && catchDir == null) {
							dx = Ball.Instance(instance).Position.X - abt.X;
							dy = Ball.Instance(instance).Position.Y - abt.Y;
							if (role == PlayerRole.Keeper) {
								dx = -dx;
								dy = -dy;
							}
							tmpRotation.Z = MathHelper.PiOver2 + (float)Atan2(dy, dx);
						} else if (role != PlayerRole.Keeper && (animation.IndexOf("catch") == -1 && animation.IndexOf("pick") == -1 && animation.IndexOf("throw") == -1 && animation.IndexOf("dive") == -1 && animation.IndexOf("high5") == -1 && animation.IndexOf("celebrate") == -1)) {
							if (!Moving || Velocity == null || Velocity.Length() < 0.01f) {
								dx = pp.X - abt.X;
								dy = pp.Y - abt.Y;
								if (role == PlayerRole.Keeper) {
									dx = -dx;
									dy = -dy;
								}
								tmpRotation.Z = MathHelper.PiOver2 + (float)Atan2(dy, dx);
							}
						}
						// catchDir, when present, has the final say.
						if (catchDir != null) {
							tmpRotation.Z = MathHelper.PiOver2 + (float)Atan2(catchDir.Y, catchDir.X);
							if (role == PlayerRole.Keeper) {
								tmpRotation.Z -= MathHelper.Pi;
							}
						}

						// Keepers get an extra half turn on top.
						if (role == PlayerRole.Keeper)
							tmpRotation.Z += MathHelper.Pi;

							abt.Y -= 10;

							abt.Y += 10;

							// Clamps the frame to the last one.
							if (frame > model.Animations[animation].Frames.Count - 1)
								Frame = model.Animations[animation].Frames.Count - 1;

						// Drawing uses the position shifted by 8 and 20, and every exit from this
						// branch shifts it back.
						abt.X += 8;
						abt.Y += 20;

						// DefaultRotation is created on first use so that it can be added below.
						if (model.Animations[animation].DefaultRotation == null) {
							model.Animations[animation].DefaultRotation = new Vector3D();
						}
						// Tests visibility with this turn plus the animation's default turn; the
						// flag marks a left-arm bowler.
						this.wasVis = model.Animations[animation].Frames[frame].IsVisible(
	                            tmpRotation.Add(model.Animations[animation].DefaultRotation),
						role == PlayerRole.Bowler && PlayerDescriptionManager.Instance.ActiveBowlerDescription(Instance).BowlingHand == PlayerDescription.HandType.Left,
						abt);

						// An invisible frame while stopCache is set ends the cached render, and
						// this is reported through the return value.
						if (!wasVis && stopCache) {
							model.Animations[animation].Frames[frame].EndRender3D(Player.startCache, Player.cache, stopCache);
							model.EndRender();
							ended = true;
						}

						// Mirrors the model for a flipped dive, a right-arm bowler, or a
						// non-diving fielder who either bowls right-handed with Skill above 0 or
						// bats right-handed.
						bool flip2 = flip ||
							(role == PlayerRole.Bowler && PlayerDescriptionManager.Instance.ActiveBowlerDescription(Instance).BowlingHand == PlayerDescription.HandType.Right) ||
							(role == PlayerRole.Fielder && animation.IndexOf("dive") == -1 && ((PlayerDescriptionManager.Instance.List[Name].Skill > 0 && PlayerDescriptionManager.Instance.List[Name].BowlingHand == PlayerDescription.HandType.Right) || PlayerDescriptionManager.Instance.List[Name].BattingHand == PlayerDescription.HandType.Right));

						// Keepers and bowlers stumping past the first stumps' X plus 5 are
						// mirrored too.
						if ((role == PlayerRole.Keeper && instance != null) || (role == PlayerRole.Bowler && instance != null)) {
							if (animation.IndexOf("stump") != -1 && abt.X + 8 > instance.Stumps[0].Position.X + 5) {
								flip2 = true;
							}
						}

						// The model scale is set from the description's width and height scales
						// before drawing, and only for named players who have a description.
						if (Name != "Player" && PlayerDescriptionManager.Instance.List.ContainsKey(Name)) {
							PlayerDescription pr = PlayerDescriptionManager.Instance.List[Name];
							AnimatedModel.SetScale(pr.WidthScale, pr.HeightScale, pr.WidthScale);
						}

						// Visible frames are drawn with this player's texture swapped in, and the
						// old texture is restored afterwards; without a loaded texture nothing is
						// drawn and the bounds keep their old values. Invisible frames still
						// compute the matrix and bounds, so hit tests keep working off screen.
						if (wasVis) {
							var savedTexture = model.Texture;
							model.Texture = TextureManager.Instance.GetTexture(TextureName(isTest));
							if (model.Texture == null) {
								abt.X -= 8;
								abt.Y -= 20;
								return;
							}

							var modelMatrix = model.Render3D(instance, tmpRotation, abt, animation, frame + timer / maxTimer, flip2, Player.startCache, Player.cache, stopCache, false);
							for (int i = 0; i < 16; i++)
								modelview[i] = modelMatrix[i];
							CopyBounds(bounds, model.GetBoundingBox(animation, frame, modelview));
							if (role == PlayerRole.Batsman) {
								CopyBounds(rbounds, model.GetRegionsBoundingBox(animation, frame, modelview));
							}
							model.Texture = savedTexture;
						} else {
							var modelMatrix = model.GetMatrix(instance, tmpRotation, abt, animation, frame + timer / maxTimer, flip2, Player.startCache, Player.cache, stopCache, false);
							for (int i = 0; i < 16; i++)
								modelview[i] = modelMatrix[i];
							CopyBounds(bounds, model.GetBoundingBox(animation, frame, modelview));
							if (role == PlayerRole.Batsman) {
								CopyBounds(rbounds, model.GetRegionsBoundingBox(animation, frame, modelview));
							}
						}

						tmpRotation.Y = savedRotationY;
						tmpRotation.Z = savedRotationZ;
						tmpRotation.X = savedRotationX;

						abt.X -= 8;
						abt.Y -= 20;
						return;
					}
				}

					// Batsmen use their own model. While hitting, with a hit direction and a
					// captured ball point, they turn from the stance toward that point;
					// celebrations turn by the angle of the position itself. The flip argument is
					// true unless the batsman is left-handed, and the texture follows the game
					// mode rather than isTest.
					if (role == PlayerRole.Batsman) {
						AnimatedModel model = ModelCache.FetchModel("batsman");
						if (model != null && model.Animations.ContainsKey(animation)) {
							if (frame < 0 || frame > model.Animations[animation].Frames.Count - 1) {
								frame = 0;
							}

							abt.X += 8;
							abt.Y += 20;

							this.wasVis = model.Animations[animation].Frames[frame].IsVisible(
	                            tmpRotation.Add(model.Animations[animation].DefaultRotation),
							role == PlayerRole.Bowler && PlayerDescriptionManager.Instance.ActiveBowlerDescription(Instance).BowlingHand == PlayerDescription.HandType.Left,
							abt);

							if (!wasVis && stopCache) {
								model.Animations[animation].Frames[frame].EndRender3D(Player.startCache, Player.cache, stopCache);
								model.EndRender();
								ended = true;
							}

							var savedTexture = model.Texture;
							model.Texture = TextureManager.Instance.GetTexture(TextureName(instance.Mode == GameInstance.GameMode.Test), true);

							var savedRotationZ = tmpRotation.Z;
							if (state == PlayerState.Hitting && HitDir != null && atDefense != null) {
								// rf is true for a right-hander hitting toward positive X or a
								// left-hander hitting toward negative X; it drops the 8-unit X
								// offset.
								bool rf = PlayerDescriptionManager.Instance.List[Name].BattingHand == PlayerDescription.HandType.Right && HitDir != null && HitDir.X > 0 || PlayerDescriptionManager.Instance.List[Name].BattingHand == PlayerDescription.HandType.Left && HitDir != null && HitDir.X < 0;
								float dx = abt.X + (rf ? 0 : 8) - atDefense.X;
								// dy is at most -8, so the batsman never turns past side-on: a gap
								// of 5 becomes -8, while -20 stays.
								float dy = Math.Min(-8, abt.Y + 24 - atDefense.Y);
								float a = Atan2(dy, dx);

								// Attacking shots with a clear sideways hit scale the turn by the
								// shot's X direction, capped at 1. Defences, leaves, ducks and
								// near-straight hits take the full angle.
								if (ShotDescriptionManager.Instance.ShotList.ContainsKey(Animation) && Animation.IndexOf("defense") == -1 && Animation.IndexOf("leave") == -1 && Animation.IndexOf("duck") == -1 && Math.Abs(HitDir.X) > 0.1f) {
									ShotDescription shot = ShotDescriptionManager.Instance.ShotList[Animation];
									tmpRotation.Z += a * Math.Min(1, Math.Abs(shot.Direction.X)) + MathHelper.PiOver2;
								} else {
									tmpRotation.Z += a + MathHelper.PiOver2;
								}
							} else if (animation.IndexOf("celebrate") != -1) {
								float dx = abt.X;
								float dy = abt.Y;

								var a = Atan2(dy, dx);
									tmpRotation.Z += a + MathHelper.PiOver2;
							}

							if (Name != "Player" && PlayerDescriptionManager.Instance.List.ContainsKey(Name)) {
								PlayerDescription pr = PlayerDescriptionManager.Instance.List[Name];
								AnimatedModel.SetScale(pr.WidthScale, pr.HeightScale, pr.WidthScale);
							}

							if (wasVis) {
								var modelMatrix = model.Render3D(instance, tmpRotation, abt, animation, frame + timer / maxTimer, PlayerDescriptionManager.Instance.GetDescription(Name).BattingHand != PlayerDescription.HandType.Left, Player.startCache, Player.cache, stopCache, false);

								if (modelMatrix != null) {
									for (int i = 0; i < 16; i++)
										modelview[i] = modelMatrix[i];
									CopyBounds(bounds, model.GetBoundingBox(animation, frame, modelview));
									if (role == PlayerRole.Batsman) {
										CopyBounds(rbounds, model.GetRegionsBoundingBox(animation, frame, modelview));
									}
								}
								tmpRotation.Z = savedRotationZ;
								model.texture = savedTexture;
							} else {
								var modelMatrix = model.GetMatrix(instance, tmpRotation, abt, animation, frame + timer / maxTimer, PlayerDescriptionManager.Instance.GetDescription(Name).BattingHand != PlayerDescription.HandType.Left, Player.startCache, Player.cache, stopCache, false);

								if (modelMatrix != null) {
									for (int i = 0; i < 16; i++)
										modelview[i] = modelMatrix[i];
									CopyBounds(bounds, model.GetBoundingBox(animation, frame, modelview));
									if (role == PlayerRole.Batsman) {
										CopyBounds(rbounds, model.GetRegionsBoundingBox(animation, frame, modelview));
									}
								}
								tmpRotation.Z = savedRotationZ;
								model.texture = savedTexture;
							}

							abt.X -= 8;
							abt.Y -= 20;
							return;
						}
					}

					// Umpires turn half about X for drawing and back afterwards, draw without
					// flipping, and use the game mode's texture.
					if (role == PlayerRole.Umpire) {
						var model = ModelCache.FetchModel("umpire");
						if (model != null && model.Animations.ContainsKey(animation)) {
							if (frame < 0 || frame > model.Animations[animation].Frames.Count - 1) {
								frame = 0;
							}

							abt.X += 8;
							abt.Y += 20;

							if (model.Animations[animation].DefaultRotation == null) {
								model.Animations[animation].DefaultRotation = new Vector3D();
							}

							this.wasVis = model.Animations[animation].Frames[frame].IsVisible(
	                         tmpRotation.Add(model.Animations[animation].DefaultRotation),
							role == PlayerRole.Bowler && PlayerDescriptionManager.Instance.ActiveBowlerDescription(Instance).BowlingHand == PlayerDescription.HandType.Left,
							abt);

							if (!wasVis && stopCache) {
								model.Animations[animation].Frames[frame].EndRender3D(Player.startCache, Player.cache, stopCache);
								model.EndRender();
								ended = true;
							}

							tmpRotation.X += MathHelper.Pi;
							if (Name != "Player" && PlayerDescriptionManager.Instance.List.ContainsKey(Name)) {
								PlayerDescription pr = PlayerDescriptionManager.Instance.List[Name];
								AnimatedModel.SetScale(pr.WidthScale, pr.HeightScale, pr.WidthScale);
							}
							if (wasVis) {
								model.Texture = TextureManager.Instance.GetTexture(TextureName(instance.Mode == GameInstance.GameMode.Test), true);
								if (model.Texture == null) {
									abt.X -= 8;
									abt.Y -= 20;
									return;
								}

								var modelMatrix = model.Render3D(instance, tmpRotation, abt, animation, frame + timer / maxTimer, false, Player.startCache, Player.cache, stopCache, false);

								if (modelMatrix != null)
								{
									for (int i = 0; i < 16; i++)
										modelview[i] = modelMatrix[i];
									CopyBounds(bounds, model.GetBoundingBox(animation, frame, modelview));
									if (role == PlayerRole.Batsman) {
										CopyBounds(rbounds, model.GetRegionsBoundingBox(animation, frame, modelview));
									}
								}
								tmpRotation.X -= MathHelper.Pi;
							} else {
								var modelMatrix = model.GetMatrix(instance, tmpRotation, abt, animation, frame + timer / maxTimer, false, Player.startCache, Player.cache, stopCache, false);

								if (modelMatrix != null)
								{
									for (int i = 0; i < 16; i++)
										modelview[i] = modelMatrix[i];
									CopyBounds(bounds, model.GetBoundingBox(animation, frame, modelview));
									if (role == PlayerRole.Batsman) {
										CopyBounds(rbounds, model.GetRegionsBoundingBox(animation, frame, modelview));
									}
								}
								tmpRotation.X -= MathHelper.Pi;
							}

							abt.X -= 8;
							abt.Y -= 20;
							return;
						}
					}

					// Without a 3D model, the sprite frame is wrapped into range, and 2D dives
					// hold their last frame.
					if (SpritesheetManager.Instance.FindSpriteSheet(sheet) && frame > SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount - 1) {
						frame = frame % SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount;
					}

					if (animation.IndexOf("dive") != -1 && !OptionsManager.Instance.Use3D) {
						Frame = Frames - 1;
					}
			});
			// Cleared after the wrapped body, so the next call can render again.
			Rendering = false;
			return ended;
		}

        /// <summary>
        /// Returns only the texture path, the same as TextureName.
        /// </summary>
        public string GetTexture(bool isTest)
        {
            string textureName = TextureName(isTest);
            return textureName;
        }

        /// <summary>
        /// Returns null when the role's model is not loaded.
        /// </summary>
        public AnimatedModel GetModel()
        {
			AnimatedModel model = null;
			if (role == PlayerRole.Fielder) {
				model = ModelCache.FetchModel("fielder");
			} else if (role == PlayerRole.Keeper) {
				model = ModelCache.FetchModel("keeper");
			} else if (role == PlayerRole.Bowler) {
				model = ModelCache.FetchModel("bowler");
			} else if (role == PlayerRole.Batsman) {
				model = ModelCache.FetchModel("batsman");
			} else if (role == PlayerRole.Umpire) {
				model = ModelCache.FetchModel("umpire");
			}

			return model;
        }

		/// <summary>
		/// Sets an exact animation. IgnoreSwitch stops SwitchAnimation from replacing it, and it
		/// then plays once from frame 0. Stump and fumble names still force a stop through the
		/// setter.
		/// </summary>
		public void SetAnimation(string _animation) {
			IgnoreSwitch = true;
			Animation = _animation;
			RepeatAnimation = false;
			AnimationDone = false;
			Frame = 0;
			IgnoreSwitch = false;
		}


		public int Faced
		{
			get { return faced; }
			set { faced = value; }
		}

		public int Hit
		{
			get { return hit; }
			set { hit = value; }
		}

		public int ScoreCount
		{
			get { return scoreCount; }
			set {scoreCount = value;}
		}

		public float Score
		{
			get { return score; }
			set { score = value; }
		}

        public bool Test
        {
	        get { return test; }
	        set { test = value; }
		}

        public float LastApproach
        {
            get { return lastApproachX; }
            set { lastApproachX = value; }
        }

		/// <summary>
		/// Null means no destination; the arrival check in Update and both stop methods clear it.
		/// </summary>
		public Vector3D Target
		{
			get { return targetPosition; }
			set { targetPosition = value; }
		}
	}
}
