using System;
using OpenTK;
using GameEngine.Resources.Sound;
using Cricket.Main.GameObject;
using Utility.Graphics;
using Utility.Input;
using Cricket.Main.UI;
using Cricket.Utility.Maths;
using Cricket.Resources.Maths;
using Utility;
using System.Collections.Generic;

namespace Cricket.Main {
    [Serializable]
    public class GameStateBoundary : GameStateCinematic {
        private BallStatistics stat;
        private bool up;
        private bool edged,hitBody;
        private float offBat;
        private int ofacing;
        private bool bounceBack, bounceBack2,back;
        private Vector3D contactPoint;
        private DateTime timer;
        private int facing1,facing2;
        private int runs;
        private Ball ball;
        private bool atStumps1,atStumps2;
        private bool passed,hit,hitPad,isWide,hitStumps;
        private int lastThrown=-1;
        private int lastNominated;
        private bool toStatic;
        private int nominated;
        private bool running;
        public  bool stateSend=true;
        private int boundaryNominated;
        private bool runningBack;
        private Vector3D impact1,impact2;
        private Vector3D thrownTo;
        private bool sprinted,backFoot;
        private int keyPressed;
        private float power;
        private bool bInPlace,kInPlace;
        private Vector3D ballDst;
        private float aggressiveness;
        private bool picked,dropped,playedShot,toLoft,thrownToKeeper,thrownToBowler;
        private Dictionary<string, Boolean> inPlace;
        private bool bounceInside;
        private bool bouncedOnce;
        private MersenneTwister r=Cricket.Resources.Maths.Random.Rand;
        private string[] DISTANCE_MESSAGE=new string[]{"BIG","HUGE","MONSTROUS!"};
        private string sshot,sshot2;
        private bool isNoBall;
        private Ball.BallState atBound;
        private GameStateDeliver prevState;
        private List<MenuOption> _option=new List<MenuOption>();
        private float wakeup;
        private int currentFacing=-1;
        private Vector3D initialVel;
        public bool finished;

        private DateTime startMeasure=DateTime.Now;

        public bool canBounceBack=false;
        public bool didRebound = false;
        public bool backInside = false;

        public bool IsPointInsideEllipse(float px, float py, float w, float h,float ex, float ey)
        {

            float pxx = px - ex;
            float pyy = py - ey;
       
            float n1 = pxx*pxx/(w*w);
            float n2 = pyy*pyy/(h*h);
            
            float n = n1 + n2;
            return n <= 1;
        }

        public override void CreateMenu( bool onlyList=false) {
            _option=new List<MenuOption>();
            
        }

        public void CreateMenu2()
        {
            if(Parent.IsPracticing==GameInstance.PracticeMode.None)
                return;

            if(_option==null) {
                _option=new List<MenuOption>();
            }
            for(int i=0;i<_option.Count;i++) {
                if(_option[i].Index==1000) {
                    return;
                }
            }
            
        }

        public GameStateBoundary(bool hp,bool hb,bool e,bool h,int of,Vector3D cp,string ss,string ss2,bool w,bool nb,float ob,int runs,GameStateDeliver _state) {
            AllowEarlyExit=false;
            
            if(_state!=null && _state.fieldingAux!=null)
                this.lastThrown=_state.fieldingAux.lastThrown;

            if(this.lastThrown==-1 && _state!=null && Ball.Instance(_state.Parent).State==Ball.BallState.Thrown) {
                lastThrown=0;
            }

            prevState=_state;
            this.runs=runs;
            edged=e;
            hitBody=hb;
            offBat=ob;
            isNoBall=nb;

            isWide=w;
            sshot=ss;
            sshot2=ss2;

            ofacing=of;

            bounceBack=false;
            back=false;

            timer=DateTime.Now;

            inPlace=new Dictionary<string, bool>();

            sprinted=false;
            toStatic=false;
            toLoft=false;
            dropped=false;
            playedShot=false;
            picked=false;
            backFoot=false;

            aggressiveness=0;
            power=0;

            keyPressed=-1;

            running=false;
            runningBack=false;

            hit=false;
            passed=false;
            hitStumps=false;
            hitPad=false;

            ball=null;
            nominated=-1;
            boundaryNominated=-1;

            contactPoint=cp;

            ofacing=of;

            hitPad=hp;
            hit=h;

            firstRun=true;
        }


