/*
 * Draws a batting scorecard for one innings, taken from Parent.InningStatistics at the index iIdx,
 * with arrow buttons that step between the innings played so far. ProcessInput runs first, setting
 * iIdx to the latest non-null innings and building the buttons through CreateMenu. After that it
 * handles the arrows and an ESC callback that picks the next game state from the current state
 * stack. ProcessVisual measures every column, then draws the header, a row per batter (batting
 * order first, then the rest of the team) and summary boxes for overs, score and extras. Show
 * wraps the same drawing in a modal that plays a sound once and closes through an ad callback on a
 * tap or after 15 seconds.
 */
using System;
using System.Collections.Generic;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Resources.Fonts;
using GameEngine.Resources.Sound;
using OpenTK.Graphics.ES11;
using Utility.Graphics;
using Utility.Input;
namespace Cricket.Main {[Serializable]public class GameStateBatsmanScorecard:GameStateMenu {int iIdx=-1;
DateTime start;
public bool running=true;
/// <summary>
/// When set, and no end-of-match or match-state screen is on the stack, ESC replaces this state
/// with a new GameStateChooseBowler.
/// </summary>
bool choose;
/// <summary>
/// In-game mode adds the innings arrows in CreateMenu and a BACK label in the header, and makes ESC
/// simply pop this state.
/// </summary>
public bool ingame=false;
/// <summary>
/// Set when the object is created; Show's modal closes itself 15 seconds after this moment, not 15
/// seconds after Show is called.
/// </summary>
public DateTime time=DateTime.Now;
/// <summary>
/// The constructor sets firstRun so that the first ProcessInput picks the innings. Show does
/// nothing in QuickSim; otherwise it sets both modal flags and registers a frame callback with
/// Game.AddModal.
/// </summary>
public bool modal=false;public bool isModal=false;public GameStateBatsmanScorecard(bool c,bool i=false):base() {allowInHeader=true;enterAnimate=false;shouldAnimate=false;start=DateTime.Now;firstRun=true;ingame=i;choose=c;}public void Show(){if(Parent.QuickSim)return;isModal=true;modal=true;bool first=true;
SDL.Clear(false,300);
// Runs the first-run setup at once so that iIdx and the buttons exist before the first modal frame
// calls ProcessVisual.
if(firstRun) {ProcessInput(2);
}OpenGL.state=null;Action modalAction=null;modalAction=Game.AddModal(()=>{OpenGL.Init2D(true,-1,-1);OpenGL.Clear();ProcessVisual(2,2);if(first) {if(OptionsManager.Instance.SoundVolume>0.01) {SoundManager.Instance.PlaySound("sounds"+Game.PATH_SEPARATOR+"alarm.ogg",OptionsManager.Instance.SoundVolume,false);
}first=false;}SDL.Update();OpenGL.Update();OpenGL.Stop2D();if(SDL.LeftButton||(DateTime.Now-time).TotalSeconds>=15){
CricketHeroesAndroid.MainActivity.Instance.ShowAds(()=>{Game.RemoveModal(modalAction);
},12,true);}},false);}public override void CreateMenu(bool onlyList=false){int totalNumberOfInnings=Parent.InningNumber;for(;totalNumberOfInnings>=Parent.InningStatistics.Length;totalNumberOfInnings--);
// Walks back over null entries to the last recorded innings, stopping at 0. Example: InningNumber
// 3 with a 2-long array gives 1, and if entry 1 is null it gives 0.
for(;totalNumberOfInnings>0&&Parent.InningStatistics[totalNumberOfInnings]==null;totalNumberOfInnings--);
// In split mode with SplitCount above 0, the upper bound is forced to 1 whatever the array holds.
if(Parent.IsSplit&&Parent.SplitCount>0) {totalNumberOfInnings=1;
}string teamName=null;
// Rebuilds the option list on each call, so stepping innings refreshes the arrows. The flags
// iIdx>0 and iIdx<total sit beside option indices 0 and 1, which ProcessInput handles as previous
// and next.
if(iIdx!=-1) {teamName=Parent.InningStatistics[iIdx].Team1;
}_option=new List<MenuOption>();if(totalNumberOfInnings>0&&ingame) {AddMultioptionButton(155,8,OpenGL.INNER_WIDTH-190+35,UIHeader.HEADER_HEIGHT-8,0,iIdx>0,1,iIdx<totalNumberOfInnings,null,null,null,9999);}}public override void ProcessInput(float ms){
// Repeats CreateMenu's clamp-and-skip-null computation, so the two bounds agree.
int totalNumberOfInnings=Parent.InningNumber;for(;totalNumberOfInnings>=Parent.InningStatistics.Length;totalNumberOfInnings--);
for(;totalNumberOfInnings>0&&Parent.InningStatistics[totalNumberOfInnings]==null;totalNumberOfInnings--);
// maxIndex keeps the unsplit bound, so the first run opens on the latest recorded innings even
// when split mode later caps stepping at 1.
int maxIndex=totalNumberOfInnings;if(Parent.IsSplit&&Parent.SplitCount>0) {totalNumberOfInnings=1;
}if(firstRun) {iIdx=maxIndex;CreateMenu();firstRun=false;}UpdateOptionIndex();
// The ESC callback decides where to go by looking at the whole state stack.
ProcessESC(true,null,()=>{bool isGameStateEndOfMatch=false;
// The flag is set if any stacked state is exactly GameStateEndOfMatch or GameStateMatchState;
// subclasses do not count because of the exact type comparison.
GameState[] statstates=Parent.State.ToArray();for(int i=0;i<statstates.Length;i++) {if(statstates[i].GetType()==typeof(GameStateEndOfMatch)||statstates[i].GetType()==typeof(GameStateMatchState)) {isGameStateEndOfMatch=true;}}
// The state is removed before the new GameStateChooseBowler is pushed, and its Parent is set
// before the push.
if(choose&&!isGameStateEndOfMatch) {Parent.RemoveState();GameState nextState=new GameStateChooseBowler();nextState.Parent=Parent;Parent.State.Push(nextState);
} else {bool isGameStateModal=false;for(int i=0;i<statstates.Length;i++) {if(statstates[i].GetType().IsSubclassOf(typeof(GameStateMenu))) {isGameStateModal=true;} }
// Precedence groups this as (more than two states and a GameStateMenu subclass present) or end of
// match. Either case pops this state. Otherwise in-game pops it too, and the remaining case
// switches to a new GameStateChooseBowler.
if(statstates.Length>2&&isGameStateModal||isGameStateEndOfMatch) {Parent.RemoveState();} else {if(ingame) {Parent.RemoveState();} else {SwitchState(true,new GameStateChooseBowler());}}}});
// A click on option 0 or 1 moves one innings back or forward within 0..total and rebuilds the
// buttons so their enabled flags match.
if(SDL.LeftButton&&_index!=-1) {
SDL.Clear(false,300);if(_index==0) {
if(iIdx>0) {iIdx--;CreateMenu();}}else if(_index==1) {
if(iIdx<totalNumberOfInnings) {iIdx++;CreateMenu();}}
}}public override void ProcessVisual(float ms,float ms2){
// Three early exits come before any scorecard drawing. A faded-in modal that is no longer flagged
// swipes in; while Parent has children or a set Index, only the simulation is rendered; a
// non-modal screen with another state type on top swipes in.
if(fadedIn&&!modal&&isModal) {ModalSwipeIn(()=>{GameState.RenderSwiped("swipe",false);},"swipe",true,false);return;}
else if(Parent.Child.Count>0||Parent.Index!=-1) {OpenGL.PushState(Parent.simulation);Parent.simulation.Render(ms);OpenGL.PopState();return;}else if(!modal&&Parent.State.Count>0&&Parent.PeekIntoState.GetType()!=typeof(GameStateBatsmanScorecard)) {ModalSwipeIn(()=>{GameState.RenderSwiped("swipe",false);},"swipe",true,false);return;}
// The background is drawn before the checks that may skip the scorecard.
BackgroundManager.Instance.Draw(this,true);if(!modal&&Parent.State.Count>0&&Parent.PeekIntoState.GetType()!=typeof(GameStateBatsmanScorecard)) {return;}
// No innings is chosen yet. Past this point the in-progress over is appended to Over for the
// length of the draw and removed near the end, so the OVERS summary includes it. Both steps must
// stay paired.
if(iIdx==-1) {return;
}if(Parent.InningStatistics[iIdx].CurrentOver!=null) Parent.InningStatistics[iIdx].Over.Add(Parent.InningStatistics[iIdx].CurrentOver);int totalNumberOfInnings=Parent.InningNumber;for(;totalNumberOfInnings>=Parent.InningStatistics.Length;totalNumberOfInnings--);
for(;totalNumberOfInnings>0&&Parent.InningStatistics[totalNumberOfInnings]==null;totalNumberOfInnings--);
// Next, the header shows the batting team's name; its BACK action calls ForceESC, which runs the
// ESC callback set up in ProcessInput.
if(Parent.IsSplit&&Parent.SplitCount>0) {totalNumberOfInnings=1;
}Font[] f=new Font[] {Theme.DefaultFont,Theme.DefaultFont75,Theme.DefaultFont75 };Team batted=TeamManager.Instance.TeamList[Parent.InningStatistics[iIdx].Team1];string teamName=Parent.InningStatistics[iIdx].Team1;Colour c=new Colour(0.05f,0.31f,0.38f,0.6f);UIHeaderManager.Instance.ShowHeader(teamName,true,ingame?"BACK":null,true,()=>{ForceESC();}, null, false, null, GameState.AnimatingOut);
// totalLength is the largest number of '|'-separated parts in any HowOut among players who faced a
// ball or have a HowOut. An empty HowOut still splits into one part, so the value is at least 1
// once anyone qualifies.
System.Drawing.Size s=f[0].Measure("A");int longestExtra=0;int longestWickets=0;int longestRuns=0;int longestFours=0;int longestSix=0;int longestSnR=0;int longestExtraTotal=0;List<int> extraWith=new List<int>();int totalLength=0;for(int i=0;i<batted.Players.Count;i++) {if(Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].Balls>0||Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].HowOut.Length>0) {int len=Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].HowOut.Split('|').Length;if(len>totalLength) {totalLength=len;}}}
// Names of several words are shortened to the first initial plus the remaining words, for example
// "Ann Lee Smith" becomes "A Lee Smith".
for(int i=0;i<batted.Players.Count;i++) {string drawName=batted.Players[i];string[] nameSplit=drawName.Split(' ');if(nameSplit.Length>1) {drawName=nameSplit[0][0].ToString();for(int j=1;j<nameSplit.Length;j++) {drawName+=" "+nameSplit[j];}}
// The batter on strike gets a trailing "*": Batter1 when Facing is 0, Batter2 when Facing is 1.
if(Parent.InningStatistics[iIdx].Facing==0&&Parent.InningStatistics[iIdx].Batter1.CompareTo(batted.Players[i])==0) {drawName+="*";
} else if(Parent.InningStatistics[iIdx].Facing==1&&Parent.InningStatistics[iIdx].Batter2.CompareTo(batted.Players[i])==0) {drawName+="*";
}if(f[0].Measure(drawName).Width>longestExtraTotal) {longestExtraTotal=f[0].Measure(drawName).Width;}
// HowOut parts are right-aligned into shared slots: slot = totalLength - parts + j. With
// totalLength 3, a two-part entry fills slots 1 and 2. extraWith grows to hold each slot's widest
// part, and each entry's total width adds 10 px between parts.
if(Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].Balls>0||Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].HowOut.Length>0) {string[] batterExtraSplit=Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].HowOut.Split('|');int longLengthExtra=0;for(int j=0;j<batterExtraSplit.Length;j++) {s=f[0].Measure(batterExtraSplit[j]);longLengthExtra+=s.Width;int idx=(totalLength-batterExtraSplit.Length)+j;while(extraWith.Count<=idx) extraWith.Add(0);if(s.Width>extraWith[idx]) extraWith[idx]=s.Width;if(j<batterExtraSplit.Length-1) longLengthExtra+=10;}
// longestWickets takes the widest Balls figure, and it is later used as the gap to the left of the
// 6s column.
if(longLengthExtra>longestExtra) {longestExtra=longLengthExtra;}s=f[0].Measure(Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].Balls.ToString());if(s.Width>longestWickets) {longestWickets=s.Width;}
s=f[0].Measure(Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].Runs.ToString());if(s.Width>longestRuns) {longestRuns=s.Width;}
s=f[0].Measure(Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].Sixes.ToString());if(s.Width>longestSix) {longestSix=s.Width;}
s=f[0].Measure(Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].Fours.ToString());if(s.Width>longestFours) {longestFours=s.Width;}
// Strike rate is runs*100/balls to two decimals, for example 45 off 30 gives "150.00", and "0"
// when no balls were faced.
s=f[0].Measure((Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].Balls>0?(Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].Runs*100f/Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].Balls).ToString("f2"):"0"));if(s.Width>longestSnR) {longestSnR=s.Width;}
}}
// Every numeric column is at least three "0" widths wide, so columns do not shift as counts reach
// three digits.
longestWickets=Math.Max(longestWickets,3*f[0].Measure("0").Width);
longestRuns=Math.Max(longestRuns,3*f[0].Measure("0").Width);
longestSix=Math.Max(longestSix,3*f[0].Measure("0").Width);
longestFours=Math.Max(longestFours,3*f[0].Measure("0").Width);
// The 5 px translate is undone by the two -5 translates before the summary boxes and the +5 after
// them, so the frame ends with no net offset.
longestSnR=Math.Max(longestSnR,3*f[0].Measure("0").Width);int yy=0;GL.Translate(0,5,0);List<string> drawnNames=new List<string>();
// rowSize is the horizontal gap between numeric columns; yBot is the y of the column-title row.
int rowSize=20;int yBot=60;
OpenGL.SetColour(System.Drawing.Color.Yellow);
// Titles are right-aligned, stepping left from INNER_WIDTH-27. Each step subtracts one of the
// measured widths plus rowSize, in the same order the cells use.
f[0].Render(OpenGL.INNER_WIDTH-5-22-f[0].Measure("S/R").Width,yBot+3,"S/R");
f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-f[0].Measure("6s").Width,yBot+3,"6s");
f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-f[0].Measure("4s").Width,yBot+3,"4s");
f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-f[0].Measure("B").Width,yBot+3,"B");
f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-longestSix-rowSize-f[0].Measure("R").Width,yBot+3,"R");
// The HowOut block is centred between the end of the name column (15 + widest name + 10) and the
// left edge of the numeric columns, by subtracting half of longestExtra from the midpoint.
// rowTextHeight reuses the last measured size.
int centerStart=15+longestExtraTotal+10;int centerEnd=OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-longestSix-rowSize-longestFours-rowSize;int extraCenter=(centerStart+centerEnd)/2-longestExtra/2;int rowTextHeight=s.Height;int a=0;for(int i=0;i<Parent.InningStatistics[iIdx].BattingOrder.Count;i++) {if(Parent.InningStatistics[iIdx].BattingOrder[i].Length>0) {
string name=Parent.InningStatistics[iIdx].BattingOrder[i];
// drawnNames skips repeated batting-order entries. Row height is capped so 11 rows fit: for
// example INNER_HEIGHT 480 gives (480-105)/11 = 34 by integer division.
if(!drawnNames.Contains(name)) {int height=Math.Min(rowTextHeight+20, (OpenGL.INNER_HEIGHT-40-40-25)/11);
// Rows alternate background by parity. Row a spans from yBot+2+a*height to yBot+(a+1)*height.
if(a%2==0) {UICore.DrawRowAlternate(20,yBot+2+height+(a-1)*height,OpenGL.INNER_WIDTH-20,yBot+height+(a)*height);} else {UICore.DrawRowPrimary(20,yBot+2+height+(a-1)*height,OpenGL.INNER_WIDTH-20,yBot+height+(a)*height);}
GL.Translate(15,0,0);
string drawingThis=name;
drawnNames.Add(drawingThis);
string[] nameSplit=name.Split(' ');
if(nameSplit.Length>1) {name=nameSplit[0][0].ToString();for(int j=1;j<nameSplit.Length;j++) {name+=" "+nameSplit[j];}}
if(Parent.InningStatistics[iIdx].Facing==0&&Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0) {name+="*";
} else if(Parent.InningStatistics[iIdx].Facing==1&&Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0) {name+="*";
}OpenGL.Color3(0, 0, 0);yBot-=5;f[0].Render(14,yBot+height+a*height-2,name);f[0].Render(16,yBot+height+a*height-2,name);f[0].Render(15,yBot+height+a*height-1-2,name);f[0].Render(15,yBot+height+a*height+1-2,name);
// Yellow marks either current batter, or anyone with balls faced and an empty HowOut; && binds
// before ||. Everyone else is white.
if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}f[0].Render(15,yBot+height+a*height-2,name);GL.Translate(-15,0,0);
// Numeric cells and HowOut are drawn only for players who faced a ball or have a HowOut; others
// get a name-only row.
if(Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0||Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut.Length>0) {
string dat=Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0?(Parent.InningStatistics[iIdx].Batsman[drawingThis].Runs*100f/Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls).ToString("f2"):"0";
s=f[0].Measure(dat);
// Each numeric cell uses the same outline-then-colour pattern. Here the S/R cell is yellow only
// for the two current batters, without the not-out clause.
OpenGL.Color3(0, 0, 0);f[0].Render(OpenGL.INNER_WIDTH-5-22-s.Width-1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-s.Width+1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-s.Width,yBot+height+a*height-1-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-s.Width,yBot+height+a*height+1-2,dat);if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}f[0].Render(OpenGL.INNER_WIDTH-5-22-s.Width,yBot+height+a*height-2,dat);dat=Parent.InningStatistics[iIdx].Batsman[drawingThis].Sixes.ToString();
s=f[0].Measure(dat);
OpenGL.Color3(0, 0, 0);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-s.Width-1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-s.Width+1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-s.Width,yBot+height+a*height-1-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-s.Width,yBot+height+a*height+1-2,dat);if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-s.Width,yBot+height+a*height-2,dat);dat=Parent.InningStatistics[iIdx].Batsman[drawingThis].Fours.ToString();
s=f[0].Measure(dat);
OpenGL.Color3(0, 0, 0);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-s.Width-1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-s.Width+1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-s.Width,yBot+height+a*height-1-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-s.Width,yBot+height+a*height+1-2,dat);if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-s.Width,yBot+height+a*height-2,dat);dat=Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls.ToString();
s=f[0].Measure(dat);
OpenGL.Color3(0, 0, 0);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-s.Width-1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-s.Width+1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-s.Width,yBot+height+a*height-1-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-s.Width,yBot+height+a*height+1-2,dat);if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-s.Width,yBot+height+a*height-2,dat);dat=Parent.InningStatistics[iIdx].Batsman[drawingThis].Runs.ToString();if(Parent.InningStatistics[iIdx].Batsman[drawingThis].Runs==0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {dat="0";
}s=f[0].Measure(dat);
OpenGL.Color3(0, 0, 0);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-longestSix-rowSize-s.Width-1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-longestSix-rowSize-s.Width+1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-longestSix-rowSize-s.Width,yBot+height+a*height-1-2,dat);f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-longestSix-rowSize-s.Width,yBot+height+a*height+1-2,dat);if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}f[0].Render(OpenGL.INNER_WIDTH-5-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-longestSix-rowSize-s.Width,yBot+height+a*height-2,dat);
// HowOut text is yellow only for the two current batters.
string[] extraSplit=Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut.Split('|');if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}int xOffset=0;
// Skips the slots this entry does not fill so its parts line up under longer entries. Example:
// totalLength 3 and two parts start after slot 0's width plus 10.
for(int k=0;k<totalLength-extraSplit.Length;k++) xOffset+=(extraWith[k]+10);
// f[2] is the smaller DefaultFont75, and each part moves xOffset on by its slot width plus 10.
for(int k=0;k<extraSplit.Length;k++) {f[2].Render(extraCenter+xOffset,yBot+height+a*height-2,extraSplit[k]);xOffset+=(extraWith[(totalLength-extraSplit.Length)+k]+10);}
yy=(yBot+height+(a)*height-2);
}yBot+=5;a++;}}}
// Team players missing from BattingOrder are listed after it. The break at a>10 limits the table
// to 11 rows, but only within this loop.
for(int i=0;i<batted.Players.Count;i++) {if(a>10) { break; }
// Row height and backgrounds match the batting-order rows.
string drawingThis=batted.Players[i];if(!Parent.InningStatistics[iIdx].BattingOrder.Contains(drawingThis)) {int height=Math.Min(rowTextHeight+20, (OpenGL.INNER_HEIGHT-40-40-25)/11);
if(a%2==0) {UICore.DrawRowAlternate(20,yBot+2+height+(a-1)*height,OpenGL.INNER_WIDTH-20,yBot+height+(a)*height);} else {UICore.DrawRowPrimary(20,yBot+2+height+(a-1)*height,OpenGL.INNER_WIDTH-20,yBot+height+(a)*height);}
GL.Translate(15,0,0);
drawnNames.Add(drawingThis);
string drawName=drawingThis;
string[] nameSplit=drawingThis.Split(' ');
if(nameSplit.Length>1) {drawName=nameSplit[0][0].ToString();for(int j=1;j<nameSplit.Length;j++) {drawName+=" "+nameSplit[j];}}
if(Parent.InningStatistics[iIdx].Facing==0&&Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0) {drawName+="*";
} else if(Parent.InningStatistics[iIdx].Facing==1&&Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0) {drawName+="*";
}OpenGL.Color3(0, 0, 0);yBot-=5;f[0].Render(15,yBot+height+a*height-2,drawName);
if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}f[0].Render(15,yBot+height+a*height-2,drawName);GL.Translate(-15,0,0);
if(Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0||Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut.Length>0) {
// Strike rate here uses integer division with no decimals (45 off 30 gives "150"). Cells in this
// loop align to INNER_WIDTH-22, 5 px right of the first loop's columns.
string dat=((Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].Balls>0?Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].Runs*100/Parent.InningStatistics[iIdx].Batsman[batted.Players[i]].Balls:0)).ToString();
s=f[0].Measure(dat);
OpenGL.Color3(0, 0, 0);f[0].Render(OpenGL.INNER_WIDTH-22-s.Width-1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-s.Width+1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-s.Width,yBot+height+a*height-1-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-s.Width,yBot+height+a*height+1-2,dat);if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}f[0].Render(OpenGL.INNER_WIDTH-22-s.Width,yBot+height+a*height-2,dat);dat=Parent.InningStatistics[iIdx].Batsman[drawingThis].Sixes.ToString();
s=f[0].Measure(dat);
OpenGL.Color3(0, 0, 0);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-s.Width-1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-s.Width+1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-s.Width,yBot+height+a*height-1-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-s.Width,yBot+height+a*height+1-2,dat);if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-s.Width,yBot+height+a*height-2,dat);dat=Parent.InningStatistics[iIdx].Batsman[drawingThis].Fours.ToString();
s=f[0].Measure(dat);
OpenGL.Color3(0, 0, 0);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-s.Width-1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-s.Width+1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-s.Width,yBot+height+a*height-1-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-s.Width,yBot+height+a*height+1-2,dat);if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-s.Width,yBot+height+a*height-2,dat);dat=Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls.ToString();
s=f[0].Measure(dat);
OpenGL.Color3(0, 0, 0);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-s.Width-1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-s.Width+1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-s.Width,yBot+height+a*height-1-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-s.Width,yBot+height+a*height+1-2,dat);if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-s.Width,yBot+height+a*height-2,dat);dat=Parent.InningStatistics[iIdx].Batsman[drawingThis].Runs.ToString();
s=f[0].Measure(dat);
OpenGL.Color3(0, 0, 0);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-longestSix-rowSize-s.Width-1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-longestSix-rowSize-s.Width+1,yBot+height+a*height-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-longestSix-rowSize-s.Width,yBot+height+a*height-1-2,dat);f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-longestSix-rowSize-s.Width,yBot+height+a*height+1-2,dat);if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}f[0].Render(OpenGL.INNER_WIDTH-22-longestSnR-rowSize-longestWickets-rowSize-longestRuns-rowSize-longestSix-rowSize-s.Width,yBot+height+a*height-2,dat);
// HowOut colour here includes the not-out clause, unlike the first loop.
string[] extraSplit=Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut.Split('|');if(Parent.InningStatistics[iIdx].Batter1.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batter2.CompareTo(drawingThis)==0||Parent.InningStatistics[iIdx].Batsman[drawingThis].Balls>0&&String.IsNullOrEmpty(Parent.InningStatistics[iIdx].Batsman[drawingThis].HowOut)) {OpenGL.Color3(0.75f, 0.75f, 0.0f);} else {OpenGL.SetColour(System.Drawing.Color.White);}int xOffset=0;
for(int k=0;k<totalLength-extraSplit.Length;k++) xOffset+=(extraWith[k]+10);
for(int k=0;k<extraSplit.Length;k++) {f[2].Render(extraCenter+xOffset,yBot+height+a*height-2,extraSplit[k]);xOffset+=(extraWith[(totalLength-extraSplit.Length)+k]+10);}
}yBot+=5;a++;}}
// The two -5 translates cancel the +5 from the start and shift the summary boxes up 5 px until the
// +5 that follows them.
GL.Disable(All.Blend);GL.Translate(0,-5,0);GL.Translate(0,-5,0);
// The OVERS box sits bottom-left and is sized to its text; Summary(-1) sees the in-progress over
// appended earlier.
OpenGL.SetColour(System.Drawing.Color.White);GL.Disable(All.Blend);string k1="OVERS "+Parent.InningStatistics[iIdx].Summary(-1);UICore.DrawWindow(20,OpenGL.INNER_HEIGHT-15-s.Height,30+f[0].Measure(k1).Width,OpenGL.INNER_HEIGHT-10,null);OpenGL.SetColour(System.Drawing.Color.Yellow);f[0].Render(25,OpenGL.INNER_HEIGHT-14,k1);
// The SCORE box, runs/wickets, is right-aligned 20 px from the edge.
k1="SCORE "+Parent.InningStatistics[iIdx].Runs.ToString()+"/"+Parent.InningStatistics[iIdx].Wickets.ToString();UICore.DrawWindow(OpenGL.INNER_WIDTH-20-f[0].Measure(k1).Width-10,OpenGL.INNER_HEIGHT-15-s.Height,OpenGL.INNER_WIDTH-20,OpenGL.INNER_HEIGHT-10,null);OpenGL.SetColour(System.Drawing.Color.Yellow);f[0].Render(OpenGL.INNER_WIDTH-20-f[0].Measure(k1).Width-5,OpenGL.INNER_HEIGHT-14,k1);
// The EXTRAS box is centred and lists the total with wides, no-balls, byes and leg byes.
k1="EXTRAS "+Parent.InningStatistics[iIdx].Extras.ToString()+" (WD "+Parent.InningStatistics[iIdx].Wides.ToString()+", NB "+Parent.InningStatistics[iIdx].NoBalls.ToString()+", B "+Parent.InningStatistics[iIdx].Byes.ToString()+", LB "+Parent.InningStatistics[iIdx].LegByes.ToString()+")";UICore.DrawWindow(OpenGL.INNER_WIDTH/2-f[0].Measure(k1).Width/2-5,OpenGL.INNER_HEIGHT-15-s.Height,OpenGL.INNER_WIDTH/2+f[0].Measure(k1).Width/2+5,OpenGL.INNER_HEIGHT-10,null);OpenGL.SetColour(System.Drawing.Color.Yellow);f[0].Render(OpenGL.INNER_WIDTH/2-f[0].Measure(k1).Width/2,OpenGL.INNER_HEIGHT-14,k1);
GL.Translate(0,5,0);
// Takes out the over appended before drawing, then draws the menu layers and cursor over the
// table.
if(Parent.InningStatistics[iIdx].CurrentOver!=null) Parent.InningStatistics[iIdx].Over.Remove(Parent.InningStatistics[iIdx].CurrentOver);RenderBase(ms);RenderBack(ms);RenderCursor();
// Fade-in runs only when this is not a modal and no modal is active; otherwise firstRender is just
// cleared.
if(!modal&&Game.Modal.Count==0) {ProcessFadeIn();
} else {firstRender=false;}}}}
