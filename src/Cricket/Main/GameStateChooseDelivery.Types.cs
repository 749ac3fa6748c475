/*
 * Holds the shared data types, static caches and helpers used while choosing a delivery. BallDef
 * carries one delivery's settings, defaulting to a full, middle-line, normal seam ball with
 * approach 25. CachePosition pairs a name with a position, and the static cache keeps a list of
 * them per GameInstance. CalculateLength writes a randomized landing distance into land from the
 * bowler type and the locked setting. HasSwipedApproach tests whether the current drag stays
 * inside a box in the middle of the screen. Every static field here is shared by all instances of
 * the class.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.ES11;
using Resources;
using Utility.Graphics;
using Cricket.Resources.Maths;
using Utility.Input;
using Cricket.Main;
using Cricket.Main.UI;
using Cricket.Utility.Maths;
using Cricket.Main.GameObject;

namespace Cricket.Main
{
    public partial class GameStateChooseDelivery : GameState
    {
        /// <summary>
        /// Static, so one rotation value per bowler type is shared by every instance of the state.
        /// </summary>
        public static Dictionary<PlayerDescription.BowlerType, float> rotation = new Dictionary<PlayerDescription.BowlerType, float>();
        [Serializable]
        public class BallDef
        {
            public Ball.BallType type;
            public PlayerDescription.BallType subType;
            public Ball.LengthState length;
            public Ball.LineState line;
            public int approach;

            public BallDef()
            {
                type = Ball.BallType.Seam;
                subType = PlayerDescription.BallType.Normal;
                length = Ball.LengthState.Full;
                line = Ball.LineState.Middle;
                approach = 25;
            }
        }
        public class CachePosition
        {
            public string Name;
            public Vector3D Pos;
        }
        private static GameStateChooseDelivery _tmp = null;
        public static bool HasAnimatedField = false;
        public static bool HasSetField = false;

        public static Dictionary<GameInstance, List<CachePosition>> cache = new Dictionary<GameInstance, List<CachePosition>>();

        private static GameStateDeliver sstate = new GameStateDeliver(-1) ;

        public enum ChooseDeliveryState
        {
            ChooseBall,
            ChooseApproach,
            ChoosePosition,
            ChooseMovement,
            ChooseSpeed,
            Done
        }

        /// <summary>
        /// Only land.Y is assigned here. Pace bowlers land further along as locked rises: before
        /// the offset, locked 0 gives 0.125 to 0.375 of PITCH_LENGTH, 1 gives 0.2 to 0.4 and 2
        /// gives 0.3 to 0.5, so locked 1 with a random draw of 0.5 gives 0.3. Spin gives 0.16 to
        /// 0.26 for locked 0 and 0.12 to 0.27 for 1 or 2. A locked value outside 0 to 2 leaves only
        /// the offset, and unlisted bowler types leave land as newly created.
        /// </summary>
        public void CalculateLength(PlayerDescription pd)
        {
            land = new Vector3D();
            switch (pd.Type)
            {
                case PlayerDescription.BowlerType.OffSpin:
                case PlayerDescription.BowlerType.LegSpin:
                    {
                        switch (this.locked)
                        {
                            case 0:
                                land.Y = 0.26f * PitchDescription.PITCH_LENGTH - (float)r.NextDouble() * 0.1f * PitchDescription.PITCH_LENGTH;
                                break;
                            case 1:
                                land.Y = 0.27f * PitchDescription.PITCH_LENGTH - (float)r.NextDouble() * 0.15f * PitchDescription.PITCH_LENGTH;
                                break;
                            case 2:
                                land.Y = 0.27f * PitchDescription.PITCH_LENGTH - (float)r.NextDouble() * 0.15f * PitchDescription.PITCH_LENGTH;
                                break;
                        }

                        // Spin lengths shrink on bouncier pitches: with Bounce 1.0 the distance is
                        // scaled by 0.9, so a 0.26 fraction becomes 0.234 before the stump offset
                        // is added.
                        land.Y *= (1.0f - 0.1f * Parent.PitchDescription.Bounce);
                        land.Y += Parent.Stumps[0].Position.Y + 24.0f;
                        break;
                    }
                case PlayerDescription.BowlerType.MediumFast:
                case PlayerDescription.BowlerType.Fast:
                case PlayerDescription.BowlerType.Medium:
                case PlayerDescription.BowlerType.FastMedium:
                    switch (this.locked)
                    {
                        case 0:
                            land.Y = 0.125f * PitchDescription.PITCH_LENGTH + (float) r.NextDouble() * 0.25f * PitchDescription.PITCH_LENGTH;
                            break;
                        case 1:
                            land.Y = 0.2f * PitchDescription.PITCH_LENGTH + (float)r.NextDouble() * 0.2f * PitchDescription.PITCH_LENGTH;
                            break;
                        case 2:
                            land.Y = 0.3f * PitchDescription.PITCH_LENGTH + (float)r.NextDouble() * 0.2f * PitchDescription.PITCH_LENGTH;
                            break;
                    }
                    land.Y += Parent.Stumps[0].Position.Y + 24.0f;
                    break;
            }
        }

        /// <summary>
        /// The box is 320 wide and 560 tall, centred on the inner screen. The result is true only
        /// while Delta is positive and both the drag start and the current mouse position lie
        /// inside the box.
        /// </summary>
        public bool HasSwipedApproach()
        {
            int width = 160;
            int height = 280;
            int startx = OpenGL.INNER_WIDTH / 2 - width;
            int endx = startx + width * 2;
            int starty = OpenGL.INNER_HEIGHT / 2 - height;
            int endy = starty + height * 2;

            return SDL.Delta > 0 &&
                SDL.DragX >= startx &&
                SDL.DragY >= starty &&
                SDL.DragX <= startx + width * 2 &&
                SDL.DragY <= starty + height * 2 &&
                SDL.MouseX >= startx &&
                SDL.MouseY >= starty &&
                SDL.MouseX <= startx + width * 2 &&
                SDL.MouseY <= starty + height * 2;
        }
    }
}