        private string SplitCamelCaps(string txt) {
            int index=-1;
            for(int i=1;i<txt.Length;i++) {
                if(Char.IsLower(txt[i-1]) && Char.IsUpper(txt[i])) {
                    index=i;
                    break;
                }
            }
            if(index==-1)
                return txt.ToLower();

            return txt.Substring(0,index).ToLower()+" "+txt.Substring(index).ToLower();
        }

        private string UpdateIntro() {
            string s="";
            if(hit) {
                if(sshot2.CompareTo("ShotCoverDriveBack")==0) {
                    s+=" cover-drives off the back foot ";
                } else if(sshot2.CompareTo("ShotOnDriveBack")==0) {
                    s+=" on-drives off the back foot ";
                } else if(sshot2.CompareTo("ShotStraightDriveBack")==0) {
                    s+=" straight-drives off the back foot ";
                } else if(sshot2.CompareTo("ShotForwardDefensive")==0) {
                    s+=" plays forward defensively ";
                 } else if(sshot2.CompareTo("ShotBackfootDefensive")==0) {
                    s+=" goes back and defends ";
                } else
                    s+=SplitCamelCaps(sshot2.Remove(0,4))+"s ";

                if((r.NextDouble()>0.5) && (sshot2.CompareTo("ShotForwardDefensive")!=0) && (sshot2.CompareTo("ShotBackfootDefensive")!=0) && !edged) {
                    string[] shotTy={"mistimes","places","punches","cracks","hammers"};
                    s+=" and "+shotTy[(int)(Math.Min(shotTy.Length-1,(offBat/5f)*shotTy.Length))]+" it ";
                } else if(edged) {
                    s+=" and edges it ";
                }

                if(hitPad) {
                    s+="into the pads";
                } else if(hitBody) {
                    s+="into the body";
                }
            } else {
                if(playedShot) {
                    if(sshot2.CompareTo("ShotCoverDriveBack")==0) {
                        s+=" cover-drives off the back foot ";
                    } else if(sshot2.CompareTo("ShotOnDriveBack")==0) {
                        s+=" on-drives off the back foot ";
                    } else if(sshot2.CompareTo("ShotStraightDriveBack")==0) {
                        s+=" straight-drives off the back foot ";
                    } else if(sshot2.CompareTo("ShotForwardDefensive")==0) {
                        s+=" plays forward defensively ";
                    } else if(sshot2.CompareTo("ShotBackfootDefensive")==0) {
                        s+=" goes back and defends ";
                    } else
                        s+=SplitCamelCaps(sshot2.Remove(0,4))+"s ";
                    s+=" and misses";
                } else {
                    s+=" leaves the ball";
                }
                if(hitPad) {
                    string[] r1={"thuds into","hits","strikes","jams into"};
                    s+=", it "+r1[r.Next()%(r1.Length)]+" the pads";
                } else if(hitBody) {
                    string[] r1={"thuds into","hits","strikes","jams into"};
                    s+=", it "+r1[r.Next()%(r1.Length)]+" the body";
                }
            }

            return s;
        }

