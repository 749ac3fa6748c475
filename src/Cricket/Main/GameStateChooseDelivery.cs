/*
 * Holds the delivery-choice game state: the bowling angle, speed, elevation and special values a
 * delivery is set up with, and the helpers that work on them. Adjust turns a requested speed into
 * one scaled and randomised by the current bowler's stamina, Diff and Diff2 measure angular
 * distances, and FixField mirrors the fielders' X positions around the pitch centre line. A lazily
 * built shared instance and a per-game position cache are kept as static state.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.Auxiliary;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Resources.Maths;
using Cricket.Utility.Maths;
using Resources.Models;
using Utility.Graphics;
using Input = Utility.Input.SDL;
using Random = Cricket.Resources.Maths.Random;

namespace Cricket.Main
{
    [Serializable]
    public partial class GameStateChooseDelivery : GameState
    {
        AnimatedModel _model;

        /// <summary>
        /// Black at 25% opacity.
        /// </summary>
        Colour black = new Colour(0, 0, 0, 0.25f);
        public bool next;
        MenuSlider slider;

        public float Angle
        {
            get
            {
                return angle;
            }

            set
            {
                angle = value;
            }
        }

        public float Speed
        {
            get
            {
                return speed;
            }

            set
            {
                speed = value;
            }
        }

        public float Elevation
        {
            get
            {
                return elevation;
            }

            set
            {
                elevation = value;
            }
        }

        public float Special
        {
            get
            {
                return special;
            }

            set
            {
                special = value;
            }
        }

        bool isLeft = false;
        float ax = 0;
        int dir = 0;
        float angle = 0;
        float speed = 0;
        float elevation = 0;
        float special = 0;
        float minElev = 0;
        float maxElev = 0;
        float minSpec = 0;
        float maxSpec = 0;
        Vector3D land;
        private MersenneTwister r = Random.Rand;

        /// <summary>
        /// Returns the speed to bowl at, between minSpeed and maxSpeed, lowered by the active
        /// bowler's stamina (0 to 10) and jittered at random.
        /// </summary>
        public float Adjust(float speed, float minSpeed, float maxSpeed)
        {
            float stamina = Parent.Bowler.Stamina;

            float mult = 1;
            // Stamina bands set the floor factor on minSpeed: (9,10] gives 1, (8,9] gives 0.92,
            // (7,8] gives 0.88, and 0 to 7 gives 0.84; negative stamina keeps 1.
            if (stamina <= 10 && stamina > 9)
            {
                mult = 1f;
            }
            else if (stamina <= 9 && stamina > 8)
            {
                mult = 0.92f;
            }
            else if (stamina <= 8 && stamina > 7)
            {
                mult = 0.88f;
            }
            else if (stamina >= 0)
            {
                mult = 0.84f;
            }

            // Random offset in [-3.528, 3.528]; the exponent goes from 0.5 at stamina 10, which
            // pushes the offset towards the top, to 1 at stamina 0, which spreads it evenly.
            float plus = -3.5279999f;
            float limit = 3.5279999f;
            float rand = plus + (float)Math.Pow(r.NextDouble(), 0.5f + ((1 - stamina / 10) * 0.5f)) * (limit - plus);
            
            // The stamina factor is ceil(s)/10 divided by min(1, ceil(s)/10 + (10-ceil(s))/100):
            // stamina 8 gives 0.8/0.82, about 0.976, and stamina 10 gives 1.
            speed = (float)Math.Min(maxSpeed, Math.Max(minSpeed * mult, Math.Ceiling(stamina) / 10 / Math.Min(1, Math.Ceiling(stamina) / 10 + (10 - Math.Ceiling(stamina)) / 100) * speed + rand));

            bool skipSpeed = false;
            
            PlayerDescription.BowlerType type = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type;

            if (type == PlayerDescription.BowlerType.OffSpin || type == PlayerDescription.BowlerType.LegSpin)
            {
                skipSpeed = true;
            }

            // Pace bowlers lose a further amount linked to stamina, e.g. stamina 8 gives a factor
            // of 0.995; spinners skip this.
            if (!skipSpeed)
                speed *= 0.975f + (0.025f) * stamina / 10;
            
           // Holds the result at minSpeed or above, since the clamp above used the lower floor
           // minSpeed*mult.
           return Math.Max(speed, minSpeed);
        }

        float seam = 1;
        float swing = 1;
        float crossSeam = 1;

        float timer = 10;
        float cSize = 1;

        /// <summary>
        /// Absolute angle difference in degrees, folded into 0 to 180: 350 and 10 give 340, then
        /// -20, then 20.
        /// </summary>
        public float Diff2(float a1, float a2)
        {
            float angle = Math.Abs(a1 - a2);
            while (angle < -180f)
            {
                angle += 360;
            }
            while (angle > 180f)
            {
                angle -= 360;
            }
            return Math.Abs(angle);
        }

        /// <summary>
        /// Same as Diff2, in radians, folded into 0 to pi.
        /// </summary>
        public float Diff(float a1, float a2)
        {
            float angle = Math.Abs(a1 - a2);
            while (angle < -Math.PI)
            {
                angle += (float)(2 * Math.PI);
            }
            while (angle > Math.PI)
            {
                angle -= (float)(2 * Math.PI);
            }
            return Math.Abs(angle);
        }

        int callesToFixField = 0;
        bool fieldSet = false;

        public bool AnimatingField = false;

        public bool finalising = false;

        public ChooseDeliveryState subState = ChooseDeliveryState.ChooseBall;

        public bool triggerSwipein = false;

        PlayerDescription description;

        List<string> ballList;

        Dictionary<string, string> displayName = new Dictionary<string, string>();

        Dictionary<string, string> validBalls;

        List<MenuOption> _option = new List<MenuOption>();

        /// <summary>
        /// Mirrors every fielder's X across the pitch centre line and moves it 16 units lower. The
        /// result becomes the new OriginalPosition, so a second call mirrors the already-mirrored
        /// layout again.
        /// </summary>
        void FixField()
        {
            if (callesToFixField > 0)
                GameInstance.NOPLn("");


            // Counts calls, so a repeat call can be seen.
            callesToFixField++;

            for (int i = 0; i < Parent.Fielders; i++)
            {
                float oldBase = Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2 - Parent.Fielder[i].OriginalPosition.X;

                Parent.Fielder[i].Position.X = Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2 + oldBase - 16;

                Parent.Fielder[i].OriginalPosition = Parent.Fielder[i].Position.Copy();
            }
        }

        public bool showedAd = false;

        bool chosen;

        bool ready = false;

        float cDir;

        Colour normal = new Colour(0.05f, 0.31f, 0.38f, 0.6f);

        Colour normal2 = new Colour(0.05f, 0.21f, 0.18f, 0.8f);

        bool firstRun2 = true;

        bool firstRun3 = true;

        public bool first = true;

        bool paused;

        public bool calledSet = true;

        public bool hideOption = true;

        float wakeup;

        /// <summary>
        /// Resets input power and buffered input and puts the state back at the ball-choosing step
        /// with the angle at 45.
        /// </summary>
        public GameStateChooseDelivery()
        {
            GameInstance.celebrate = -1;

            HasSetField = false;

            Input.power = 0;

            if (!OptionsManager.Instance.PlayOver)
                OptionsManager.Instance.Play = false;

            Input.Clear(false, 300);

            firstRun = true;

            subState = ChooseDeliveryState.ChooseBall;

            validBalls = new Dictionary<string, string>();

            enterAnimate = false;
            _index = 0;
            angle = 45;
            Setup = true;
        }

        /// <summary>
        /// Builds the shared instance on first use; if its Setup flag has been cleared, the
        /// instance is dropped and null is returned, so the next access builds a new one.
        /// </summary>
        static GameStateChooseDelivery tmp
        {
            get
            {

                if (_tmp == null)
                    _tmp = new GameStateChooseDelivery();

                if (!_tmp.Setup)
                    _tmp = null;

                return _tmp;
            }
        }

        public static void AutoSetField(GameInstance Parent)
        {
        }

        /// <summary>
        /// Drops all cached positions for every game instance by replacing the dictionary.
        /// </summary>
        public static void ClearCache()
        {
            cache = new Dictionary<GameInstance, List<CachePosition>>();
        }

        public int locked = -1;

        public float wait = 0;

        public float handPosition = 0;

        public int speedDir = -1;

        public int initY = 232;

        public float lengthY = 232;

        public float ySpeed = 0.5f;

        public float prevSeamPosition = 0;
        public float seamPosition = 0;

        [NonSerialized]
        public TutorialAux tutorialAux;

        bool autoSet = true;

        public bool stateSend = true;

        public bool stateSend2 = true;
        
        public bool first4 = true;

        public bool Setup = true;

    }
}
