/*
 * Holds a ball's impact point, time and frame, and a commentary flag, linked to its owning game
 * instance.
 */
using Cricket.Utility;
using Cricket.Utility.Maths;

namespace Cricket.Main.Auxiliary
{
  public partial class BallPhysicsAux {
    public GameInstance Parent;
    public Vector3D impact;
    public float impactTime;
    public int impactFrame = 0;
    public bool missedCommentary = false;

    public BallPhysicsAux(GameInstance _parent) {
      Parent = _parent;
    }
  }
}