        private void UpdateField(Vector3D pos,ref BallStatistics result) {
            float xx=pos.X-Pitch.Instance(Parent).Position.X;
            float yy=pos.Y-Pitch.Instance(Parent).Position.Y;

            double radian=Math.Atan2(yy,xx);
            if(radian<0.0)
                radian+=(Math.PI*2.0);

            float a=(float)((radian/(Math.PI*2.0))*360.0);

            xx/=Field.Instance(Parent).BoundaryRadiusW;
            yy/=Field.Instance(Parent).BoundaryRadiusH;

            float dist=(float)(Math.Sqrt(xx*xx+yy*yy));

            dist/=2;
            result.Field=Parent.InningStatistics[Parent.InningNumber].FindPosition(a,dist,Parent,Parent.InningStatistics[Parent.InningNumber].prevBowler!=null && PlayerDescriptionManager.Instance.List.ContainsKey(Parent.InningStatistics[Parent.InningNumber].prevBowler) && (PlayerDescriptionManager.Instance.List[Parent.InningStatistics[Parent.InningNumber].prevBowler].Type.ToString().ToLower().IndexOf("spin")!=-1));
        }

        public void UpdateReplays() {
            if(GameObjectReplay.DoUpdate)
                Parent.WaitTimes.Add(Parent.waitTime);
            
            Ball.Instance(Parent).AddReplay();

            Parent.Stumps[0].AddReplay();
            Parent.Stumps[1].AddReplay();

            Parent.Bowler.AddReplay();
            Parent.WicketKeeper.AddReplay();
            Parent.Batsman[0].AddReplay();
            Parent.Batsman[1].AddReplay();
            Parent.Umpires[0].AddReplay();
            Parent.Umpires[1].AddReplay();

            for(int i=0;i<Parent.Fielders;i++) {
                Parent.Fielder[i].AddReplay();
            }
        }

        public Boolean BatsmanCrossed() {
            if(Parent.Batsman[0].Velocity.Y<0 || Parent.Batsman[1].Velocity.Y>0) {
                return Parent.Batsman[0].Position.Y>Parent.Batsman[1].Position.Y;
            }
            if(Parent.Batsman[0].Velocity.Y>0 || Parent.Batsman[1].Velocity.Y<0) {
                return Parent.Batsman[0].Position.Y<Parent.Batsman[1].Position.Y;
            }
            return false;
        }

        public void ShowUmpire(BallStatistics stat,Action callback=null) {
            List<string> ump=new List<string>();
            switch(stat.Result) {
                case BallStatistics.BallResult.Bye:
                    ump.Add("bye_up");
                    break;
                case BallStatistics.BallResult.LegBye:
                    ump.Add("legbye_up");
                    break;
                case BallStatistics.BallResult.Wide:
                    ump.Add("wide_up");
                    break;
                case BallStatistics.BallResult.NoBall:
                    ump.Add("noball_up");
                    break;
                case BallStatistics.BallResult.FourNoBalls:
                    ump.Add("four_up");
                    ump.Add("noball_up");
                    break;
                case BallStatistics.BallResult.FourWides:
                    ump.Add("four_up");
                    ump.Add("wide_up");
                    break;
                case BallStatistics.BallResult.NoBallBye:
                    ump.Add("bye_up");
                    break;
                case BallStatistics.BallResult.NoBallLegBye:
                    ump.Add("legbye_up");
                    break;
                case BallStatistics.BallResult.Wicket:
                    ump.Add("out_up");
                    break;
                case BallStatistics.BallResult.WideBye:
                    ump.Add("bye_up");
                    break;
            }

            if(stat.Runs==4 || (stat.Runs==5 && !this.edged)) {
                ump.Insert(0,"four_up");
            } else if(stat.Runs==6 && lastThrown==-1) {
                ump.Insert(0,"six_up");
            }

            if(!ump.Contains("noball_up") && stat.IsNoBall)
                ump.Add("noball_up");
            if(ump.Count==0) {
                if(callback!=null)
                    callback();
                return;
            }

            GameStateUmpireAnimation umpireAnimation=new GameStateUmpireAnimation(ump,null,2);
            umpireAnimation.Parent=Parent;
            Parent.State.Push(umpireAnimation);

				Action placeholder=null;
            placeholder=Game.AddModal(delegate () {
                if(umpireAnimation.IsDone) {
                    Game.RemoveModal(placeholder);
                    if(Parent.PeekIntoState==umpireAnimation)
                        Parent.State.Pop();
                    if(callback!=null)
                        callback();
                    return;
                }

                OpenGL.Init2D(true,-1,-1);
                if(!Parent.quickSim)
                    OpenGL.Clear();
                try {
                    umpireAnimation.Update(1,1);
                } catch (Exception nr) {
                    GameInstance.NOPLn(nr.StackTrace);
                }
#if !MONO_TOUCH
                if(Parent.Index==-1 && Parent.Child.Count==0)
                    OpenGL.Update();
#endif
                SDL.Update();

                OpenGL.Stop2D();
            },false);
        }

