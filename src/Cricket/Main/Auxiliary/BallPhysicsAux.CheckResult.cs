/*
 * Settles a delivery after it is judged: a wicket not yet checked triggers a bowler appeal and a
 * no-ball review whose callback records the LBW unless a no-ball was found; any other case resets
 * fielding to not out.
 */
using static Cricket.Main.GameObject.Player;
using Cricket.Resources.Maths;
using System;
using Utility.Input;

namespace Cricket.Main.Auxiliary
{
    public partial class BallPhysicsAux
    {
        public void CheckResult(GameAux gameAux, BowlingAux bowlingAux, BattingAux battingAux, FieldingAux fieldingAux, GameStateDeliver caller, bool isWicket)
        {
            // checkedWicket stops later calls for the same delivery from appealing again.
            if (!gameAux.checkedWicket && isWicket)
            {
                // NextDouble exceeds 0.125 about 87.5% of the time, so the kneeling appeal is the
                // rarer pose.
                Parent.Bowler.SubState = Cricket.Resources.Maths.Random.Rand.NextDouble() > .125 ? PlayerSubState.AppealArms : PlayerSubState.AppealKneel;
                gameAux.checkedWicket = true;

                // Play cricket sound
                SDL.PlaySound("appeal_01", 1, 0, -1, 1);

                gameAux.referred = true;

                // Call UDRS_NB
                gameAux.CheckUDRS_NoBall(bowlingAux, 0, () =>
                {
                    // The dismissal stands only if the review set no no-ball.
                    if (!gameAux.noballUDRS)
                    {
                        gameAux.WicketLBW(battingAux, fieldingAux, caller);
                    }
                });
            }
            else
            {
                // Not out
                fieldingAux.notOut = 0;
                gameAux.referred = true;
            }
        }
    }
}
