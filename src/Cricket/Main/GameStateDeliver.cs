/*
 * Runs one ball of a match as a game state. On the first frame ProcessInput calls Release, which
 * lets the ball go; on later frames it reads the human striker's stroke keys or picks a CPU
 * stroke, then takes RUN and BACK requests. Every frame then ends in DoWork, which simulates bat
 * contact, grants runs through ProcessRun and moves the fielders. Release also builds the batting,
 * bowling, fielding, game, simulation, physics and tutorial helpers that the other methods read,
 * so the first ProcessInput must come before any other call. ProcessVisual draws the scene and,
 * for a selected career player, a fielding timing bar whose lock decides a dive or a fumble.
 * Nested helper classes hold the callbacks for review prompts and the hand-over after a dismissal.
 */
using System;
using System.Collections.Generic;
using Cricket.Utility.Maths;
using Cricket.Main.Physics;
using Cricket.Main.GameObject;
using Cricket.Main.GameObject.Config;
using Cricket.Main.Auxiliary;
using Cricket.Main.States.Ingame;
using Cricket.Main.UI;

using Cricket.Resources.Maths;
using System.Drawing;
using Utility.Graphics;
using Utility.Input;
using static Cricket.Main.GameObject.Player;

namespace Cricket.Main
{
		/// <summary>
		/// The class is Serializable, but the helper fields below are NonSerialized. Binary
		/// serialization therefore restores an instance with those helpers null, and only Release
		/// rebuilds them.
		/// </summary>
		[Serializable()]
		public class GameStateDeliver : GameState
		{                            			                                        		       
                public bool isMoving;
                public GameObject.Ball.BallState lastState = GameObject.Ball.BallState.None;

				/// <summary>
				/// These counters are static, so every GameStateDeliver instance shares them and
				/// they carry over from one delivery to the next instead of being reset by the
				/// constructor.
				/// </summary>
				public static int played = 0;
				public static int notPlayed = 0;
				public static int tapped = 0;
				public float globalVersus = 1.0f;

                public int lastFrame = -1;
                private bool foundCatchPosition;
                public float runbackRecheck = 0.0f;
                private float px1, px2;
                private bool bouncedOn = false;
                public DateTime timeAtHit = DateTime.Now;
                public static float MAXSPEED = 3.75f;
                /// <summary>
                /// Release creates the seven helpers from here down on the first ProcessInput
                /// frame, and they are null until then. ProcessVisual, DoWork, SetShot, ProcessRun
                /// and the nested handlers all read them.
                /// </summary>
                [NonSerialized()]
                public TutorialAux tutorialAux;
                [NonSerialized()]
                public BattingAux battingAux;
                [NonSerialized()]
                public BowlingAux bowlingAux;
                [NonSerialized()]
                public FieldingAux fieldingAux;
                [NonSerialized()]
                public GameAux gameAux;
                [NonSerialized()]
                public SimAux simAux;
                [NonSerialized()]
                public BallPhysicsAux physicsAux;

                public float ricochet = 0.25f;

                public bool calledForCatch = false;
                public int willHitStumps = -1, closeWillHitStumps = -1;
                public bool checkFrontFoot = false;
                public int willBeFulltoss = 0;
                public bool showedSpeed = false;
                public bool inlineWithStumps = false;

                public float SLIP_TIME = 500.0f; // slip time in ms
                public int THROW_DELAY = 400;
                public int DIVE_DELAY = 200;
                public int MIN_RUN_TIME = 30;
                public int DAZED_TIME = 500;
                public int DIVE_RECHECK_TIME = 300;
                public int RUN_RECHECK_TIME = 50;
                public int RUNBACK_RECHECK_TIME = 6;
                public int FIELD_TIME = 150;
                /// <summary>
                /// RUN_BOOST scales running speed in ProcessRun, together with a factor that
                /// shrinks with the runs already taken: (1.875 - 0.125 × runs) × 0.875. For the
                /// first run that is 1.640625, and times 0.99 it is about 1.624, the value used for
                /// MoveTo. The later velocity rescale adds a further factor of 1.125, giving about
                /// 1.827.
                /// </summary>
                public float RUN_BOOST = 0.99f;

                /// <summary>
                /// Start of the one-second wait in ProcessVisual's fielding aid. Once startField is
                /// 0 and more than 1000 ms have passed since this time, the search for the career
                /// player's ball is armed again.
                /// </summary>
                public DateTime startCheck = DateTime.Now;

                public float batlx = float.MaxValue, batrx = float.MinValue;

                public List<Vector3D> pos = new List<Vector3D>();

                public bool redo = false;
                public bool wasFreeHit = false;
                public bool msg = true;
                public Vector3D[] obound;
                public Vector3D[] lbbound;
                public bool fielded = false;
				/// <summary>
				/// Random source for this state, taken from Random.Rand. It draws the 35 to 49
				/// power of a blocked stroke in SetShot and the fumble roll made when the career
				/// fielder locks the timing bar.
				/// </summary>
				public Resources.Maths.MersenneTwister r = Cricket.Resources.Maths.Random.Rand;

                /// <summary>
                /// The RUN key raises makeRun in ProcessInput, and it is cleared straight after
                /// DoWork. It therefore counts only for the ProcessRun call made in that same
                /// frame.
                /// </summary>
                private bool makeRun = false, makeRunBack = false;
                /// <summary>
                /// Every key branch of SetShot clears makeShot as it records a stroke.
                /// </summary>
                public bool makeShot = false;

				/// <summary>
				/// Copy of the career fielder's or keeper's position, taken when the timing bar
				/// starts, so the player's later movement does not change it.
				/// </summary>
				public Vector3D lockPosition;

                /// <summary>
                /// Decided when the timing bar is locked. A PERFECT! lock clears it; any other lock
                /// rolls it once with a chance of lockField / startField, and it is left alone if
                /// it is already true.
                /// </summary>
                public bool fumble = false;
                /// <summary>
                /// Fade-in counter for the timing bar once a bat, pad or body contact has been
                /// captured in lastLate. It grows by ms / 30 a frame up to 1, and then fadeTime
                /// takes over.
                /// </summary>
                public float lockField2;
				public float horizVelocityAtBounce;
                PlayerState prevBatState;
                public bool @set;
                public bool checkedBouncer = false;
				/// <summary>
				/// ProcessRun sets this when a run actually starts, together with
				/// battingAux.didRun.
				/// </summary>
				public bool ran = false;

                public Vector3D predictedPosition;
				public float batY;

                public float recheck;
                public float diveRecheck;
                public float runRecheck;

                /// <summary>
                /// Cursor wake timer. Mouse motion sets it to 3 and each visual frame takes ms / 30
                /// off, so the cursor stays drawn for about 90 ms of frames (3 × 30 ms) after the
                /// last movement.
                /// </summary>
                private float wakeup;
                public bool hide;
                public bool checkPad = true;
                public string sshot2 = "";
                public DateTime stumpTime = DateTime.Now;

                /// <summary>
                /// Optional splash effect. ProcessVisual advances it every frame and drops the
                /// reference once it reports IsDead.
                /// </summary>
                public Splash puff = null;

                public Vector3D aim;
                public Vector3D contactPoint;
                
                /// <summary>
                /// Indices into Parent.Batsman, set by Release. facing1 is the striker and facing2
                /// = (facing1 + 1) % 2 is the other batsman, so 0 gives 1 and 1 gives 0.
                /// </summary>
                public int facing1, facing2;
                public bool checkedMoveOut;
                public bool checkedHeight;
                public GameObject.Ball ball;
                public bool atStumps1, atStumps2;
                public bool passed;

                public Vector3D finalPos;

                public bool hitStumps;
                public bool stumping;

                public Vector3D impact1, impact2;
                /// <summary>
                /// ProcessRun sets this the first time any fielder comes within 3 × 60 of the ball
                /// while the batsmen run, so the sprint boost is applied once per delivery. The
                /// constructor clears it.
                /// </summary>
                public bool sprinted; // the fielder speeds up at the start.
                public int keyPressed;
                public bool checkHit;

                /// <summary>
                /// Stroke power. SetShot sets it to 35 + r.Next() % 15, which is 35 to 49, and only
                /// on the blocked branches chosen when battingAux.locked is 4 or 5.
                /// </summary>
                public float power;
                public bool bInPlace, kInPlace;
                public bool chip;
                public float lateness = 0.0f;
                public bool mishit = false;

                public bool checkPadResult;

                public bool check = false;
                public bool check2 = false;
                public bool check3 = false;

                public bool shifted = false, shiftedLeg = false;
                public int xOfs = 0;

                public Vector3D hd = new Vector3D();
                public Vector3D bps = new Vector3D();

                public int b1 = 0;

                public float ballSpd = 0.0f;
                public float initSpd = 0.0f;

                public Ball wdBall = null;
                public Vector3D obp;
                public float late2 = 0.0f;
                public bool slip = false;
                public bool hitKeeper = false;
                public bool swing = false;
                public float timer3;
                public bool moveOut;
                public int moved = 0;
                public float offset;
                public bool @stepped = false;
                public Vector3D beforeBound;

                public float properTiming;
                public float timingIndicator = 0.0f;
                public float finalTimingIndicator = 0.0f;
                public float timer2 = 50.0f;
                public float expectedHeight;
                public float expectedLand;

                public bool firstPlace = true;
                public float lockTiming = -1.0f;
                public float expectedZ = -1.0f;
                /// <summary>
                /// Where the ball is predicted to pass the striker, taken from
                /// Ball.FindPassPosition. It stays null until it is first needed. After that,
                /// ProcessInput (through ??) and ChooseShot reuse the same copy for the rest of the
                /// delivery.
                /// </summary>
                public Vector3D expectedAt;
                public float boundLeft = -1.0f, boundRight = -1.0f;

                public bool checkedWide = false;
                public bool canceled = false;
                
                public int lidx = -1;
                public bool firstUp = true;
                public bool firstSim = true;
                
                public float hitAt, hitAt2;

				public float tmpSpd;
				public float oTmpSpd;

                /// <summary>
                /// Starts 60 seconds in the past, so any elapsed-time test against it reads at
                /// least a minute from the very first frame.
                /// </summary>
                public DateTime cool = DateTime.Now.Subtract(new TimeSpan(0, 0, 60));

				public float dist2 = 0.0f;
				public float ibeSkill;

                /// <summary>
                /// Frame time saved by ProcessInput. ProcessRun has no ms parameter, so it reads
                /// this value to pass to Player.MoveTo.
                /// </summary>
                public float lastMS;
                public bool playedShotDone;
                public bool checkEdge = true;
                public bool posKeeper = true;
				public float crr = 0.0f;
				public float err = 0.0f;
				public float spinLeft = 0.0f;

                public Vector3D bowlerPos = new Vector3D();

                public float lockTime;
                public float dfe = 0.0f;
                public bool alertMiss = false;

                public float oldAggro = -1.0f;
                public bool bbounced = false;
                public bool straightDown = false;
                public int bowledFrame = 0;
                public bool updateMovement = false;
                public float percent = 0.0f;
                public bool checkBody = true;
                public bool overrideCancel = false;
                public bool validPrac = false;
                public string overrideShot;

                public long restTime = -1;
                public bool boundSet = false;
                public bool showV2 = true;
                /// <summary>
                /// Holds -1 until ChooseShot seeds it from expectedAt.W. After that it counts down
                /// by ms each frame until it reaches SHOT_LEAD.
                /// </summary>
                public float expectedBallTime = -1.0f;
                public float timeTaken;
                /// <summary>
                /// Ball position copied by Release at the moment of release.
                /// </summary>
                public Vector3D atRelease;