        public void Finish() {
            if(finished==true)
                return;
            finished=true;
            Ball.Instance(Parent).Stop();
            
            Parent.InningStatistics[Parent.InningNumber].Facing=ofacing;

            stat=new BallStatistics();
            stat.SpeedOffBat=offBat;
            stat.Speed=PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpeed;
            stat.ID=Parent.Batsman[facing1].Name;

            stat.Runs=runs;

            if(!hit) {
                if(hitPad || hitBody) {
                    stat.Result=BallStatistics.BallResult.LegBye;
                } else {
                    stat.Result=BallStatistics.BallResult.Bye;
                }
            } else {
                stat.Result=BallStatistics.BallResult.Default;
            }
            if(lastThrown!=-1 && BatsmanCrossed()) {
                stat.Runs+=1;
                currentFacing=(currentFacing+1)%2;
            }

            if(bounceInside) {
                if(atBound==Ball.BallState.Thrown) {
                    stat.Runs+=4;
                } else
                    stat.Runs=4;
            } else {
                if(atBound==Ball.BallState.Thrown) {
                    stat.Runs+=6;
                } else {
                    stat.Runs=6;
                }

                // Calculate distance
                Vector3D cente=Pitch.Instance(Parent).Position.Copy().Add(new Vector3D(PitchDescription.PITCH_WIDTH/2,PitchDescription.PITCH_LENGTH/2,0));
                Vector3D ballPos=Ball.Instance(Parent).Position.Copy();
                float xx=((cente.X-(ballPos.X)))/(PitchDescriptionManager.SIZE_RATIO);
                float yy=((cente.Y-(ballPos.Y)))/(PitchDescriptionManager.SIZE_RATIO);

                float dist=(float)(Math.Sqrt(xx*xx+yy*yy));
                dist/=2;
                Parent.Distance=(int)(dist);
            }
            if(isWide) {
                stat.Result=BallStatistics.BallResult.FourWides;

                stat.Runs=0;
            } else if(isNoBall) {
                if(hit || atBound==Ball.BallState.Thrown) {
                    stat.Result=BallStatistics.BallResult.NoBall;
                    stat.IsNoBall=true;
                } else {
                    stat.Result=BallStatistics.BallResult.FourNoBalls;
                    stat.IsNoBall=true;
                    stat.Runs=0;
                }
            }
            stat.Batsman=Parent.Batsman[ofacing].Name;
            stat.Shot=sshot;
            stat.Intro=Parent.Bowler.Name+" to "+Parent.Batsman[ofacing].Name+": "+UpdateIntro();
            UpdateField(Ball.Instance(Parent).Position,ref stat);

            ShowUmpire(stat,delegate () {
                Vector3D poss=Ball.Instance(Parent).Position.Copy();
                poss.Z=0;

                Ball.Instance(Parent).Distance=1;
                if ((OptionsManager.Instance.CommentaryVolume>0.1) && (SoundManager.Instance.AnyQueued))
                    SoundManager.Instance.ClearQueue();
                Ball.Instance(Parent).Velocity = initialVel.Copy();
                Parent.InningStatistics[Parent.InningNumber].AddBall(stat,ofacing,Parent.Mode==GameInstance.GameMode.Test?0.975f:0.5f,Parent,prevState);

                if(Ball.Instance(Parent).State==Ball.BallState.Thrown) {
                    // Run was scored,so fix the ending position
                    Parent.InningStatistics[Parent.InningNumber].Facing=currentFacing;
                }

                bool quickSim=Parent.QuickSim;
                SwitchState(true,new GameStateChooseDelivery());

                if(OptionsManager.Instance.AutoReplay && !quickSim && !Parent.SimulateFromStart) {
                    GameStateReplay ph=new GameStateReplay(stat,prevState);
                    ph.Parent=Parent;
                    
                    Parent.State.Push(ph);
                }
            });
        }


