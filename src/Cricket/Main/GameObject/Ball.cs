/*
 * Simulates, predicts, wears and draws the cricket ball of each GameInstance. The static instances
 * dictionary, guarded by lockLive, holds one live Ball per GameInstance. Update and UpdateTest
 * advance that ball one step at a time, applying gravity, swing, drift, wind, the pitch bounce
 * with seam and spin, ground friction and water, and they record trail, path and bowlPath only for
 * the registered object. Most prediction helpers (the Find* methods and CatchTime) copy the
 * registered ball and run Update on the copy until a stop condition, then return a position with
 * the step count stored in Z or W. Wear lives on the shared ModelCache meshes "ball" and "ball2":
 * PushBack, Discolour and Shine change vertex positions and colours, while GetDamage,
 * CalculateRough and CalculateShine read them back, cached per ball count or per side, to scale
 * swing, seam and spin.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;
using System.Diagnostics;

namespace Cricket.Main.GameObject
{
    using Utility.Maths;

    using global::Resources.Models;
    using global::Resources.Textures;
    using System.Drawing;
    using global::Utility.Graphics;

    using OpenTK;
    using OpenTK.Graphics.ES11;

    using Cricket.Resources.Maths;

    /// <summary>
    /// Copy, Restore and the two text formats each carry a different subset of this class's fields,
    /// so a new field has to be added separately to each of the four where it matters.
    /// </summary>
    [Serializable]
    public class Ball : GameObject
    {
        /// <summary>
        /// Render divides the ball's speed by this value and squares the result, capped at 1; a
        /// speed of 1.25 gives 0.25.
        /// </summary>
        private static float TRAIL_SPEED = 2.5f;
        /// <summary>
        /// Update and UpdateTest trim the trail to this many points, and Render scales each
        /// segment's width by its index divided by this value.
        /// </summary>
        private static int MAX_TRAIL = 13;
        /// <summary>
        /// Shared random source for the vertex order in the relaxation loop, the release jitter,
        /// the kick at pitching, the Beach splash shade, the Test splash chance and the length
        /// estimates.
        /// </summary>
        private static MersenneTwister r = Cricket.Resources.Maths.Random.Rand;
        private static Ball ballInstance = null;

        /// <summary>
        /// Stored as its integer value by both text formats and by replays, so member order is part
        /// of the saved data.
        /// </summary>
        public enum BallState : int
        {
            /// <summary>
            /// Motion is simulated in None only while the instance's wicket index is not -1, and
            /// only by Update; UpdateTest skips it.
            /// </summary>
            None,
            /// <summary>
            /// Setting State to Bowled starts a new bowlPath. Only a bowled delivery that hasn't
            /// bounced gets the swing terms and the one-time seam and spin response at pitching.
            /// </summary>
            Bowled,
            /// <summary>
            /// Setting State to Hit starts a new path, turns recording on and clears history.
            /// </summary>
            Hit,
            Thrown,
            Caught,
            /// <summary>
            /// Set by the stepping code when the ball slows below 0.5 near the ground; after that
            /// only lastUpdate is refreshed on each step.
            /// </summary>
            AtRest,
            /// <summary>
            /// Update and UpdateTest return at once in this state, and Render hides the ball unless
            /// a catch, no-ball or LBW check is running.
            /// </summary>
            Held
        }
        /// <summary>
        /// Serialized as an integer. Any is the value Reset restores and the result of
        /// EstimatedLength when the target lies beyond every limit.
        /// </summary>
        public enum LengthState : int
        {
            Short,
            Good,
            Full,
            Any
        }
        /// <summary>
        /// Serialized as an integer; Update picks Leg, Middle or Off from where a delivery first
        /// lands relative to a2, with Off and Leg swapped by the hand argument.
        /// </summary>
        public enum LineState : int
        {
            Leg,
            Middle,
            Off,
            Any
        }
        /// <summary>
        /// Seam uses the seam bounce rule and a 0.02 side-spin kick at pitching, and every other
        /// value uses the spin bounce rule and 0.03. Flipper gains 2.5% horizontal speed and
        /// TopSpin resets AngleInc2 at pitching.
        /// </summary>
        public enum BallType : int
        {
            Seam,
            Spin,
            TopSpin,
            Flipper
        }
        /// <summary>
        /// Saved as an integer by Serialize and copied by Copy and Restore; the stepping methods
        /// don't read it.
        /// </summary>
        public enum BallSubType : int
        {
            Seam,
            Swing,
            Spin
        }
        public enum CreaseState : int
        {
            Over,
            Around
        }

        /// <summary>
        /// Recent positions of the live ball. Update adds one point per step and Render one per
        /// frame, and the list is trimmed to MAX_TRAIL at the start of each Update before Render
        /// draws it as the motion streak.
        /// </summary>
        private List<Vector3D> trail;
        /// <summary>
        /// Positions recorded after State becomes Hit, while recording is on and speed exceeds 1.
        /// It stays null until the State setter or Copy creates it.
        /// </summary>
        private List<Vector3D> path;
        /// <summary>
        /// Positions of a Bowled live ball while it is over the pitch rectangle; a new list is made
        /// each time State is set to Bowled.
        /// </summary>
        private List<Vector3D> bowlPath;
        /// <summary>
        /// Turned on only by setting State to Hit, and turned off by every other State assignment.
        /// </summary>
        private bool recording;
        /// <summary>
        /// Heading of the velocity in degrees, from 0 up to but not including 360, as computed by
        /// CalculateDirection.
        /// </summary>
        private float direction;
        /// <summary>
        /// distance, approach, special, solid, inAir, freehit and oneForOver are saved by both text
        /// formats. Of these, the stepping code reads only inAir, which selects the friction used
        /// for the next landing off the pitch.
        /// </summary>
        private float distance;
        private int approach;
        private int special;
        private bool solid;
        private bool inAir;
        private bool freehit;
        private int oneForOver;
        /// <summary>
        /// Set to 1 or 0 when Render clamps cSize at its upper or lower bound.
        /// </summary>
        private float cDir;
        /// <summary>
        /// Exposed as Time. Below Pro level, Render shows the target marker only once cTime / 100
        /// passes a threshold set by batsman timing and difficulty.
        /// </summary>
        private float cTime;
        /// <summary>
        /// Displacement per step at ratio 1: each step adds velocity × ratio to the position.
        /// </summary>
        protected Vector3D velocity;
        /// <summary>
        /// Axis passed to the Magnus swing terms. The reverse-swing term overrides its X for a
        /// single call and then restores it.
        /// </summary>
        protected Vector3D backSpinVector;
        /// <summary>
        /// Direction of the side-spin kick added at pitching; for spinners its X sign also sets the
        /// direction of the drift before the bounce.
        /// </summary>
        protected Vector3D sideSpinVector;
        public BallState state;
        protected BallType type;
        protected BallSubType subType;
        protected BallDescription description;
        /// <summary>
        /// Strength of conventional swing; it is cleared to 0 when a delivery pitches.
        /// </summary>
        protected float backSpin;
        /// <summary>
        /// Scales the kick at pitching and, for spinners, the drift before the bounce, which stops
        /// growing once |sideSpin| reaches 8.
        /// </summary>
        protected float sideSpin;
        /// <summary>
        /// Update sets both line fields on the first landing of a delivery; UpdateTest sets only
        /// lastLine.
        /// </summary>
        protected LineState lastLine;
        protected LineState lastLine2;
        protected LengthState lastLength;
        protected bool lastLand;
        protected bool bouncer;
        /// <summary>
        /// Progress through pre, in units of ratio; the pre index used is preCnt / preRatio.
        /// </summary>
        private float preCnt;
        public bool Detailed;

        /// <summary>
        /// Passing true for skipModel skips CreateModel, so Copy can build a ball without reloading
        /// the OBJ file or replacing the ModelCache entries that every Ball reads. The default
        /// parameters pass a null instance, so no bowler is looked up, and the seam angles are set
        /// only if the models were loaded.
        /// </summary>
        public Ball(bool skipModel = false, bool isOld = false)
        {
            this.isOld = isOld;
            if (!skipModel)
            {
                CreateModel();
            }
            id = "Ball";
            sheet = "ball";
            sprite = "ball";
            animation = "pink";
            frame = 0;
            description = new BallDescription();
            abt = new Vector3D(10f, 220f, 15f);
            SetParameters(null, BallState.Bowled, BallType.Seam, new Vector3D(-0.25f, -4f, -0.1f), 5f, 0f, new Vector3D(1f, 0.5f, 0f), new Vector3D(1f, 0f, 0f), -1f);
            trail = new List<Vector3D>();
            replay = new List<GameObjectReplay>();
            solid = true;
        }

        /// <summary>
        /// Thins the three point lists by deleting every detail-th element, counting back from the
        /// end: with 10 points and detail 3, indices 9, 6, 3 and 0 go and 6 remain. Walking
        /// backwards keeps the indices still to be visited valid after each removal. detail must be
        /// at least 1, and path and bowlPath must already exist.
        /// </summary>
        public new void Simplify(int detail)
        {
            for (int i = trail.Count - 1; i >= 0; i -= detail)
            {
                trail.RemoveAt(i);
            }
            for (int i = path.Count - 1; i >= 0; i -= detail)
            {
                path.RemoveAt(i);
            }
            for (int i = bowlPath.Count - 1; i >= 0; i -= detail)
            {
                bowlPath.RemoveAt(i);
            }
        }
        /// <summary>
        /// Reads the comma list written by the parameterless Serialize, in exactly its order, so a
        /// field moved in one method must be moved in the other. Each vector is either the single
        /// token A, which leaves the current value in place, or three floats. Booleans are true
        /// only for "1", enums are integers, and floats are parsed with the current culture, as
        /// Serialize writes them. The empty token after the final comma is not read.
        /// </summary>
        public new void Deserialize(string data)
        {
            string[] ss = data.Split(',');
            int index = 0;
            // Example: a list that starts A,10,220,15 leaves lastUpdate unchanged, sets abt to
            // (10, 220, 15) and leaves index at 4.
            if (ss[index] == "A") index++;
            else lastUpdate = new Vector3D(float.Parse(ss[index++]), float.Parse(ss[index++]), float.Parse(ss[index++]));
            if (ss[index] == "A") index++;
            else abt = new Vector3D(float.Parse(ss[index++]), float.Parse(ss[index++]), float.Parse(ss[index++]));
            if (ss[index] == "A") index++;
            else pred = new Vector3D(float.Parse(ss[index++]), float.Parse(ss[index++]), float.Parse(ss[index++]));
            if (ss[index] == "A") index++;
            else bouncePosition = new Vector3D(float.Parse(ss[index++]), float.Parse(ss[index++]), float.Parse(ss[index++]));
            if (ss[index] == "A") index++;
            else target = new Vector3D(float.Parse(ss[index++]), float.Parse(ss[index++]), float.Parse(ss[index++]));
            if (ss[index] == "A") index++;
            else hitPosition = new Vector3D(float.Parse(ss[index++]), float.Parse(ss[index++]), float.Parse(ss[index++]));
            AngleInc = float.Parse(ss[index++]);
            AngleInc2 = float.Parse(ss[index++]);
            AngleInc3 = float.Parse(ss[index++]);
            angle = float.Parse(ss[index++]);
            angle2 = float.Parse(ss[index++]);
            angle3 = float.Parse(ss[index++]);
            // pred appears a second time in the format. This token overwrites the value read a few
            // tokens earlier, and Serialize writes the same vector in both places.
            if (ss[index] == "A") index++;
            else pred = new Vector3D(float.Parse(ss[index++]), float.Parse(ss[index++]), float.Parse(ss[index++]));
            // bounced is read here and again near the end; the later token wins, and Serialize
            // writes both from the same field.
            bounced = ss[index++] == "1";
            thrown = ss[index++] == "1";
            if (ss[index] == "A") index++;
            else previousPosition = new Vector3D(float.Parse(ss[index++]), float.Parse(ss[index++]), float.Parse(ss[index++]));
            recording = ss[index++] == "1";
            direction = float.Parse(ss[index++]);
            distance = float.Parse(ss[index++]);
            approach = int.Parse(ss[index++]);
            special = int.Parse(ss[index++]);
            solid = ss[index++] == "1";
            inAir = ss[index++] == "1";
            freehit = ss[index++] == "1";
            oneForOver = int.Parse(ss[index++]);
            if (ss[index] == "A") index++;
            else velocityAtPitch = new Vector3D(float.Parse(ss[index++]), float.Parse(ss[index++]), float.Parse(ss[index++]));
            Timing = float.Parse(ss[index++]);
            WasBoundary = ss[index++] == "1";
            WasSix = ss[index++] == "1";
            HeldBy = int.Parse(ss[index++]);
            if (ss[index] == "A") index++;
            else velocity = new Vector3D(float.Parse(ss[index++]), float.Parse(ss[index++]), float.Parse(ss[index++]));
            if (ss[index] == "A") index++;
            else backSpinVector = new Vector3D(float.Parse(ss[index++]), float.Parse(ss[index++]), float.Parse(ss[index++]));
            if (ss[index] == "A") index++;
            else sideSpinVector = new Vector3D(float.Parse(ss[index++]), float.Parse(ss[index++]), float.Parse(ss[index++]));
            // Enum members are stored by position, so inserting or reordering members of
            // BallState, BallType, BallSubType, LineState or LengthState changes the meaning of
            // saved text.
            state = (BallState)int.Parse(ss[index++]);
            type = (BallType)int.Parse(ss[index++]);
            subType = (BallSubType)int.Parse(ss[index++]);
            backSpin = float.Parse(ss[index++]);
            sideSpin = float.Parse(ss[index++]);
            lastLine = (LineState)int.Parse(ss[index++]);
            lastLength = (LengthState)int.Parse(ss[index++]);
            lastAngle = float.Parse(ss[index++]);
            lastLand = ss[index++] == "1";
            bounced = ss[index++] == "1";
            preRatio = float.Parse(ss[index++]);
            preCnt = float.Parse(ss[index++]);
            // A Stipple value of 1 makes Render draw the trail as one red batch of lines.
            Stipple = int.Parse(ss[index++]);
        }
        /// <summary>
        /// Builds the comma list that Deserialize(string) reads. Vectors are written as X,Y,Z or as
        /// A when null, booleans as 1 or 0, enums as integers and floats in the current culture,
        /// with a comma after every item including the last. lastLine2, description and the point
        /// lists are not included.
        /// </summary>
        public new string Serialize()
        {
            string str = "";
            // The number of tokens depends on which vectors are null, so Deserialize relies on the
            // A marker to stay aligned.
            str += (lastUpdate != null ? lastUpdate.X.ToString() + "," + lastUpdate.Y.ToString() + "," + lastUpdate.Z.ToString() : "A") + ",";
            str += (abt != null ? abt.X.ToString() + "," + abt.Y.ToString() + "," + abt.Z.ToString() : "A") + ",";
            str += (pred != null ? pred.X.ToString() + "," + pred.Y.ToString() + "," + pred.Z.ToString() : "A") + ",";
            str += (bouncePosition != null ? bouncePosition.X.ToString() + "," + bouncePosition.Y.ToString() + "," + bouncePosition.Z.ToString() : "A") + ",";
            str += (target != null ? target.X.ToString() + "," + target.Y.ToString() + "," + target.Z.ToString() : "A") + ",";
            str += (hitPosition != null ? hitPosition.X.ToString() + "," + hitPosition.Y.ToString() + "," + hitPosition.Z.ToString() : "A") + ",";
            // The three per-step angle increments come first, then the three current angles.
            str += AngleInc.ToString() + "," + AngleInc2.ToString() + "," + AngleInc3.ToString() + "," + angle.ToString() + "," + angle2.ToString() + "," + angle3.ToString() + ",";
            str += (pred != null ? pred.X.ToString() + "," + pred.Y.ToString() + "," + pred.Z.ToString() : "A") + ",";
            str += (bounced ? "1" : "0") + "," + (thrown ? "1" : "0") + ",";
            str += (previousPosition != null ? previousPosition.X.ToString() + "," + previousPosition.Y.ToString() + "," + previousPosition.Z.ToString() : "A") + ",";
            str += (recording ? "1" : "0") + "," + direction.ToString() + "," + distance.ToString() + "," + approach.ToString() + "," + special.ToString() + "," + (solid ? "1" : "0") + ",";
            str += (inAir ? "1" : "0") + "," + (freehit ? "1" : "0") + "," + oneForOver.ToString() + ",";
            str += (velocityAtPitch != null ? velocityAtPitch.X.ToString() + "," + velocityAtPitch.Y.ToString() + "," + velocityAtPitch.Z.ToString() : "A") + ",";
            str += Timing.ToString() + "," + (WasBoundary ? "1" : "0") + "," + (WasSix ? "1" : "0") + "," + HeldBy.ToString() + ",";
            str += (velocity != null ? velocity.X.ToString() + "," + velocity.Y.ToString() + "," + velocity.Z.ToString() : "A") + ",";
            str += (backSpinVector != null ? backSpinVector.X.ToString() + "," + backSpinVector.Y.ToString() + "," + backSpinVector.Z.ToString() : "A") + ",";
            str += (sideSpinVector != null ? sideSpinVector.X.ToString() + "," + sideSpinVector.Y.ToString() + "," + sideSpinVector.Z.ToString() : "A") + ",";
            str += (int)state + "," + (int)type + "," + (int)subType + "," + backSpin.ToString() + "," + sideSpin.ToString() + "," + (int)lastLine + "," + (int)lastLength + "," + lastAngle.ToString() + ",";
            str += (lastLand ? "1" : "0") + "," + (bounced ? "1" : "0") + "," + preRatio.ToString() + "," + preCnt.ToString() + "," + Stipple.ToString() + ",";
            return str;
        }

        /// <summary>
        /// pred is serialized twice and exposed as Pred. bouncePosition is set at the first pitch
        /// contact with Z forced to 0, and also through BouncedAt. target is set by MoveTo and
        /// ThrowTo.
        /// </summary>
        private Vector3D pred, bouncePosition, target, hitPosition;
        /// <summary>
        /// Seam orientation in degrees. Process and Render convert angle3, angle2 and angle into
        /// rotation X, Y and Z in radians. Update advances angle by AngleInc2, angle2 by AngleInc3
        /// and angle3 by AngleInc.
        /// </summary>
        public float angle, angle2, angle3;
        /// <summary>
        /// Set on the first ground contact. It gates swing, the spinner's dip and drift, and the
        /// one-time response at pitching.
        /// </summary>
        private bool bounced = false;
        /// <summary>
        /// When true, the swing and wind terms are skipped.
        /// </summary>
        private bool thrown = false;

        /// <summary>
        /// Radians computed from the angles each time the ball is drawn. The reverse-swing term
        /// reads rotation.Z of the live ball.
        /// </summary>
        public Vector3D rotation = new Vector3D();
        /// <summary>
        /// Displacement over the last step, abt minus PreviousPosition, refreshed at the end of
        /// every step that isn't held.
        /// </summary>
        public Vector3D lastUpdate = new Vector3D();

        public bool Bounced { get { return bounced; } set { bounced = value; } }
        public bool Thrown { get { return thrown; } set { thrown = value; } }
        public float Timing { get; set; }
        public bool WasBoundary { get; set; }
        public bool WasSix { get; set; }

        public Vector3D HitPosition
        {
            get
            {
                return hitPosition;
            }
            set
            {
                hitPosition = value;
            }
        }
        public Vector3D Target { get { return target; } }
        /// <summary>
        /// Velocity captured right after the pitching response of a delivery. Copy carries it over;
        /// Restore does not.
        /// </summary>
        public Vector3D VelocityAfterPitching { get { return velocityAtPitch; } set { this.velocityAtPitch = value; } }
        private Vector3D velocityAtPitch;

        public Vector3D Pred { get { return pred; } set { this.pred = value; } }
        /// <summary>
        /// Interpolates between recorded frames. For example, index 4.25 uses frames 4 and 5 with weight
        /// 0.75. Null frames mean no change, so both ends step back to the last real frame.
        /// </summary>
        public void SetReplay(float index)
        {
            // The integer part picks the earlier frame. An index past the end is pulled back to
            // the last frame, so with 5 frames an index of 7.3 uses frame 4.
            int from = (int)index;
            while (from > 0 && from > replay.Count - 1) from--;
            // weight comes from the fractional distance to from and is computed before from is
            // stepped back over null frames.
            float weight = 1.0f - (index - from);
            // to is the next frame unless from is already the last one, in which case both ends
            // are the same frame.
            int to = (from < replay.Count - 1 ? from + 1 : from);
            while (from > 0 && replay[from] == null) from--;
            while (to > from && replay[to] == null) to--;
            // With an empty list, from and to both end at 0 while Count - 1 is -1, so the method
            // returns without changing the ball.
            if (from < 0 || to < 0 || from > replay.Count - 1 || to > replay.Count - 1) return;
            // The previous position is blended only when the earlier frame stored one; otherwise
            // it is set to null.
            this.previousPosition = replay[from].PreviousPosition != null ? GameObjectReplay.Tween(replay[from].PreviousPosition, replay[to].PreviousPosition, weight) : null;
            this.abt = GameObjectReplay.Tween(replay[from].Position, replay[to].Position, weight);
            // Animation, frame and state are discrete values, so they come from the earlier frame
            // without blending.
            this.animation = replay[from].Animation;
            this.frame = replay[from].Frame;
            this.state = (replay[from] as BallReplay).state;
            AngleInc = GameObjectReplay.Tween((replay[from] as BallReplay).angleInc, (replay[to] as BallReplay).angleInc, weight);
            AngleInc2 = GameObjectReplay.Tween((replay[from] as BallReplay).angleInc2, (replay[to] as BallReplay).angleInc2, weight);
            AngleInc3 = GameObjectReplay.Tween((replay[from] as BallReplay).angleInc3, (replay[to] as BallReplay).angleInc3, weight);
            angle = GameObjectReplay.Tween((replay[from] as BallReplay).angle, (replay[to] as BallReplay).angle, weight);
            angle2 = GameObjectReplay.Tween((replay[from] as BallReplay).angle2, (replay[to] as BallReplay).angle2, weight);
            angle3 = GameObjectReplay.Tween((replay[from] as BallReplay).angle3, (replay[to] as BallReplay).angle3, weight);
        }
        /// <summary>
        /// Applies one recorded frame without blending. A null entry marks a frame equal to the one
        /// before it, so the loop steps back to the last real frame; AddReplay stores a real
        /// snapshot as entry 0.
        /// </summary>
        public override void SetReplay(int index)
        {
            while (index > 0 && replay[index] == null) index--;
            this.previousPosition = replay[index].PreviousPosition != null ? replay[index].PreviousPosition.Copy() : null;
            this.abt = replay[index].Position.Copy();
            this.animation = replay[index].Animation;
            this.frame = replay[index].Frame;
            this.state = (replay[index] as BallReplay).state;
            AngleInc = (replay[index] as BallReplay).angleInc;
            AngleInc2 = (replay[index] as BallReplay).angleInc2;
            AngleInc3 = (replay[index] as BallReplay).angleInc3;
            angle = (replay[index] as BallReplay).angle;
            angle2 = (replay[index] as BallReplay).angle2;
            angle3 = (replay[index] as BallReplay).angle3;
        }
        /// <summary>
        /// Applies a frame passed in directly. It must be a BallReplay, because the ball-specific
        /// fields are read through an as-cast.
        /// </summary>
        public override void SetReplay(GameObjectReplay r)
        {
            this.previousPosition = r.PreviousPosition != null ? r.PreviousPosition.Copy() : null;
            this.abt = r.Position.Copy();
            this.animation = r.Animation;
            this.frame = r.Frame;
            this.state = (r as BallReplay).state;
            AngleInc = (r as BallReplay).angleInc;
            AngleInc2 = (r as BallReplay).angleInc2;
            AngleInc3 = (r as BallReplay).angleInc3;
            angle = (r as BallReplay).angle;
            angle2 = (r as BallReplay).angle2;
            angle3 = (r as BallReplay).angle3;
        }
        /// <summary>
        /// While GameObjectReplay.DoUpdate is set, each call appends exactly one entry, so the list
        /// index tracks the call count. The entry is a real BallReplay when the ball changed, or
        /// null when it matches the latest stored snapshot, and the first entry is always a real
        /// snapshot.
        /// </summary>
        public override void AddReplay()
        {
            if (GameObjectReplay.DoUpdate)
            {
                BallReplay ballReplay = new BallReplay(this);
                if (replay.Count == 0) { replay.Add(ballReplay); return; }
                bool isSame = true;
                // Walks back to the most recent non-null entry and compares only with that one.
                // For example, with [A, null, null] and a snapshot equal to A, null is appended.
                // If every entry is null, isSame stays true.
                for (int i = replay.Count - 1; i >= 0; i--)
                {
                    if (replay[i] != null && !ballReplay.IsSame(replay[i] as BallReplay)) { isSame = false; break; }
                    if (replay[i] != null) break;
                }
                if (!isSame) replay.Add(ballReplay);
                else replay.Add(null);
            }
        }
        /// <summary>
        /// Writes the state one line per value, in the order Deserialize(StringReader) reads it
        /// back. Angles and positions use the invariant culture; direction and distance use the
        /// current culture, as their parse calls do. A null abt or previous position is written as
        /// 0,0,0.
        /// </summary>
        public void Serialize(StringBuilder dat)
        {
            dat.AppendLine(angle.ToString(CultureInfo.InvariantCulture) + "," + angle2.ToString(CultureInfo.InvariantCulture) + "," + angle3.ToString(CultureInfo.InvariantCulture));
            dat.AppendLine(AngleInc.ToString(CultureInfo.InvariantCulture) + "," + AngleInc2.ToString(CultureInfo.InvariantCulture) + "," + AngleInc3.ToString(CultureInfo.InvariantCulture));
            dat.AppendLine(this.bounced ? "1" : "0");
            dat.AppendLine(this.thrown ? "1" : "0");
            dat.AppendLine(this.direction.ToString());
            dat.AppendLine(this.distance.ToString());
            dat.AppendLine(this.approach.ToString());
            dat.AppendLine(this.special.ToString());
            dat.AppendLine(this.solid ? "1" : "0");
            dat.AppendLine(this.inAir ? "1" : "0");
            dat.AppendLine(this.freehit ? "1" : "0");
            dat.AppendLine(this.oneForOver.ToString());
            if (abt != null)
                dat.AppendLine(abt.X.ToString(CultureInfo.InvariantCulture) + "," + abt.Y.ToString(CultureInfo.InvariantCulture) + "," + abt.Z.ToString(CultureInfo.InvariantCulture));
            else
                dat.AppendLine("0,0,0");
            if (previousPosition != null)
                dat.AppendLine(previousPosition.X.ToString(CultureInfo.InvariantCulture) + "," + previousPosition.Y.ToString(CultureInfo.InvariantCulture) + "," + previousPosition.Z.ToString(CultureInfo.InvariantCulture));
            else
                dat.AppendLine("0,0,0");
            dat.AppendLine(this.animation);
            dat.AppendLine(this.frame.ToString());
        }
        /// <summary>
        /// Reads the lines written by Serialize(StringBuilder). Position components are written
        /// into the existing abt and PreviousPosition objects, so both must be non-null before the
        /// call, and a stored 0,0,0 comes back as the origin rather than null.
        /// </summary>
        public void Deserialize(StringReader dat)
        {
            string[] parts = dat.ReadLine().Split(',');
            angle = float.Parse(parts[0], CultureInfo.InvariantCulture);
            angle2 = float.Parse(parts[1], CultureInfo.InvariantCulture);
            angle3 = float.Parse(parts[2], CultureInfo.InvariantCulture);
            parts = dat.ReadLine().Split(',');

            AngleInc = float.Parse(parts[0], CultureInfo.InvariantCulture);
            AngleInc2 = float.Parse(parts[1], CultureInfo.InvariantCulture);
            AngleInc3 = float.Parse(parts[2], CultureInfo.InvariantCulture);
            this.bounced = dat.ReadLine().CompareTo("1") == 0;
            this.thrown = dat.ReadLine().CompareTo("1") == 0;
            this.direction = float.Parse(dat.ReadLine());
            this.distance = float.Parse(dat.ReadLine());
            this.approach = int.Parse(dat.ReadLine());
            this.special = int.Parse(dat.ReadLine());
            this.solid = dat.ReadLine().CompareTo("1") == 0;
            this.inAir = dat.ReadLine().CompareTo("1") == 0;
            this.freehit = dat.ReadLine().CompareTo("1") == 0;
            this.oneForOver = int.Parse(dat.ReadLine());
            string[] s = dat.ReadLine().Split(',');
            this.abt.X = float.Parse(s[0], CultureInfo.InvariantCulture);
            this.abt.Y = float.Parse(s[1], CultureInfo.InvariantCulture);
            this.abt.Z = float.Parse(s[2], CultureInfo.InvariantCulture);
            s = dat.ReadLine().Split(',');
            this.PreviousPosition.X = float.Parse(s[0], CultureInfo.InvariantCulture);
            this.PreviousPosition.Y = float.Parse(s[1], CultureInfo.InvariantCulture);
            this.PreviousPosition.Z = float.Parse(s[2], CultureInfo.InvariantCulture);
            this.animation = dat.ReadLine();
            this.frame = int.Parse(dat.ReadLine());
        }
        public List<Vector3D> Trail { get { return trail; } set { trail = value; } }

        /// <summary>
        /// Choice lists of the concrete values, without the Any members.
        /// </summary>
        public LineState[] Lines = new LineState[]{
            LineState.Leg,
            LineState.Middle,
            LineState.Off
        };
        public LengthState[] Lengths = new LengthState[]{
            LengthState.Short,
            LengthState.Good,
            LengthState.Full
        };
        /// <summary>
        /// Only Seam and Spin are listed here; TopSpin and Flipper are not among these choices.
        /// </summary>
        public BallType[] Types = new BallType[]{
            BallType.Seam,
            BallType.Spin
        };
        public BallSubType[] SubTypes = new BallSubType[]{
            BallSubType.Seam,
            BallSubType.Swing,
            BallSubType.Spin
        };


        /// <summary>
        /// Fetched from ModelCache on every access, so it follows whatever CreateModel last
        /// registered under "ball", and every Ball reads the entry under that same key.
        /// </summary>
        public AnimatedModel _Model { get { return ModelCache.FetchModel("ball"); } }
        /// <summary>
        /// The second cached mesh, used for odd overs in the limited-overs modes.
        /// </summary>
        public AnimatedModel _Model2 { get { return ModelCache.FetchModel("ball2"); } }

        /// <summary>
        /// The source IsoModel loaded by CreateModel, which the cached AnimatedModel wraps.
        /// </summary>
        public IsoModel Model { get { return model; } set { model = value; } }
        public IsoModel Model2 { get { return model2; } set { model2 = value; } }

        /// <summary>
        /// Ball count for which CachedDmg was computed; -1 means no value has been cached yet.
        /// </summary>
        public int CachedOver = -1;

        public float Time
        {
            get
            {
                return cTime;
            }
            set
            {
                cTime = value;
            }
        }
        /// <summary>
        /// Size passed to DrawTarget; Render keeps it between 0.5 and 1.5.
        /// </summary>
        private float cSize = 1.0f;
        public int OneForOver { get { return oneForOver; } set { oneForOver = value; } }
        public bool FreeHit { get { return freehit; } set { freehit = value; } }
        public bool InAir { get { return inAir; } set { inAir = value; } }
        public bool Bouncer { get { return bouncer; } set { bouncer = value; } }
        public bool Solid { get { return solid; } set { solid = value; } }
        public Vector3D BouncedAt
        {
            get
            {
                return bouncePosition;
            }
            set { this.bouncePosition = value; }
        }
        public int Special { get { return special; } set { special = value; } }
        /// <summary>
        /// Overwrites this ball with another ball's state. Replay frames and trail points are
        /// rebuilt through Copy. velocity, both spin vectors and PreviousPosition are copied
        /// without null checks, so the source must have all of them. path, bowlPath, inAir,
        /// VelocityAfterPitching and the caches keep their current values, whereas Copy does set
        /// path, bowlPath, inAir and VelocityAfterPitching.
        /// </summary>
        public void Restore(Ball ball)
        {
            this.id = ball.id;
            this.sheet = ball.sheet;
            this.sprite = ball.sprite;
            this.animation = ball.animation;
            this.frame = ball.frame;
            this.abt = ball.abt.Copy();
            this.timer = ball.timer;
            this.alpha = ball.alpha;
            this.replay = new List<GameObjectReplay>();
            for (int i = 0; i < ball.replay.Count; i++)
            {
                this.replay.Add(ball.replay[i] != null ? ball.replay[i].Copy() : null);
            }
            this.velocity = ball.velocity.Copy();
            this.backSpinVector = ball.backSpinVector.Copy();
            this.sideSpinVector = ball.sideSpinVector.Copy();
            this.state = ball.state;
            this.type = ball.type;
            this.subType = ball.subType;
            this.description = ball.description;
            this.backSpin = ball.backSpin;
            this.sideSpin = ball.sideSpin;
            this.lastLine = ball.lastLine;
            this.lastLine2 = ball.lastLine2;
            this.lastLength = ball.lastLength;
            this.lastAngle = ball.lastAngle;
            this.lastLand = ball.lastLand;
            this.AngleInc = ball.AngleInc;
            this.AngleInc2 = ball.AngleInc2;
            this.AngleInc3 = ball.AngleInc3;
            this.angle = ball.angle;
            this.angle2 = ball.angle2;
            this.angle3 = ball.angle3;
            this.bounced = ball.bounced;
            this.thrown = ball.thrown;
            this.PreviousPosition = ball.PreviousPosition.Copy();
            this.trail = new List<Vector3D>();
            this.BouncedAt = ball.BouncedAt != null ? ball.BouncedAt.Copy() : null;
            for (int i = 0; i < ball.trail.Count; i++)
            {
                this.trail.Add(ball.trail[i].Copy());
            }
            this.direction = ball.direction;
            this.distance = ball.distance;
            this.approach = ball.approach;
            this.bouncer = ball.bouncer;
        }
        /// <summary>
        /// Builds a detached ball for prediction. Passing skipModel keeps it from loading meshes or
        /// touching ModelCache, and it is not registered in instances, so IsLiveInstance is false
        /// for it. As a result, wear queries on the copy return 0 or null, and Update doesn't add
        /// to its trail, path or bowlPath. pre, preCnt, recording, freehit, special and the wear
        /// caches are not carried over, so the copy's steps are not replaced by recorded positions.
        /// </summary>
        public Ball Copy()
        {
            Ball ball = new Ball(true, false);
            ball.VelocityAfterPitching = VelocityAfterPitching != null ? VelocityAfterPitching.Copy() : null;
            ball.id = this.id;
            ball.sheet = this.sheet;
            ball.sprite = this.sprite;
            ball.animation = this.animation;
            ball.frame = this.frame;
            ball.PreviousPosition = PreviousPosition != null ? PreviousPosition.Copy() : null;
            ball.abt = this.abt.Copy();
            ball.timer = this.timer;
            ball.alpha = this.alpha;
            ball.replay = new List<GameObjectReplay>();
            if (replay != null)
            {
                for (int i = 0; i < replay.Count; i++)
                {
                    if (replay[i] == null) ball.replay.Add(null);
                    else ball.replay.Add(replay[i].Copy());
                }
            }
            ball.velocity = this.velocity.Copy();
            ball.backSpinVector = this.backSpinVector.Copy();
            ball.sideSpinVector = this.sideSpinVector.Copy();
            ball.state = state;
            ball.type = type;
            ball.subType = subType;
            ball.description = description;
            ball.backSpin = backSpin;
            ball.sideSpin = sideSpin;
            ball.lastLine = lastLine;
            ball.lastLine2 = lastLine2;
            ball.lastLength = lastLength;
            ball.lastAngle = lastAngle;
            ball.lastLand = lastLand;
            ball.AngleInc = this.AngleInc;
            ball.AngleInc2 = this.AngleInc2;
            ball.AngleInc3 = this.AngleInc3;
            ball.angle = this.angle;
            ball.angle2 = this.angle2;
            ball.angle3 = this.angle3;
            ball.bounced = bounced;
            ball.thrown = thrown;
            ball.path = new List<Vector3D>();
            ball.bowlPath = new List<Vector3D>();
            if (path != null) for (int i = 0; i < path.Count; i++)
            {
                ball.path.Add(path[i].Copy());
            }
            if (bowlPath != null) for (int i = 0; i < bowlPath.Count; i++)
                {
                    ball.bowlPath.Add(this.bowlPath[i].Copy());
                }
            if (PreviousPosition != null)
            {
                ball.PreviousPosition = PreviousPosition.Copy();
            }
            ball.trail = new List<Vector3D>();
            if (trail != null)
                for (int i = 0; i < trail.Count; i++)
                {
                    ball.trail.Add(this.trail[i].Copy());
                }
            ball.direction = this.direction;
            ball.distance = distance;
            ball.approach = approach;
            ball.bouncer = bouncer;
            ball.inAir = inAir;
            ball.BouncedAt = BouncedAt != null ? BouncedAt.Copy() : null;
            return ball;
        }

        /// <summary>
        /// Absolute tolerance of 0.0001, used by FindSide to treat a segment as vertical or
        /// horizontal: a run of 0.00005 counts as zero, but 0.0002 does not.
        /// </summary>
        private bool nearlyEqual(float a, float b)
        {
            float epsilon = 0.0001f;
            float diff = Math.Abs(a - b);
            return diff < epsilon;
        }
        public int Approach { get { return approach; } set { approach = value; } }

        /// <summary>
        /// Process-wide flag: the textures are registered by the first call, and later calls return
        /// at once.
        /// </summary>
        public static bool loadedTextures = false;
        public void PrepareTextures()
        {
            if (loadedTextures) return;
            loadedTextures = true;
            TextureManager.Instance.AddTexture("textures" + Game.PATH_SEPARATOR + "test_ball_texture.bmp", new TextureDescription(), 1f);
            TextureManager.Instance.AddTexture("textures" + Game.PATH_SEPARATOR + "odi_ball_texture.bmp", new TextureDescription(), 1f);
            TextureManager.Instance.AddTexture("textures" + Game.PATH_SEPARATOR + "slog_ball_texture.bmp", new TextureDescription(), 1f);
        }
        /// <summary>
        /// If the two source models are null, loads the same OBJ into both and gives every vertex a
        /// white base colour. It then replaces the "ball" and "ball2" ModelCache entries with newly
        /// prepared AnimatedModels around them. The replacement runs on every call, even when the
        /// models already existed, and every Ball constructed without skipModel makes that call,
        /// including the one Instance creates for a GameInstance that is not a manager.
        /// </summary>
        public void CreateModel()
        {
            if (model == null)
            {
                model = new IsoModel();
                model.Texture = new global::Resources.Textures.Texture();
                model.LoadOBJ(Game.APPFOLDER + "models" + Game.PATH_SEPARATOR + "ball" + Game.PATH_SEPARATOR + "ball_hi.obj", null);
                // The wear code measures each vertex's distance from the origin against a radius
                // of 1, so it depends on the mesh being centred and normalised here.
                model.Center(null);
                model.Normalize(true);
                model.Scale(1f, 1f, 1f);
                model.GetDimensions();
                for (int i = 0; i < model.Vertex.Count; i++)
                {
                    model.baseColour.Add(new global::Utility.Graphics.Colour(Color.White));
                }
                model.Backup();
            }
            if (model2 == null)
            {
                model2 = new IsoModel();
                model2.Texture = new global::Resources.Textures.Texture();
                model2.LoadOBJ(Game.APPFOLDER + "models" + Game.PATH_SEPARATOR + "ball" + Game.PATH_SEPARATOR + "ball_hi.obj", null);
                model2.Center(null);
                model2.Normalize(true);
                model2.Scale(1f, 1f, 1f);
                model2.GetDimensions();
                for (int i = 0; i < model2.Vertex.Count; i++)
                {
                    model2.baseColour.Add(new global::Utility.Graphics.Colour(Color.White));
                }
                model2.Backup();
            }
            if (ModelCache.FetchModel("ball") != null) ModelCache.UnloadModel("ball");
            if (ModelCache.FetchModel("ball2") != null) ModelCache.UnloadModel("ball2");
            AnimatedModel animatedModel = new AnimatedModel(model, false);
            animatedModel.Prepare(true, false, false);
            ModelCache.AddModel("ball", animatedModel);
            animatedModel = new AnimatedModel(model2, false);
            animatedModel.Prepare(true, false, false);
            ModelCache.AddModel("ball2", animatedModel);
        }

        /// <summary>
        /// Guards access to instances in ClearInstances, Instance and IsLiveInstance.
        /// </summary>
        public static Object lockLive = new Object();
        /// <summary>
        /// Maps each GameInstance to its live ball. Identity with an entry here is what
        /// IsLiveInstance tests, and it is also what lets Update record trail, path and bowlPath.
        /// </summary>
        public static Dictionary<GameInstance, Ball> instances = new Dictionary<GameInstance, Ball>();
        protected float lastAngle = 0;
        /// <summary>
        /// Setting a description also switches the sprite sheet to the description's Spritesheet.
        /// </summary>
        public BallDescription Description
        {
            get
            {
                return description;
            }
            set
            {
                this.description = value;
                sheet = description.Spritesheet;
            }
        }
        /// <summary>
        /// Aims velocity straight at end with speed factor and records end as target. Example: from
        /// (0, 0, 0) toward (3, 4, 0) with factor 2 gives a velocity of (1.2, 1.6, 0).
        /// </summary>
        public void MoveTo(Vector3D end, float factor)
        {
            target = end.Copy();
            velocity = end.Sub(abt).Normalize().Multiply(factor);
        }
        /// <summary>
        /// Sets velocity to the unit direction toward end times factor, whatever the sign of the
        /// vertical component, and records end as target.
        /// </summary>
        public void ThrowTo(Vector3D end, float factor)
        {
            target = end.Copy();
            velocity = end.Sub(abt);
            if (velocity.Z > 0)
            {
                velocity = velocity.Normalize().Multiply(factor);
            }
            else
            {
                velocity = velocity.Normalize().Multiply(factor);
            }
        }
 
        public bool Land
        {
            get
            {
                return this.lastLand;
            }
            set
            {
                this.lastLand = value;
            }
        }
        public float Angle
        {
            get
            {
                return this.lastAngle;
            }
            set
            {
                this.lastAngle = value;
            }
        }

        /// <summary>
        /// Keys are collected first and removed after the loop, because removing from a Dictionary
        /// while enumerating its Keys throws InvalidOperationException.
        /// </summary>
        public static void ClearInstances(GameInstance instance)
        {
            lock (lockLive)
            {
                List<GameInstance> toRemove = new List<GameInstance>();
                foreach (GameInstance gI in instances.Keys)
                {
                    if (gI == instance) toRemove.Add(gI);
                }
                foreach (GameInstance gI in toRemove)
                {
                    instances.Remove(gI);
                }
            }
        }
        /// <summary>
        /// Registers ball as the live ball for instance, replacing any earlier entry; the replaced
        /// object then fails IsLiveInstance.
        /// </summary>
        public static void Set(GameInstance instance, Ball ball)
        {
            if (!instances.ContainsKey(instance)) instances.Add(instance, null);
            instances[instance] = ball;
        }
        /// <summary>
        /// Returns the live ball for instance, creating and registering one under the lock on first
        /// use. The new ball skips its models when instance.isManager is set. A null instance gets
        /// a fresh ball that is never registered, and building it loads the models and re-registers
        /// the cached meshes.
        /// </summary>
        public static Ball Instance(GameInstance instance)
        {
            if (instance == null) return new Ball(false, false);
            lock (lockLive) {
                if (instance != null) { if (!instances.ContainsKey(instance)) instances.Add(instance, new Ball(instance.isManager, false)); }
                else { foreach (GameInstance gI in instances.Keys) { instance = gI; break; } }
                if (instances == null || !instances.ContainsKey(instance)) return null;
                return instances[instance];
            }
        }

        private IsoModel model, model2;

        public bool isOld;
        /// <summary>
        /// Last GetDamage result, reused while the ball count equals CachedOver.
        /// </summary>
        public float CachedDmg = 0;
        /// <summary>
        /// Converts the live ball's damage to a 0 to 100 scale: damage × 2000, capped at 100 and
        /// truncated, so 0.0123 gives 24 and anything from 0.05 up gives 100. It reads the ball
        /// registered for Parent, not this object.
        /// </summary>
        public float GetConvertedDamage(int over, GameInstance.GameMode mode, GameInstance Parent)
        {
            int min = (int)Math.Min(100, Ball.Instance(Parent).GetDamage(over, mode, Parent) * 2000);
            return min;
        }
        /// <summary>
        /// In Split, Pro45, Pro40 and OneDay the ball alternates by over parity: even overs use the
        /// "ball" mesh and odd overs "ball2", so over 3 of a OneDay game uses ball2. Every other
        /// mode uses "ball". In those four modes, wear applied in one over therefore lands on a
        /// different mesh from the wear of the next over.
        /// </summary>
        public AnimatedModel GetModel(int over, GameInstance.GameMode mode)
        {
            AnimatedModel cModel = null;
            switch (mode)
            {
                case GameInstance.GameMode.Split:
                case GameInstance.GameMode.Pro45:
                case GameInstance.GameMode.Pro40:
                case GameInstance.GameMode.OneDay:
                    cModel = (over % 2 == 0 ? _Model : _Model2);
                    break;
                default:
                    cModel = _Model;
                    break;
            }
            return cModel;
        }
        /// <summary>
        /// Fraction of untransformed vertices lying more than 1.05 from the origin; 12 of 100 gives
        /// 0.12. Returns 0 when the model or its vertex list is null, and it uses the shared tmp
        /// field as scratch.
        /// </summary>
        public float GetOutside(int over, GameInstance.GameMode mode)
        {
            AnimatedModel cModel = GetModel(over, mode);
            if (cModel != null && cModel.Base.First.vertexList != null)
            {
                Vector3D s = Vector3D.Zero;
                float outside = 0;
                for (int i = 0; i < cModel.Base.First.VertexCount; i++)
                {
                    tmp.X = cModel.Base.First.vertexList[i, 0];
                    tmp.Y = cModel.Base.First.vertexList[i, 1];
                    tmp.Z = cModel.Base.First.vertexList[i, 2];
                    float dist = tmp.Sub(s).Length();
                    float size = 1f;
                    if ((dist) > size * 1.05f)
                    {
                        outside++;
                    }
                }
                return outside / cModel.Base.First.VertexCount;
            }
            return 0;
        }
        /// <summary>
        /// Repeats until at most p of the vertices lie outside. It moves each outside vertex back
        /// toward the unit sphere, keeping 0.4 to 0.5 of its distance past 1, and lightens its
        /// colour a quarter toward white.
        /// </summary>
        public void Fix(int over, GameInstance.GameMode mode, float p = 0.2f)
        {
            AnimatedModel cModel = null;
            switch (mode)
            {
                case GameInstance.GameMode.Split:
                case GameInstance.GameMode.Pro45:
                case GameInstance.GameMode.Pro40:
                case GameInstance.GameMode.OneDay:
                    cModel = (over % 2 == 0 ? _Model : _Model2);
                    break;
                default:
                    cModel = _Model;
                    break;
            }
            if (cModel != null && cModel.Base.First.vertexList != null)
            {
                // Each pass pulls every vertex beyond radius 1 back so that only 0.4 to 0.5 of its
                // excess remains. A vertex at 1.2 lands between 1.08 and 1.1, and a second pass
                // brings it to between 1.032 and 1.05. The loop ends once no more than p of the
                // vertices lie beyond 1.05.
                while (GetOutside(over, mode) > p)
                {
                    Vector3D s = Vector3D.Zero;
                    float outside = 0;
                    List<int> outsideList = new List<int>();
                    for (int i = 0; i < cModel.Base.First.VertexCount; i++)
                    {
                        tmp.X = cModel.Base.First.vertexList[i, 0];
                        tmp.Y = cModel.Base.First.vertexList[i, 1];
                        tmp.Z = cModel.Base.First.vertexList[i, 2];
                        float dist = tmp.Sub(s).Length();
                        float size = 1f;
                        if ((dist) > size)
                        {
                            outsideList.Add(i);
                        }
                    }
                    while (outsideList.Count > 0)
                    {
                        // Vertices are taken in random order from the shared generator. Each
                        // vertex in the list is moved and removed once, so the order only affects
                        // which random draw each vertex gets.
                        int randomPick = r.Next() % (outsideList.Count);
                        int i = outsideList[randomPick];
                        tmp.X = cModel.Base.First.vertexList[i, 0];
                        tmp.Y = cModel.Base.First.vertexList[i, 1];
                        tmp.Z = cModel.Base.First.vertexList[i, 2];
                        float dist = tmp.Sub(s).Length();
                        float size = 1f;
                        if (dist > size)
                        {
                            float toMove = dist - size;
                            float toMoveFactor = (float)(0.5f - r.NextDouble() * 0.1f) * toMove;
                            tmp = s.Add(tmp.Sub(s).Normalize().Multiply(size + toMoveFactor));
                            cModel.Base.First.vertexList[i, 0] = tmp.X;
                            cModel.Base.First.vertexList[i, 1] = tmp.Y;
                            cModel.Base.First.vertexList[i, 2] = tmp.Z;
                            // Each moved vertex keeps three quarters of its colour and gains 0.25,
                            // so a channel at 0.2 becomes 0.4; repeated passes drive the channels
                            // toward 1.
                            cModel.Base.First.colourList[i, 0] = 0.25f + 0.75f * cModel.Base.First.colourList[i, 0];
                            cModel.Base.First.colourList[i, 1] = 0.25f + 0.75f * cModel.Base.First.colourList[i, 1];
                            cModel.Base.First.colourList[i, 2] = 0.25f + 0.75f * cModel.Base.First.colourList[i, 2];
                            outside++;
                            outsideList.RemoveAt(randomPick);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Averages each vertex's distance from radius 1, caps the average at 0.03 and multiplies
        /// by 3.33, so the result runs from 0 to 0.0999; a mean deviation of 0.012 gives 0.03996.
        /// Returns 0 for a ball that is not live. The value is cached by the number of balls bowled
        /// in the innings, and that key doesn't include the over or mode arguments.
        /// </summary>
        public float GetDamage(int over, GameInstance.GameMode mode, GameInstance Parent)
        {
            if (!IsLiveInstance()) return 0;
            int i = Parent.InningNumber;
            // Steps down from the current inning to the latest one that has statistics, stopping
            // at inning 0.
            while (i > 0 && (i >= Parent.InningStatistics.Length || Parent.InningStatistics[i] == null))
            {
                i--;
                if (i == 0) { break; }
            }
            // Cache key: completed overs × 6 plus the balls in the current over, so 12 overs and 3
            // balls give 75.
            int cOver = Parent.InningStatistics[i].Over.Count * 6 + Parent.InningStatistics[i].CurrentOver.Ball.Count;
            if (cOver == CachedOver)
            {
                return CachedDmg;
            }
            CachedOver = cOver;
            AnimatedModel cModel = GetModel(mode, over);
            var tv = cModel != null ? cModel.Base.First.GetTransformedVertices() : null;
            if (cModel != null)
            {
                Vector3D s = Vector3D.Zero;
                float dmg = 0;
                for (int i2 = 0; i2 < cModel.Base.First.VertexCount; i2++)
                {
                    tmp.X = cModel.Base.First.vertexList[i2, 0];
                    tmp.Y = cModel.Base.First.vertexList[i2, 1];
                    tmp.Z = cModel.Base.First.vertexList[i2, 2];
                    float dist = tmp.Sub(s).Length();
                    float size = 1f;
                    float mod = (Math.Abs(dist - size) / size);
                    dmg += mod;
                }
                CachedDmg = Math.Min(0.03f, dmg / cModel.Base.First.VertexCount) * 3.33f;
                return Math.Min(0.03f, dmg / cModel.Base.First.VertexCount) * 3.33f;
            }
            else
            {
                CachedDmg = 0;
                return 0;
            }
        }
        /// <summary>
        /// Brightens the mesh around vertex index. Both per-side shine caches are reset first so
        /// that CalculateShine recomputes. A vertex qualifies when its transformed position lies
        /// within maxLevel of the chosen vertex in X and Z, since Y is set to -1000 on both before
        /// measuring, and its Y has the same sign, so only the same half of the ball is changed.
        /// </summary>
        public void Shine(int index, float ratio, int over, GameInstance.GameMode mode, GameInstance instance, float maxLevel = 3)
        {
            Cache3 = 10000;
            Cache4 = 10000;

            AnimatedModel cModel = null;
            switch (mode)
            {
                case GameInstance.GameMode.Split:
                case GameInstance.GameMode.Pro45:
                case GameInstance.GameMode.Pro40:
                case GameInstance.GameMode.OneDay:
                    cModel = (over % 2 == 0 ? _Model : _Model2);
                    break;
                default:
                    cModel = _Model;
                    break;
            }
            Stack<int[]> toCheck = new Stack<int[]>();
            toCheck.Push(new int[] { index, 0 });
            List<int> done = new List<int>();
            Vector3D s = Vector3D.Zero;

            // The brightening step shrinks as damage grows: damage 0 gives 0.025, damage 0.04
            // gives (100 - 40) / 4000 = 0.015, and damage of 0.1 or more ends the method.
            float sPerc = ((100 - GetDamage(over, mode, instance) * 1000) / 40 / 100);
            if (sPerc <= 0) return;

            var tv = cModel.Base.First.GetTransformedVertices();
            var mirr = tv[index].Copy();
            mirr.Y = -1000;
            for (int j = 0; j < cModel.Base.First.VertexCount; j++)
            {
                int n = -1;
                if (index == j)
                {
                    n = index;
                }
                else
                {

                    var ovect = tv[j].Copy();
                    ovect.Y = -1000;
                    float d = mirr.Sub(ovect).Length();
                    if (d <= maxLevel && Math.Sign(tv[j].Y) == Math.Sign(tv[index].Y))
                    {
                        n = j;
                    }
                }

                if (n != -1)
                {
                    float r = cModel.Base.First.colourList[n, 0];
                    float g = cModel.Base.First.colourList[n, 1];
                    float b = cModel.Base.First.colourList[n, 2];
                    // The loop counts up in steps of sPerc until it reaches the length of the
                    // colour vector. The overshoot, between 0 and sPerc, is split evenly over the
                    // three channels: a length of 0.91 with a step of 0.025 reaches 0.925, so
                    // 0.005 is added to each channel. A black vertex gets nothing.
                    float len = (float)Math.Sqrt((r * r + g * g + b * b));
                    float col = 0;
                    float toAdd = sPerc;
                    while (col < len)
                    {
                        col += toAdd;
                    }
                    col -= len;
                    col /= 3;
                    cModel.Base.First.colourList[n, 0] += col;
                    cModel.Base.First.colourList[n, 1] += col;
                    cModel.Base.First.colourList[n, 2] += col;

                }
            }

        }
        /// <summary>
        /// Presses the surface in around vertex index by walking the triangle list outward depth
        /// first; each neighbour is one edge further away and carries level + 1. The first popped
        /// vertex at level maxLevel or beyond ends the whole walk, not just that branch.
        /// </summary>
        public void PushBack(int index, int depth, float pushBack, int over, GameInstance.GameMode mode, GameInstance instance, int maxLevel = 3)
        {
            AnimatedModel cModel = null;
            switch (mode)
            {
                case GameInstance.GameMode.Split:
                case GameInstance.GameMode.Pro45:
                case GameInstance.GameMode.Pro40:
                case GameInstance.GameMode.OneDay:
                    cModel = (over % 2 == 0 ? _Model : _Model2);
                    break;
                default:
                    cModel = _Model;
                    break;
            }
            Stack<int[]> toCheck = new Stack<int[]>();
            toCheck.Push(new int[] { index, 0 });
            List<int> done = new List<int>();
            Vector3D s = Vector3D.Zero;
            while (toCheck.Count > 0)
            {
                int[] pV = toCheck.Pop();
                int g = pV[1];
                int h = g + 1;
                if (g >= maxLevel) break;
                done.Add(pV[0]);
                for (int i2 = 0; i2 < cModel.FaceCount; i2++)
                {
                    if (cModel.triangleList[i2, 0] == pV[0])
                    {
                        if (!done.Contains((int)cModel.triangleList[i2, 1])) toCheck.Push(new int[] { (int)cModel.triangleList[i2, 1], pV[1] + 1 });
                        if (!done.Contains((int)cModel.triangleList[i2, 2])) toCheck.Push(new int[] { (int)cModel.triangleList[i2, 2], pV[1] + 1 });
                    }
                    else if (cModel.triangleList[i2, 1] == pV[0])
                    {
                        if (!done.Contains((int)cModel.triangleList[i2, 0])) toCheck.Push(new int[] { (int)cModel.triangleList[i2, 0], pV[1] + 1 });
                        if (!done.Contains((int)cModel.triangleList[i2, 2])) toCheck.Push(new int[] { (int)cModel.triangleList[i2, 2], pV[1] + 1 });
                    }
                    else if (cModel.triangleList[i2, 2] == pV[0])
                    {
                        if (!done.Contains((int)cModel.triangleList[i2, 0])) toCheck.Push(new int[] { (int)cModel.triangleList[i2, 0], pV[1] + 1 });
                        if (!done.Contains((int)cModel.triangleList[i2, 1])) toCheck.Push(new int[] { (int)cModel.triangleList[i2, 1], pV[1] + 1 });
                    }
                }
                // Falloff by edge distance: ratio = 1 - level / depth, so with depth 4 a vertex
                // two edges away gets half the push.
                float ratio = 1 - ((float)pV[1] / (float)depth);
                int n = pV[0];
                tmp.X = cModel.Base.First.vertexList[n, 0];
                tmp.Y = cModel.Base.First.vertexList[n, 1];
                tmp.Z = cModel.Base.First.vertexList[n, 2];
                float dist = tmp.Sub(s).Length();
                float size = 1f;
                // curDist is how far the vertex already lies from radius 1, in either direction. A
                // vertex moves only while that deviation plus the requested push stays under 0.1.
                float curDist = Math.Abs(dist - size);
                float maxDist = 0.1f;
                if (curDist + (ratio * pushBack) < maxDist * size)
                {
                    // Moves half of whichever is smaller, the requested push or the room left
                    // under 0.1. Example: a vertex at 1.02 with push 0.05 at ratio 1 has curDist
                    // 0.02; 0.07 is under 0.1, so it moves 0.025 toward the origin and ends at
                    // 0.995. In Test mode the amount is also scaled by GetDeterioration.
                    float toAdd = (Math.Min((ratio * pushBack), maxDist * size - curDist) / 2);
                    if (mode == GameInstance.GameMode.Test)
                    {
                        float deter = GetDeterioration(instance, 1f);
                        toAdd *= deter;
                    }
                    // dif is the unit direction from the origin, so subtracting it moves the
                    // vertex straight inward.
                    var dif = tmp.Sub(s).Normalize();
                    cModel.Base.First.vertexList[n, 0] -= (dif.X * toAdd);
                    cModel.Base.First.vertexList[n, 1] -= (dif.Y * toAdd);
                    cModel.Base.First.vertexList[n, 2] -= (dif.Z * toAdd);
                }
            }
        }
        /// <summary>
        /// Tints the mesh toward colour around vertex index, with a linear falloff. ratio is first
        /// divided by 1.25. Every vertex whose transformed position lies within depth of the chosen
        /// one gets the weight ratio × (1 - d / depth), raised by a factor of 1.35 in Test mode.
        /// Example: ratio 0.5 becomes 0.4, so a vertex at half the depth gets 0.2, and a red
        /// channel at 0.8 blended toward R 255 becomes 0.8 × 0.8 + (255 / 256) × 0.2 ≈ 0.839.
        /// </summary>
        public void Discolour(int index, float depth, float ratio, Color colour, int over, GameInstance.GameMode mode)
        {
            ratio /= 1.25f;
            AnimatedModel cModel = null;
            switch (mode)
            {
                case GameInstance.GameMode.Split:
                case GameInstance.GameMode.Pro45:
                case GameInstance.GameMode.Pro40:
                case GameInstance.GameMode.OneDay:
                    cModel = (over % 2 == 0 ? _Model : _Model2);
                    break;
                default:
                    cModel = _Model;
                    break;
            }
            Stack<int[]> toCheck = new Stack<int[]>();
            toCheck.Push(new int[] { index, 0 });
            List<int> done = new List<int>();
            Vector3D s = Vector3D.Zero;

            var tv = cModel.Base.First.GetTransformedVertices();
            var mirr = tv[index].Copy();
            int fixCount = 0;
            for (int j = 0; j < cModel.Base.First.VertexCount; j++)
            {
                int n = -1;
                float d = float.MaxValue;
                if (index == j)
                {
                    n = index;
                    d = 0;
                }
                else
                {

                    var ovect = tv[j].Copy();
                    d = mirr.Sub(ovect).Length();
                    if (d <= depth)
                    {
                        n = j;
                    }
                }

                if (n != -1)
                {
                    fixCount++;
                    float fDepth = (ratio * (1f - d / (float)depth));
                    if (mode == GameInstance.GameMode.Test)
                    {
                        fDepth *= 1.35f;
                    }
                    cModel.Base.First.colourList[n, 0] = cModel.Base.First.colourList[n, 0] * (1f - fDepth) + ((float)colour.R / 256f) * fDepth;
                    cModel.Base.First.colourList[n, 1] = cModel.Base.First.colourList[n, 1] * (1f - fDepth) + ((float)colour.G / 256f) * fDepth;
                    cModel.Base.First.colourList[n, 2] = cModel.Base.First.colourList[n, 2] * (1f - fDepth) + ((float)colour.B / 256f) * fDepth;
                }

            }
            // GameInstance.NOPLn is called when more than 99 vertices were tinted.
            if (fixCount > 99)
            {
                GameInstance.NOPLn();
            }
        }

        /// <summary>
        /// Makes the same choice as the other overload with the parameters swapped: in the four
        /// limited-overs modes, even overs use "ball" and odd overs "ball2".
        /// </summary>
        public AnimatedModel GetModel(GameInstance.GameMode mode, int over)
        {
            AnimatedModel cModel = null;
            switch (mode)
            {
                case GameInstance.GameMode.Split:
                case GameInstance.GameMode.Pro45:
                case GameInstance.GameMode.Pro40:
                case GameInstance.GameMode.OneDay:
                    cModel = (over % 2 == 0 ? _Model : _Model2);
                    break;
                default:
                    cModel = _Model;
                    break;
            }
            return cModel;
        }

        /// <summary>
        /// Per-side results of CalculateRough (Cache1 for side -1, Cache2 for +1) and of
        /// CalculateShine (Cache3 and Cache4). A value below 10000 counts as cached, and Shine sets
        /// Cache3 and Cache4 back to 10000.
        /// </summary>
        public float Cache1 = 10000;
        public float Cache2 = 10000;
        public float Cache3 = 10000;
        public float Cache4 = 10000;
        /// <summary>
        /// Shared scratch vector reused by the wear and damage loops; each call overwrites it.
        /// </summary>
        public Vector3D tmp = new Vector3D();
        /// <summary>
        /// Scratch point holding the fielder position tested in FindBestPosition.
        /// </summary>
        private Vector3D tfp = new Vector3D();
        /// <summary>
        /// Reset to Any by Reset.
        /// </summary>
        public LengthState length = LengthState.Any;
        /// <summary>
        /// Colour of the stippled trail in Render.
        /// </summary>
        public Colour red = new Colour(Color.Red, 0.4f);
        public Colour LengthShort = new Colour(Color.Red, 0.35f);
        public Colour LengthGood = new Colour(Color.Green, 0.35f);
        public Colour LengthFull = new Colour(Color.Blue, 0.35f);
        /// <summary>
        /// Sums, without averaging, how far each transformed vertex on one side lies from radius 1.
        /// The side is chosen by the sign of X, so -5 and -1 both mean the negative side. The sum
        /// is cached per side; side 0 matches only vertices with X exactly 0 and is not cached. A
        /// ball that is not live gets 0.
        /// </summary>
        public float CalculateRough(int side, int over, GameInstance.GameMode mode)
        {
            if (!IsLiveInstance()) return 0;
            if (Math.Sign(side) == -1 && Cache1 < 10000) return Cache1;
            if (Math.Sign(side) == 1 && Cache2 < 10000) return Cache2;
            AnimatedModel cModel = GetModel(mode, over);
            float dmg = 0;
            var tv = cModel.Base.First.GetTransformedVertices();
            Vector3D s = Vector3D.Zero;
            for (int j = 0; j < tv.Count; j++)
            {
                if (Math.Sign(tv[j].X) == Math.Sign(side))
                {
                    tmp.X = tv[j].X;
                    tmp.Y = tv[j].Y;
                    tmp.Z = tv[j].Z;
                    float dist = tmp.Sub(s).Length();
                    float size = 1f;
                    float mod = (Math.Abs(dist - size) / size);
                    dmg += mod;
                }
            }
            if (Math.Sign(side) == -1)
            {
                Cache1 = dmg;
            }
            else if (Math.Sign(side) == 1)
            {
                Cache2 = dmg;
            }
            return dmg;
        }
        /// <summary>
        /// Scores one side's shine from vertices that lie beyond radius 1 and whose X has the
        /// side's sign. With L the length of a vertex's RGB colour, each such vertex adds |min(1, L
        /// - 1) × (5 + L - 1)|, so white (L ≈ 1.732) adds about 4.2 and L = 0.8 adds 0.96. The
        /// total is multiplied by 1.25, divided by the number of such vertices and cached per side;
        /// with no such vertices it is 0.
        /// </summary>
        public float CalculateShine(int side, int over, GameInstance.GameMode mode)
        {
            if (!IsLiveInstance()) return 0;
            if (Math.Sign(side) == -1 && Cache3 < 10000) return Cache3;
            if (Math.Sign(side) == 1 && Cache4 < 10000) return Cache4;
            AnimatedModel cModel = GetModel(mode, over);
            float s = 0;
            Vector3D c = Vector3D.Zero;
            int t = 0;
            var tv = cModel.Base.First.GetTransformedVertices();
            for (int j = 0; j < tv.Count; j++)
            {
                tmp.X = tv[j].X;
                tmp.Y = tv[j].Y;
                tmp.Z = tv[j].Z;
                float dist = tmp.Sub(c).Length();
                float size = 1f;
                if (dist > size && Math.Sign(tv[j].X) == Math.Sign(side))
                {
                    float r = cModel.Base.First.colourList[j, 0];
                    float g = cModel.Base.First.colourList[j, 1];
                    float b = cModel.Base.First.colourList[j, 2];
                    float len = (float)Math.Sqrt((r * r + g * g + b * b));
                    dist = Math.Min(1f, len - 1f) * (5f + (len - 1f));
                    size = 0;
                    float mod = (Math.Abs(dist - size));
                    s += mod;
                    t++;
                }
            }
            s *= 1.25f;
            if (t > 0)
                s /= (float)t;
            if (Math.Sign(side) == -1)
            {
                Cache3 = s;
            }
            else if (Math.Sign(side) == 1)
            {
                Cache4 = s;
            }
            return s;
        }
        /// <summary>
        /// True when this exact object is registered as some GameInstance's live ball. Prediction
        /// copies made by Copy fail this test.
        /// </summary>
        public bool IsLiveInstance()
        {
            lock (lockLive)
            {
                foreach (GameInstance gI in instances.Keys)
                {
                    if (this == instances[gI]) return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns the index of the transformed vertex nearest p, with each vertex offset by b when
        /// b is given. Returns -1 for an empty mesh and 0 for a ball that is not live.
        /// </summary>
        public int FindClosestVertex(Vector3D p, int over, GameInstance.GameMode mode, Vector3D b = null)
        {
            if (!IsLiveInstance()) return 0;
            AnimatedModel cModel = GetModel(mode, over);
            var tv = cModel.Base.First.GetTransformedVertices();
            float distMin = float.MaxValue;
            int iMin = -1;
            for (int i = 0; i < tv.Count; i++)
            {
                float dist = b != null ? tv[i].Add(b).Sub(p).Length() : tv[i].Sub(p).Length();
                if (dist < distMin)
                {
                    distMin = dist;
                    iMin = i;
                }
            }
            return iMin;
        }
        /// <summary>
        /// Places vertices in world space by adding Position, then b when given. The list holds the
        /// first count vertices, in index order, that lie within maxDist of p, not the nearest
        /// ones, and the scan stops once count are found. Returns null for a ball that is not live.
        /// </summary>
        public List<int> FindClosestVertices(Vector3D p, int over, GameInstance.GameMode mode, Vector3D b = null, int count = 1, float maxDist = 0.97f)
        {
            if (!IsLiveInstance()) return null;
            AnimatedModel cModel = GetModel(mode, over);
            var tv = cModel.Base.First.GetTransformedVertices();
            List<int> indices = new List<int>();
            float distMin = float.MaxValue;
            for (int i = 0; i < tv.Count; i++)
            {
                var v = tv[i].Add(Position);
                float dist = b != null ? v.Add(b).Sub(p).Length() : v.Sub(p).Length();
                if (dist < distMin) distMin = dist;
                if (dist < maxDist)
                {
                    indices.Add(i);
                }
                if (indices.Count >= count)
                {
                    break;
                }
            }
            return indices;
        }
        public float Direction
        {
            get
            {
                return direction;
            }
        }
        public float Distance { get { return distance; } set { distance = value; } }

        /// <summary>
        /// Computes the heading of the horizontal velocity in degrees, wrapped to the range 0 up to
        /// 360. Velocity (0, -1) gives atan2 = -π/2; adding 2π gives 3π/2, which is 270 degrees.
        /// </summary>
        public void CalculateDirection()
        {
            direction = (float)Math.Atan2(velocity.Y, velocity.X);
            if (direction < 0)
            {
                direction += (float)Math.PI * 2;
            }
            direction = (float)((direction / (Math.PI * 2)) * 360);
        }
        public bool Recording { get { return recording; } set { this.recording = value; } }
        public List<Vector3D> Path { get { return path; } set { this.path = value; } }
        public List<Vector3D> BowlPath { get { return bowlPath; } }
        public int HeldBy { get; set; }
        /// <summary>
        /// Setting State clears recording. Hit then creates a new path, turns recording on and
        /// clears history, and Bowled creates a new bowlPath. Direct writes to the public state
        /// field, as in SetParameters, the replay setters and the rest check, skip these side
        /// effects.
        /// </summary>
        public BallState State
        {
            get
            {
                return state;
            }
            set
            {
                this.state = value;
                recording = false;
                if (value == BallState.Hit)
                {
                    path = new List<Vector3D>();
                    recording = true;
                    history.Clear();
                }
                if (value == BallState.Bowled)
                {
                    bowlPath = new List<Vector3D>();
                }
            }
        }
        public BallType Type
        {
            get
            {
                return type;
            }
            set
            {
                this.type = value;
            }
        }
        public BallSubType SubType
        {
            get
            {
                return this.subType;
            }
            set
            {
                this.subType = value;
            }
        }
        /// <summary>
        /// Change in velocity over the last moving step, set by Update and UpdateTest; null until
        /// the first such step.
        /// </summary>
        public Vector3D InstantVelocity { get; set; }
        /// <summary>
        /// The old velocity must be non-null, because the setter takes its length first. Outside
        /// None and Bowled it ties the spin increments to the new velocity: (2, -3, 1) gives
        /// AngleInc2 10 and AngleInc3 -15, and setting zero when the ball comes to rest stops both.
        /// </summary>
        public Vector3D Velocity
        {
            get
            {
                return velocity;
            }
            set
            {
                float cVel = this.velocity.Length();
                this.velocity = value;
                float nVel = this.velocity.Length();
                if (State != BallState.None && State != BallState.Bowled)
                {
                    AngleInc3 = (float)(this.velocity.Y * 5f);
                    AngleInc2 = (float)(this.velocity.X * 5f);
                }
            }
        }
        public float BackSpin
        {
            get
            {
                return this.backSpin;
            }
            set
            {
                this.backSpin = value;
            }
        }
        public float SideSpin
        {
            get
            {
                return this.sideSpin;
            }
            set
            {
                this.sideSpin = value;
            }
        }
        public Vector3D BackSpinVelocity
        {
            get
            {
                return this.backSpinVector;
            }
            set
            {
                this.backSpinVector = value;
            }
        }
        public Vector3D SideSpinVelocity
        {
            get
            {
                return this.sideSpinVector;
            }
            set
            {
                this.sideSpinVector = value;
            }
        }
        /// <summary>
        /// Per-step changes to the three angles, multiplied by ratio in Update.
        /// </summary>
        float angleInc = 0;
        float angleInc2 = 0;
        float angleInc3 = 0;
        public float AngleInc { get { return this.angleInc; } set { this.angleInc = value; } }
        public float AngleInc2 { get { return this.angleInc2; } set { this.angleInc2 = value; } }
        public float AngleInc3 { get { return this.angleInc3; } set { this.angleInc3 = value; } }
        public int Stipple { get; set; }
        /// <summary>
        /// Replaces the motion parameters. The seam angle becomes seamPosition and angle3 becomes
        /// 50 only when a model is loaded, so a ball built with skipModel keeps its angles. With an
        /// instance, cross-seam and cut values under 10 set AngleInc and AngleInc2; cut 2 with
        /// negative swing gives -60. Bowlers who are not spinners also get up to ±15 degrees of
        /// jitter on angle and angle3, scaled by 1 - Skill / 100, so skill 80 leaves ±3.
        /// </summary>
        public void SetParameters(GameInstance instance, BallState s, BallType t, Vector3D v, float bs, float ss, Vector3D bsv, Vector3D ssv, float seamPosition)
        {
            this.state = s;
            this.type = t;
            this.velocity = v;
            this.backSpin = bs;
            this.sideSpin = ss;
            this.backSpinVector = bsv;
            this.sideSpinVector = ssv;
            if (model != null)
            {
                angle = seamPosition;
                angle3 = 50;
            }
            if (model2 != null)
            {
                angle = seamPosition;
                angle3 = 50;
            }
            if (instance != null)
            {
                if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCrossSeam < 10)
                {
                    AngleInc = PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCrossSeam * 1.5f * 20f;
                }

                if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCut < 10)
                {
                    AngleInc2 = PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCut * Math.Sign(PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualSwing) * 1.5f * 20f;
                }
                if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type != PlayerDescription.BowlerType.OffSpin &&
                        PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type != PlayerDescription.BowlerType.LegSpin)
                {
                    angle += ((-15f + r.Next() % 30f)) * (1f - (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Skill / 100f));
                    angle3 += ((-15f + r.Next() % 30f)) * (1f - (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Skill / 100f));
                }
            }
        }

        /// <summary>
        /// Steps a copy of the live ball for instance, not this object, until it leaves the
        /// boundary ellipse shrunk by 32 on each radius or its speed drops to 0.01. pPos is the
        /// pitch centre: the corner position plus half the pitch width and length. The Z of the
        /// result is replaced with the number of steps taken.
        /// </summary>
        public Vector3D FindBoundaryPosition(float ratio, GameInstance instance)
        {
            int steps = 0;
            Vector3D pPos = Pitch.Instance(instance).Position.Copy();
            pPos.X += PitchDescription.PITCH_WIDTH / 2;
            pPos.Y += PitchDescription.PITCH_LENGTH / 2;
            Ball tBall = Instance(instance).Copy();
            while (IsPointInsideEllipse(tBall.Position.X, tBall.Position.Y, Field.Instance(instance).BoundaryRadiusW - 32f, Field.Instance(instance).BoundaryRadiusH - 32f, pPos.X, pPos.Y) && tBall.Velocity.Length() > 0.01f)
            {
                steps++;
                // The finders step with over 1 or their over argument, a right hand, a zero a2, no
                // splash and mode None. Beach friction and splash are therefore left out of
                // predictions, and damage is read from the "ball" mesh.
                tBall.Update(false, ratio, 1, PlayerDescription.HandType.Right, Vector3D.Zero, false, false, 0, GameInstance.GameMode.None, instance);
            }
            float d = tBall.Velocity.Length();
            tBall.Position.Z = steps;
            return tBall.Position;
        }

        /// <summary>
        /// Walks like FindBoundaryPosition, but with the ellipse at 99.5% and a stop at speed 1,
        /// and returns the copy's position with its real height.
        /// </summary>
        public Vector3D FindStopPosition(float ratio, GameInstance instance)
        {
            int steps = 0;
            Vector3D pPos = Pitch.Instance(instance).Position.Copy();
            pPos.X += PitchDescription.PITCH_WIDTH / 2;
            pPos.Y += PitchDescription.PITCH_LENGTH / 2;
            Ball tBall = Instance(instance).Copy();
            while (IsPointInsideEllipse(tBall.Position.X, tBall.Position.Y, Field.Instance(instance).BoundaryRadiusW * 0.995f, Field.Instance(instance).BoundaryRadiusH * 0.995f, pPos.X, pPos.Y)
                    && tBall.Velocity.Length() > 1f)
            {
                steps++;
                tBall.Update(false, ratio, 1, PlayerDescription.HandType.Right, Vector3D.Zero, false, false, 0, GameInstance.GameMode.None, instance);
            }
            return tBall.Position;
        }
        /// <summary>
        /// Measures the distance from p to the segment a–b, not the infinite line: projections
        /// before a or beyond b measure to that endpoint. With a at (0, 0) and b at (10, 0), p at
        /// (5, 3) projects at t = 0.5 and gives 3, while p at (-2, 0) has a negative dot product
        /// and gives 2.
        /// </summary>
        public float DistancePointToLine(Vector3D a, Vector3D b, Vector3D p)
        {
            Vector3D e1 = b.Sub(a);
            Vector3D e2 = p.Sub(a);
            float valDp = Vector3D.Dot(e2, e1, false);
            if (valDp <= 0)
                return p.Sub(a).Length();

            float len2 = Vector3D.Dot(e1, e1, false);
            if (len2 <= valDp)
                return p.Sub(b).Length();

            float t = valDp / len2;
            Vector3D pt = a.Add(e1.Multiply(t));
            return p.Sub(pt).Length();
        }
        /// <summary>
        /// Intersects segments a–b and p–q in X and Y only.
        /// </summary>
        public Vector3D LinesIntersect(Vector3D a, Vector3D b, Vector3D p, Vector3D q)
        {
            float A1, B1, C1, A2, B2, C2, r3, r4;
            float denom, offset, num;

            // Compute a1, b1

            A1 = b.Y - a.Y;
            B1 = a.X - b.X;
            C1 = (b.X * a.Y - a.X * b.Y);
            // Each segment's line equation is evaluated at the other segment's endpoints. If both
            // results are non-zero with the same sign, the segments cannot cross and null is
            // returned.
            r3 = A1 * p.X + B1 * p.Y + C1;
            r4 = A1 * q.X + B1 * q.Y + C1;
            if (r3 != 0 && r4 != 0 && Math.Sign(r3) == Math.Sign(r4)) return null;

            A2 = q.Y - p.Y;
            B2 = p.X - q.X;
            C2 = -(p.X * q.Y - q.X * p.Y);
            r3 = A2 * a.X + B2 * a.Y + C2;
            r4 = A2 * b.X + B2 * b.Y + C2;
            if (r3 != 0 && r4 != 0 && Math.Sign(r3) == Math.Sign(r4)) return null;
            // offset is half of |denom|, added in the direction of num before dividing, which
            // rounds like integer division: with num 10 and denom 4, X comes out as 12 / 4 = 3
            // instead of 2.5.
            denom = A1 * B2 - A2 * B1;
            offset = denom < 0 ? -denom / 2 : denom / 2;
            num = B1 * C2 - B2 * C1;
            Vector3D r = new Vector3D();
            r.X = (num < 0 ? num - offset : num + offset) / denom;

            num = A2 * C1 - A1 * C2;
            r.Y = (num < 0 ? num - offset : num + offset) / denom;
            return r;
        }
        /// <summary>
        /// Runs two passes over copies of the live ball. The first runs until the copy is as far
        /// from pp as p is, or slows to 0.1, and its position is the fallback result. The second
        /// measures distance from pp in boundary-radius units, so mag2 is p's radius on an ellipse
        /// centred at pp; with radii 400 and 300 and p 200 to the side, mag2 is 0.5. It returns the
        /// previous position at the first step whose radius exceeds mag2, while a squared speed
        /// under 0.5 ends the walk with the fallback. W holds the step count.
        /// </summary>
        public Vector3D FindPassLinePosition2(float ratio, Vector3D p, Vector3D pp, float dx, float dy, float d, GameInstance Parent)
        {
            int steps = 0;
            Ball tBall3 = Instance(Parent).Copy();
            while ((tBall3.Position.Sub(pp).Length() < p.Sub(pp).Length())
                && tBall3.Velocity.Length() > 0.1f)
            {
                tBall3.Update(false, ratio, 1, PlayerDescription.HandType.Right, Vector3D.Zero, false, false, 0, GameInstance.GameMode.None, Parent);
            }
            Vector3D targetPos = tBall3.Position.Copy();
            Ball tBall = Instance(Parent).Copy();
            Vector3D lastValidPosition = tBall.Position.Copy();
            Vector3D valPos = targetPos;
            float lastDist = -1;

            int rII = 0;
            float dirX = p.X - pp.X;
            float dirY = p.Y - pp.Y;
            float dirX2 = ((dirX) / Field.Instance(Parent).BoundaryRadiusW);
            float dirY2 = ((dirY) / Field.Instance(Parent).BoundaryRadiusH);
            float mag2 = (float)Math.Sqrt(dirX2 * dirX2 + dirY2 * dirY2);
            while (IsPointInsideEllipse(tBall.Position.X, tBall.Position.Y, Field.Instance(Parent).BoundaryRadiusW * 0.985f, Field.Instance(Parent).BoundaryRadiusH * 0.985f, pp.X, pp.Y)
                    && tBall.Velocity.Length() > 0.01f)
            {
                steps++;
                lastValidPosition = tBall.Position.Copy();
                tBall.Update(false, ratio, 1, PlayerDescription.HandType.Right, Vector3D.Zero, false, false, 0, GameInstance.GameMode.None, Parent);
                var nPos = tBall.Position.Copy();
                dirX = ((tBall.Position.X - pp.X) / Field.Instance(Parent).BoundaryRadiusW);
                dirY = ((tBall.Position.Y - pp.Y) / Field.Instance(Parent).BoundaryRadiusH);
                float mag = (float)Math.Sqrt(dirX * dirX + dirY * dirY);
                if (tBall.Velocity.Length2() < 0.5f)
                {
                    break;
                }
                else if (mag > mag2)
                {
                    valPos = tBall.PreviousPosition.Copy();
                    break;
                }
            }
            if (valPos != null) valPos.W = steps;
            return valPos;
        }
        /// <summary>
        /// Returns the previous position at the first step where the copy is farther from p than it
        /// was at the start, with Z set to the step count. Because the reference is the starting
        /// distance, a ball heading toward p is reported only after it has passed p and moved
        /// beyond that distance. Returns null if the copy leaves the 99.5% ellipse or slows to 0.01
        /// first.
        /// </summary>
        public Vector3D FindPassPosition(float ratio, Vector3D p, GameInstance Parent)
        {
            int steps = 0;
            Vector3D pPos = Pitch.Instance(Parent).Position.Copy();
            pPos.X += PitchDescription.PITCH_WIDTH / 2;
            pPos.Y += PitchDescription.PITCH_LENGTH / 2;
            Ball tBall = Instance(Parent).Copy();
            Vector3D lastValidPosition = tBall.Position.Copy();
            Vector3D valPos = null;
            float dist = p.Sub(tBall.Position).Length();
            while (IsPointInsideEllipse(tBall.Position.X, tBall.Position.Y, Field.Instance(Parent).BoundaryRadiusW * 0.995f, Field.Instance(Parent).BoundaryRadiusH * 0.995f, pPos.X, pPos.Y)
                    && tBall.Velocity.Length() > 0.01f)
            {
                steps++;
                tBall.Update(false, ratio, 1, PlayerDescription.HandType.Right, Vector3D.Zero, false, false, 0, GameInstance.GameMode.None, Parent);
                float d = p.Sub(tBall.Position).Length();
                if (d > dist)
                {
                    valPos = tBall.PreviousPosition.Copy();
                    break;
                }
            }
            if (valPos != null) valPos.Z = steps;
            return valPos;
        }
        /// <summary>
        /// Returns the first position at or below Y = p.Y, with W set to the step count; null if
        /// the copy leaves the 99.5% ellipse or slows to 0.1 first.
        /// </summary>
        public Vector3D FindPassPositionY(float ratio, Vector3D p, GameInstance Parent)
        {
            int steps = 0;
            Vector3D pPos = Pitch.Instance(Parent).Position.Copy();
            pPos.X += PitchDescription.PITCH_WIDTH / 2;
            pPos.Y += PitchDescription.PITCH_LENGTH / 2;
            Ball tBall = Instance(Parent).Copy();
            Vector3D lastValidPosition = tBall.Position.Copy();
            Vector3D valPos = null;
            float dist = p.Sub(tBall.Position).Length();
            while (IsPointInsideEllipse(tBall.Position.X, tBall.Position.Y, Field.Instance(Parent).BoundaryRadiusW * 0.995f, Field.Instance(Parent).BoundaryRadiusH * 0.995f, pPos.X, pPos.Y)
                    && tBall.Velocity.Length() > 0.1f)
            {
                steps++;
                tBall.Update(false, ratio, 1, PlayerDescription.HandType.Right, Vector3D.Zero, false, false, 0, GameInstance.GameMode.None, Parent);
                float d = tBall.Position.Y - p.Y;
                if (d <= 0)
                {
                    valPos = tBall.Position.Copy();
                    break;
                }
            }
            if (valPos != null) valPos.W = steps;
            return valPos;
        }
        /// <summary>
        /// Steps a copy of the live ball until its height is 0.1 or less, it leaves the boundary
        /// ellipse or the box at 95% of both radii, or its speed drops to 1. The returned Z holds
        /// the step count instead of the height.
        /// </summary>
        public Vector3D FindBouncePosition(float ratio, int over, GameInstance Parent)
        {
            int steps = 0;
            Vector3D pPos = Pitch.Instance(Parent).Position.Copy();
            pPos.X += PitchDescription.PITCH_WIDTH / 2;
            pPos.Y += PitchDescription.PITCH_LENGTH / 2;
            Ball tBall = Instance(Parent).Copy();
            while (IsPointInsideEllipse(tBall.Position.X, tBall.Position.Y, Field.Instance(Parent).BoundaryRadiusW, Field.Instance(Parent).BoundaryRadiusH, pPos.X, pPos.Y)
                    && (Math.Abs(tBall.Position.X - pPos.X) < Field.Instance(Parent).BoundaryRadiusW * 0.95f
                    && Math.Abs(tBall.Position.Y - pPos.Y) < Field.Instance(Parent).BoundaryRadiusH * 0.95f
                    && tBall.Velocity.Length() > 1f))
            {
                steps++;
                tBall.Update(false, ratio, over, PlayerDescription.HandType.Right, Vector3D.Zero, false, false, 0, GameInstance.GameMode.None, Parent);
                if (tBall.Position.Z <= 0.1f)
                {
                    break;
                }
            }
            tBall.Position.Z = steps;
            return tBall.Position;
        }
        /// <summary>
        /// Returns the first position below height 15 inside the 98.75% ellipse, or where the copy
        /// stops or leaves it. W holds the step count and Z keeps the height.
        /// </summary>
        public Vector3D FindCatchPosition(float ratio, int over, GameInstance Parent)
        {
            int steps = 0;
            Vector3D pPos = Pitch.Instance(Parent).Position.Copy();
            pPos.X += PitchDescription.PITCH_WIDTH / 2;
            pPos.Y += PitchDescription.PITCH_LENGTH / 2;
            Ball tBall = Instance(Parent).Copy();
            while (IsPointInsideEllipse(tBall.Position.X, tBall.Position.Y, Field.Instance(Parent).BoundaryRadiusW * 0.9875f, Field.Instance(Parent).BoundaryRadiusH * 0.9875f, pPos.X, pPos.Y)
                    && tBall.Velocity.Length() > 1f)
            {
                steps++;
                tBall.Update(false, ratio, over, PlayerDescription.HandType.Right, Vector3D.Zero, false, false, 0, GameInstance.GameMode.None, Parent);
                if (tBall.Position.Z < 15)
                {
                    break;
                }
            }
            tBall.Position.W = steps;
            return tBall.Position;
        }
        /// <summary>
        /// Like FindCatchPosition, but also requires Y of at most y + 8 (y = 100 accepts Y up to
        /// 108), and it uses the full ellipse plus the 95% box.
        /// </summary>
        public Vector3D FindSlipCatchPosition(float y, float ratio, int over, GameInstance Parent)
        {
            int steps = 0;
            Vector3D pPos = Pitch.Instance(Parent).Position.Copy();
            pPos.X += PitchDescription.PITCH_WIDTH / 2;
            pPos.Y += PitchDescription.PITCH_LENGTH / 2;
            Ball tBall = Instance(Parent).Copy();
            while (IsPointInsideEllipse(tBall.Position.X, tBall.Position.Y, Field.Instance(Parent).BoundaryRadiusW, Field.Instance(Parent).BoundaryRadiusH, pPos.X, pPos.Y)
                    && (Math.Abs(tBall.Position.X - pPos.X) < Field.Instance(Parent).BoundaryRadiusW * 0.95f
                    && Math.Abs(tBall.Position.Y - pPos.Y) < Field.Instance(Parent).BoundaryRadiusH * 0.95f
                    && tBall.Velocity.Length() > 1f))
            {
                steps++;
                tBall.Update(false, ratio, over, PlayerDescription.HandType.Right, Vector3D.Zero, false, false, 0, GameInstance.GameMode.None, Parent);
                if (tBall.Position.Z < 15 && tBall.Position.Y <= y + 8)
                {
                    break;
                }
            }
            tBall.Position.W = steps;
            return tBall.Position;
        }
        /// <summary>
        /// Counts the steps until the copy enters the rectangle from box[0] to box[1], grown by 8
        /// on every side, or returns -1 if it leaves or slows first. A box from (100, 50) to (120,
        /// 70) accepts X from 92 to 128 and Y from 42 to 78. box[0] must be the low corner.
        /// </summary>
        public int CatchTime(Vector3D[] box, float ratio, int over, GameInstance Parent)
        {
            if (box == null || box[0] == null || box[1] == null) return -1;
            int steps = 0;
            Vector3D pPos = Pitch.Instance(Parent).Position.Copy();
            pPos.X += PitchDescription.PITCH_WIDTH / 2;
            pPos.Y += PitchDescription.PITCH_LENGTH / 2;
            Ball tBall = Instance(Parent).Copy();
            bool found = false;
            while (IsPointInsideEllipse(tBall.Position.X, tBall.Position.Y, Field.Instance(Parent).BoundaryRadiusW, Field.Instance(Parent).BoundaryRadiusH, pPos.X, pPos.Y)
                    && (Math.Abs(tBall.Position.X - pPos.X) < Field.Instance(Parent).BoundaryRadiusW * 0.95f
                    && Math.Abs(tBall.Position.Y - pPos.Y) < Field.Instance(Parent).BoundaryRadiusH * 0.95f
                    && tBall.Velocity.Length() > 1f))
            {
                steps++;
                tBall.Update(false, ratio, over, PlayerDescription.HandType.Right, Vector3D.Zero, false, false, 0, GameInstance.GameMode.None, Parent);
                if ((tBall.Position.X >= box[0].X - 8 && tBall.Position.X <= box[1].X + 8 &&
                    tBall.Position.Y >= box[0].Y - 8 && tBall.Position.Y <= box[1].Y + 8))
                {
                    found = true;
                    break;
                }
            }
            if (found) return steps;
            return -1;
        }
        /// <summary>
        /// Runs only when history is null. It steps a copy of the live ball until its speed drops
        /// to 0.1 and keeps nothing from it.
        /// </summary>
        public void GenerateHistory(float ratio, GameInstance Parent)
        {
            if (history == null)
            {
                Ball tBall = Instance(Parent).Copy();
                while (tBall.Velocity.Length() > 0.1f)
                {
                    tBall.Update(false, ratio, 1, PlayerDescription.HandType.Right, new Vector3D(), false, false, 0, GameInstance.GameMode.None, Parent);
                }
            }
        }
        /// <summary>
        /// Cleared when State is set to Hit.
        /// </summary>
        public List<Vector3D> history = new List<Vector3D>();
        /// <summary>
        /// Steps a copy until it passes below Y = kp.Y or stops. If it stopped short, Y is moved to
        /// kp.Y, and Z is set to 0; a ball stopping at Y 140 with kp.Y 120 returns Y 120.
        /// </summary>
        public Vector3D FindKeeperPosition(float ratio, Vector3D kp, int over, GameInstance Parent)
        {
            Vector3D pPos = Pitch.Instance(Parent).Position.Copy();
            pPos.X += PitchDescription.PITCH_WIDTH / 2;
            pPos.Y += PitchDescription.PITCH_LENGTH / 2;
            Ball tBall = Instance(Parent).Copy();

            while (tBall.Velocity.Length() > 0.01f)
            {
                tBall.Update(false, ratio, over, PlayerDescription.HandType.Right, new Vector3D(), false, false, 0, GameInstance.GameMode.None, Parent);
                if (tBall.Position.Y < kp.Y)
                {
                    break;
                }
            }
            if (tBall.Position.Y > kp.Y)
            {
                tBall.Position.Y = kp.Y;
            }
            tBall.Position.Z = 0;
            return tBall.Position;
        }

        /// <summary>
        /// Test-mode variant that steps with UpdateTest and the day number.
        /// </summary>
        public Vector3D FindKeeperPositionTest(float ratio, Vector3D kp, int over, int day, GameInstance instance)
        {
            Vector3D pPos = Pitch.Instance(instance).Position.Copy();
            pPos.X += PitchDescription.PITCH_WIDTH / 2;
            pPos.Y += PitchDescription.PITCH_LENGTH / 2;
            Ball tBall = Instance(instance).Copy();

            while (tBall.Velocity.Length() > 0.01f)
            {
                tBall.UpdateTest(false, ratio, over, day, PlayerDescription.HandType.Right, new Vector3D(), false, false, 0, instance);
                if (tBall.Position.Y < kp.Y)
                {
                    break;
                }
            }
            if (tBall.Position.Y > kp.Y)
            {
                tBall.Position.Y = kp.Y;
            }
            tBall.Position.Z = 0;
            return tBall.Position;
        }
        public LineState LastLine2 { get { return lastLine2; } set { this.lastLine2 = value; } }

        public LineState LastLine { get { return lastLine; } set { this.lastLine = value; } }
        public LengthState LastLength { get { return lastLength; } set { this.lastLength = value; } }
        /// <summary>
        /// Tests against an axis-aligned ellipse with half-widths w and h centred at (ex, ey);
        /// points on the edge count as inside. With w 400 and h 300, an offset of (200, 150) gives
        /// 0.25 + 0.25 = 0.5, which is inside.
        /// </summary>
        public bool IsPointInsideEllipse(float px, float py, float w, float h, float ex, float ey)
        {
            float dx = px - ex;
            float dy = py - ey;
            float result = dx * dx / (w * w) + dy * dy / (h * h);
            return (result <= 1);
        }
        /// <summary>
        /// Tells which side of the directed line a→b the point p lies on, in X and Y: 1 to the left
        /// (counter-clockwise) of the direction, -1 to the right and 0 on the line. Near-vertical
        /// and near-horizontal lines are handled separately, so the slope is never computed from a
        /// near-zero run. Example: a (0, 0), b (10, 0) and p (5, 3) take the horizontal branch and
        /// return 1.
        /// </summary>
        public int FindSide(Vector3D p, Vector3D a, Vector3D b)
        {
            float cX = a.X;
            float cY = a.Y;
            float dX = b.X;
            float dY = b.Y;
            float pX = p.X;
            float pY = p.Y;
            if (nearlyEqual(dX - cX, 0))
            {
                if (pX < dX)
                {
                    if (dY > cY)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else if (pX > dX)
                {
                    if (dY > cY)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                return 0;
            }
            else if (nearlyEqual(dY - cY, 0))
            {
                if (pY < dY)
                {
                    if (dX > cX)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if (pY > dY)
                {
                    if (dX > cX)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                return 0;
            }
            // General case: compares p's Y with the line's Y at p's X, then flips the sign when
            // the line runs toward -X.
            double m = (dY - cY) / (dX - cX);
            double k = cY - cX * m;
            double val = m * pX + k;
            if (m != 0)
            {
                if (pY > val)
                {
                    if (dX > cX)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else if (pY < val)
                {
                    if (dX > cX)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Chooses which fielder in fp should go for the live ball, and where. The result's Z is
        /// the fielder's entry in index and its W the step count; the result is null when nothing
        /// is chosen. spd[i] × ratio is fielder i's distance per step, and fn, when given, supplies
        /// names used to spot slips.
        /// </summary>
        public Vector3D FindBestPosition(float ratio, int over, Vector3D bp, List<Vector3D> fp, List<float> spd, List<float> height, List<int> index, bool fallback, List<string> fn, GameInstance Parent)
        {
            int steps = 0;
            float mDist = float.MaxValue;
            Vector3D mVal = null;
            Vector3D pPos = Pitch.Instance(Parent).Position.Copy();
            pPos.X += PitchDescription.PITCH_WIDTH / 2;
            pPos.Y += PitchDescription.PITCH_LENGTH / 2;
            Ball tBall = Instance(Parent).Copy();
            // A ball at rest or slower than 0.1 goes to the fielder with the smallest distance /
            // (spd × ratio); a fielder 30 away with speed 2 at ratio 1 needs 15 steps, and ties go
            // to the later fielder. The target is the ball's position moved by (-8, -26), with W
            // set to 0.
            if (Instance(Parent).State == BallState.AtRest || Instance(Parent).Velocity.Length() < 0.1f)
            {
                float oZ = tBall.Position.Z;
                tBall.Position.Z = 0;
                for (int i = 0; i < fp.Count; i++)
                {
                    float d = tBall.Position.Sub(fp[i]).Length();
                    float t = d / (spd[i] * ratio);
                    if (t <= mDist || mVal == null)
                    {
                        Vector3D vv = tBall.Position.Copy();
                        vv.X -= 8;
                        vv.Y -= 26;
                        vv.Z = index[i];
                        vv.W = 0;
                        mDist = t;
                        mVal = vv;
                    }
                }
                tBall.Position.Z = oZ;
                if(mVal != null)
                {
                    return mVal;
                }
            }
            // Otherwise a fresh copy is stepped inside the 98% ellipse. Only steps where the ball
            // is at height 15 or lower are tested, with the ball point shifted by (-8, -16).
            tBall = Instance(Parent).Copy();
            while (IsPointInsideEllipse(tBall.Position.X, tBall.Position.Y, Field.Instance(Parent).BoundaryRadiusW * 0.98f, Field.Instance(Parent).BoundaryRadiusH * 0.98f, pPos.X, pPos.Y))
            {
                tBall.Update(false, ratio, over, PlayerDescription.HandType.Right, Vector3D.Zero, false, false, 0, GameInstance.GameMode.None, Parent);
                float tBallX = tBall.Position.X;
                float tBallY = tBall.Position.Y;
                float tBallZ = tBall.Position.Z;
                if (tBall.Position.Z <= 15)
                {
                    tBall.Position.X -= 8;
                    tBall.Position.Y -= 16;
                    tBall.Position.Z = 0;
                    for (int i = 0; i < fp.Count; i++)
                    {
                        float d = tBall.Position.Sub(fp[i]).Length();
                        float dd = d;
                        float a = fp[i].X;
                        float b = fp[i].Y;
                        float dirX = (tBall.Position.X - a);
                        float dirY = (tBall.Position.Y - b);
                        float mag = (float)Math.Sqrt(dirX * dirX + dirY * dirY);
                        dirX /= mag;
                        dirY /= mag;
                        // Fielder i runs straight at the shifted ball point: from (0, 0) toward
                        // (30, 40), with speed 2 at ratio 1, it moves (1.2, 1.6) per step. It gets
                        // up to steps + 1 moves, one for each ball step so far.
                        dirX *= ratio * spd[i];
                        dirY *= ratio * spd[i];
                        bool curRes = false;
                        float iters = 0;
                        int j1 = -999;
                        float k1 = -999;
                        float l1 = -999;
                        float m1 = -999;
                        float n1 = -999;
                        int curr = 0;
                        for (int j = 0; j <= steps; j++)
                        {
                            tfp.X = a;
                            tfp.Y = b;
                            curr = FindSide(Instance(Parent).Position, tBall.Position, tfp);
                            m1 = Math.Sign(a - tBall.Position.X);
                            n1 = Math.Sign(b - tBall.Position.Y);
                            if (j > 0)
                            {
                                // The fielder counts as reaching the ball when, between one move
                                // and the next, the live ball's side of the line from the ball
                                // point to the fielder flips, or the fielder passes the ball point
                                // in X or Y.
                                if (curr != j1 && j1 != -999 || m1 != k1 && k1 != -999 || n1 != l1 && l1 != -999)
                                {
                                    curRes = true;
                                    break;
                                }
                            }
                            k1 = m1;
                            l1 = n1;
                            j1 = curr;
                            a += dirX;
                            b += dirY;
                            // It also counts when the ball point lies in a 20 by 36 box whose low
                            // corner is at the fielder.
                            if ((tBall.Position.X >= a) && (tBall.Position.X <= (a + 20)) &&
                                (tBall.Position.Y >= b) && (tBall.Position.Y <= (b + 36)))
                            {
                                curRes = true;
                                break;
                            }
                            iters++;
                        }
                        float t = dd / (spd[i] * ratio);
                        // A slip fielder is skipped when the ball is beyond that fielder in Y and
                        // still faster than 2.5. The fielder with index 9 is accepted only outside
                        // half the boundary ellipse.
                        if (!(fn != null && fn[i].IndexOf("slip") != -1 && tBall.Position.Y > fp[i].Y &&
                                    tBall.Velocity.Length() > 2.5f))
                        {
                            if (curRes && index[i] == 9 && !IsPointInsideEllipse(tBall.Position.X, tBall.Position.Y, Field.Instance(Parent).BoundaryRadiusW * 0.5f, Field.Instance(Parent).BoundaryRadiusH * 0.5f, pPos.X, pPos.Y))
                            {
                                curRes = false;
                            }
                            // The first fielder in list order that reaches the ball at this step
                            // is taken, and the outer loop ends next, so the earliest ball step at
                            // which any fielder can reach decides.
                            if (curRes && iters < mDist)
                            {
                                mDist = iters;
                                mVal = tBall.Position.Copy();
                                mVal.Z = (index[i]);
                                break;

                            }
                        }
                    }
                    // Restores the unshifted position and the height before the next step.
                    tBall.Position.X += 8;
                    tBall.Position.Y += 16;
                    tBall.Position.Z = tBallZ;
                    if (mVal != null || tBall.Velocity.Length() <= 0.1f)
                    {
                        break;
                    }
                }
                steps++;
            }
            // Fallback when no fielder reached the ball in flight: the fielder nearest the copy's
            // final position is chosen, with the target shifted by (-8, -16). This path returns
            // before W is set.
            if (mVal == null)
            {
                float mD = float.MaxValue;
                tBall.Position.Z = 0;
                for (int i = 0; i < fp.Count; i++)
                {
                    float d = tBall.Position.Sub(fp[i]).Length();
                    if (d < mD)
                    {
                        mD = d;
                        float t = d / (spd[i] * ratio) * 1.2f;
                        if (mVal == null || t < mDist)
                        {
                            if (tBall.Position.Z < 15)
                            {
                                Vector3D vv = tBall.Position.Copy();
                                vv.Y -= 16;
                                vv.X -= 8;
                                vv.Z = index[i];
                                mDist = t;
                                mVal = vv;
                            }
                        }
                    }
                }
                if (mVal != null)
                {
                    return mVal;
                }
            }
            if (mVal != null)
            {
                mVal.W = steps;
            }
            return mVal;
        }

        /// <summary>
        /// Unlike the other finders, this steps a copy of this ball. The copy runs while it is
        /// above Y = y, faster than 0.1 and moving toward lower Y, and the method returns its
        /// position with W holding the step count.
        /// </summary>
        public Vector3D FindPassPosition(float ratio, float over, PlayerDescription.HandType hand, float y, GameInstance Parent)
        {
            bool bounced = false;
            bool rStop = false;
            Vector3D cPos = this.Position.Copy();
            Vector3D cVel = this.Velocity.Copy();
            Vector3D cBSV = this.BackSpinVelocity;
            Vector3D cSSV = this.SideSpinVelocity;
            float cBS = this.BackSpin;
            float cSS = this.SideSpin;
            Ball tBall = this.Copy();
            int steps = 0;
            Vector3D result = new Vector3D();
            while (tBall.Position.Y > y && tBall.Velocity.Length() > 0.1f && tBall.Velocity.Y < 0)
            {
                tBall.Update(false, ratio, over, hand, result, false, false, 0, GameInstance.GameMode.None, Parent);
                steps++;
            }
            tBall.Position.W = steps;
            return tBall.Position;
        }
        /// <summary>
        /// Test-mode variant: steps a copy of this ball with UpdateTest while it is above Y = y and
        /// faster than 0.1, then moves the result by -8 in X. No step count is recorded.
        /// </summary>
        public Vector3D FindPassPositionTest(float ratio, float over, int day, PlayerDescription.HandType hand, float y, GameInstance instance)
        {
            bool bounced = false;
            bool rStop = false;
            Vector3D cPos = this.Position.Copy();
            Vector3D cVel = this.Velocity.Copy();
            Vector3D cBSV = this.BackSpinVelocity;
            Vector3D cSSV = this.SideSpinVelocity;
            float cBS = this.BackSpin;
            float cSS = this.SideSpin;
            Ball tBall = this.Copy();
            Vector3D result = new Vector3D();
            while (tBall.Position.Y > y && tBall.Velocity.Length() > 0.1f)
            {
                tBall.UpdateTest(false, ratio, over, day, hand, result, false, false, 0, instance);
            }
            tBall.Position.X -= 8;
            return tBall.Position;
        }

        /// <summary>
        /// Gives the gravity multiplier for a spinner's delivery before it bounces. The first term
        /// reduces to min(2.5, speed / 20), and the sum adds 1.125 and min(1, special / 30 +
        /// crossSeam × 0.25) × (1.5 + skill / 100). The sum is raised to at least 2 and then
        /// multiplied by 0.75, so the result is at least 1.5. Example: speed 80, special 0,
        /// cross-seam 1 and skill 80 give 2.5 + 1.125 + 0.25 × 2.3 = 4.2, then 3.15.
        /// </summary>
        public float CalculateDip(GameInstance Parent)
        {
            return Math.Max(2f, (2.5f - (2.5f - Math.Min(2.5f, PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpeed / 20))) + 1.125f +
                Math.Min(1f, ((PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpecial / 30) + PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).actualCrossSeam * 0.25f)) * (1.5f + ((float)PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Skill / 100f))) * 0.75f;
        }
        /// <summary>
        /// Gravity-only step: adds gravity, multiplied by the dip for an unbounced spinner's
        /// delivery, then moves by velocity × ratio, with no bounce, swing, wind or bookkeeping.
        /// </summary>
        public void FakeUpdate(float ratio, GameInstance Parent)
        {
            if(State != BallState.Hit && !Bounced &&
                                        (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.LegSpin ||
                                        PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.OffSpin))
            {
                float dip = CalculateDip(Parent);
                velocity = velocity.Add(Physics.Physics.ApplyGravity(0.00982f * dip).Multiply(ratio));
            }
            else
            {
                velocity = velocity.Add(Physics.Physics.ApplyGravity(0.00982f).Multiply(ratio));
            }
            Position = Position.Add(Velocity.Multiply(ratio));
        }
        public void ClearTrail()
        {
            this.trail.Clear();
        }
        public void ClearPre()
        {
            this.pre.Clear();
        }
        /// <summary>
        /// Recorded positions that, when present, replace the simulated position in Update.
        /// preRatio is the ratio spacing between entries and preCnt the progress through them.
        /// </summary>
        List<Vector3D> pre = new List<Vector3D>();
        float preRatio = -1;
        public void Calculate(float ratio, float over, PlayerDescription.HandType hand, Vector3D a2, bool doSplash, bool flip, float cloudCover, GameInstance Parent)
        {
        }
        /// <summary>
        /// Advances the ball by one step of size ratio. The order is: bookkeeping for the live
        /// ball, the angles, forces while airborne, integration, an optional override from pre,
        /// ground and pitch contact, the height floor, then the rest check. sim turns off wind,
        /// simple skips the bookkeeping and the first-pitch response, and mode selects the model
        /// and the Beach behaviour. instance must be non-null while the ball moves, because the
        /// active bowler is looked up on every step.
        /// </summary>
        public void Update(bool sim, float ratio, float over, PlayerDescription.HandType hand, Vector3D a2, bool doSplash, bool flip, float cloudCover, GameInstance.GameMode mode, GameInstance instance, bool simple = false)
        {
            // A held ball is frozen: not even PreviousPosition or lastUpdate change.
            if (state == BallState.Held) return;
            if (!simple)
            {
                // With simple set, PreviousPosition is not refreshed, so the ground test and
                // lastUpdate compare against the last step that was not simple.
                PreviousPosition = Position.Copy();
                // Only the registered live ball records trail, path and bowlPath; prediction
                // copies skip this.
                if (this == Ball.Instance(instance))
                    trail.Add(Position.Copy());
                if (this == Ball.Instance(instance))
                {
                    if (recording)
                    {
                        if (this.velocity.Length() > 1f)
                        {
                            this.path.Add(Position.Copy());
                        }
                    }
                }
                // bowlPath grows only while a Bowled live ball is over the pitch rectangle; it is
                // created here if the State setter hasn't done so.
                if (this == Ball.Instance(instance))
                    if (state == BallState.Bowled)
                        if (this.abt.X >= Pitch.Instance(instance).Position.X && this.abt.X <= Pitch.Instance(instance).Position.X + PitchDescription.PITCH_WIDTH)
                            if (this.abt.Y >= Pitch.Instance(instance).Position.Y && this.abt.Y <= Pitch.Instance(instance).Position.Y + PitchDescription.PITCH_LENGTH)
                            {
                                if (this.bowlPath == null)
                                {
                                    this.bowlPath = new List<Vector3D>();
                                }
                                this.bowlPath.Add(this.abt.Copy());
                            }
                // Keeps the newest 13 trail points by dropping from the front, so a trail of 14
                // entries loses index 0.
                while (trail.Count > Ball.MAX_TRAIL)
                {
                    this.trail.RemoveAt(0);
                }
            }


            // Motion runs in every state except AtRest and None, and in None only while the
            // instance's wicket index is not -1; otherwise only lastUpdate is refreshed.
            if ((state != BallState.AtRest && state != BallState.None) ||
                (state == BallState.None && instance != null && instance.wicketIdx != -1))
            {
                // The angles advance crosswise: AngleInc2 drives angle (drawn as the Z rotation),
                // AngleInc3 drives angle2 (Y) and AngleInc drives angle3 (X).
                angle += AngleInc2 * ratio;
                angle2 += AngleInc3 * ratio;
                angle3 += AngleInc * ratio;
                // cPos holds the velocity from before this step; InstantVelocity and the wind term
                // both use it.
                Vector3D cPos = velocity.Copy();
                float addX = 1;
                // vZ is the downward speed the fall is clamped to: -2, or -2 × dip for an
                // unbounced spinner's delivery.
                float vZ = -2;
                float cZ = Velocity.Z;
                bool isSpin = (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.LegSpin ||
                                        PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.OffSpin);
                // Forces apply only above height 0.2. An unbounced, unhit delivery from a spinner
                // falls with gravity 0.00982 × dip, and Hit, Thrown and None balls use 0.012275.
                // Every other case, such as a seamer's Bowled delivery, gets no gravity from this
                // block.
                if (Position.Z > 0.2f)
                {
                    if (State != BallState.Hit && !Bounced &&
                                        (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.LegSpin ||
                                        PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.OffSpin))
                    {
                        float dip = CalculateDip(instance);
                        vZ *= dip;
                        velocity = velocity.Add(Physics.Physics.ApplyGravity(0.00982f * dip).Multiply(ratio));
                    }
                    else if (State == BallState.Hit || State == BallState.Thrown || State == BallState.None)
                    {
                        velocity = velocity.Add(Physics.Physics.ApplyGravity(0.012275f).Multiply(ratio));
                    }
                    // Swing needs a ball that is not thrown, below height 20, not hit and not yet
                    // bounced, from a bowler whose type name doesn't contain SPIN.
                    if (!thrown)
                        if (Position.Z < 20)
                        {
                            if (State != BallState.Hit)
                                if (!bounced)
                                {
                                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type.ToString().ToUpper().IndexOf("SPIN") == -1)
                                    {
                                        // Swing strength starts at max(0.25, (20 - over) / 20) /
                                        // (temperature / 25); both sim branches compute the same.
                                        // Over 4 at temperature 25 gives 0.8. The power max(0, 1.4
                                        // - cloud cover) then keeps 0.8 at cloud cover 0.4 and
                                        // makes the value 1 from cloud cover 1.4 up.
                                        float newRatio = sim ? Math.Max(0.25f, ((20f - over) / 20f)) / (Pitch.Instance(instance).Description.Temperature / 25) : Math.Max(0.25f, ((20f - over) / 20f)) / (Pitch.Instance(instance).Description.Temperature / 25);
                                        newRatio = (float)Math.Pow(newRatio, Math.Max(0, 1.4f - cloudCover));
                                        // Next it is multiplied by the pitch's swing, (Swing -
                                        // 0.8) / 0.4 × 0.6, by wear, 1 - converted damage / 40
                                        // floored at 0, and by 0.5, and it is capped at 1 from
                                        // above only. With Swing 1.0 and damage 20, the 0.8
                                        // becomes 0.8 × 0.3 × 0.5 × 0.5 = 0.06. Swing below 0.8
                                        // makes it negative, which reverses the Magnus term.
                                        newRatio *= ((Pitch.Instance(instance).Description.Swing - 0.8f) / 0.4f) * (0.6f) * Math.Max(0, (1 - Ball.Instance(instance).GetConvertedDamage((int)over, mode, instance) / 40)) * 0.5f;
                                        if (newRatio > 1f)
                                        {
                                            newRatio = 1f;
                                        }
                                        // a is the Y where swing peaks, ahead of the pitch's Y by
                                        // 5 × (3.75 - |live ball's Y speed|) × (25 - 10 × skill /
                                        // 100); a Y speed of 3.25 with skill 50 puts it 50 units
                                        // in. The bowler is looked up by name in
                                        // PlayerDescriptionManager.List.
                                        int a = (int)(Pitch.Instance(instance).Position.Y + 5 * ((3.75f - Math.Abs(Ball.Instance(instance).Velocity.Y))) * (25f - 10f * (PlayerDescriptionManager.Instance.List[instance.Bowler.Name].Skill / 100f)));
                                        int t = (int)Position.Y;
                                        // swingFactor falls linearly from 1 at a to 0.5 one pitch
                                        // length away and is then squared, so halfway out it is
                                        // 0.75² = 0.5625 and a full length away it is 0.25.
                                        float swingFactor = 1f - (Math.Min(1, (float)Math.Abs(a - t) / PitchDescription.PITCH_LENGTH) * 0.5f);
                                        swingFactor *= (swingFactor);
                                        float mod = OptionsManager.Instance.GetSpecial("SWING_AMOUNT_" + instance.Mode.ToString());
                                        swingFactor *= mod;
                                        // QuickSim halves ratio for the rest of this call, so the
                                        // swing terms and the position step that follows both use
                                        // half the step.
                                        if (instance.QuickSim)
                                        {
                                            ratio *= 0.5f;
                                        }
                                        velocity = velocity.Add(Physics.Physics.ApplyMagnus(Velocity, backSpinVector, 0.0023f, description.Radius, backSpin * swingFactor, 0.15f).Multiply(ratio * newRatio * (0.8f)));
                                        // Reverse swing applies only to a bowler who is not a
                                        // spinner and whose ActualSpecial is 0.
                                        if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type.ToString().IndexOf("spin") == -1 &&
                                            PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualSpecial == 0 &&
                                            PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type != PlayerDescription.BowlerType.OffSpin &&
                                            PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type != PlayerDescription.BowlerType.LegSpin)
                                        {
                                            newRatio = 1f;

                                            // Wear on the 0 to 1 scale is combined with the shine
                                            // difference between the negative-X and positive-X
                                            // sides. Damage 0.02 gives 0.4, and with a difference
                                            // of 0.2, n is 0.4 × 0.25 + 0.2 × 0.75 = 0.25. A copy
                                            // that is not live reads 0 for both, so its n is 0 and
                                            // it gets no reverse term.
                                            int cOver = (int)Math.Min(100, GetDamage((int)over, mode, instance) * 2000);
                                            float n = cOver / 100f;
                                            float curR = CalculateShine(-1, (int)over, mode) - CalculateShine(1, (int)over, mode);
                                            n = (Math.Sign(curR) * n) * (0.25f) + curR * (0.75f);
                                            // Unless the option allows it, a right-arm bowler
                                            // keeps only a positive n and a left-arm bowler only a
                                            // negative one.
                                            if (OptionsManager.Instance.GetSpecial("ALLOW_REVERSE_REVERSE") == 0)
                                            {
                                                if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).BowlingHand == PlayerDescription.HandType.Right && n < 0)
                                                {
                                                    n = 0;
                                                }
                                                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).BowlingHand == PlayerDescription.HandType.Left && n > 0)
                                                {
                                                    n = 0;
                                                }
                                            }
                                            // Scaled by the seam's orientation, |cos(rotation.Z)|
                                            // of the live ball, so a seam at 90 degrees removes
                                            // the term.
                                            n = (float)Math.Abs(n * Math.Cos(IsLiveInstance() ? rotation.Z : 0));
                                            n *= OptionsManager.Instance.GetSpecial("REVERSE_" + instance.Mode.ToString());
                                            newRatio *= Math.Min(1f, n);
                                            // The term is active only for n from 0.2 to 0.9. It
                                            // then grows with speed / 5, with nearness to a
                                            // (linear here, not squared), with the bowler's
                                            // ReverseSwing / 100 and with the mode option.
                                            float add = 1f;
                                            if (n < 0.2f)
                                            {
                                                add = 0;
                                            }
                                            if (n > 0.9f)
                                            {
                                                add = 0;
                                            }
                                            add *= velocity.Length() / 5f;
                                            add *= 1f - Math.Min(1, (float)Math.Abs(a - t) / PitchDescription.PITCH_LENGTH);
                                            add *= PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ReverseSwing / 100f;
                                            add *= OptionsManager.Instance.GetSpecial("REVERSE_AMOUNT_" + instance.Mode.ToString());
                                            // For the reverse term, backSpinVector.X is forced to
                                            // 1 or -1 by bowling hand and backSpin to 1. Both are
                                            // restored right after, so the next step's
                                            // conventional swing is unaffected.
                                            float bSVx = backSpinVector.X;
                                            if (OptionsManager.Instance.GetSpecial("ALLOW_REVERSE_REVERSE") == 0)
                                            {
                                                if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).BowlingHand == PlayerDescription.HandType.Right)
                                                {
                                                    backSpinVector.X = 1;
                                                }
                                                else
                                                {
                                                    backSpinVector.X = -1;
                                                }
                                            }
                                            float toBack = backSpin;
                                            backSpin = 1f;
                                            velocity = velocity.Add(Physics.Physics.ApplyMagnus(Velocity, backSpinVector, 0.02f, description.Radius, backSpin * add, 0.15f).Multiply(ratio * newRatio * (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Skill / 100f)));
                                            backSpinVector.X = bSVx;
                                            backSpin = toBack;
                                        }
                                    }
                                }
                        }
                    // Spinners drift sideways before bouncing, in the direction opposite to the
                    // sign of sideSpinVector.X. offSpin is at most 0.15, reached once |sideSpin|
                    // is 8; skillBonus is 1 at speed 85, 2 at 65 and 0 from 105 up; skillBonus2 is
                    // 0.3 × skill / 100. Example: sideSpin 8, speed 85 and skill 100 give 0.0225 ×
                    // 0.1 × 1 × 0.3 = 0.000675 × ratio per step.
                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.LegSpin ||
                                        PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.OffSpin)
                    {
                        if (!Bounced)
                        {
                            float newZ = -Math.Sign(sideSpinVector.X);
                            float offSpin = Math.Min(1f, Math.Abs(sideSpin) / 8) * 0.15f;
                            float skillBonus = 1f - (Math.Min(1f, (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualSpeed - 85) / 20f));
                            float skillBonus2 = PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Skill / 100f * 0.3f;
                            velocity = velocity.Add(new Vector3D(offSpin * offSpin * newZ * 0.1f * ratio * skillBonus * skillBonus2, 0, 0));
                        }
                    }
                    // Wind acts only above height 8 and on unthrown balls in live play. It rises
                    // with (height / 100) squared up to 100 and falls with speed; a ball stopped
                    // by a catch gets none, as it would divide by zero.
                    if (!sim && !thrown)
                        if (abt.Z > 8f && Velocity.Length() > 0f)
                        {
                            velocity = velocity.Add(Physics.Physics.ApplyWind(cPos, Pitch.Instance(instance).Description.Wind, 0.0250f / (float)Velocity.Length() * (float)Math.Pow(Math.Min(1f, (Position.Z) / 100), 2) * (flip ? -1 : 1)).Multiply(ratio * 0.125f * 0.75f));
                        }
                }
                // After pitching, a delivery sinks by an extra 0.01 × (1 + Z / 4 × (1 - speed /
                // 50)) per step, which is 0.028 at height 8 and speed 5.
                if (Bounced && State == BallState.Bowled)
                {
                    velocity = velocity.Add(new Vector3D(0, 0, -0.01f * (1f + (Position.Z / 4) * (1 - (velocity.Length() / 5) * 0.1f))));
                }
                // Before pitching, the pitch's wind X turns the seam angle by 0.01 per unit,
                // reversed when flip is set.
                if (!Bounced && State == BallState.Bowled)
                {
                    angle -= Pitch.Instance(instance).Description.Wind.X * 0.01f * (flip ? -1 : 1);
                }
                float nZ = Velocity.Z;
                // The fall is clamped only on the step that crosses vZ: -1.9 to -2.1 becomes -2,
                // but a ball already falling faster than vZ is left alone.
                if (cZ >= vZ && nZ <= vZ)
                {
                    nZ = vZ;
                }
                Velocity.Z = nZ;
                velocity.X *= addX;
                velocity.Y *= addX;
                velocity.Z *= addX;
                // InstantVelocity is this step's change in velocity, new minus old, not the
                // velocity itself.
                if (InstantVelocity == null) InstantVelocity = new Vector3D();
                InstantVelocity.X = velocity.X - cPos.X;
                InstantVelocity.Y = velocity.Y - cPos.Y;
                InstantVelocity.Z = velocity.Z - cPos.Z;
                Position.X += Velocity.X * ratio;
                Position.Y += Velocity.Y * ratio;
                Position.Z += Velocity.Z * ratio;
                // When pre has entries, the integrated position is replaced by a blend of two of
                // them, with indices held at the last entry; preCnt 2.5 with preRatio 1 gives the
                // midpoint of entries 2 and 3. Velocity is still simulated, so the contact tests
                // below see the recorded position.
                if (!simple && pre.Count > 0)
                {
                    int i = Math.Min(pre.Count - 1, (int)(preCnt / preRatio));
                    int j = Math.Min(pre.Count - 1, i + 1);
                    float ratioC = preCnt / preRatio - i;
                    Position = (pre[i].Multiply(1f - ratioC)).Add(pre[j].Multiply(ratioC));
                    preCnt += ratio;
                }
                bool hit = false;

                // Ground contact means this step went from at least 0.209 to below 0.22. A ball
                // lying on the 0.21 floor can meet both bounds on later steps, so this branch also
                // handles rolling contact.
                if (hit || (Position.Z < 0.22f && PreviousPosition.Z >= 0.209f))
                {
                    // On a step that isn't simple, the first landing of a delivery with a2 given
                    // records its line and length.
                    if (!simple)
                    if (!bounced && state == Ball.BallState.Bowled && a2 != null)
                    {
                        Vector3D bp = Position.Copy();
                        // The line comes from the landing X relative to a2.X: between 4 and 12
                        // units above it is Middle. For any hand other than Left, below a2.X + 4
                        // is Off and above a2.X + 12 is Leg, so with a2.X 100 a landing at 103 is
                        // Off, 108 Middle and 113 Leg. Left swaps Off and Leg.
                        if (hand == PlayerDescription.HandType.Left)
                        {
                            if (bp.X < a2.X + 4f)
                            {
                                LastLine = Ball.LineState.Leg;
                                LastLine2 = Ball.LineState.Leg;
                            }
                            else if (bp.X > a2.X + 12f)
                            {
                                LastLine = Ball.LineState.Off;
                                LastLine2 = Ball.LineState.Off;
                            }
                            else
                            {
                                LastLine = Ball.LineState.Middle;
                                LastLine2 = Ball.LineState.Middle;
                            }
                        }
                        else
                        {
                            if (bp.X < a2.X + 4f)
                            {
                                LastLine = Ball.LineState.Off;
                                LastLine2 = Ball.LineState.Off;
                            }
                            else if (bp.X > a2.X + 12f)
                            {
                                LastLine = Ball.LineState.Leg;
                                LastLine2 = Ball.LineState.Leg;
                            }
                            else
                            {
                                LastLine = Ball.LineState.Middle;
                                LastLine2 = Ball.LineState.Middle;
                            }
                        }
                        // The length comes from how far along the pitch the landing is from the
                        // pitch's Y: beyond 65% of PITCH_LENGTH is Short, beyond 45% is Good, and
                        // anything nearer is Full.
                        if (Position.Y > Pitch.Instance(instance).Position.Y + (PitchDescription.PITCH_LENGTH * 0.65f))
                        {
                            LastLength = LengthState.Short;
                        }
                        else if (Position.Y > Pitch.Instance(instance).Position.Y + (PitchDescription.PITCH_LENGTH * 0.45f))
                        {
                            LastLength = LengthState.Good;
                        }
                        else
                        {
                            LastLength = LengthState.Full;
                        }
                    }
                    Vector3D cPit = Pitch.Instance(instance).Position;
                    // First contact of a delivery on the pitch rectangle: records the bounce point
                    // once, grounds the ball and applies the seam and spin response.
                    if (!simple && !bounced && state != BallState.Hit && state != BallState.Thrown
                        && Position.X >= cPit.X && Position.X <= cPit.X + PitchDescription.PITCH_WIDTH
                        && Position.Y >= cPit.Y && Position.Y <= cPit.Y + PitchDescription.PITCH_LENGTH)
                    {
                        if (bouncePosition == null)
                        {
                            bouncePosition = abt.Copy();
                            bouncePosition.Z = 0;
                        }
                        Position.Z = 0;

                        // Because the ball's own position is passed as the target, this gathers up
                        // to 32 vertices whose transformed offset from the ball's centre is under
                        // 0.97, that is, vertices pressed below radius 1. For each one, cAcc = 1 -
                        // |U - 0.5| × brightness, from its texture U and the mean brightness of
                        // its triangles, is averaged 50/50 with bowler skill, and the maximum is
                        // kept. U 0.9 with brightness 0.8 gives 0.68, and skill 0.6 brings that to
                        // 0.64. A copy that is not live gets accuracy 0.
                        float accuracy = 0;
                        {
                            var vs = FindClosestVertices(Position, instance.InningStatistics[instance.InningNumber].Over.Count, instance.Mode, null, 32, 0.97f);
                            if (vs != null && IsLiveInstance())
                            {
                                var model = GetModel(instance.Mode, instance.InningStatistics[instance.InningNumber].Over.Count);
                                for (int j = 0; j < vs.Count; j++)
                                {
                                    var tex = new Utility.Maths.Vector2D();
                                    var fs = model.Base.First.GetTriangles(vs[j]);
                                    float cS = 0;
                                    for (int i = 0; i < fs.Count; i++)
                                    {
                                        tex.X += model.textureCoordinateList[vs[j], 0];
                                        tex.Y += model.textureCoordinateList[vs[j], 1];
                                        int idx1 = model.triangleList[fs[i], 0];
                                        int idx2 = model.triangleList[fs[i], 1];
                                        int idx3 = model.triangleList[fs[i], 2];
                                        cS += (model.Base.First.colourList[idx1, 0] + model.Base.First.colourList[idx1, 1] + model.Base.First.colourList[idx1, 2]) / 3f;
                                        cS += (model.Base.First.colourList[idx2, 0] + model.Base.First.colourList[idx2, 1] + model.Base.First.colourList[idx2, 2]) / 3f;
                                        cS += (model.Base.First.colourList[idx3, 0] + model.Base.First.colourList[idx3, 1] + model.Base.First.colourList[idx3, 2]) / 3f;

                                    }
                                    cS /= (3 * fs.Count);
                                    tex.X /= fs.Count;
                                    tex.Y /= fs.Count;
                                    float cAcc = 1f - Math.Min(1, Math.Abs(tex.X - 0.5f)) * cS;
                                    float bowlerSkill = PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Skill / 100f;
                                    cAcc = 0.5f * cAcc + 0.5f * bowlerSkill;
                                    accuracy = Math.Max(accuracy, cAcc);
                                }
                            }
                        }
                        // Spin response: (Spin - 0.8) / 0.4 capped at 1, times (1 - converted
                        // damage / 150), times 0.8 + 0.4 × accuracy for spinners or 0.25 + 0.95 ×
                        // accuracy for others, times the mode option, and set to 1 for Seam. Spin
                        // 1.0, damage 30 and a spinner with accuracy 0.5 give 0.5 × 0.8 × 1.0 =
                        // 0.4.
                        float ratio2 = (Pitch.Instance(instance).Description.Spin - 0.8f) / 0.4f;
                        if (ratio2 > 1f)
                        {
                            ratio2 = 1f;
                        }
                        ratio2 *= (1f - Ball.Instance(instance).GetConvertedDamage((int)over, mode, instance) / 150f) * (isSpin ? 0.8f + 0.4f * accuracy : 0.25f + 0.95f * accuracy);
                        float mod = OptionsManager.Instance.GetSpecial("SPIN_AMOUNT_" + instance.Mode.ToString());
                        ratio2 *= mod;
                        if (type == BallType.Seam)
                        {
                            ratio2 = 1f;
                        }
                        // Seam response: (Seam - 0.8) / 0.4, times wear (1 - damage / 40, floored
                        // at 0), times 0.25 + 0.95 × accuracy, times a speed term. Because min(1,
                        // 30 - |120 - speed|) caps its numerator at 1, the speed term is at most 1
                        // + 1/60 near 120 and drops below 1 more than 30 away, e.g. 0.1667 at 200.
                        // The response is set to 1 for every type other than Seam.
                        float ratio3 = ((Pitch.Instance(instance).Description.Seam - 0.8f) / 0.4f) * Math.Max(0, (1 - Ball.Instance(instance).GetConvertedDamage((int)over, mode, instance) / 40)) * 1f *
                     (0.25f + 0.95f * accuracy) * Math.Min(1.5f, (1f + Math.Min(1, (30f - Math.Abs(120 - PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualSpeed))) / 30f * 0.5f));
                        mod = OptionsManager.Instance.GetSpecial("SEAM_AMOUNT_" + instance.Mode.ToString());
                        ratio3 *= mod;
                        if (type != BallType.Seam)
                        {
                            ratio3 = 1f;
                        }
                        // The side-spin kick along sideSpinVector is 0.02 × both ratios × sideSpin
                        // for Seam and 0.03 × the same for other types.
                        if (type != BallType.Seam)
                            velocity = velocity.Add(sideSpinVector.Multiply(0.03f * ratio2 * ratio3 * sideSpin));
                        else
                            velocity = velocity.Add(sideSpinVector.Multiply(0.02f * ratio2 * ratio3 * sideSpin));
                        backSpin = 0;
                        // Pitch pace scales the forward (Y) speed.
                        Velocity.Y *= (Pitch.Instance(instance).Description.pace);
                        // Seam bounce: vertical speed × -Bounce × 0.85 × min(1, |vZ|), at least
                        // 0.7. vZ -1.5 with Bounce 1 gives 1.275, while vZ -0.5 gives 0.2125,
                        // which is raised to 0.7.
                        if (type == BallType.Seam)
                        {
                            Velocity.Z *= (-Pitch.Instance(instance).Description.Bounce * 0.85f) * Math.Min(1, Math.Abs(Velocity.Z));
                            Velocity.Z *= 1f;
                            if (Velocity.Z < 0.7)
                            {
                                Velocity.Z = 0.7f;
                            }
                        }
                        else
                        {
                            // Spin bounce: vZ × -min(Bounce, 1) × (0.7 + 0.2 × min(1, Bounce)) ×
                            // min(1, |vZ|) × 0.525, with no floor; vZ -1.5 and Bounce 1 give 1.5 ×
                            // 0.9 × 0.525 ≈ 0.709.
                            Velocity.Z *= -(Math.Min(Pitch.Instance(instance).Description.Bounce, 1f)) * (0.7f + 0.2f * Math.Min(1f, Pitch.Instance(instance).Description.Bounce)) * Math.Min(1, Math.Abs(Velocity.Z));
                            Velocity.Z *= 0.525f;
                        }
                        if (type == BallType.Flipper)
                        {
                            Velocity.X *= 1.025f;
                            Velocity.Y *= 1.025f;
                        }
                        if (type == BallType.TopSpin)
                        {
                            AngleInc2 = 0.01f;
                        }
                        // Cross-seam up to 10 adds bounce: 0.0625 per point for bowlers who are
                        // not spinners and 0.030625 for spinners, so cross-seam 4 from a seamer
                        // multiplies vZ by 1.25.
                        if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCrossSeam <= 10)
                        {
                            Velocity.Z *= 1 + (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCrossSeam * (isSpin ? 0.06125f : 0.125f) * 0.5f);
                        }
                        if (type == BallType.Seam)
                        {
                            float ss = sideSpinVector.Length();
                        }
                        // Cut and cross-seam values under 10 reset the spin increments to 50 per
                        // point, replacing the values set at release.
                        if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCut < 10)
                        {
                            AngleInc3 = PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCut * 50f;
                        }
                        if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCrossSeam < 10)
                        {
                            AngleInc = PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCrossSeam * 50f;
                        }
                        // A random kick scaled by accuracy, using two draws from the shared
                        // generator per increment. Accuracy 0 leaves the values above as they are;
                        // AngleInc3 then gains accuracy × 50.
                        AngleInc3 += (-((angle2 + (float)(0.5f + (r.NextDouble() * 0.5f)) * (angle2 + angle + 50)) * (0.5f + ((float)r.NextDouble() * 0.5f))) * accuracy);
                        AngleInc += (-((angle3 + (float)(0.5f + (r.NextDouble() * 0.5f)) * (angle3 + angle + 50)) * (0.5f + ((float)r.NextDouble() * 0.5f))) * accuracy);
                        AngleInc3 += (accuracy * 50);
                        VelocityAfterPitching = Velocity.Copy();
                    }
                    else if (Position.X >= cPit.X && Position.X <= cPit.X + PitchDescription.PITCH_WIDTH
                        && Position.Y >= cPit.Y && Position.Y <= cPit.Y + PitchDescription.PITCH_LENGTH)
                    {
                        // Later contacts on the pitch, hit or thrown balls landing on it, and
                        // first contacts during simple steps only reflect vertical speed.
                        // Restitution is min(0.99, Bounce × 0.58 + 0.09 × (1 - min(1, √|live ball
                        // Y speed|))), and the rebound is capped at Bounce; Bounce 1 with a Y
                        // speed of 0.25 gives 0.58 + 0.045 = 0.625.
                        Velocity.Z *= -Math.Min(0.99f, Pitch.Instance(instance).Description.Bounce * 0.58f + 0.09f * (float)(1.0 - Math.Min(1f, Math.Sqrt((double)Math.Abs(Ball.Instance(instance).Velocity.Y)))));
                        if (Velocity.Z > 1f * Pitch.Instance(instance).Description.Bounce)
                        {
                            Velocity.Z = 1f * Pitch.Instance(instance).Description.Bounce;
                        }
                    }
                    else
                    {
                        // Contact off the pitch: friction scales all three velocity components by
                        // |factor|. factor is -Friction × (0.9 + 0.2 × min(0.25 + speed / 5,
                        // max(1, speed) / 1.575)), no lower than -0.995; speed 2.5 with Friction
                        // 0.9 gives -0.945.
                        Position.Z = 0;
                        float factor = -Pitch.Instance(instance).Description.Friction;
                        float ocV = Velocity.Z;
                        float ratio3 = 0.9f + 0.2f * Math.Min(0.25f + velocity.Length() / 5, Math.Max(1f, velocity.Length()) / 1.575f);
                        factor = Math.Max(-0.995f, factor * ratio3);
                        if(mode == GameInstance.GameMode.Beach)
                        {
                            factor *= 0.9f;
                        }
                        // Vertical speed is reflected at 0.7 before friction and then held between
                        // 0.01 and 0.55: falling at -1 gives 0.7 × 0.945 ≈ 0.66, which is capped
                        // to 0.55.
                        Velocity.Z *= -0.7f;
                        float sideFactor = 1.25f;
                        float sideRatio = 1f;
                        bool sAir = inAir;
                        // The first contact while inAir is set uses factor 1 / |vertical speed|
                        // instead, capped at 1 and quartered on Beach, and it clears inAir.
                        // Landing at -2 keeps half the speed, and landing at -1 or slower keeps
                        // all of it.
                        if (inAir)
                        {
                            inAir = false;
                            factor = 1f / Math.Abs(ocV);
                            if (mode == GameInstance.GameMode.Beach)
                            {
                                factor *= 0.25f;
                            }
                        }
                        else if (ocV > -0.1f)
                        {
                            // A near-rolling contact, with vertical speed above -0.1, changes
                            // factor slightly by (0.1 + vZ) × 0.025. The min leaves it negative,
                            // and only its magnitude is used.
                            factor = Math.Min(0.99f, factor * (1f + (0.1f + ocV) * 0.025f));
                        }
                        if (factor > 1)
                        {
                            factor = 1;
                        }
                        Velocity.X *= Math.Abs(factor);
                        Velocity.Y *= Math.Abs(factor);
                        Velocity.Z *= Math.Abs(factor);
                        if (Velocity.Z < 0.01f)
                        {
                            Velocity.Z = 0.01f;
                        }
                        if (inAir)
                        {
                            Velocity.X *= Math.Abs(sideRatio);
                            Velocity.Y *= Math.Abs(sideRatio);
                        }
                        if (Velocity.Z > 0.55f)
                        {
                            Velocity.Z = 0.55f;
                        }
                        // Water on the field adds water / 100 to instance.wet, capped at 1; this
                        // happens on prediction steps of copies too.
                        float water = Field.Instance(instance).GetWater(Position);
                        instance.wet += water / 100f;
                        if (instance.wet > 1f)
                        {
                            instance.wet = 1f;
                        }
                        if (doSplash && water > 0f && velocity.Length() > 1f && Position.Z < 1f)
                        {
                            Field.Instance(instance).AddSplash(Position, velocity.Length(), true, instance);
                        }
                        // Water slows the ball by water × 0.05 × its elliptical distance from the
                        // pitch centre, at most 5%; water 1 halfway to the boundary gives 2.5%.
                        if (water > 0)
                        {
                            float slowDown = 0.05f;
                            float xD = (Pitch.Instance(instance).Position.X + PitchDescription.PITCH_WIDTH / 2 - Position.X) / Field.Instance(instance).BoundaryRadiusW;
                            float yD = (Pitch.Instance(instance).Position.Y + PitchDescription.PITCH_LENGTH / 2 - Position.Y) / Field.Instance(instance).BoundaryRadiusH;
                            float lD = (float)Math.Sqrt(xD * xD + yD * yD);
                            slowDown *= lD;
                            velocity = velocity.Multiply(1f - Math.Max(0,Math.Min(0.05f, water * slowDown)));
                        }
                        // Beach landings throw up sand-coloured splash with a small random
                        // brightness. For a landing from the air, the live ball's velocity is set
                        // to (5, 0, 1) only for the AddSplash call and then restored component by
                        // component.
                        if (mode == GameInstance.GameMode.Beach)
                        {
                            float rM = 0.98f + ((float)(r.NextDouble()) * 0.02f);
                            float rr = 199 * rM / 255f;
                            float rg = 209 * rM / 255f;
                            float rb = 120 * rM / 255f;
                            float ra = 255 * rM / 255f;
                            var vs = new Colour(rr, rg, rb, ra);
                            Vector3D t = null;
                            if (sAir)
                            {
                                t = Ball.Instance(instance).Velocity.Copy();
                                Ball.Instance(instance).Velocity.X = 5;
                                Ball.Instance(instance).Velocity.Y = 0;
                                Ball.Instance(instance).Velocity.Z = 1;
                            }
                            Field.Instance(instance).AddSplash(Position, sAir ? 20 : velocity.Length(), true, vs, instance, 12);
                            if (sAir)
                            {
                                Ball.Instance(instance).Velocity.X = t.X;
                                Ball.Instance(instance).Velocity.Y = t.Y;
                                Ball.Instance(instance).Velocity.Z = t.Z;
                            }
                        }
                    }
                    // Any contact marks the ball as bounced, stores the first contact point, and
                    // decays the spin increments by 0.05%.
                    if (!bounced)
                    {
                        BouncedAt = Position.Copy();
                    }
                    bounced = true;
                    AngleInc *= 0.9995f;
                    AngleInc2 *= 0.9995f;
                    AngleInc3 *= 0.9995f;
                }
                // Height floor at 0.21; the contact branches set Z to 0, so a contact step ends
                // here. A ball reaching the floor without an earlier contact is marked bounced,
                // and AngleInc3 and AngleInc are reset to 1.25% of angle3 and angle.
                if ((Position.Z <= 0.2f))
                {
                    Position.Z = 0.21f;
                    if (!bounced)
                    {
                        BouncedAt = Position.Copy();
                        AngleInc3 = angle3 * 0.0125f;
                        AngleInc = angle * 0.0125f;

                    }
                    bounced = true;
                }
                float len = Velocity.Length();
                // The ball comes to rest when it is slower than 0.5, no higher than 1 and has a
                // vertical speed under 0.025. state is written directly, so recording keeps its
                // value. The zero velocity goes through the setter, which sets AngleInc2 and
                // AngleInc3 to 0 unless the state is None or Bowled.
                if (len < 0.5f && Position.Z <= 1 && (Math.Abs(Velocity.Z) < 0.025f))
                {
                    Velocity = Vector3D.Zero;
                    state = BallState.AtRest;
                }
                // lastUpdate is this step's displacement.
                this.lastUpdate.X = abt.X - PreviousPosition.X;
                this.lastUpdate.Y = abt.Y - PreviousPosition.Y;
                this.lastUpdate.Z = abt.Z - PreviousPosition.Z;
            }
            else
            {
                this.lastUpdate.X = abt.X - PreviousPosition.X;
                this.lastUpdate.Y = abt.Y - PreviousPosition.Y;
                this.lastUpdate.Z = abt.Z - PreviousPosition.Z;
            }
        }

        public float GetDeterioration(GameInstance instance, float _override = 1f)
        {
            float downRate = (Pitch.Instance(instance).Description.Deteriorate - 0f) / (0.1f) - 0.5f;
            float days = (instance.Day + (instance.Over / 90f));
            float deter = 1 + (downRate * (days - 3)) / (((days - 3 >= 0 ? 7.5f : 5f) * (downRate < 0 ? _override : 1f)));
            return deter;
        }
        public float GetSwing(GameInstance instance)
        {
            float r = (1 / (Pitch.Instance(instance).Description.Temperature / 25));
            r = (float)Math.Pow(r, Math.Max(0, 1.4f - (instance != null && instance.Cloud != null ? instance.Cloud.CloudCover : 0)));
            r *= (((Pitch.Instance(instance).Description.Swing - 0.8f) / 0.4f) * (0.6f) * Math.Max(0, (1 - Ball.Instance(instance).GetConvertedDamage(instance.InningStatistics[instance.InningNumber].Over.Count, instance.Mode, instance) / 50)));
            float deter = GetDeterioration(instance, 1.5f);
                r *= deter;
            if (r > 1)
            {
                r = 1;
            }
            float result = r;
            if (result < 0)
            {
                result = 0;
            }
            return result;
        }
        public float GetSeam(GameInstance instance)
        {
            float r = 1;
            r *= (((Pitch.Instance(instance).Description.Seam - 0.8f) / 0.4f) * Math.Max(0, (1 - Ball.Instance(instance).GetConvertedDamage(instance.InningStatistics[instance.InningNumber].Over.Count, instance.Mode, instance) / 50)) * 0.5f);
            if (r > 1)
            {
                r = 1;
            }
            float deter = GetDeterioration(instance, 1f);
            r *= deter;
            if (r < 0)
            {
                r = 0;
            }
            if (r > 1)
            {
                r = 1;
            }
            return r;
        }
        public void UpdateTest(bool sim, float ratio, float over, int day, PlayerDescription.HandType hand, Vector3D a2, bool doSplash, bool flip, float cloudCover, GameInstance instance)
        {
            GameInstance.GameMode mode = GameInstance.GameMode.Test;
            if (state == BallState.Held) return;
            PreviousPosition = Position.Copy();
            if (this == Ball.Instance(instance))
                trail.Add(Position.Copy());

            if (this == Ball.Instance(instance))
            {
                if (recording)
                {
                    if (this.velocity.Length() > 1f)
                    {
                        this.path.Add(Position.Copy());
                    }
                }
            }
            if (this == Ball.Instance(instance))
                if (state == BallState.Bowled)
                    if (this.abt.X >= Pitch.Instance(instance).Position.X && this.abt.X <= Pitch.Instance(instance).Position.X + PitchDescription.PITCH_WIDTH)
                        if (this.abt.Y >= Pitch.Instance(instance).Position.Y && this.abt.Y <= Pitch.Instance(instance).Position.Y + PitchDescription.PITCH_LENGTH)
                        {
                            if (this.bowlPath == null)
                            {
                                this.bowlPath = new List<Vector3D>();
                            }
                            bowlPath.Add(this.abt.Copy());
                        }
            while (trail.Count > Ball.MAX_TRAIL)
            {
                this.trail.RemoveAt(0);
            }

            if (state != BallState.AtRest && state != BallState.None)
            {
                angle += AngleInc2 * ratio;
                angle2 += AngleInc3 * ratio;
                angle3 += AngleInc * ratio;
                Vector3D cPos = velocity.Copy();
                float addX = 1;
                float vZ = -2;
                float cZ = Velocity.Z;
                bool isSpin = (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.LegSpin ||
                                        PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.OffSpin);
                if (Position.Z > 0.2f)
                {
                    if (State != BallState.Hit && !Bounced &&
                                        (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.LegSpin ||
                                        PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.OffSpin))
                    {
                        float dip = CalculateDip(instance);
                        vZ *= dip;
                        velocity = velocity.Add(Physics.Physics.ApplyGravity(0.00982f * dip).Multiply(ratio));
                    }
                    else if (State == BallState.Hit || State == BallState.Thrown || State == BallState.None)
                    {
                        velocity = velocity.Add(Physics.Physics.ApplyGravity(0.012275f).Multiply(ratio));
                    }
                    if (!thrown)
                        if (Position.Z < 20)
                        {
                            if (State != BallState.Hit)
                                if (!bounced)
                                {
                                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type.ToString().ToUpper().IndexOf("SPIN") == -1)
                                    {
                                        float newRatio = sim ? Math.Max(0.25f, ((20f - over) / 20f)) / (Pitch.Instance(instance).Description.Temperature / 25) : 1f / (Pitch.Instance(instance).Description.Temperature / 25);
                                        newRatio = (float)Math.Pow(newRatio, Math.Max(0, 1.4f - cloudCover));
                                        newRatio *= ((Pitch.Instance(instance).Description.Swing - 0.8f) / 0.4f) * (0.6f) * Math.Max(0, (1 - Ball.Instance(instance).GetConvertedDamage((int)over, mode, instance) / (instance.StartTime > 1400 ? 70 : 50)));
                                        float deter = GetDeterioration(instance, 1.5f);
                                        newRatio *= deter;
                                        if (newRatio > 1)
                                        {
                                            newRatio = 1;
                                        }
                                        if (newRatio < 0)
                                        {
                                            newRatio = 0;
                                        }
                                        int a = (int)(Pitch.Instance(instance).Position.Y + 5 * ((3.75f - Math.Abs(Ball.Instance(instance).Velocity.Y))) * (25 - 10 * (PlayerDescriptionManager.Instance.List[instance.Bowler.Name].Skill / 100f)));
                                        int t = (int)Position.Y;
                                        float swingFactor = (1f - (Math.Min(1, (float)Math.Abs(a - t) / PitchDescription.PITCH_LENGTH) * 0.5f)) * 0.65f;
                                        swingFactor *= (swingFactor);
                                        float mod = OptionsManager.Instance.GetSpecial("SWING_AMOUNT_" + instance.Mode.ToString());
                                        swingFactor *= mod;
                                        velocity = velocity.Add(Physics.Physics.ApplyMagnus(Velocity, backSpinVector, 0.0023f, description.Radius, backSpin * swingFactor, 0.15f).Multiply(ratio * newRatio * (0.8f)));
                                        if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type.ToString().IndexOf("spin") == -1 &&
                                                PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualSpecial == 0 &&
                                                PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type != PlayerDescription.BowlerType.OffSpin &&
                                                PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type != PlayerDescription.BowlerType.LegSpin)
                                        {
                                            newRatio = 1f;

                                            int cOver = (int)Math.Min(100, GetDamage((int)over, mode, instance) * 2000);
                                            float n = cOver / 100f;
                                            float curR = CalculateShine(-1, (int)over, mode) - CalculateShine(1, (int)over, mode);
                                            n = (Math.Sign(curR) * n) * (0.25f) + curR * (0.75f);
                                            if (OptionsManager.Instance.GetSpecial("ALLOW_REVERSE_REVERSE") == 0)
                                            {
                                                if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).BowlingHand == PlayerDescription.HandType.Right && n < 0)
                                                {
                                                    n = 0;
                                                }
                                                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).BowlingHand == PlayerDescription.HandType.Left && n > 0)
                                                {
                                                    n = 0;
                                                }
                                            }
                                            n = (float)Math.Abs(n * Math.Cos(IsLiveInstance() ? rotation.Z : 0));
                                            n *= OptionsManager.Instance.GetSpecial("REVERSE_" + instance.Mode.ToString());
                                            newRatio *= Math.Min(1f, n);
                                            float pitOut = (float)Math.Max(0, Math.Min(1, ((instance.BallAge - 40f) / (instance.StartTime > 1400 ? 40 : 50))));
                                            float add = pitOut;
                                            add *= velocity.Length() / 5f;
                                            add *= 1f - Math.Min(1, (float)Math.Abs(a - t) / PitchDescription.PITCH_LENGTH);
                                            add *= PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ReverseSwing / 100f;
                                            add *= OptionsManager.Instance.GetSpecial("REVERSE_AMOUNT_" + instance.Mode.ToString());
                                            float bSVx = backSpinVector.X;
                                            if (OptionsManager.Instance.GetSpecial("ALLOW_REVERSE_REVERSE") == 0)
                                            {
                                                if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).BowlingHand == PlayerDescription.HandType.Right)
                                                {
                                                    backSpinVector.X = 1;
                                                }
                                                else
                                                {
                                                    backSpinVector.X = -1;
                                                }
                                            }
                                            float toBack = backSpin;
                                            backSpin = 1f;
                                            velocity = velocity.Add(Physics.Physics.ApplyMagnus(Velocity, backSpinVector, 0.02f, description.Radius, backSpin * add, 0.15f).Multiply(ratio * newRatio * (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Skill / 100f)));
                                            backSpinVector.X = bSVx;
                                            backSpin = toBack;
                                        }
                                    }
                                }
                        }
                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.LegSpin ||
                                        PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.OffSpin)
                    {
                        if (!Bounced)
                        {
                            float newZ = -Math.Sign(sideSpinVector.X);
                            float offSpin = Math.Min(1f, Math.Abs(sideSpin) / 8) * 0.15f;
                            float skillBonus = 1f - (Math.Min(1f, (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualSpeed - 85) / 20f));
                            float skillBonus2 = PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Skill / 100f * 0.3f;
                            velocity = velocity.Add(new Vector3D(offSpin * offSpin * newZ * 0.1f * ratio * skillBonus * skillBonus2, 0, 0));
                        }
                    }
                    if (!sim && !thrown)
                        if (abt.Z > 8f && Velocity.Length() > 0f)
                        {
                            velocity = velocity.Add(Physics.Physics.ApplyWind(cPos, Pitch.Instance(instance).Description.Wind, 0.0250f / (float)Velocity.Length() * (float)Math.Pow(Math.Min(1f, (Position.Z) / 100), 2) * (flip ? -1 : 1)).Multiply(ratio * 0.125f * 0.75f));
                        }
                }
                if (Bounced && State == BallState.Bowled)
                {
                    velocity = velocity.Add(new Vector3D(0, 0, -0.01f * (1f + (Position.Z / 4) * (1 - (velocity.Length() / 5) * 0.1f))));
                }
                if (!Bounced && State == BallState.Bowled)
                {
                    angle -= Pitch.Instance(instance).Description.Wind.X * 0.01f * (flip ? -1 : 1);
                }
                float nZ = Velocity.Z;
                if (cZ >= vZ && nZ <= vZ)
                {
                    nZ = vZ;
                }
                Velocity.Z = nZ;
                velocity = velocity.Multiply(addX);
                InstantVelocity = velocity.Sub(cPos);
                Position = Position.Add(Velocity.Multiply(ratio));
                bool hit = false;
                if (hit || (Position.Z < 0.22f)
                    && PreviousPosition.Z >= 0.209f)
                {
                    Vector3D bp = Position.Copy();
                    if (!bounced && state == Ball.BallState.Bowled && a2 != null)
                    {
                        if (hand == PlayerDescription.HandType.Left)
                        {
                            if (bp.X < a2.X + 4f)
                            {
                                LastLine = Ball.LineState.Leg;
                            }
                            else if (bp.X > a2.X + 12f)
                            {
                                LastLine = Ball.LineState.Off;
                            }
                            else
                            {
                                LastLine = Ball.LineState.Middle;
                            }
                        }
                        else
                        {
                            if (bp.X < a2.X + 4f)
                            {
                                LastLine = Ball.LineState.Off;
                            }
                            else if (bp.X > a2.X + 12f)
                            {
                                LastLine = Ball.LineState.Leg;
                            }
                            else
                            {
                                LastLine = Ball.LineState.Middle;
                            }
                        }
                        if (Position.Y > PitchDescription.PITCH_LENGTH * 0.65f)
                        {
                            LastLength = LengthState.Short;
                        }
                        else if (Position.Y > PitchDescription.PITCH_LENGTH * 0.45f)
                        {
                            LastLength = LengthState.Good;
                        }
                        else
                        {
                            LastLength = LengthState.Full;
                        }
                    }
                    Vector3D cPit = Pitch.Instance(instance).Position;
                    if (!bounced && state != BallState.Hit && state != BallState.Thrown
                        && Position.X >= cPit.X && Position.X <= cPit.X + PitchDescription.PITCH_WIDTH
                        && Position.Y >= cPit.Y && Position.Y <= cPit.Y + PitchDescription.PITCH_LENGTH)
                    {
                        if (bouncePosition == null)
                        {
                            bouncePosition = abt.Copy();
                            bouncePosition.Z = 0;
                        }
                        Position.Z = 0;

                        float accuracy = 0;
                        {
                            var vs = FindClosestVertices(Position, instance.InningStatistics[instance.InningNumber].Over.Count, instance.Mode, null, 32, 0.97f);
                            if (vs != null && IsLiveInstance())
                            {
                                var model = GetModel(instance.Mode, instance.InningStatistics[instance.InningNumber].Over.Count);
                                for (int j = 0; j < vs.Count; j++)
                                {
                                    var tex = new Utility.Maths.Vector2D();
                                    var fs = model.Base.First.GetTriangles(vs[j]);
                                    float cS = 0;
                                    for (int i = 0; i < fs.Count; i++)
                                    {
                                        tex.X += model.textureCoordinateList[vs[j], 0];
                                        tex.Y += model.textureCoordinateList[vs[j], 1];
                                        int idx1 = model.triangleList[fs[i], 0];
                                        int idx2 = model.triangleList[fs[i], 1];
                                        int idx3 = model.triangleList[fs[i], 2];
                                        cS += (model.Base.First.colourList[idx1, 0] + model.Base.First.colourList[idx1, 1] + model.Base.First.colourList[idx1, 2]) / 3f;
                                        cS += (model.Base.First.colourList[idx2, 0] + model.Base.First.colourList[idx2, 1] + model.Base.First.colourList[idx2, 2]) / 3f;
                                        cS += (model.Base.First.colourList[idx3, 0] + model.Base.First.colourList[idx3, 1] + model.Base.First.colourList[idx3, 2]) / 3f;

                                    }
                                    cS /= (3 * fs.Count);
                                    tex.X /= fs.Count;
                                    tex.Y /= fs.Count;
                                    float cAcc = 1f - Math.Min(1, Math.Abs(tex.X - 0.5f)) * cS;
                                    float bowlerSkill = PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Skill / 100f;
                                    cAcc = 0.5f * cAcc + 0.5f * bowlerSkill;
                                    accuracy = Math.Max(accuracy, cAcc);
                                }
                            }
                        }
                        float ratio2 = sim ? 0.75f + (float)(day + Math.Min(1, over / 50f)) / 5f * 0.25f : 1f;
                        if (ratio2 > 1f)
                        {
                            ratio2 = 1f;
                        }
                        ratio2 *= ((Pitch.Instance(instance).Description.Spin - 0.8f) / 0.4f) * (1f - Ball.Instance(instance).GetConvertedDamage((int)over, mode, instance) / 150f) * (isSpin ? 0.8f + 0.4f * accuracy : 0.25f + 0.95f * accuracy);
                        float deter = GetDeterioration(instance, 1f);
                        ratio2 *= deter;
                        if (ratio2 > 1)
                        {
                            ratio2 = 1;
                        }
                        if (ratio2 < 0)
                        {
                            ratio2 = 0;
                        }
                        float mod = OptionsManager.Instance.GetSpecial("SPIN_AMOUNT_" + instance.Mode.ToString());
                        ratio2 *= mod;
                        if (type == BallType.Seam)
                        {
                            ratio2 = 1f;
                        }
                        float ratio3 =
                            (sim ? 1f - Math.Min(0.25f, (Math.Min(1, (over / 60)) * 0.1f)) : 1) * ((Pitch.Instance(instance).Description.Seam - 0.8f) / 0.4f) * Math.Max(0, (1 - Ball.Instance(instance).GetConvertedDamage((int)over, mode, instance) / 50)) * 1f *
                     (0.25f + 0.95f * accuracy) * Math.Min(1.5f, (1f + Math.Min(1, (30f - Math.Abs(120 - PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualSpeed))) / 30f * 0.5f));
                        if (ratio3 > 1)
                        {
                            ratio3 = 1;
                        }
                        deter = GetDeterioration(instance, 1f);
                        ratio3 *= deter;
                        mod = OptionsManager.Instance.GetSpecial("SEAM_AMOUNT_" + instance.Mode.ToString());
                        ratio3 *= mod;
                        if (ratio3 < 0)
                        {
                            ratio3 = 0;
                        }
                        if (ratio3 > 1)
                        {
                            ratio3 = 1;
                        }
                        if (type != BallType.Seam)
                        {
                            ratio3 = 1f;
                        }
                        if (type != BallType.Seam)
                            velocity = velocity.Add(sideSpinVector.Multiply(0.03f * ratio2 * ratio3 * sideSpin));
                        else
                            velocity = velocity.Add(sideSpinVector.Multiply(0.02f * ratio2 * ratio3 * sideSpin));
                        backSpin = 0;
                        Velocity.Y *= (Pitch.Instance(instance).Description.pace);
                        if (type == BallType.Seam)
                        {
                            Velocity.Z *= (-Pitch.Instance(instance).Description.Bounce * 0.7f) * Math.Min(1, Math.Abs(Velocity.Z));
                            Velocity.Z *= 1f;
                            if (Velocity.Z < 0.7f)
                            {
                                Velocity.Z = 0.7f;
                            }
                        }
                        else
                        {
                            Velocity.Z *= -(Math.Min(Pitch.Instance(instance).Description.Bounce, 1f)) * (0.7f + 0.2f * Pitch.Instance(instance).Description.Bounce) * Math.Min(1, Math.Abs(Velocity.Z));
                            Velocity.Z *= 0.45f;
                        }
                        if (type == BallType.Flipper)
                        {
                            Velocity.X *= 1.025f;
                            Velocity.Y *= 1.025f;
                        }
                        if (type == BallType.TopSpin)
                        {
                            AngleInc2 = 0.01f;
                        }
                        if(PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCrossSeam <= 10)
                        {
                            Velocity.Z *= 1 + (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCrossSeam * (isSpin ? 0.06125f : 0.125f) * 0.5f);
                        }
                        if (type == BallType.Seam)
                        {
                            float ss = sideSpinVector.Length();
                        }
                        if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCut < 10)
                        {
                            AngleInc3 = PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCut * 50f;
                        }
                        if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCrossSeam < 10)
                        {
                            AngleInc = PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).actualCrossSeam * 50f;
                        }
                        AngleInc3 += (-((angle2 + (float)(0.5f + (r.NextDouble() * 0.5f)) * (angle2 + angle + 50)) * (0.5f + ((float)r.NextDouble() * 0.5f))) * accuracy);
                        AngleInc += (-((angle3 + (float)(0.5f + (r.NextDouble() * 0.5f)) * (angle3 + angle + 50)) * (0.5f + ((float)r.NextDouble() * 0.5f))) * accuracy);
                        AngleInc3 += (accuracy * 50);
                        VelocityAfterPitching = Velocity.Copy();
                    }
                    else if (Position.X >= cPit.X && Position.X <= cPit.X + PitchDescription.PITCH_WIDTH
                        && Position.Y >= cPit.Y && Position.Y <= cPit.Y + PitchDescription.PITCH_LENGTH)
                    {
                        Velocity.Z *= -Math.Min(0.99f, Pitch.Instance(instance).Description.Bounce * 0.58f + 0.09f * (float)(1.0 - Math.Min(1f, Math.Sqrt((double)Math.Abs(Ball.Instance(instance).Velocity.Y)))));
                        if (Velocity.Z > 1f * Pitch.Instance(instance).Description.Bounce)
                        {
                            Velocity.Z = 1f * Pitch.Instance(instance).Description.Bounce;
                        }
                    }
                    else
                    {
                        Position.Z = 0;
                        float factor = -Pitch.Instance(instance).Description.Friction;
                        float ocV = Velocity.Z;
                        float ratio3 = 0.9f + 0.2f * Math.Min(0.25f + velocity.Length() / 5, Math.Max(1f, velocity.Length()) / 1.575f);
                        factor = Math.Max(-0.995f, factor * ratio3);
                        if (mode == GameInstance.GameMode.Beach)
                        {
                            factor *= 0.9f;
                        }
                        Velocity.Z *= -0.7f;
                        float sideFactor = 1.25f;
                        float sideRatio = 1f;
                        bool sAir = inAir;
                        if (inAir)
                        {
                            inAir = false;
                            factor = 1f / Math.Abs(ocV);
                            if (mode == GameInstance.GameMode.Beach)
                            {
                                factor *= 0.25f;
                            }
                        }
                        else if (ocV > -0.1f)
                        {
                            factor = Math.Min(0.99f, factor * (1f + (0.1f + ocV) * 0.025f));
                        }
                        if (factor > 1)
                        {
                            factor = 1;
                        }
                        Velocity.X *= Math.Abs(factor);
                        Velocity.Y *= Math.Abs(factor);
                        Velocity.Z *= Math.Abs(factor);
                        if (Velocity.Z < 0.01f)
                        {
                            Velocity.Z = 0.01f;
                        }
                        if (inAir)
                        {
                            Velocity.X *= Math.Abs(sideRatio);
                            Velocity.Y *= Math.Abs(sideRatio);
                        }
                        if (Velocity.Z > 0.45f)
                        {
                            Velocity.Z = 0.45f;
                        }
                        float water = Field.Instance(instance).GetWater(Position);
                        instance.wet += water / 100f;
                        if (instance.wet > 1f)
                        {
                            instance.wet = 1f;
                        }
                        if (doSplash && water > 0f && velocity.Length() > 1f && ocV < 0 &&
                                    Position.Z < 0 && r.NextDouble() < 0.5)
                        {
                            Field.Instance(instance).AddSplash(Position, velocity.Length(), true, instance);
                        }
                        if (water > 0)
                        {
                            float slowDown = 0.05f;
                            float xD = (Pitch.Instance(instance).Position.X + PitchDescription.PITCH_WIDTH / 2 - Position.X) / Field.Instance(instance).BoundaryRadiusW;
                            float yD = (Pitch.Instance(instance).Position.Y + PitchDescription.PITCH_LENGTH / 2 - Position.Y) / Field.Instance(instance).BoundaryRadiusH;
                            float lD = (float)Math.Sqrt(xD * xD + yD * yD);
                            slowDown *= lD;
                            velocity = velocity.Multiply(1f - Math.Max(0, Math.Min(0.05f, water * slowDown)));
                        }
                        if (mode == GameInstance.GameMode.Beach)
                        {
                            float rM = 0.98f + ((float)(r.NextDouble()) * 0.02f);
                            float rr = 199 * rM / 255f;
                            float rg = 209 * rM / 255f;
                            float rb = 120 * rM / 255f;
                            float ra = 255 * rM / 255f;
                            Field.Instance(instance).AddSplash(Position, sAir ? 20 : velocity.Length(), true, new Colour(rr, rg, rb, ra), instance, 12);
                        }
                    }
                    if (!bounced)
                    {
                        BouncedAt = Position.Copy();
                    }
                    bounced = true;
                    AngleInc *= 0.9995f;
                    AngleInc2 *= 0.9995f;
                    AngleInc3 *= 0.9995f;
                }
                if ((Position.Z <= 0.2))
                {
                    Position.Z = 0.21f;
                    if (!bounced)
                    {
                        BouncedAt = Position.Copy();
                        AngleInc3 = angle3 * 0.0125f;
                        AngleInc = angle * 0.0125f;

                    }
                    bounced = true;
                }
                float len = Velocity.Length();
                if (len < 0.5f && Position.Z <= 1 && (Math.Abs(Velocity.Z) < 0.025f))
                {
                    Velocity = Vector3D.Zero;
                    state = BallState.AtRest;
                }
                this.lastUpdate.X = abt.X - PreviousPosition.X;
                this.lastUpdate.Y = abt.Y - PreviousPosition.Y;
                this.lastUpdate.Z = abt.Z - PreviousPosition.Z;
            }
            else
            {
                this.lastUpdate.X = abt.X - PreviousPosition.X;
                this.lastUpdate.Y = abt.Y - PreviousPosition.Y;
                this.lastUpdate.Z = abt.Z - PreviousPosition.Z;
            }
        }
        public override void Stop()
        {
            this.velocity = new Vector3D();
            this.timer = 0;
            this.frame = 0;
            this.sideSpin = 0;
            this.backSpin = 0;
        }
        public void Reset()
        {
            this.length = LengthState.Any;
           
            this.trail.Clear();
        }
        public LengthState EstimatedLength(GameInstance instance)
        {
            if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.OffSpin ||
                                        PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).Type == PlayerDescription.BowlerType.LegSpin)
            {
                float fullLimit = (0.26f * PitchDescription.PITCH_LENGTH) - (float)r.NextDouble() * (0.1f * PitchDescription.PITCH_LENGTH);
                fullLimit += instance.Stumps[0].Position.Y + 24;
                float goodLimit = ((0.27f * PitchDescription.PITCH_LENGTH) - (float)r.NextDouble() * (0.15f * PitchDescription.PITCH_LENGTH));
                goodLimit += instance.Stumps[0].Position.Y + 24;
                float shortLimit = ((0.27f * PitchDescription.PITCH_LENGTH) - (float)r.NextDouble() * (0.15f * PitchDescription.PITCH_LENGTH));
                shortLimit += instance.Stumps[0].Position.Y + 24;
                if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.Y <= fullLimit)
                {
                    return LengthState.Full;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.Y <= goodLimit)
                {
                    return LengthState.Good;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.Y <= shortLimit)
                {
                    return LengthState.Short;
                }
            }
            else
            {
                float fullLimit = (0.125f * PitchDescription.PITCH_LENGTH) + (float)r.NextDouble() * (0.25f * PitchDescription.PITCH_LENGTH);
                fullLimit += instance.Stumps[0].Position.Y + 24;
                float goodLimit = ((0.2f * PitchDescription.PITCH_LENGTH) + (float)r.NextDouble() * (0.2f * PitchDescription.PITCH_LENGTH));
                goodLimit += instance.Stumps[0].Position.Y + 24;
                float shortLimit = ((0.3f * PitchDescription.PITCH_LENGTH) + (float)r.NextDouble() * (0.2f * PitchDescription.PITCH_LENGTH));
                shortLimit += instance.Stumps[0].Position.Y + 24;
                if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.Y <= fullLimit)
                {
                    return LengthState.Full;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.Y <= goodLimit)
                {
                    return LengthState.Good;
                }
                else if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.Y <= shortLimit)
                {
                    return LengthState.Short;
                }
            }
            return LengthState.Any;
        }
        public void Process(GameInstance instance, float ratio, int over, Player bowler, GameInstance.GameMode mode)
        {
            AnimatedModel cModel = null;
            switch (mode)
            {
                case GameInstance.GameMode.Split:
                case GameInstance.GameMode.Pro45:
                case GameInstance.GameMode.Pro40:
                case GameInstance.GameMode.OneDay:
                    cModel = (over % 2 == 0 ? _Model : _Model2);
                    break;
                default:
                    cModel = _Model;
                    break;
            }
            rotation.X = angle3 / 360 * (float)Math.PI * 2;
            rotation.Y = angle2 / 360 * (float)Math.PI * 2;
            rotation.Z = angle / 360 * (float)Math.PI * 2;
            cModel.Render3D(instance, rotation, abt, "base", 0, false);
        }

        public void Render(float ratio, int over, Player bowler, GameInstance.GameMode mode, GameInstance instance = null)
        {
            PrepareTextures();
            if (state == BallState.Held && !GameInstance.checkCatch && !GameInstance.checkNoBall && !GameInstance.checkLBW)
            {
                return;
            }
            if (bowler == null || (bowler.State != Player.PlayerState.Running && bowler.State != Player.PlayerState.Bowling))
            {
                bool isMe = TeamManager.Instance.IsCPUBowling(instance) && !TeamManager.Instance.IsManagedBowling(instance);
                int curRa = (int)Math.Ceiling(ratio / 1.5F);
                if (cSize > 1.5f)
                {
                    cSize = 1.5f;
                    cDir = 1;
                }
                else if (cSize < 0.5f)
                {
                    cSize = 0.5f;
                    cDir = 0;
                }
            }
            AnimatedModel cModel = null;
            switch (mode)
            {
                case GameInstance.GameMode.Split:
                case GameInstance.GameMode.Pro45:
                case GameInstance.GameMode.Pro40:
                case GameInstance.GameMode.OneDay:
                    cModel = (over % 2 == 0 ? _Model : _Model2);
                    break;
                default:
                    cModel = _Model;
                    break;
            }
            if (instance.Mode == GameInstance.GameMode.Beach || instance.Mode == GameInstance.GameMode.HongKongSixes || instance.Mode == GameInstance.GameMode.Slog)
            {
                animation = ("pink");
                cModel.Texture = TextureManager.Instance.GetTexture("textures" + Game.PATH_SEPARATOR + "slog_ball_texture.bmp");
            }
            else if (instance.Mode == GameInstance.GameMode.Test && instance.StartTime < 1200)
            {
                animation = ("base"); cModel.Texture = TextureManager.Instance.GetTexture("textures" + Game.PATH_SEPARATOR + "test_ball_texture.bmp");
            }
            else if (instance.Mode == GameInstance.GameMode.Test)
            {
                animation = ("base"); cModel.Texture = TextureManager.Instance.GetTexture("textures" + Game.PATH_SEPARATOR + "dn_test_ball_texture.bmp");
            }
            else
            {
                animation = ("white"); cModel.Texture = TextureManager.Instance.GetTexture("textures" + Game.PATH_SEPARATOR + "odi_ball_texture.bmp");
            }
            if (state != BallState.None || (state == BallState.None && instance != null && instance.wicketIdx != -1
                && (instance.Umpires[0].Animation.IndexOf("out") != -1 || instance.Umpires[1].Animation.IndexOf("out") != -1)))
            {
                if (instance == null || instance.PeekIntoState.GetType() != typeof(GameStateReplay)
                    && instance.PeekIntoState.GetType() != typeof(GameStateFallOfWicket)
                    && instance.PeekIntoState.GetType() != typeof(GameStateCelebrate)
                    )
                {
                    if (OptionsManager.Instance.Level == OptionsManager.DifficultyLevel.Pro || (float)(cTime / 100) > 1f - (PlayerDescriptionManager.Instance.ActiveBatsmanDescription(instance).Timing / 100f) * 0.5f + ((1 + (int)OptionsManager.Instance.Level) / 5f) * 0.45f)
                    {
                        bool handsFree = instance != null && instance.State.Count > 0 && ((instance.PeekIntoState.GetType() == typeof(GameStateDeliver)
                                && (instance.PeekIntoState as GameStateDeliver).fieldingAux != null
                                && (instance.PeekIntoState as GameStateDeliver).fieldingAux.thrown)
                                        || instance.PeekIntoState.GetType() == typeof(GameStateFallOfWicket)
                                        || instance.PeekIntoState.GetType() == typeof(GameStateCelebrate));
                        if ((state == Ball.BallState.None && !handsFree)
                            || (state == BallState.Bowled))
                        {
                            if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition != null)
                            {
                                Vector3D pos = PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.Copy();
                                int levelSpread = (8+ (int)OptionsManager.Instance.Level );
                                if (Game.Modal.Count == 0 && pos != null && !TeamManager.Instance.IsCPUBatting(instance) && !TeamManager.Instance.IsManagedBatting(instance) &&
                                    State != BallState.Hit && State != BallState.Thrown)
                                {
                                    Main.UI.UICore.DrawTarget(pos.X, pos.Y, 6f + levelSpread * (Math.Max(0.25f, (1f - PlayerDescriptionManager.Instance.ActiveBatsmanDescription(instance).Timing / 100))), 16, 1, Colour.White, Colour.DarkRed, cSize);
                                }
                            }
                        }
                    }
                }
                float amount = 4f;
                bool show = Stipple == 1;
                Teardown.FailSoftly(() =>
                {
                    if (trail.Count > 1 && velocity.Length() > 0)
                    {

                        GL.Enable(All.DepthTest);
                        GL.Enable(All.Blend);
                        GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);
                        float factor = velocity.Length() / Ball.TRAIL_SPEED;
                        factor *= factor;
                        if (factor > 1)
                            factor = 1;
                        trail.Add(abt.Copy());
                        if (show)
                        {
                            OpenGL.SetColour(red);
                            float[,] vertices = new float[trail.Count * 2, 3];
                            for (int i = trail.Count - 1; i >= 1; i--)
                            {
                                vertices[i * 2, 0] = trail[i].X;
                                vertices[i * 2, 1] = trail[i].Y;
                                vertices[i * 2, 2] = trail[i].Z + 1;

                                vertices[i * 2 + 1, 0] = trail[i - 1].X;
                                vertices[i * 2 + 1, 1] = trail[i - 1].Y;
                                vertices[i * 2 + 1, 2] = trail[i - 1].Z + 1;
                            }
                            OpenGL.RenderLines3(10, vertices);
                        }
                        else
                        {
                            Colour w = Colour.WhiteA;
                            OpenGL.SetColour(w);
                            GL.Enable(All.Blend);
                            GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);
                            float[,] vertices = new float[2, 3];
                            for (int i = trail.Count - 1; i >= 1; i--)
                            {
                                w.Alpha = 0.1f + ((((float)i / (float)(trail.Count))) * 0.5f);

                                OpenGL.SetColour(w);

                                vertices[0, 0] = trail[i].X;
                                vertices[0, 1] = trail[i].Y;
                                vertices[0, 2] = trail[i].Z + 1;

                                vertices[1, 0] = trail[i - 1].X;
                                vertices[1, 1] = trail[i - 1].Y;
                                vertices[1, 2] = trail[i - 1].Z + 1;
                                OpenGL.RenderLines3(Math.Min(10, ((float)i / (float)(MAX_TRAIL)) * 10), vertices);
                            }
                            GL.Disable(All.Blend);
                        }
                        GL.Disable(All.Blend);
                        GL.Enable(All.DepthTest);
                    }
                });
                rotation.X = angle3 / 360 * (float)Math.PI * 2;
                rotation.Y = angle2 / 360 * (float)Math.PI * 2;
                rotation.Z = angle / 360 * (float)Math.PI * 2;
                abt.Z += 1;
                cModel.Render3D(instance, rotation, abt, "base", 0, false);
                abt.Z -= 1;
                return;
            }
            if (instance == null || instance.PeekIntoState.GetType() != typeof(GameStateReplay)
                && instance.PeekIntoState.GetType() != typeof(GameStateFallOfWicket)
                && instance.PeekIntoState.GetType() != typeof(GameStateCelebrate)
                )
            {
                if (OptionsManager.Instance.Level == OptionsManager.DifficultyLevel.Pro || (float)(cTime / 100) > 1f - (PlayerDescriptionManager.Instance.ActiveBatsmanDescription(instance).Timing / 100f) * 0.5f + ((1 + (int)OptionsManager.Instance.Level) / 5f) * 0.45f)
                {
                    bool handsFree = instance != null && instance.State.Count > 0 && ((instance.PeekIntoState.GetType() == typeof(GameStateDeliver)
                            && (instance.PeekIntoState as GameStateDeliver).fieldingAux != null
                            && (instance.PeekIntoState as GameStateDeliver).fieldingAux.thrown)
                                    || instance.PeekIntoState.GetType() == typeof(GameStateFallOfWicket)
                                    || instance.PeekIntoState.GetType() == typeof(GameStateCelebrate)
                                    || instance.PeekIntoState.GetType() == typeof(GameStateChooseDelivery)
                                    || instance.PeekIntoState is GameStateCinematic);
                    if ((state == Ball.BallState.None && !handsFree && !handsFree)
                        || (state == BallState.Bowled))
                    {
                        if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition != null)
                        {
                            Vector3D pos = PlayerDescriptionManager.Instance.ActiveBowlerDescription(instance).ActualPosition.Copy();
                            int levelSpread = (8+ (int)OptionsManager.Instance.Level );
                            if (Game.Modal.Count == 0 && pos != null && !TeamManager.Instance.IsCPUBatting(instance) && !TeamManager.Instance.IsManagedBatting(instance) &&
                                State != BallState.Hit && State != BallState.Thrown)
                            {
                                Main.UI.UICore.DrawTarget(pos.X, pos.Y, 6f + levelSpread * (Math.Max(0.25f, (1f - PlayerDescriptionManager.Instance.ActiveBatsmanDescription(instance).Timing / 100))), 16, 1, Colour.White, Colour.DarkRed, cSize);
                            }
                        }
                    }
                }
            }
        }
    }
}
