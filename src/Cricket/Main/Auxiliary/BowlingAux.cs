/*
 * Public state holder tying a GameInstance and a GameAux to flags and vectors for a bowled ball;
 * only the constructor assigns anything here.
 */
using Cricket.Utility;
using Cricket.Utility.Maths;
namespace Cricket.Main.Auxiliary {
    public class BowlingAux {
        public GameInstance Parent;
        public GameAux Game;
        public bool bounced = false;
        public bool spin = false;
        public Vector3D deliverFrom;
        public bool isNoBall;
        public bool isWide;
        public bool isOneForOver;
        public bool isFreehit;
        public bool waistHigh;
        public bool willBeWaist;
        public bool headHigh;

        public Vector3D initVel;
        public bool isWicket;
        public string howOut;

        /// <summary>
        /// Stores both references unchecked; every other field keeps its default until outside code
        /// sets it.
        /// </summary>
        public BowlingAux(GameInstance _parent, GameAux _game) {
            Parent = _parent;
            Game = _game;
        }
    }
}