                /// <summary>
                /// Run request. The RUN key sets it, and DoWork clears it just before calling
                /// ProcessRun, so one press yields exactly one ProcessRun call.
                /// </summary>
                public bool processRun;
                public bool gettingBall;
                public int dir = 0;
                public int slideDir = 0;
                public float slide = 0;
                public bool paused;
                /// <summary>
                /// Value passed to the constructor. ProcessInput marks a played stroke as lofted
                /// only when it is 2, and it is also handed to the delivery tutorials.
                /// </summary>
                public int locked = -1;
                public bool checkMove = true;
                public List<MenuOption> _option = new List<MenuOption>();

                /// <summary>
                /// Particle checked in ProcessVisual. When it exists and is dead while the ball is
                /// thrown or held, or while the batsmen run, show is cleared.
                /// </summary>
                public Particle lockLate;
                /// <summary>
                /// Set to 1 when TakeRun accepts a run and the ball is neither thrown nor held,
                /// even if the batsmen are not sent running in that frame.
                /// </summary>
                public int validRun;
                public float prevVelocity;

                /// <summary>
                /// Only plain flags are reset here. firstRun = true makes the first ProcessInput
                /// call Release, which builds the helpers and lets the ball go.
                /// </summary>
                public GameStateDeliver(int _locked) : base()
                {
                        locked = _locked;
                        firstRun = true;
                        sprinted = false;
                        power = 0.0f;
                        keyPressed = -1;
                        passed = false;
                        hitStumps = false;
                        ball = null;
                }

                /// <summary>
                /// Ball model for the current over. In OneDay, Pro40, Pro45 and Split modes it
                /// alternates by the parity of the over count: 0, 2 or 4 overs give _Model, and 1,
                /// 3 or 5 give _Model2. Every other mode uses _Model.
                /// </summary>
                public global::Resources.Models.AnimatedModel BallModel
                { 
                    get
                    {
                    if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Pro40 || Parent.Mode == GameInstance.GameMode.Pro45 || Parent.Mode == GameInstance.GameMode.Split)
                    {
                            return Parent.InningStatistics[Parent.InningNumber].Over.Count % 2 == 0 ? Ball.Instance(Parent)._Model : Ball.Instance(Parent)._Model2;
                    }
                    else return Ball.Instance(Parent)._Model;
                    }
                }


                public Vector3D mouseDir = new Vector3D();

                public Colour black = new Colour(0.0f, 0.0f, 0.0f, 0.25f); // set opacity
                public Colour normal = new Colour(0.05f, 0.31f, 0.38f, 1f - 0.4f); // set opacity

                /// <summary>
                /// late is the timing bar's height reading: -1 until the bar first runs, then
                /// within -0.5 to 0.5. lastLate holds -100 until a bat, pad or body contact
                /// captures late, and the bar treats values above -1 as captured.
                /// </summary>
                public float late = -1.0f; 
			    public float lastLate = -100.0f;
                /// <summary>
                /// show starts true, and ProcessVisual only ever clears it. fadeTime is set to 10
                /// when the bar's fade-in completes.
                /// </summary>
                public bool show = true;
                public float fadeTime = -1.0f;

                /// <summary>
                /// Compares runs per wicket with what the batting side's best timers should score,
                /// and returns a factor. The factor is 1 when the side is on or above target.
                /// Otherwise it is (1 - min(1, shortfall / 100 × min(1, strikerTiming /
                /// topTiming))) × (2 - stamina / 10). Parent.Expected must be at least four,
                /// because a later loop reads the first four entries of order.
                /// </summary>
                public float RealityVsExpectation()
                {
                    float topTiming = 0.0f;
                    float topSkill = 0.0f;
                    int[] order = new int[Parent.Expected];
                    var batting = TeamManager.Instance.TeamList[Parent.BattingTeam].Players;
                    var bowling = TeamManager.Instance.TeamList[Parent.BowlingTeam].Players;

                    // best timers first
                    for (int i = 0; i < Parent.Expected; i++)
                        order[i] = i;

                    // Exchange sort on order. Whenever a later player has better Timing the two
                    // indices swap, which leaves order sorted from highest Timing to lowest. The
                    // player lists themselves are not changed.
                    for (int i = 0; i < Parent.Expected; i++)
                    {
                        for (int j = i + 1; j < Parent.Expected; j++)
                        {
                            if (PlayerDescriptionManager.Instance.List[batting[order[j]]].Timing > PlayerDescriptionManager.Instance.List[batting[order[i]]].Timing)
                            {
                                int swap = order[i];
                                order[i] = order[j];
                                order[j] = swap;
                            }
                        }
                    }

                    // count starts as the number of batsmen with Timing of at least 0.5. It is
                    // then capped at 6 and at wickets + 2, and raised to 1 if lower, so with no
                    // wickets down only the top two timers count.
                    int count = 0;
                    for (int i = 0; i < Parent.Expected; i++)
                    {
                        if (PlayerDescriptionManager.Instance.List[batting[order[i]]].Timing >= 0.5f)
                            count++;
                    }

                    count = Math.Min(6, Math.Min(count, Parent.InningStatistics[Parent.InningNumber].Wickets + 2));
                    if (count < 1)
                        count = 1;

                    // topTiming is the mean of the top count timings divided by 100. For example,
                    // timings 80 and 70 with count 2 give (0.8 + 0.7) / 2 = 0.75.
                    for (int i = 0; i < count; i++)
                        topTiming += PlayerDescriptionManager.Instance.List[batting[order[i]]].Timing / 100.0f;

                    topTiming /= count;

                    // best bowlers first
                    for (int i = 0; i < Parent.Expected; i++)
                        order[i] = i;

                    for (int i = 0; i < Parent.Expected; i++)
                    {
                        for (int j = i + 1; j < Parent.Expected; j++)
                        {
                            if (PlayerDescriptionManager.Instance.List[bowling[order[j]]].Skill > PlayerDescriptionManager.Instance.List[bowling[order[i]]].Skill)
                            {
                                int swap = order[i];
                                order[i] = order[j];
                                order[j] = swap;
                            }
                        }
                    }

                    for (int i = 0; i < 4; i++)
                        topSkill += PlayerDescriptionManager.Instance.List[batting[order[i]]].Skill / 100.0f;

                    topSkill /= 4.0f;

                    // Runs expected from each counted batsman, by mode: 30 in T20, 37.5 in OneDay,
                    // 48 in Test, and 20 in every other mode.
                    float runsPerBatsman = 50.0f;
                    if (Parent.Mode == GameInstance.GameMode.T20)
                        runsPerBatsman = 30.0f;
                    else if (Parent.Mode == GameInstance.GameMode.OneDay)
                        runsPerBatsman = 37.5f;
                    else if (Parent.Mode == GameInstance.GameMode.Test)
                        runsPerBatsman = 48.0f;
                    else
                        runsPerBatsman = 20.0f;

                    // Worked example for T20 with count 2 and topTiming 0.75: expected = 0.75 × 30
                    // × 2 = 45. With 20 runs and no wicket, actualRuns divides by 1 and is 20, a
                    // shortfall of 25.
                    float expectedRuns = topTiming * runsPerBatsman * count;
                    float actualRuns = Parent.InningStatistics[Parent.InningNumber].Runs / (Parent.InningStatistics[Parent.InningNumber].Wickets == 0 ? 1 : Parent.InningStatistics[Parent.InningNumber].Wickets);

                    if (actualRuns < expectedRuns)
                    {
                        // The striker's own timing is reduced by rashness. Timing 60 with Rash 0.4
                        // gives 0.6 × (1 - 0.1) = 0.54.
                        PlayerDescription facing = PlayerDescriptionManager.Instance.List[Parent.Batsman[facing1].Name];
                        float timing = facing.Timing / 100.0f * (1.0f - facing.Rash * 0.25f);
                        // Continuing the example: 0.54 / 0.75 = 0.72, and 25 / 100 × 0.72 = 0.18,
                        // so 1 - 0.18 = 0.82. That is then multiplied by 2 - stamina / 10, giving
                        // 0.82 at stamina 10 and about 1.23 at stamina 5. A shortfall of 100 or
                        // more, with a striker as good as topTiming, gives 0.
                        return (1.0f - Math.Min(1.0f, (expectedRuns - actualRuns) / 100.0f * Math.Min(1.0f, timing / topTiming))) * (2.0f - Parent.Batsman[facing1].Stamina / 10.0f);
                    }

                    return 1.0f;
                }

                /// <summary>
                /// Per-frame drawing. Every guard returns before RenderBase, so a frame that fails
                /// one of them draws no scene. Once the striker and the state pass, it runs the
                /// appeal timer, splash, cursor, contact capture and career fielding bar, then
                /// RenderBase, RenderBack and the tutorials.
                /// </summary>
                public override void ProcessVisual(float ms, float ms2)
				{
                    // An invalid state asks the instance to skip rendering this frame.
                    if (IsStateInvalid())
                    {
                        Parent.SkipRender();
                        return;
                    }

					// Quick simulation shows the simulation view and draws nothing of the field.
					if (Parent.QuickSim)
					{
						Parent.simulation.Show(false, null);
						return;
					}

					// && binds tighter than ||, so the Facing test reads as Facing being neither 0
					// nor 1. Such a value, a missing innings or a missing striker ends the frame
					// before Batsman[Facing] would be indexed.
					if (Parent.InningNumber >= Parent.InningStatistics.Length ||
							Parent.InningStatistics[Parent.InningNumber] == null ||
							Parent.InningStatistics[Parent.InningNumber].Facing != 0 &&
							Parent.InningStatistics[Parent.InningNumber].Facing != 1 ||
							Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing] == null)
                        return;

                   
                    // Appeal time drains at half the frame time, so a value of 100 lasts 200 ms of
                    // frames.
                    if (this.fieldingAux.appealTime > 0.0f)
                        this.fieldingAux.appealTime -= (ms * 0.5f);
						
					global::Resources.Fonts.Font f = UI.Theme.DefaultFont;

					if (Parent.InningNumber >= Parent.InningStatistics.Length)
						return;

					if (Parent.InningStatistics[Parent.InningNumber] == null)
						return;