        #region implemented abstract members of GameState

        public static Vector3D scale=new Vector3D(-1f,-1f,1f);

        public override void BeforeInput() {
            atBound=Ball.Instance(Parent).State;
            bounceInside=Ball.Instance(Parent).Bounced;
            
            float wakeup=1.0f*((TeamManager.Instance.IsNeutral(Parent))?(0.5f+((((float)r.NextDouble()))*0.5f)):(TeamManager.Instance.IsHomeTeam(Parent.BowlingTeam, Parent))?1.0f:(((float)r.NextDouble())*0.25f));
            if (!Parent.QuickSim)
            {
                if (TeamManager.Instance.IsHomeTeam(Parent.BattingTeam, Parent))
                    SDL.PlaySound("crowd_cheer_0"+((1+Cricket.Resources.Maths.Random.Rand.Next()%SDL.GetCountOfResources("crowd_cheer_0"))).ToString(),wakeup,0,-1,1);
                else
                    SDL.PlaySound("crowd_boo_0"+((1+Cricket.Resources.Maths.Random.Rand.Next()%SDL.GetCountOfResources("crowd_boo_0"))).ToString(),wakeup,0,-1,1);
            }
            startMeasure=DateTime.Now;
            currentFacing=Parent.InningStatistics[Parent.InningNumber].Facing;
            Parent.InningStatistics[Parent.InningNumber].Facing=ofacing;
            initialVel=Ball.Instance(Parent).Velocity.Copy();
            Parent.Bowler.IgnoreSwitch=true;
            Parent.Bowler.Animation="pose";
            Parent.Bowler.RepeatAnimation=true;
            Parent.Bowler.IgnoreSwitch=false;

            firstRun=false;
            timer=DateTime.Now;
        }