					// The striker must already have an entry in this innings' batting statistics.
					if (!Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name))
						return;

					// Drawing continues only while PeekIntoState is exactly a GameStateDeliver; an
					// instance of a subclass would fail this type test too.
					if (Parent.State.Count == 0 || Parent.PeekIntoState.GetType() != typeof (GameStateDeliver))
						return;

					if (this.puff != null)
					{
						this.puff.Update(ms, false);
						if (this.puff.IsDead)
							this.puff = null;
					}

					int powerplay = Parent.IsPowerplay;

					// Any mouse movement this frame refreshes the cursor timer.
					if (global::Utility.Input.SDL.DeltaX != 0 ||
						 global::Utility.Input.SDL.DeltaY != 0)
					{
						this.wakeup = 3.0f;
					}

					// The cursor is drawn for keyboard and mouse play, or when the mouse overrides
					// the gamepad.
					if (!global::Utility.Input.SDL.UseGamepad || global::Utility.Input.SDL.shouldMouseOverride)
					{
						if (wakeup > 0.0f)
						{
                            this.wakeup -= ms / 30;
							OpenGL.SetColour(Color.White, false);
							this.RenderCursor();
						}
					}

					// lastLate takes the current late value once: on the first frame with bat, pad
					// or body contact, while it still holds its -100 start value.
					if ((this.battingAux.hit || this.battingAux.hitPad || this.battingAux.hitBody) &&
						this.lastLate < -1.0f)
                        this.lastLate = this.late;					
						
					// The bar stops showing once the ball is thrown or held, or the batsmen are
					// running, and the lockLate particle has died.
					if ((Ball.Instance(Parent).Thrown ||
						this.battingAux.running || this.battingAux.runningBack || this.fieldingAux.heldBy != -1) &&
						(this.lockLate != null && this.lockLate.IsDead == true))
						this.show = false;

					// The fielding aid is only for a selected career player, who is found by name
					// through FindCareerPlayer.
					if (Parent.IsCareer && Parent.WasSelected)
					{
						string player = "";
						player = Parent.FindCareerPlayer();

						// A career keeper gets the aid whenever the ball is neither held nor
						// thrown. Any other fielder additionally needs the ball to be out of the
						// bowled state, or to have hit the striker's pad or body.
						if ((Parent.WicketKeeper.Name == player &&
								Ball.Instance(Parent).State != GameObject.Ball.BallState.Held &&
								Ball.Instance(Parent).State != GameObject.Ball.BallState.Thrown)
								||
							(Parent.WicketKeeper.Name != player &&
								Ball.Instance(Parent).State != GameObject.Ball.BallState.Held &&
								Ball.Instance(Parent).State != GameObject.Ball.BallState.Thrown &&
								(Ball.Instance(Parent).State != GameObject.Ball.BallState.Bowled ||
								 this.battingAux.hitBody ||
								 this.battingAux.hitPad)))
						{
							// res is the career player's fielder index, or 9 for the keeper; the
							// keeper test overrides any match in the fielder list. In the code
							// below, indices under 9 mean Parent.Fielder and 9 means
							// Parent.WicketKeeper.
							int res = -1;

							for (int i = 0; i < Parent.Fielders; i++)
							{
								if (Parent.Fielder[i].Name == player)
								{
									res = i;
									break;
								}
							}

							if (Parent.WicketKeeper.Name == player)
								res = 9;

							// startField 0 means a search has just run. After 1000 ms it becomes
							// -1, so FindBest below is called at most about once a second.
							if (this.fieldingAux.startField == 0)
							{
								TimeSpan stsp = DateTime.Now.Subtract(this.startCheck);

								if (stsp.TotalMilliseconds > 1000)
								{
									this.fieldingAux.startField = -1;
									this.startCheck = DateTime.Now;
								}
							}

							if (res != -1 && this.fieldingAux.startField == -1)
							{
								// A fielder is always eligible here. The keeper is eligible only
								// once the ball has left the bowled state or its Y is less than
								// Stumps[0].Y + 4.
								if (res < 9 || (
										Ball.Instance(Parent).State != GameObject.Ball.BallState.Bowled ||
										Ball.Instance(Parent).Position.Y < Parent.Stumps[0].Position.Y + 4.0f))
								{
									// FindBest picks the player who will reach the ball, and the
									// bar starts only if that is the career player.
									BallCollision cntInf = fieldingAux.FindBest(battingAux, ms, false, false);

									this.fieldingAux.startField = 0;
									this.startCheck = DateTime.Now;

									if (cntInf != null && cntInf.Index == res)
									{
										float fx = 0.0f, fy = 0.0f;

										if (res < 9)
										{
											fx = Ball.Instance(Parent).Position.X - Parent.Fielder[res].Position.X;
											fy = Ball.Instance(Parent).Position.Y - Parent.Fielder[res]	.Position.Y;
											this.lockPosition = Parent.Fielder[res].Position.Copy();												
										}
										else
										{
											fx = Ball.Instance(Parent).Position.X - Parent.WicketKeeper.Position.X;
											fy = Ball.Instance(Parent).Position.Y - Parent.WicketKeeper.Position.Y;
											this.lockPosition = Parent.WicketKeeper.Position.Copy();
										}

										// startField is the truncated flat distance from the
										// player to the ball at the start; for example, 30 and 40
										// apart gives 50. fieldTime starts equal to it, and
										// lockField moves from -1 to 0 to arm a single lock.
										this.fieldingAux.startField = (int)Math.Sqrt(fx * fx + fy * fy);
										this.fieldingAux.fieldTime = this.fieldingAux.startField;

										if (this.fieldingAux.lockField == -1)
											this.fieldingAux.lockField = 0;

									}
								}
							}

							// While the bar is active, the live distance is recomputed into
							// fieldTime every frame. A positive lockField also keeps the bar
							// active.
							if (this.fieldingAux.startField > 0 || this.fieldingAux.lockField > 0)
							{
								float fx = 0.0f, fy = 0.0f;

								if (res < 9)
								{
									fx = Ball.Instance(Parent).Position.X - Parent.Fielder[res].Position.X;
									fy = Ball.Instance(Parent).Position.Y - Parent.Fielder[res].Position.Y;
								}
								else
								{
									fx = Ball.Instance(Parent).Position.X - Parent.WicketKeeper.Position.X;
									fy = Ball.Instance(Parent).Position.Y - Parent.WicketKeeper.Position.Y;
								}

								this.fieldingAux.fieldTime = (int)Math.Sqrt(fx * fx + fy * fy);

								bool justLocked = false;

								// The B1 key, the left button or a touch each lock the bar, but
								// only once. A lockField of 0 takes the current distance, and
								// later presses see a non-zero value.
								if (global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyB1) ||
									 global::Utility.Input.SDL.LeftButton ||
									 global::Utility.Input.SDL.Touch.Count > 0)
								{
									if (this.fieldingAux.lockField == 0)
									{
										this.fieldingAux.lockField = this.fieldingAux.fieldTime;
										justLocked = true;
									}
								}

								// The bar frame is 282 units wide, from INNER_WIDTH / 2 - 142 to
								// INNER_WIDTH / 2 + 140, and spans heights 8 to 65. The gold box
								// slides across the inner 274 units (282 - 8).
								int minx = OpenGL.INNER_WIDTH / 2 + 140 - 282;
								int miny = 8;
								int maxx = OpenGL.INNER_WIDTH / 2 + 140;
								int maxy = 65;

								PlayerDescription pd = PlayerDescriptionManager.Instance.List[Parent.FindCareerPlayer()];
								// Width of both the target zone and the gold box: Accuracy / 100 ×
								// PITCH_WIDTH / 3 × (1 + (4 - level) / 3), with
								// MIN_TIMING_BAR_WIDTH as the minimum. Level 4 leaves the factor
								// at 1, and level 1 doubles it.
								int hx = (int)((pd.Accuracy / 100.0f) * (PitchDescription.PITCH_WIDTH / 3) * (1 + (4.0f - this.gameAux.GetLevel()) / 3.0f)); 
								hx = Math.Max(hx, Game.MIN_TIMING_BAR_WIDTH);

								// late is the ball's height above the top of the striker (his
								// position plus his Height), divided by 16, clamped to -0.5 to 0.5
								// and negated. For example, a ball 4 above gives 0.25, which is
								// stored as -0.25.
								float change = (Ball.Instance(Parent).Position.Y - (Parent.Batsman[facing1].Position.Y + PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Height));
								
								change /= 16;

								if (change < -0.5f)
									change = -0.5f;
                                if (change > 0.5f)
									change = 0.5f;

								change *= -1;
											
								this.late = change;

                                if (this.lastLate > -1.0f)
									change = this.lastLate;

								int dx = 0;

								float ap = 0.0f;

								// Gold box position: ap = 1 - distance / (Accuracy × 3), clamped
								// to -1 to 1, using the locked distance once the bar is locked.
								// With Accuracy 50 (spd 150) and distance 75, ap is 0.5 and dx =
								// 0.75 × 274 = 205. A distance of 0 puts the box at 274, and 300
								// or more puts it at 0.
								float spd = pd.Accuracy * 3;

								if (this.fieldingAux.lockField > 0)
								{
										ap = (1.0f - (this.fieldingAux.lockField / spd));
								}
								else
								{
									ap = (1.0f - (this.fieldingAux.fieldTime / spd));
								}
                                ap = Math.Max(-1f, Math.Min(1f, ap));

								dx = (int)((0.5f + 0.5f * ap) * ((maxx) - minx - 8));

								string txt = "";

								float mx = ((maxx) - minx - 8);

								// EARLY means the gold box ends before the centred red zone
								// starts, and LATE means it starts after the zone ends. Any
								// overlap counts as in the zone: it reads PERFECT! on the lock
								// frame and FIELD! otherwise.
								if (((minx + 4 + dx + hx) < (minx + maxx) / 2 - hx / 2))
								{
									txt = "EARLY";
								}
								else if (((minx + 4 + dx) > (minx + maxx) / 2 + hx / 2))
								{
									txt = "LATE";
								}
								else if (justLocked)
									txt = "PERFECT!";
								else
									txt = "FIELD!";

								// Every branch above sets txt, so the aid text is refreshed on
								// each frame the bar is active.
								if (txt.Length > 0)
									this.fieldingAux.fieldingAid = txt;

								// Lock outcome: a PERFECT! lock clears fumble and makes the
								// fielder dive. An EARLY or LATE lock rolls for a fumble if none
								// is set yet.
								if (justLocked)
								{
									if (txt == "PERFECT!")
									{
										fumble = false;
										fieldingAux.WillDive = true;
									}
									else if (!this.fumble)
									{
										// The fumble chance is the locked distance over the
										// starting distance, capped at 1. A start of 80 locked at
										// 40 gives 0.5; a ball that has drifted further away,
										// locked at 100, gives a certain fumble.
										float mod = (float)this.fieldingAux.lockField / (float)this.fieldingAux.startField;
										mod = Math.Min(1.0f, mod);

										if (this.r.NextDouble() < mod)
											this.fumble = true;
										else
											this.fumble = false;
									}
								}

								// The frame, the dark red target zone and the gold box are drawn
								// in that order, so each sits on top of the one before.
								UICore.DrawFrame(minx, miny, maxx, maxy, null);

                                UICore.DrawFrame((minx + maxx) / 2 - hx / 2, miny + 4, (minx + maxx) / 2 + hx / 2, maxy - 4, Theme.DarkRed);
								UICore.DrawFrame(minx + 4 + dx, miny + 4, minx + 4 + dx + hx, maxy - 4, Theme.DarkGold);

								// Once contact is captured, the fade-in from 0 takes about 30 ms
								// of frames at ms / 30 per frame. fadeTime 10 then counts down the
								// same way for about 300 ms before hide is set.
								if (this.lockField2 < 1.0f && this.lastLate > -1.0f)
								{									
                                    this.lockField2 += ms / 30;

									if (this.lockField2 > 1.0f)
									{
										this.lockField2 = 1.0f;
										this.fadeTime = 10.0f;
									}
								}
								else if (this.lockField2 >= 1.0f)
								{
                                    this.fadeTime -= ms / 30;

									if (this.fadeTime < 0.0f)
									{
										this.fadeTime = 0.0f;
										this.hide = true;
									}
								}

								// The aid text is centred on the bar using the header font.
								f = Theme.HeaderFont;

								Size s = f.Measure(txt);

								OpenGL.SetColour(global::Utility.Graphics.Colour.White, false);

								f.Render((minx + maxx) / 2 - s.Width / 2, (miny + maxy) / 2 + s.Height / 2, txt, false);
							}
						}
					}

					// firstRender is cleared on the first frame that passes every guard, before
					// the scene draws.
					this.firstRender = false;

					this.RenderBase(ms);
					this.RenderBack(ms);

					// Tutorials run after the scene, so their overlays draw on top. Both receive
					// this state and the helpers that Release built.
					this.tutorialAux.HandleDeliveryTutorials(this.battingAux, this.fieldingAux, this.locked, this, null);
					this.tutorialAux.HandleRunningTutorials(this.battingAux, this.fieldingAux, this.gameAux, this, null);
				}

                /// <summary>
                /// Reads the stroke keys for a human striker and sets the striker's Hitting state,
                /// SubState, foot and overrideShot. The key blocks run one after another, so when
                /// several keys are held the last matching block decides the stroke. Returns true
                /// only if the current Animation is in ShotList and the expected ball height lies
                /// within that shot's MinHeight to MaxHeight. Unlike ChooseShot, this test does not
                /// scale those heights.
                /// </summary>
                public bool SetShot()
                {
                        // The key pairs swap with the camera. With From1 below 0, or the action
                        // camera while ShouldBat is true, this block takes D; with From1 above 0
                        // and no action camera it takes A. The A block further down is its mirror.
                        // With the action camera and ShouldBat false, no camera-dependent block
                        // can fire, and a From1 of exactly 0 matches neither side.
                        if (((CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 < 0.0f && !this.Parent.actionCam)
						    || (this.Parent.actionCam && this.Parent.ShouldBat))
																			&& global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyD)
                            || ((CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 > 0.0f && !this.Parent.actionCam)
																			&& global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyA)))
                        {
                            // A gamepad plays these strokes only from the right stick, unless
                            // BattingMethod is 1. Keyboard play always passes this check.
                            if (!global::Utility.Input.SDL.UseGamepad || global::Utility.Input.SDL.IsRightAnalogue || OptionsManager.Instance.BattingMethod == 1)
                            {
                                // These steps are common to every stroke: no animation repeat,
                                // state Hitting, and playedShot set, which ends ProcessInput's
                                // shot phase for this delivery.
                                makeShot = false;
                                battingAux.playedShot = true;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].RepeatAnimation = false;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].State = PlayerState.Hitting;

                                // back, worked out in ProcessInput from the expected height, picks
                                // the front or back foot. battingAux.locked 4 on the front foot,
                                // or 5 on the back foot, turns the stroke into a block with 35 to
                                // 49 power.
                                if (!this.battingAux.back)
                                {
                                    this.battingAux.backFoot = false;

									if (PlayerDescriptionManager.Instance.List[Parent.Batsman[facing1].Name].BattingHand == PlayerDescription.HandType.Right)
                                    {
                                        if (battingAux.locked == 4)
                                        {
											power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotForwardDefensive;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotSquareDrive;

											// This assignment comes after the if/else, so
											// overrideShot names the square drive even when the
											// blocked branch set a forward defensive SubState.
											this.overrideShot = "square_drive";
                                    }
                                    else
                                    {
                                        if (battingAux.locked == 4)
                                        {
																			power = 35 + (r.Next() % 15);
											Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotLegGlance;
                                        }
                                        else
										{
                                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotLegGlance;
											}

										this.overrideShot = "leg_glance";
                                    }
                                }
                                else if (this.battingAux.back)
                                {
                                    // Back-foot version of the same key: the cut for a
                                    // right-hander and the pull for a left-hander, blocked when
                                    // locked is 5.
                                    this.battingAux.backFoot = true;

									if (PlayerDescriptionManager.Instance.List[Parent.Batsman[facing1].Name].BattingHand == PlayerDescription.HandType.Right)
                                    {
                                        if (battingAux.locked == 5)
                                        {
																			power = 35 + (r.Next() % 15);
											Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotBackfootDefensive;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotCut;

											this.overrideShot = "cut";
                                    }
                                    else
                                    {
                                        if (battingAux.locked == 5)
                                        {
                                            power = 35 + (r.Next() % 15);
											Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotPull;
                                        }
										else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotPull;

										this.overrideShot = "pull";
                                    }
                                }
                            }
                        }

                        // W plays the reverse sweep off the front foot or the scoop off the back
                        // foot. It needs BattingMethod other than 1 and skips the gamepad check.
                        // The straight-drive block further down also reads W on one camera side,
                        // and when it fires it overwrites this SubState.
                        if (OptionsManager.Instance.BattingMethod != 1
																&& global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyW))
                        {
                                makeShot = false;
                                battingAux.playedShot = true;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].RepeatAnimation = false;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].State = PlayerState.Hitting;

                                if (!battingAux.back)
                                {
                                    this.battingAux.backFoot = false;
                                    Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotReverseSweep;
                                }
                                else if (battingAux.back)
                                {
                                    this.battingAux.backFoot = true;
                                    Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotScoop;
                                }
                        }

                        // Mirror of the first block, taking A with From1 below 0 and D with From1
                        // above 0. Off the front foot it gives right-handers the leg glance and
                        // left-handers the square drive.
                        if (((this.Parent.actionCam && this.Parent.ShouldBat)
							|| (CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 < 0.0f
									&& !Parent.actionCam)) && global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyA) ||
							(!Parent.actionCam && CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 > 0.0f)
									&& global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyD))
                        {
                            if (!global::Utility.Input.SDL.UseGamepad || global::Utility.Input.SDL.IsRightAnalogue || OptionsManager.Instance.BattingMethod == 1)
                            {
                                makeShot = false;
                                battingAux.playedShot = true;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].RepeatAnimation = false;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].State = PlayerState.Hitting;

                                if (!this.battingAux.back)
                                {
                                    this.battingAux.backFoot = false;

									if (PlayerDescriptionManager.Instance.List[Parent.Batsman[facing1].Name].BattingHand == PlayerDescription.HandType.Right)
                                    {
                                        if (battingAux.locked == 4)
                                        {
												power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotLegGlance;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotLegGlance;

											overrideShot = "leg_glance";
                                    }
                                    else
                                    {
                                        if (battingAux.locked == 4)
                                        {
												power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotForwardDefensive;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotSquareDrive;

										overrideShot = "square_drive";
                                    }
                                }
                                else
                                {
                                    this.battingAux.backFoot = true;

									if (PlayerDescriptionManager.Instance.List[Parent.Batsman[facing1].Name].BattingHand == PlayerDescription.HandType.Right)
                                    {
                                        if (battingAux.locked == 5)
                                        {
                                            power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotPull;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotPull;

											overrideShot = "pull";
                                    }
                                    else
                                    {
                                        if (battingAux.locked == 5)
                                        {
                                            power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotBackfootDefensive;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotCut;

											overrideShot = "cut";
                                    }
                                }
                            }
                        }
                        
                        // C with From1 below 0, or Q with From1 above 0: the late cut or sweep off
                        // the front foot, and the upper cut or hook off the back. For a
                        // left-hander's front foot and a right-hander's back foot, the choice also
                        // depends on bowlingAux.spin.
                        if (((this.Parent.actionCam && this.Parent.ShouldBat)
							|| (CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 < 0.0f
									&& !Parent.actionCam)) 
							&& global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyC)
							|| (!this.Parent.actionCam && CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 > 0.0f)
									&& global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyQ))
                        {
                            if (!global::Utility.Input.SDL.UseGamepad || global::Utility.Input.SDL.IsRightAnalogue || OptionsManager.Instance.BattingMethod == 1)
                            {
                                makeShot = false;
                                battingAux.playedShot = true;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].RepeatAnimation = false;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].State = PlayerState.Hitting;

                                if (!this.battingAux.back)
                                {
                                    this.battingAux.backFoot = false;

									if (PlayerDescriptionManager.Instance.List[Parent.Batsman[facing1].Name].BattingHand == PlayerDescription.HandType.Right)
                                    {
                                        if (battingAux.locked == 4)
                                        {
													power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotLateCut;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotLateCut;

										overrideShot = "late_cut";
                                    }
                                    else
                                    {
                                        if (battingAux.locked == 4)
                                        {
												power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotSweep;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = (this.bowlingAux.spin ? PlayerSubState.ShotSweep : PlayerSubState.ShotHook);

										overrideShot = "sweep";
                                    }
                                }
                                else if (this.battingAux.back)
                                {                                    
                                    if (PlayerDescriptionManager.Instance.List[Parent.Batsman[facing1].Name].BattingHand == PlayerDescription.HandType.Right)
                                    {
                                        if (battingAux.locked == 5)
                                        {
                                            power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotUpperCut; 
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = this.bowlingAux.spin ? PlayerSubState.ShotLateCut : PlayerSubState.ShotUpperCut;

										overrideShot = "upper_cut";
                                        this.battingAux.backFoot = true;
                                    }
                                    else
                                    {
                                        if (battingAux.locked == 5)
                                        {
                                            power = 35 + (r.Next() % 15);
                                            this.battingAux.backFoot = true;
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotHook; // too far away to cut
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotHook; // too far away to cut

										overrideShot = "hook";
                                    }
                                }
                            }
                        }

                        // Z with From1 below 0, or E with From1 above 0: the hand-swapped version
                        // of the C/Q block, giving the sweep or late cut off the front foot and
                        // the hook or upper cut off the back.
                        if (((this.Parent.actionCam && this.Parent.ShouldBat)
							|| (CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 < 0.0f 
									&& !Parent.actionCam)) 
							&& global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyZ)
							|| (!Parent.actionCam && CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 > 0.0f)
										&& global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyE))
                        {
                            if (!global::Utility.Input.SDL.UseGamepad || global::Utility.Input.SDL.IsRightAnalogue || OptionsManager.Instance.BattingMethod == 1)
                            {
                                makeShot = false;
                                battingAux.playedShot = true;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].RepeatAnimation = false;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].State = PlayerState.Hitting;

                                if (!this.battingAux.back)
                                {
                                    this.battingAux.backFoot = false;

									if (PlayerDescriptionManager.Instance.List[Parent.Batsman[facing1].Name].BattingHand == PlayerDescription.HandType.Right)
                                    {
                                        if (battingAux.locked == 4)
                                        {
												power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotSweep;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = (this.bowlingAux.spin ? PlayerSubState.ShotSweep : PlayerSubState.ShotHook);

										overrideShot = "sweep";
                                    }
                                    else
                                    {
                                        if (battingAux.locked == 4)
                                        {
												power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotLateCut;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotLateCut;

										overrideShot = "late_cut";
                                    }
                                }
                                else if (this.battingAux.back)
                                {                                    
                                    if (PlayerDescriptionManager.Instance.List[Parent.Batsman[facing1].Name].BattingHand == PlayerDescription.HandType.Right)
                                    {
                                        if (battingAux.locked == 5)
                                        {
												power = 35 + (r.Next() % 15);
                                            this.battingAux.backFoot = true;
											Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotHook; // too far away to cut
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotHook; // too far away to cut

										overrideShot = "hook";
                                    }
                                    else
                                    {
                                        if (battingAux.locked == 5)
                                        {
                                            power = 35 + (r.Next() % 15);
                                            this.battingAux.backFoot = true;
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotUpperCut; 
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = this.bowlingAux.spin ? PlayerSubState.ShotLateCut : PlayerSubState.ShotUpperCut;

										overrideShot = "upper_cut";
                                        this.battingAux.backFoot = true;
                                    }                                    
                                }
                            }
                        }

						// E with From1 below 0, or Z with From1 above 0: drives. The foot is fixed
						// first; then right-handers drive through the off side and left-handers
						// through the on side. Each drive becomes a block when locked matches that
						// foot.
						if (((this.Parent.actionCam && this.Parent.ShouldBat)
							|| (CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 < 0.0f 
									&& !Parent.actionCam)) && global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyE)
							|| (!Parent.actionCam && CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 > 0.0f
									&& !Parent.actionCam && global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyZ)))
                        {
                            if (!global::Utility.Input.SDL.UseGamepad || global::Utility.Input.SDL.IsRightAnalogue || OptionsManager.Instance.BattingMethod == 1)
                            {
                                makeShot = false;
                                battingAux.playedShot = true;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].RepeatAnimation = false;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].State = PlayerState.Hitting;

                                if (!this.battingAux.back)
                                {
                                    this.battingAux.backFoot = false;
                                }
                                else if (this.battingAux.back)
                                {
                                    this.battingAux.backFoot = true;
                                }

                                if (PlayerDescriptionManager.Instance.List[Parent.Batsman[facing1].Name].BattingHand == PlayerDescription.HandType.Right)
                                {
                                    if (!this.battingAux.backFoot)
                                    {
                                        if (battingAux.locked == 4)
                                        {
											power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotForwardDefensive;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotCoverDrive;

										overrideShot = "drive_off";
                                    }
                                    else
                                    {
                                        if (battingAux.locked == 5)
                                        {
												power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotBackfootDefensive; // cant quit crease off back foot
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotCoverDriveBack;

										overrideShot = "drive_off_back";
                                    }
                                }
                                else
                                {
                                    if (!this.battingAux.backFoot)
                                    {
                                        if (battingAux.locked == 4)
                                        {
											power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotForwardDefensive;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotOnDrive;

										overrideShot = "drive_on";
                                    }
                                    else
                                    {
                                        if (battingAux.locked == 5)
                                        {
											power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotBackfootDefensive; // cant quit crease off back foot
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotOnDriveBack;

										overrideShot = "drive_on_back";
                                    }
                                }
                            }
                        }

						// Q with From1 below 0, or C with From1 above 0: the same drives, with the
						// sides swapped by batting hand.
						if (((this.Parent.actionCam && this.Parent.ShouldBat)
							|| (CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 < 0.0f 
								&& !Parent.actionCam)) && global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyQ)
							|| (!Parent.actionCam && CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 > 0.0f)
												&& global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyC))
                        {
                            if (!global::Utility.Input.SDL.UseGamepad || global::Utility.Input.SDL.IsRightAnalogue || OptionsManager.Instance.BattingMethod == 1)
                            {
                                makeShot = false;
                                battingAux.playedShot = true;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].RepeatAnimation = false;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].State = PlayerState.Hitting;

                                if (!this.battingAux.back)
                                {
                                    this.battingAux.backFoot = false;
                                }
                                else if (this.battingAux.back)
                                {
                                    this.battingAux.backFoot = true;
                                }

                                if (PlayerDescriptionManager.Instance.List[Parent.Batsman[facing1].Name].BattingHand == PlayerDescription.HandType.Right)
                                {
                                    if (!this.battingAux.backFoot)
                                    {
                                        if (battingAux.locked == 4)
                                        {
											power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotForwardDefensive;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotOnDrive;

										overrideShot = "drive_on";
                                    }
                                    else
                                    {
                                        if (battingAux.locked == 5)
                                        {
											power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotBackfootDefensive; // cant quit crease off back foot
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotOnDriveBack;

										overrideShot = "drive_on_back";
                                    }
                                }
                                else
								{
                                    if (!this.battingAux.backFoot)
                                    {
                                        if (battingAux.locked == 4)
                                        {
											power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotForwardDefensive;
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotCoverDrive;

										overrideShot = "drive_off";
                                    }
                                    else
                                    {
                                        if (battingAux.locked == 5)
                                        {
											power = 35 + (r.Next() % 15);
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotBackfootDefensive; // cant quit crease off back foot
                                        }
                                        else
                                            Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotCoverDriveBack;

										overrideShot = "drive_off_back";
                                    }
                                }
                            }
                        }

					// S plays a block off whichever foot suits the expected height. It plays front
					// defence below height 12 or against spin, and back defence otherwise, which
					// is the same rule ProcessInput uses for battingAux.back.
					if (global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyS) && OptionsManager.Instance.BattingMethod != 1)
                        {
                                makeShot = false;
                                battingAux.playedShot = true;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].RepeatAnimation = false;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].State = PlayerState.Hitting;

								if (this.battingAux.expectedZ < 12.0f || this.bowlingAux.spin)
                                {
                                    this.battingAux.backFoot = false;
                                    Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotForwardDefensive;
                                }
                                else
                                {
                                    this.battingAux.backFoot = true;
                                    Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotBackfootDefensive;
                                }
                        }

						// W with From1 below 0, or X with From1 above 0: the straight drive off
						// the front or back foot, with no check on batting hand.
						if (((this.Parent.actionCam && this.Parent.ShouldBat) 
							|| (CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 < 0.0f 
									&& !Parent.actionCam)) && global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyW)
							|| (!Parent.actionCam && CameraConfigManager.Instance.List[OptionsManager.Instance.Camera].From1 > 0.0f)
													&& global::Utility.Input.SDL.Key(OptionsManager.Instance.KeyX))
                        {
                            if (!global::Utility.Input.SDL.UseGamepad || global::Utility.Input.SDL.IsRightAnalogue || OptionsManager.Instance.BattingMethod == 1)
                            {
                                makeShot = false;
                                battingAux.playedShot = true;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].RepeatAnimation = false;
                                Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].State = PlayerState.Hitting;

                                if (!this.battingAux.back)
                                {
                                    this.battingAux.backFoot = false;

                                    if (battingAux.locked == 4)
                                    {
											power = 35 + (r.Next() % 15);
                                        Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotForwardDefensive;
                                    }
                                    else
                                        Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotStraightDrive;

									this.overrideShot = "drive_straight";
                                }
                                else if (this.battingAux.back)
                                {
                                    this.battingAux.backFoot = true;

                                    if (battingAux.locked == 5)
                                    {
											power = 35 + (r.Next() % 15);
                                        Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotBackfootDefensive;
                                    }
                                    else
                                        Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState = PlayerSubState.ShotStraightDriveBack;

									this.overrideShot = "drive_straight_back";
                                }
                            }
                        }

					// Without a ShotList entry for the current Animation there is no height range
					// to test, so the result is false.
					if (!ShotDescriptionManager.Instance.ShotList.ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation))
						return false;

					float ok1 = ShotDescriptionManager.Instance.ShotList[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation].MinHeight;
					float ok2 = ShotDescriptionManager.Instance.ShotList[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation].MaxHeight;

					// Both bounds are inclusive: a MinHeight of 4 and a MaxHeight of 10 accept an
					// expectedZ of exactly 4 or exactly 10.
					if (battingAux.expectedZ >= ok1 && battingAux.expectedZ <= ok2)
						return true;

					return false;
                }

                /// <summary>
                /// Steps before the ball reaches the CPU striker at which he starts his stroke, so that the
                /// middle of the swing, where SimulateBatting times a shot best, meets the ball.
                /// </summary>
                public float SHOT_LEAD = 16f;

                /// <summary>
                /// The stroke each shots.bdb animation is played with (the sub-states Player maps to those
                /// animations), and the leave.
                /// </summary>
                static readonly Dictionary<string, PlayerSubState> SHOTS = new Dictionary<string, PlayerSubState>
                {
                    { "defense_front", PlayerSubState.ShotForwardDefensive }, { "defense_back", PlayerSubState.ShotBackfootDefensive },
                    { "drive_straight", PlayerSubState.ShotStraightDrive }, { "drive_straight_back", PlayerSubState.ShotStraightDriveBack },
                    { "drive_off", PlayerSubState.ShotCoverDrive }, { "drive_off_back", PlayerSubState.ShotCoverDriveBack },
                    { "drive_on", PlayerSubState.ShotOnDrive }, { "drive_on_back", PlayerSubState.ShotOnDriveBack },
                    { "square_drive", PlayerSubState.ShotSquareDrive }, { "cut", PlayerSubState.ShotCut },
                    { "late_cut", PlayerSubState.ShotLateCut }, { "upper_cut", PlayerSubState.ShotUpperCut },
                    { "pull", PlayerSubState.ShotPull }, { "hook", PlayerSubState.ShotHook },
                    { "sweep", PlayerSubState.ShotSweep }, { "reverse_sweep", PlayerSubState.ShotReverseSweep },
                    { "leg_glance", PlayerSubState.ShotLegGlance }, { "leave", PlayerSubState.ShotLeave }
                };

                /// <summary>
                /// One frame of the delivery. The first frame sets up the helpers and lets the ball go. Until
                /// the striker has offered a stroke it is read from the shot keys (a human) or chosen (the
                /// CPU); after that RUN asks for a run, which ProcessRun grants as it would the CPU's, and
                /// BACK turns a human's run back. DoWork then moves the ball and the field.
                /// </summary>
                public override void ProcessInput(float ms)
                {
                    // Only a plain pause stops the frame. With a modal dialog open, or during
                    // quick simulation, input and simulation keep running.
                    if (UICore.Paused && Game.Modal.Count == 0 && !Parent.QuickSim)
                        return;

                    lastMS = ms;
                    // firstRun is cleared before Release is called, so Release runs on the first
                    // frame only.
                    if (firstRun)
                    {
                        firstRun = false;
                        Release();
                    }

                    // Quick simulation counts as CPU batting here, even when the batting side is
                    // human.
                    bool human = !TeamManager.Instance.IsCPUBatting(Parent) && !Parent.QuickSim;
                    // The shot phase lasts while no stroke has been recorded and the ball is still
                    // in the bowled state. Once a stroke is played or the ball changes state, the
                    // human branch below handles running instead.
                    if (!battingAux.playedShot && Ball.Instance(Parent).State == GameObject.Ball.BallState.Bowled)
                    {
                        if (human)
                        {
                            // SetShot plays off the foot the ball's height where it reaches the striker calls for,
                            // the foot the block key picks.
                            expectedAt = expectedAt ?? Ball.Instance(Parent).FindPassPosition(1f, Parent.InningStatistics[Parent.InningNumber].Over.Count, PlayerDescriptionManager.Instance.List[Parent.Batsman[facing1].Name].BattingHand, Parent.Batsman[facing1].Position.Y, Parent).Copy();
                            battingAux.expectedZ = expectedAt.Z;
                            // The striker goes on the back foot when the ball will reach him at
                            // height 12 or more against pace. A height of 14 against a seamer
                            // means back foot, but against a spinner it is still front foot.
                            battingAux.back = battingAux.expectedZ >= 12.0f && !bowlingAux.spin;
                            SetShot();
                            // lofted is true only when a key stroke was recorded this frame and
                            // locked is 2. Frames in the shot phase without a stroke set it back
                            // to false.
                            simAux.lofted = battingAux.playedShot && locked == 2;
                        }
                        else
                            ChooseShot(ms);
                    }
                    else if (human)
                    {
                        // ResetKey clears the press, so holding the RUN key asks for one run
                        // rather than one per frame.
                        if (SDL.Key(OptionsManager.Instance.KeyB1))
                        {
                            SDL.ResetKey(OptionsManager.Instance.KeyB1);
                            makeRun = true;
                            fieldingAux.toCheck = true;
                            processRun = true;
                        }
                        // BACK turns the batsmen back only while they are running forward and not
                        // already turning.
                        if (SDL.Key(OptionsManager.Instance.KeyB2) && battingAux.running && !battingAux.runningBack)
                            battingAux.RunBack();
                    }

                    DoWork(ms);
                    makeRun = false;
                }

                /// <summary>
                /// The ball leaves the bowler's hand, where the run-up put it, for the spot chosen for it
                /// (ActualPosition) moved by this ball's error (Circle, worked out by the run-up just before),
                /// at the chosen speed: ActualSpeed / 40 a step, as the run-up measures it. A pace ball flies
                /// straight there, Ball.Update giving it no gravity before it pitches; a spinner's is tossed up
                /// to dip onto it under the gravity it does give. Swing becomes spin about the upright axis,
                /// seam or spin the side spin taken at pitching; 10 marks a value that was not chosen.
                /// </summary>
                public void Release()
                {
                    // Striker indices are read from the innings at the moment of release.
                    facing1 = Parent.InningStatistics[Parent.InningNumber].Facing;
                    facing2 = (facing1 + 1) % 2;
                    // Fresh helpers are built for every delivery, and the batting, bowling and
                    // fielding helpers all share this one GameAux.
                    gameAux = new GameAux(Parent);
                    battingAux = new BattingAux(Parent, gameAux);
                    bowlingAux = new BowlingAux(Parent, gameAux);
                    fieldingAux = new FieldingAux(Parent, gameAux);
                    physicsAux = new BallPhysicsAux(Parent);
                    simAux = new SimAux();
                    tutorialAux = new TutorialAux(Parent);

                    PlayerDescription pd = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent);
                    GameObject.Ball ball = Ball.Instance(Parent);
                    // Leg spin and off spin count as spin. That choice selects the flight below,
                    // the ball type, and the foot rule used in ProcessInput and SetShot.
                    bowlingAux.spin = pd.Type == PlayerDescription.BowlerType.LegSpin || pd.Type == PlayerDescription.BowlerType.OffSpin;
                    // The target on the ground is the chosen spot plus the run-up's error, or a
                    // zero vector when there is none, with Z forced to 0.
                    Vector3D aim = pd.ActualPosition.Add(Parent.Circle ?? new Vector3D());
                    aim.Z = 0;
                    Vector3D flight = aim.Sub(ball.Position);
                    // Speed in units per step; for example, ActualSpeed 80 gives 2.
                    float speed = pd.ActualSpeed / 40f;
                    Vector3D v;
                    // A pace ball travels the straight line from hand to target at this speed, Z
                    // included. A spin ball keeps the horizontal speed and solves for its upward
                    // speed.
                    if (bowlingAux.spin)
                    {
                        // steps is how many steps the horizontal distance takes. vz = (0.5 × g ×
                        // steps² - z0) / steps brings the ball down to height 0 at that step under
                        // gravity g. Example: 400 across at 2 a step is 200 steps; with g =
                        // 0.00982 (CalculateDip returning 1) and release height 16, vz = (196.4 -
                        // 16) / 200 ≈ 0.902.
                        float steps = (float)Math.Sqrt(flight.X * flight.X + flight.Y * flight.Y) / speed;
                        float gravity = 0.00982f * ball.CalculateDip(Parent);
                        v = new Vector3D(flight.X / steps, flight.Y / steps, (0.5f * gravity * steps * steps - ball.Position.Z) / steps);
                    }
                    else
                        v = flight.Normalize().Multiply(speed);

                    // Pace is always Seam. A spinner's TopSpin or Flipper carries over, and any
                    // other spin delivery becomes plain Spin.
                    GameObject.Ball.BallType type = !bowlingAux.spin ? GameObject.Ball.BallType.Seam
                        : pd.DeliveryType == PlayerDescription.BallType.TopSpin ? GameObject.Ball.BallType.TopSpin
                        : pd.DeliveryType == PlayerDescription.BallType.Flipper ? GameObject.Ball.BallType.Flipper : GameObject.Ball.BallType.Spin;
                    float swing = Math.Abs(pd.actualSwing) < 10 ? pd.actualSwing : 0;
                    // Side spin takes the seam's sign and ActualSpecial's size: seam -3 with
                    // special 2 gives -2, and seam 0 gives 0.
                    float side = Math.Abs(pd.actualSeam) < 10 ? Math.Sign(pd.actualSeam) * pd.ActualSpecial : 0;
                    ball.SetParameters(Parent, GameObject.Ball.BallState.Bowled, type, v, swing, side, new Vector3D(0, 0, 1), new Vector3D(1, 0, 0), pd.SeamPosition);
                    // These are copies, so the ball's later motion does not change the release
                    // records.
                    bowlingAux.deliverFrom = ball.Position.Copy();
                    bowlingAux.initVel = v.Copy();
                    atRelease = ball.Position.Copy();
                }

                /// <summary>
                /// The CPU striker's stroke. Where the ball will pass him is worked out once (expectedAt,
                /// with expectedBallTime the steps until then); SHOT_LEAD steps before it arrives he plays a
                /// stroke whose reach takes it there (a shot's MinX to MinX + Width across, mirrored for a
                /// left-hander, and MinHeight to MaxHeight scaled to his height, as BattingAux.IsValidHit
                /// measures them), picked by his record against this bowler. With none in reach he leaves it.
                /// </summary>
                public void ChooseShot(float ms)
                {
                    Player striker = Parent.Batsman[facing1];
                    PlayerDescription pd = PlayerDescriptionManager.Instance.List[striker.Name];
                    // The pass position is found once per delivery. Its W component holds the time
                    // for the ball to reach the striker, which seeds the countdown.
                    if (expectedAt == null)
                    {
                        expectedAt = Ball.Instance(Parent).FindPassPosition(1f, Parent.InningStatistics[Parent.InningNumber].Over.Count, pd.BattingHand, striker.Position.Y, Parent).Copy();
                        expectedBallTime = expectedAt.W;
                    }
                    expectedBallTime -= ms;
                    // Nothing is played until the ball is within SHOT_LEAD. Starting from 40 with
                    // 8 taken off each frame, the stroke comes on the third frame, at 16.
                    if (expectedBallTime > SHOT_LEAD)
                        return;

                    bool right = pd.BattingHand == PlayerDescription.HandType.Right;
                    // The offset is negated for a left-hander so that the same MinX and Width
                    // ranges serve both hands. A ball 10 to the right gives +10 for a right-hander
                    // and -10 for a left-hander.
                    float across = (expectedAt.X - striker.Position.X) * (right ? 1 : -1);
                    // Height scale relative to 32: Height 40 gives 1.25, and Height 24 gives 0.75.
                    float scale = 1f + (pd.Height - 32f) / 32f;
                    List<string> reach = new List<string>();
                    // A shot is reachable when across lies within MinX to MinX + Width and the
                    // pass height lies within the scaled height range, widened by 1 on each side.
                    // ShotList entries that have no SHOTS key are ignored.
                    foreach (KeyValuePair<string, ShotDescription> s in ShotDescriptionManager.Instance.ShotList)
                        if (SHOTS.ContainsKey(s.Key) && across >= s.Value.MinX && across <= s.Value.MinX + s.Value.Width
                            && expectedAt.Z >= s.Value.MinHeight * scale - 1 && expectedAt.Z <= s.Value.MaxHeight * scale + 1)
                            reach.Add(s.Key);

                    string shot = "leave";
                    // A striker with innings statistics picks by his record against the current
                    // bowler, weighted by his aggressiveness. A striker without statistics takes
                    // the first reachable shot in ShotList order.
                    if (reach.Count > 0)
                        shot = Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(striker.Name)
                            ? Parent.InningStatistics[Parent.InningNumber].Batsman[striker.Name].GetShotInfo(Parent.Bowler.Name, reach, right, 0f, battingAux.aggressiveness)
                            : reach[0];
                    striker.RepeatAnimation = false;
                    striker.State = PlayerState.Hitting;
                    // SHOTS[shot] throws KeyNotFoundException if GetShotInfo returns a name
                    // outside SHOTS. The name leave maps to ShotLeave.
                    striker.SubState = SHOTS[shot];
                    // playedShot ends the shot phase, so ChooseShot is not called again this
                    // delivery, even after a leave.
                    battingAux.playedShot = true;
                }

    				public override void DoWork(float ms)
				{
                    // SimulateBatting runs every frame from the start of the stroke until contact:
                    // no hit yet, striker in Hitting, and the ball still in the bowled state.
                    if (!this.battingAux.hit && this.Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].State == PlayerState.Hitting && Ball.Instance(Parent).State == GameObject.Ball.BallState.Bowled)
                    {
                        // Only sub-states whose names start with SHOT, in any case, are swung, so
                        // ShotLeave also qualifies.
                        if (this.Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].SubState.ToString().ToUpper().StartsWith("SHOT"))
                        {
						    this.physicsAux.SimulateBatting(this.gameAux, this.battingAux, this.bowlingAux, this.fieldingAux, this.simAux, this);						
                        }
                    }

					// A pending run request is handled before the fielders move this frame.
					if (this.processRun)
					{
						this.processRun = false;
						this.ProcessRun();
					}

					// The fielders update every frame, whatever happened above.
					this.fieldingAux.UpdateFielders(ms, this.gameAux, this.battingAux, this.bowlingAux, this.fieldingAux, this.physicsAux, this);
				}

				/// <summary>
				/// Decides whether the batsmen start a run or speed up. It boosts them once when a
				/// fielder gets near the ball. Once the stroke animation is far enough through, it
				/// asks TakeRun while every fielder briefly chases the ball. If the run is on, it
				/// starts both batsmen for a CPU side, a simulated side, or a human side that
				/// asked.
				/// </summary>
				public void ProcessRun()
				{
					bool bad = false;

					// bad marks a throw that is not a run-out attempt and is moving away from its
					// destination on at least one axis. It compares the signs of the remaining
					// distance and the velocity, so a zero on one side and not the other also
					// counts.
					if (Ball.Instance(Parent).Thrown && this.fieldingAux.tryRunout == false)
					{
                        float xaa = (this.fieldingAux.ballDst.X - Ball.Instance(Parent).Position.X);
                        float yaa = (this.fieldingAux.ballDst.Y - Ball.Instance(Parent).Position.Y);
                        bad = (Math.Sign(xaa) != Math.Sign(Ball.Instance(Parent).Velocity.X) || Math.Sign(yaa) != Math.Sign(Ball.Instance(Parent).Velocity.Y));
                    }

					Vector3D tmp = Ball.Instance(Parent).Position.Copy();
					tmp.Z = 0.0f;

					// One-off sprint: the first time any fielder is within 3 × 60 of the ball
					// (both of AreObjectsClose's ranges) during a run, both batsmen's speeds are
					// reset to AdjustedPitchSpeed × boost, keeping their direction.
					if (this.battingAux.running && this.sprinted == false)
					{
						bool yep = false;

						for (int i = 0; i < Parent.Fielders; i++)
						{
							if (Physics.Physics.AreObjectsClose(Ball.Instance(Parent).Position, Parent.Fielder[i].Position, 3 * 60, 3 * 60))
							{
								yep = true;
								break;
							}
						}

						if (yep)
						{
							this.sprinted = true;

							// For the first run (runs 0), boost = 1.875 × 0.875 × 0.99 × 1.125 ≈
							// 1.827. Each run already taken takes 0.125 off the first factor, so
							// at runs 2 the boost is about 1.584.
							float boost = (1.875f - this.battingAux.runs * 0.125f) * 0.875f;
							boost *= RUN_BOOST * 1.125f;

							Parent.Batsman[0].Velocity = Parent.Batsman[0].Velocity.Normalize().Multiply(PlayerDescriptionManager.Instance.List[Parent.Batsman[0].Name].AdjustedPitchSpeed * boost);
							Parent.Batsman[1].Velocity = Parent.Batsman[1].Velocity.Normalize().Multiply(PlayerDescriptionManager.Instance.List[Parent.Batsman[1].Name].AdjustedPitchSpeed * boost);
						}
					}
					
					// No run is considered when the striker offered no shot.
					if(this.battingAux.noShotOffered == false)
					{
						// The stroke must be in an animation whose name starts with base, or far
						// enough through: 60% of a defence animation, or 75% of any other. In a
						// 30-frame drive, frame 23 (0.767) passes and frame 22 (0.733) does not.
						if (((object)Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation).ToString().ToUpper().StartsWith("BASE")
								|| (((float)Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Frame / (float)Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Frames) >= 

																												((Parent.Batsman[this.facing1].Animation.StartsWith("defense") ? 0.6f : 0.75f))))
						{
							// The RUN key sets toCheck, and it is cleared below after one TakeRun
							// call. Batsmen who are already running or turning back are left
							// alone.
							if ((this.fieldingAux.toCheck) && (!this.battingAux.running && !this.battingAux.runningBack))
							{
								// A run needs bat, pad or body contact, or a ball in the hit state
								// without contact whose Y is still below the keeper's.
								if(this.battingAux.hit || this.battingAux.hitPad || this.battingAux.hitBody 
										|| (Ball.Instance(Parent).State == GameObject.Ball.BallState.Hit && !this.battingAux.hit && !this.battingAux.hitPad && !this.battingAux.hitBody && Ball.Instance(Parent).Position.Y < Parent.WicketKeeper.Position.Y))
								{								
									// A run is considered only while fewer than 4 runs have been
									// taken on this ball.
									if (this.battingAux.runs < 4)
									{
										// The ball must still be bowled, hit or at rest, or be a
										// throw going the wrong way (bad).
										if ((Ball.Instance(Parent).State == GameObject.Ball.BallState.Bowled || Ball.Instance(Parent).State == GameObject.Ball.BallState.Hit || Ball.Instance(Parent).State == GameObject.Ball.BallState.AtRest) || ((bad)) || (Ball.Instance(Parent).State == GameObject.Ball.BallState.Hit && !this.battingAux.hit && !this.battingAux.hitPad && !this.battingAux.hitBody))					    
										{
											// No run is started in any practice mode.
											if (Parent.IsPracticing == GameInstance.PracticeMode.None)
											{
												// Each fielder's Moving flag and Target are saved,
												// every fielder is sent at the ball so TakeRun
												// judges the run against a full chase, and the saved
												// values are restored afterwards. This loop and the
												// restore loop must stay matched by index.
												List<Vector3D> vec = new List<Vector3D>();
												List<bool> vecf = new List<bool>();

												for(int i = 0; i < Parent.Fielders; i++)
												{
													vecf.Add(Parent.Fielder[i].Moving);
													vec.Add(Parent.Fielder[i].Target);

													Parent.Fielder[i].Moving = true;
													Parent.Fielder[i].Target = Ball.Instance(Parent).Position.Copy();
												}

												bool runOk = battingAux.TakeRun(this.fieldingAux);

												for(int i = 0; i < Parent.Fielders; i++)
												{
													Parent.Fielder[i].Moving = vecf[i];
													Parent.Fielder[i].Target = vec[i];
												}

												// Cleared whatever TakeRun decided, so another check
												// needs toCheck to be raised again.
												this.fieldingAux.toCheck = false;

												// A CPU or simulated batting side starts running
												// straight away, a human one when RUN asked for it
												// (makeRun); otherwise it only gets validRun set.
												if ((Ball.Instance(Parent).State != GameObject.Ball.BallState.Thrown && Ball.Instance(Parent).State != GameObject.Ball.BallState.Held) && runOk)
												{
                                                    this.validRun = 1;

													if ((TeamManager.Instance.IsCPUBatting(Parent) || OptionsManager.Instance.Simulate || Parent.QuickSim || makeRun))
													{
														this.battingAux.run = true;
														this.ran = true;
														this.battingAux.didRun = true;
														this.battingAux.running = true;
														this.battingAux.runningBack = false;
														// Initial directions. The facing branches below set
														// them again, together with the run animations.
														Parent.Batsman[0].SubState = GameObject.Player.PlayerSubState.DirectionSouth;
														Parent.Batsman[1].SubState = GameObject.Player.PlayerSubState.DirectionNorth;
														Parent.Batsman[0].State = GameObject.Player.PlayerState.Running;
														Parent.Batsman[1].State = GameObject.Player.PlayerState.Running;
														Parent.Batsman[0].RepeatAnimation = true;
														Parent.Batsman[1].RepeatAnimation = true;

														// MoveTo speed is boost × AdjustedPitchSpeed × a
														// stamina factor of 0.9 + 0.01 × stamina, which is
														// 1.0 at stamina 10 and 0.9 at stamina 0. For
														// example, runs 1 gives boost = 1.75 × 0.875 × 0.99
														// ≈ 1.516.
														float boost = (1.875f - this.battingAux.runs * 0.125f) * 0.875f;

														boost *= RUN_BOOST;

														// With batsman 0 on strike, he runs to Y =
														// PITCH_LENGTH / 2 - 20 + his Height, and batsman 1
														// runs to the mirror point -PITCH_LENGTH / 2 + 20 -
														// his Height. The facing 1 branch swaps the ends.
														if (Parent.InningStatistics[Parent.InningNumber].Facing == 0)
														{												
                                                            Vector3D batA = Parent.Batsman[0].Position.Copy();
															batA.Y = PitchDescription.PITCH_LENGTH / 2 - 20 + PlayerDescriptionManager.Instance.List[Parent.Batsman[0].Name].Height;

                                                            Vector3D batB = Parent.Batsman[1].Position.Copy();
															batB.Y = -PitchDescription.PITCH_LENGTH / 2 + 20 - PlayerDescriptionManager.Instance.List[Parent.Batsman[1].Name].Height;

															// Whoever is further along +X now gets Stumps[0].X +
															// 19 and the other gets Stumps[0].X - 24, so each
															// batsman's target keeps him on his current side.
															if(batB.X > batA.X)
															{
																batA.X = Parent.Stumps[0].Position.X - 24;
																batB.X = Parent.Stumps[0].Position.X + 19;
															}
															else
															{
																batB.X = Parent.Stumps[0].Position.X - 24;
																batA.X = Parent.Stumps[0].Position.X + 19;
															}

															Parent.Batsman[0].MoveTo(this.lastMS, batA, PlayerDescriptionManager.Instance.GetDescription(Parent.Batsman[0].Name).AdjustedPitchSpeed * ((Parent.Batsman[0].Stamina / 10.0f) * 0.1f + 0.9f) * boost, GameInstance.GameMode.None, Parent);
															Parent.Batsman[1].MoveTo(this.lastMS, batB, PlayerDescriptionManager.Instance.GetDescription(Parent.Batsman[1].Name).AdjustedPitchSpeed * ((Parent.Batsman[1].Stamina / 10.0f) * 0.1f + 0.9f) * boost, GameInstance.GameMode.None, Parent);

															Parent.Batsman[0].SubState = Player.PlayerSubState.DirectionSouth;

                                                            // The animation is set by name after MoveTo, along
                                                            // with the direction sub-state.
                                                            Parent.Batsman[0].Animation = "run_down";
															Parent.Batsman[0].RepeatAnimation = true;
															Parent.Batsman[1].SubState = Player.PlayerSubState.DirectionNorth;
															Parent.Batsman[1].Animation = "run_up";
															Parent.Batsman[1].RepeatAnimation = true;

															// After MoveTo, each velocity is renormalised to
															// AdjustedPitchSpeed × boost × 1.125. This leaves
															// out the stamina factor and keeps MoveTo's
															// direction.
															float boost2 = (1.875f - this.battingAux.runs * 0.125f) * 0.875f;

															boost2 *= this.RUN_BOOST * 1.125f;

															Parent.Batsman[0].Velocity = Parent.Batsman[0].Velocity.Normalize().Multiply(PlayerDescriptionManager.Instance.List[Parent.Batsman[0].Name].AdjustedPitchSpeed * boost2);
															Parent.Batsman[1].Velocity = Parent.Batsman[1].Velocity.Normalize().Multiply(PlayerDescriptionManager.Instance.List[Parent.Batsman[1].Name].AdjustedPitchSpeed * boost2);
														}
														else // facing 1
														{
                                                            // With batsman 1 on strike, batsman 0 heads to the
                                                            // negative end and batsman 1 to the positive end,
                                                            // using the same lane rule and speeds.
                                                            Vector3D tx0 = Parent.Batsman[0].Position.Copy();
															tx0.Y = -PitchDescription.PITCH_LENGTH / 2 + 20 - PlayerDescriptionManager.Instance.List[Parent.Batsman[0].Name].Height;

                                                            Vector3D tx1 = Parent.Batsman[1].Position.Copy();
															tx1.Y = PitchDescription.PITCH_LENGTH / 2 - 20 + PlayerDescriptionManager.Instance.List[Parent.Batsman[1].Name].Height;

															if (tx0.X > tx1.X)
															{
																tx1.X = Parent.Stumps[0].Position.X - 24;
																tx0.X = Parent.Stumps[0].Position.X + 19;
															}
															else
															{
																tx0.X = Parent.Stumps[0].Position.X - 24;
																tx1.X = Parent.Stumps[0].Position.X + 19;
															}

															Parent.Batsman[0].MoveTo(this.lastMS, tx0, PlayerDescriptionManager.Instance.GetDescription(Parent.Batsman[0].Name).AdjustedPitchSpeed * ((Parent.Batsman[0].Stamina / 10.0f) * 0.1f + 0.9f) * boost, GameInstance.GameMode.None, Parent);
															Parent.Batsman[1].MoveTo(this.lastMS, tx1, PlayerDescriptionManager.Instance.GetDescription(Parent.Batsman[1].Name).AdjustedPitchSpeed * ((Parent.Batsman[1].Stamina / 10.0f) * 0.1f + 0.9f) * boost, GameInstance.GameMode.None, Parent);

															Parent.Batsman[1].SubState = Player.PlayerSubState.DirectionSouth;

															Parent.Batsman[1].Animation = "run_down";
															Parent.Batsman[1].RepeatAnimation = true;
															Parent.Batsman[0].SubState = Player.PlayerSubState.DirectionNorth;
															Parent.Batsman[0].Animation = "run_up";
															Parent.Batsman[0].RepeatAnimation = true;

															float boost1 = (1.875f - this.battingAux.runs * 0.125f) * 0.875f;

															boost1 *= this.RUN_BOOST * 1.125f;

															Parent.Batsman[0].Velocity = Parent.Batsman[0].Velocity.Normalize().Multiply(PlayerDescriptionManager.Instance.List[Parent.Batsman[0].Name].AdjustedPitchSpeed * boost1);
															Parent.Batsman[1].Velocity = Parent.Batsman[1].Velocity.Normalize().Multiply(PlayerDescriptionManager.Instance.List[Parent.Batsman[1].Name].AdjustedPitchSpeed * boost1);
														}
													}
												}
											}
										}
									}
								}							
							}
						}
					}
				}

				/// <summary>
				/// True when the LBW probability beats a threshold set by this over's umpire,
				/// chosen from OfficiatingUmpires by the parity of the over count. The threshold is
				/// 0.475 - (1 - Lbw / 5) × 0.4, so Lbw 5 needs more than 0.475, Lbw 2.5 more than
				/// 0.275, and Lbw 0 more than 0.075.
				/// </summary>
				public bool UmpireThinksOut()
				{
                    return (this.gameAux.GetLBWProb(battingAux, bowlingAux) > 0.475f - (1.0f - UmpireManager.Instance.UmpireList[this.Parent.OfficiatingUmpires[(this.Parent.InningStatistics[this.Parent.InningNumber].Over.Count % 2)]].Lbw / 5.0f) * 0.4f);
				}

				/// <summary>
				/// Gives the LBW wicket unless noballUDRS is set, and marks checkedWicket in either
				/// case.
				/// </summary>
				private void ApplyLBWAndMarkChecked()
				{
					if (!this.gameAux.noballUDRS)
						this.gameAux.WicketLBW(this.battingAux, this.fieldingAux, this);
					this.gameAux.checkedWicket = true;
				}

				/// <summary>
				/// LBW referral for the bowling side, which is index 1 of the referral arrays. The
				/// callback runs with the review result: not out costs a referral and clears
				/// wasLBW, while out counts a success and gives the wicket. A success does not
				/// reduce ReferralsLeft.
				/// </summary>
				private void ReferLBWForBowlingSide()
				{
					this.gameAux.CheckUDRS_LBW(this.battingAux, this.bowlingAux, false, delegate
					{
						if (!this.gameAux.lbwUDRS)
						{
							this.gameAux.wasLBW = false;
							Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[1]--;
							Parent.InningStatistics[Parent.InningNumber].ReferralsFailed[1]++;
						}
						else
						{
							Parent.InningStatistics[Parent.InningNumber].ReferralsSuccessful[1]++;
							this.gameAux.WicketLBW(this.battingAux, this.fieldingAux, this);
						}
					});
				}

				/// <summary>
				/// Same as ApplyLBWAndMarkChecked, but leaves checkedWicket unchanged.
				/// </summary>
				private void ApplyLBWUnlessNoBall()
				{
					if (!this.gameAux.noballUDRS)
						this.gameAux.WicketLBW(this.battingAux, this.fieldingAux, this);
				}

                /// <summary>
                /// LBW review for the batting side, which is index 0 of the referral arrays. The
                /// state lives in an object so the callback can be built once and reused.
                /// </summary>
                private sealed class LbwBattingReview
                {
                    public bool isWicket;
                    public GameStateDeliver owner;
                    public Action onResult;
                    public Action onPromptResult;
                    public LbwBattingReview()
                    {
                    }
                    internal void Review()
                    {
                        // The OnResult delegate is cached in onResult on first use, so repeated
                        // reviews pass the same instance. This call passes true for the review
                        // flag, where the bowling-side calls pass false.
                        owner.gameAux.CheckUDRS_LBW(owner.battingAux, owner.bowlingAux, true, this.onResult ?? (this.onResult = new Action(this.OnResult)));
                    }

                    internal void OnResult()
                    {
                        // A review that overturns the LBW is a success for the batting side: it
                        // keeps the referral and clears wasLBW. A review that upholds it costs a
                        // referral and leaves isWicket true.
                        if (!owner.gameAux.lbwUDRS)
                        {
                            this.isWicket = false;
                            owner.gameAux.wasLBW = false;
                            owner.Parent.InningStatistics[owner.Parent.InningNumber].ReferralsSuccessful[0]++;
                            this.isWicket = false;
                        }
                        else
                        {
                            this.isWicket = true;
                            owner.Parent.InningStatistics[owner.Parent.InningNumber].ReferralsLeft[0]--;
                            owner.Parent.InningStatistics[owner.Parent.InningNumber].ReferralsFailed[0]++;
                        }
                    }
                }
                /// <summary>
                /// Handles the batting side's answer to a review prompt. Yes runs the same LBW
                /// check and scoring as LbwBattingReview.OnResult; no sets alreadyReferred.
                /// </summary>
                private sealed class LbwBattingReviewPrompt
                {
                    public GameStateModalDialog dialog;
                    public GameStateDeliver.LbwBattingReview review;
                    public LbwBattingReviewPrompt()
                    {
                    }
                    internal void OnClosed()
                    {
                        if (this.dialog.selected)
                        {
                            GameAux b = this.review.owner.gameAux;
                            BattingAux c = this.review.owner.battingAux;
                            BowlingAux d = this.review.owner.bowlingAux;
                            bool e = true;
                            Action h;
                            // The delegate is built once, stored in review.onPromptResult, and
                            // reused when the prompt closes again.
                            if ((h = this.review.onPromptResult) == null)
                            {
                                h = (this.review.onPromptResult = delegate
                                {
                                    if (!this.review.owner.gameAux.lbwUDRS)
                                    {
                                        this.review.isWicket = false;
                                        this.review.owner.gameAux.wasLBW = false;
                                        this.review.owner.Parent.InningStatistics[this.review.owner.Parent.InningNumber].ReferralsSuccessful[0]++;
                                        this.review.isWicket = false;
                                    }
                                    else
                                    {
                                        this.review.owner.Parent.InningStatistics[this.review.owner.Parent.InningNumber].ReferralsLeft[0]--;
                                        this.review.owner.Parent.InningStatistics[this.review.owner.Parent.InningNumber].ReferralsFailed[0]++;
                                        this.review.isWicket = true;
                                    }
                                });
                            }
                            b.CheckUDRS_LBW(c, d, e, h);
                        }
                        else
                        {
                            this.review.owner.gameAux.alreadyReferred = true;
                        }
                    }
                }
                /// <summary>
                /// Finishes the ball after a wicket has fallen. stat is the ball's statistics,
                /// which are passed on to GameStateFallOfWicket.
                /// </summary>
                private sealed class WicketFallHandler
                {
                    public BallStatistics stat;
                    public GameStateDeliver owner;
                    public WicketFallHandler()
                    {
                    }
                    internal void Complete()
                    {
                        // A scoring ball that was not edged is marked Solid.
                        if (this.owner.battingAux.runs > 0 && !this.owner.battingAux.edged)
                        {
                            Ball.Instance(this.owner.Parent).Solid = true;
                        }
                        // In a match, stamina is updated and the striker's power and the fade are
                        // reset; replays are updated before the state stack is cleared. The
                        // fall-of-wicket state is then pushed alone, with its Parent set. Clearing
                        // the stack first also removes this state from it.
                        if (this.owner.Parent.IsPracticing == GameInstance.PracticeMode.None)
                        {
                            this.owner.battingAux.UpdateBatsmanStamina();
                            this.owner.Parent.Batsman[this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].Facing].Power = 0f;
                            this.owner.Parent.Fade = 0f;
                            this.owner.gameAux.UpdateReplays();
                            // GameStateFallOfWicket receives the ball statistics, gameAux.ofacing
                            // and this state.
                            GameState item = new GameStateFallOfWicket(this.stat, this.owner.gameAux.ofacing, this.owner);
                            this.owner.Parent.State.Clear();
                            item.Parent = this.owner.Parent;
                            this.owner.Parent.State.Push(item);
                        }
                        else
                        {
                            // In practice the same resets apply without the stamina update, and
                            // play goes straight on to choosing the next delivery.
                            this.owner.gameAux.UpdateReplays();
                            this.owner.Parent.Batsman[this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].Facing].Power = 0f;
                            this.owner.Parent.Fade = 0f;
                            this.owner.SwitchState(true, new GameStateChooseDelivery());
                        }
                    }
                }
                /// <summary>
                /// The bowling side's answer to an LBW review prompt, scored exactly like
                /// ReferLBWForBowlingSide. Answering no sets alreadyReferred.
                /// </summary>
                private sealed class LbwBowlingReviewPrompt
                {
                    public GameStateModalDialog dialog;
                    public GameStateDeliver owner;
                    public LbwBowlingReviewPrompt()
                    {
                    }
                    internal void OnClosed()
                    {
                        if (this.dialog.selected)
                        {
                            this.owner.gameAux.CheckUDRS_LBW(this.owner.battingAux, this.owner.bowlingAux, false, delegate
                            {
                                if (!this.owner.gameAux.lbwUDRS)
                                {
                                    this.owner.gameAux.wasLBW = false;
                                    this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].ReferralsLeft[1]--;
                                    this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].ReferralsFailed[1]++;
                                    return;
                                }
                                this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].ReferralsSuccessful[1]++;
                                this.owner.gameAux.WicketLBW(this.owner.battingAux, this.owner.fieldingAux, this.owner);
                            });
                            return;
                        }
                        this.owner.gameAux.alreadyReferred = true;
                    }
                }
                /// <summary>
                /// Catch review for the batting side. An overturned catch is a success for the
                /// batting side and moves straight on to NextBall. An upheld catch costs the
                /// batting side a referral.
                /// </summary>
                private sealed class CatchBattingReview
                {
                    public bool isCatch;
                    public GameStateDeliver owner;
                    public Action onPromptResult;
                    public CatchBattingReview()
                    {
                    }
                    internal void OnResult()
                    {
                        if (!this.owner.gameAux.caughtUDRS)
                        {
                            this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].ReferralsSuccessful[0]++;
                            this.isCatch = false;
                            this.owner.gameAux.NextBall(this.owner.battingAux, this.owner.bowlingAux, this.owner.fieldingAux, this.owner);
                            return;
                        }
                        this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].ReferralsLeft[0]--;
                        this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].ReferralsFailed[0]++;
                        this.isCatch = true;
                    }
                }
                /// <summary>
                /// Prompt for the batting side's catch review. CheckUDRS_Caught takes the bowling
                /// helper first, both here and in CatchBowlingReviewPrompt.
                /// </summary>
                private sealed class CatchBattingReviewPrompt
                {
                    public GameStateModalDialog dialog;
                    public GameStateDeliver.CatchBattingReview review;
                    public CatchBattingReviewPrompt()
                    {
                    }
                    internal void OnClosed()
                    {
                        if (this.dialog.selected)
                        {
                            GameAux b = this.review.owner.gameAux;
                            BowlingAux c = this.review.owner.bowlingAux;
                            BattingAux d = this.review.owner.battingAux;
                            Action g;
                            if ((g = this.review.onPromptResult) == null)
                            {
                                g = (this.review.onPromptResult = delegate
                                {
                                    if (!this.review.owner.gameAux.caughtUDRS)
                                    {
                                        this.review.owner.Parent.InningStatistics[this.review.owner.Parent.InningNumber].ReferralsSuccessful[0]++;
                                        this.review.isCatch = false;
                                        this.review.owner.gameAux.NextBall(this.review.owner.battingAux, this.review.owner.bowlingAux, this.review.owner.fieldingAux, this.review.owner);
                                    }
                                    else
                                    {
                                        this.review.owner.Parent.InningStatistics[this.review.owner.Parent.InningNumber].ReferralsLeft[0]--;
                                        this.review.owner.Parent.InningStatistics[this.review.owner.Parent.InningNumber].ReferralsFailed[0]++;
                                        this.review.isCatch = true;
                                    }
                                });
                            }
                            b.CheckUDRS_Caught(c, d, g);
                        }
                        else
                        {
                            this.review.owner.gameAux.alreadyReferred = true;
                        }
                    }
                }
                /// <summary>
                /// Catch review for the bowling side. Not caught costs the bowling side a referral
                /// and goes on to NextBall. Caught counts a success, sets notOut to -1 and credits
                /// the catch to fieldingAux.caughtBy.
                /// </summary>
                private sealed class CatchBowlingReviewPrompt
                {
                    public GameStateModalDialog dialog;
                    public GameStateDeliver owner;
                    public CatchBowlingReviewPrompt()
                    {
                    }
                    internal void OnClosed()
                    {
                        if (this.dialog.selected)
                        {
                            this.owner.gameAux.CheckUDRS_Caught(this.owner.bowlingAux, this.owner.battingAux, delegate
                            {
                                if (!this.owner.gameAux.caughtUDRS)
                                {
                                    this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].ReferralsLeft[1]--;
                                    this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].ReferralsFailed[1]++;
                                    this.owner.gameAux.NextBall(this.owner.battingAux, this.owner.bowlingAux, this.owner.fieldingAux, this.owner);
                                    return;
                                }
                                this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].ReferralsSuccessful[1]++;
                                this.owner.fieldingAux.notOut = -1;
                                this.owner.fieldingAux.WicketCaught(this.owner.battingAux, this.owner.fieldingAux.caughtBy, this.owner);
                            });
                            return;
                        }
                        this.owner.gameAux.alreadyReferred = true;
                    }
                }
                /// <summary>
                /// Same scoring as LbwBattingReview.OnResult. An overturned decision is a batting
                /// success and clears wasLBW; an upheld one costs a referral and sets isWicket.
                /// </summary>
                private sealed class LbwReviewResult
                {
                    public bool isWicket;
                    public GameStateDeliver owner;
                    public LbwReviewResult()
                    {
                    }
                    internal void OnResult()
                    {
                        if (!this.owner.gameAux.lbwUDRS)
                        {
                            this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].ReferralsSuccessful[0]++;
                            this.isWicket = false;
                            this.owner.gameAux.wasLBW = false;
                            return;
                        }
                        this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].ReferralsLeft[0]--;
                        this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].ReferralsFailed[0]++;
                        this.isWicket = true;
                    }
                }
                /// <summary>
                /// Same steps as WicketFallHandler.Complete: first the Solid mark, then, in a
                /// match, the fall-of-wicket state alone on a cleared stack, or in practice the
                /// choice of the next delivery.
                /// </summary>
                private sealed class DismissalHandler
                {
                    public BallStatistics stat;
                    public GameStateDeliver owner;
                    public DismissalHandler()
                    {
                    }
                    internal void Complete()
                    {
                        if (this.owner.battingAux.runs > 0 && !this.owner.battingAux.edged)
                        {
                            Ball.Instance(this.owner.Parent).Solid = true;
                        }
                        if (this.owner.Parent.IsPracticing == GameInstance.PracticeMode.None)
                        {
                            this.owner.battingAux.UpdateBatsmanStamina();
                            this.owner.Parent.Batsman[this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].Facing].Power = 0f;
                            this.owner.Parent.Fade = 0f;
                            this.owner.gameAux.UpdateReplays();
                            GameState item = new GameStateFallOfWicket(this.stat, this.owner.gameAux.ofacing, this.owner);
                            this.owner.Parent.State.Clear();
                            item.Parent = this.owner.Parent;
                            this.owner.Parent.State.Push(item);
                        }
                        else
                        {
                            this.owner.gameAux.UpdateReplays();
                            this.owner.Parent.Batsman[this.owner.Parent.InningStatistics[this.owner.Parent.InningNumber].Facing].Power = 0f;
                            this.owner.Parent.Fade = 0f;
                            this.owner.SwitchState(true, new GameStateChooseDelivery());
                        }
                    }
                }
            }
}