        public override void UpdateInput(float ms) {
            TimeManager.Instance.Time(Parent, (TimeManager.Instance.Time(Parent)+(GameInstance.TIME_UPDATE*40*(ms/1000))));
            Parent.InningStatistics[Parent.InningNumber].UpdateTime(GameInstance.TIME_UPDATE*40*(ms/1000));
            if(DateTime.Now.Subtract(startMeasure).TotalSeconds>=15 || (!bounceInside && !IsPointInsideEllipse(Ball.Instance(Parent).Position.X,Ball.Instance(Parent).Position.Y,Parent.PitchDescription.BoundarySizeW+250,Parent.PitchDescription.BoundarySizeH+250,Pitch.Instance(Parent).Position.X+PitchDescription.PITCH_WIDTH/2,Pitch.Instance(Parent).Position.Y+PitchDescription.PITCH_LENGTH/2)) || SDL.KeyPressed || SDL.MouseClicked) {
                SDL.Clear();
                Finish();
                return;
            }

            if(Parent.InningNumber>Parent.InningStatistics.Length-1 || Parent.InningStatistics[Parent.InningNumber]==null) {
                Parent.RemoveState();
                return;
            }
            Ball.Instance(Parent).WasBoundary=true;
            Ball.Instance(Parent).WasSix=!bounceInside;
            if(GameObjectReplay.DoUpdate)
                Parent.WaitTimes.Add(Parent.waitTime);
            Ball.Instance(Parent).AddReplay();

            Parent.Bowler.AddReplay();
            Parent.WicketKeeper.AddReplay();
            Parent.Batsman[0].AddReplay();
            Parent.Batsman[1].AddReplay();
            Parent.Stumps[0].AddReplay();
            Parent.Stumps[1].AddReplay();

            Parent.Umpires[0].Update(ms,false);
            Parent.Umpires[1].Update(ms,false);

            for(int i=0;i<Parent.Fielders;i++) {
                Parent.Fielder[i].Update(ms,false);
            }

            for(int i=0;i<Parent.Fielders;i++) {
                Parent.Fielder[i].AddReplay();
            }

            Vector3D centre=Pitch.Instance(Parent).Position.Copy();
            centre.X+=PitchDescription.PITCH_WIDTH/2;
            centre.Y+=PitchDescription.PITCH_LENGTH/2;

            Vector3D ballp=Ball.Instance(Parent).Position.Copy();
            float ballVel=Ball.Instance(Parent).Velocity.Length()*ms;

            bool ret=!IsPointInsideEllipse(ballp.X,ballp.Y,Parent.PitchDescription.BoundarySizeW + 50.0f - ballVel+0, Parent.PitchDescription.BoundarySizeH + 50.0f - ballVel+0, centre.X, centre.Y);

            bool isBehindBoundary = IsPointInsideEllipse(ballp.X,ballp.Y,Parent.PitchDescription.BoundarySizeW, Parent.PitchDescription.BoundarySizeH, centre.X, centre.Y);

            if(this.Parent.Mode!=GameInstance.GameMode.Test) {
                Ball.Instance(Parent).Update(false,ms,Parent.InningStatistics[Parent.InningNumber].Over.Count,PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).BattingHand,Parent.Stumps[0].Position,true,Parent.IsFlipped,0,GameInstance.GameMode.None,Parent);
            } else {
                Ball.Instance(Parent).UpdateTest(false,ms,Parent.BallAge,Parent.Day,PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).BattingHand,Parent.Stumps[0].Position,true,Parent.IsFlipped,0,Parent);
            }
            UpdateReplays();
            ballp=Ball.Instance(Parent).Position.Copy();


            float xx=(ballp.X-centre.X);
            float yy=(ballp.Y-centre.Y);
            xx/=(Field.Instance(Parent).BoundaryRadiusW);
            yy/=(Field.Instance(Parent).BoundaryRadiusH);

            float dist=(float)(Math.Sqrt(xx*xx+yy*yy));

            if(!this.bounceBack2 && this.bounceBack && isBehindBoundary && Ball.Instance(Parent).Position.Z<=1.0f){
                // Rebound and hit off boundary
                    this.bounceBack2=true;

                    ballp.Z=0;
                    float currSpeed= Ball.Instance(Parent).Velocity.Length();
                    Ball.Instance(Parent).Velocity.Z=currSpeed*.125f;
                    // Give velocity forward
                    Vector3D fwdVel = Ball.Instance(Parent).Velocity.Normalize().Multiply(currSpeed*-0.5f);
                    Ball.Instance(Parent).Velocity=Ball.Instance(Parent).Velocity.Add(fwdVel);
            }

            if(this.IsPointInsideEllipse(ballp.X,ballp.Y,Field.Instance(Parent).BoundaryRadiusW+70.0f-ballVel, Field.Instance(Parent).BoundaryRadiusH + 70.0f - ballVel, centre.X, centre.Y) && !bounceBack && ballp.Z<10){
                this.canBounceBack = true;
            }

            if(!this.didRebound && !this.backInside && IsPointInsideEllipse(ballp.X,ballp.Y,Field.Instance(Parent).BoundaryRadiusW+70.0f-ballVel, Field.Instance(Parent).BoundaryRadiusH + 70.0f - ballVel, centre.X, centre.Y) && Ball.Instance(Parent).Position.Z<10){
                Vector3D normal = new Vector3D(ballp.X-centre.X,ballp.Y-centre.Y,0).Normalize();
                Vector3D ballVell = Ball.Instance(Parent).Velocity.Copy();
                    // Recalculate velocity
                    Vector3D ballVel_ =  ballVell.Sub(normal.Multiply(Vector3D.Dot(normal,ballVell,false)*2.0f));
                    ballVel_ = ballVel_.Multiply(-1.0f);
                    Ball.Instance(Parent).Velocity = ballVel_;
                // Rebound and go back inside
                    this.didRebound=true;
            }

            if((this.IsPointInsideEllipse(ballp.X,ballp.Y,Field.Instance(Parent).BoundaryRadiusW+70.0f-ballVel, Field.Instance(Parent).BoundaryRadiusH + 70.0f - ballVel, centre.X, centre.Y))){
                this.backInside = true;
            }
            
            if(canBounceBack && !IsPointInsideEllipse(ballp.X, ballp.Y, Field.Instance(Parent).BoundaryRadiusW+70.0f-ballVel, Field.Instance(Parent).BoundaryRadiusH + 70.0f - ballVel, centre.X, centre.Y) && !bounceBack && ballp.Z<10) {
                bounceBack=true;
                ballp.Z=0;
                Vector3D ph=centre.Sub(ballp).Normalize().Multiply(1);
                float chance=0.50f;
                if(!this.IsPointInsideEllipse(ballp.X, ballp.Y, Field.Instance(Parent).BoundaryRadiusW+70.0f-ballVel, Field.Instance(Parent).BoundaryRadiusH + 70.0f - ballVel, centre.X, centre.Y) ){
                    // The ball is out of way in front of boundary . put inside read of boundary
                    for(int x = 0; !IsPointInsideEllipse(Ball.Instance(Parent).Position.X, Ball.Instance(Parent).Position.Y,  Field.Instance(Parent).BoundaryRadiusW+70.0f-ballVel, Field.Instance(Parent).BoundaryRadiusH + 70.0f - ballVel, centre.X, centre.Y) && x<70; x++){
                        Ball.Instance(Parent).Position.X -= Ball.Instance(Parent).Velocity.X;
                        Ball.Instance(Parent).Position.Y -= Ball.Instance(Parent).Velocity.Y;
                    }
                    up=true;
                    ph.Z=1*Ball.Instance(Parent).Velocity.Length()*0.125f;
                    Ball.Instance(Parent).Bounced=true;

                }
                Ball.Instance(Parent).Velocity=ph.Multiply(chance*Ball.Instance(Parent).Velocity.Length()*0.4f);
                if(Ball.Instance(Parent).Velocity.Length()>1.5f) {
                    Ball.Instance(Parent).Velocity=Ball.Instance(Parent).Velocity.Normalize().Multiply(1.5f);
                }

            }

            if((IsPointInsideEllipse(ballp.X,ballp.Y,Parent.PitchDescription.BoundarySizeW, Parent.PitchDescription.BoundarySizeH, centre.X, centre.Y) && bounceBack) ||
                (!IsPointInsideEllipse(ballp.X,ballp.Y,Parent.PitchDescription.BoundarySizeW+75.0f, Parent.PitchDescription.BoundarySizeH+75.0f, centre.X, centre.Y) || Parent.IsSummary || Ball.Instance(Parent).State==Ball.BallState.AtRest || Ball.Instance(Parent).State==Ball.BallState.Held)) {
                if(Ball.Instance(Parent).Bounced || Ball.Instance(Parent).Velocity.Length()<0.1f) {
                    if(Parent.PeekIntoState.GetType()!=typeof(GameStateUmpireAnimation)) {  
                        Finish();
                    }
                }
            }

            RenderCursor();

				
                RenderBack(ms);
           
        }
       #endregion
    }
}
