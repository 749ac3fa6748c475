/*
 * Shows the pitch and weather screen that comes before play, and also works out match totals from
 * the innings records. On its first ProcessInput it sets the match clock, loads the pitch list,
 * generates weather, sets up the field and builds a cloud layer. Show either skips the screen for
 * simulated play, running that setup once and then the callback, or registers a modal delegate.
 * That delegate calls ProcessVisual until a click or key clears running, then fades out.
 * ProcessVisual draws weather readings on the left and pitch bars on the right. The run-total
 * properties each add innings runs to the team of innings 0 or its opponent.
 */
using System;
using System.Drawing;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using GameEngine.Resources.Sound;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	/// <summary>
	/// The flags and timestamps below are shared by Show's modal delegate, ProcessInput and
	/// ProcessVisual, so the order of calls matters.
	/// </summary>
	[Serializable]
	public class GameStateShowWeather:GameStateMenu
	{
		private bool sameScreen;
		
		/// <summary>
		/// firstRun makes the first ProcessInput call do the one-time setup. start anchors the
		/// 30-second auto-advance, and ProcessInput sets it again once setup ends.
		/// </summary>
		public GameStateShowWeather()
		{
			enterAnimate = false;
			firstRun = true;
			start = DateTime.Now;
		}
		
		/// <summary>
		/// Innings 0 counts for the team that batted first and innings 1 for the other. Innings 2
		/// and 3 count for whichever side is their Team1. Innings beyond index 3 are never added.
		/// </summary>
		public bool CanFollowOn {
			get { 
				
				string firstTeam = Parent.InningStatistics [0].Team1;
				string secondTeam = Parent.InningStatistics [0].Team2;
				
				int firstTeamRuns = 0;
				int secondTeamRuns = 0;
				if (Parent.InningNumber >= 0) {
					firstTeamRuns = firstTeamRuns + Parent.InningStatistics [0].Runs;
					
				}
				if (Parent.InningNumber >= 1) {
					secondTeamRuns = secondTeamRuns + Parent.InningStatistics [1].Runs;
					
				}
				if (Parent.InningNumber >= 2) {
					if (Parent.InningStatistics [2].Team1.CompareTo (firstTeam) == 0) {
						firstTeamRuns = firstTeamRuns + Parent.InningStatistics [2].Runs;
					} else {
						secondTeamRuns = secondTeamRuns + Parent.InningStatistics [2].Runs;
					}
					
				}
				if (Parent.InningNumber >= 3) {
					if (Parent.InningStatistics [3].Team1.CompareTo (firstTeam) == 0) {
						firstTeamRuns = firstTeamRuns + Parent.InningStatistics [3].Runs;
					} else {
						secondTeamRuns = secondTeamRuns + Parent.InningStatistics [3].Runs;
					}
					
				}
				
				// True only when the side batting in the current innings is not the first side and
				// the first side leads by 200 or more. For example, 350 against 140 is a lead of
				// 210, which returns true.
				if (Parent.InningStatistics [Parent.InningNumber].Team1.CompareTo (firstTeam) != 0 && (firstTeamRuns - secondTeamRuns) >= 200) {
					return true;
				} else {
					return false;
				}
				
				
			}
		}
		/// <summary>
		/// Uses the same tally as CanFollowOn and returns the first-batting side's runs, truncated
		/// from float to int.
		/// </summary>
		public int Total1 {
			get { 
				
				string firstTeam = Parent.InningStatistics [0].Team1;
				string secondTeam = Parent.InningStatistics [0].Team2;
				
				float firstTeamRuns = 0;
				float secondTeamRuns = 0;
				if (Parent.InningNumber >= 0) {
					firstTeamRuns = firstTeamRuns + Parent.InningStatistics [0].Runs;
					
				}
				if (Parent.InningNumber >= 1) {
					secondTeamRuns = secondTeamRuns + Parent.InningStatistics [1].Runs;
					
				}
				if (Parent.InningNumber >= 2) {
					if (Parent.InningStatistics [2].Team1.CompareTo (firstTeam) == 0) {
						firstTeamRuns = firstTeamRuns + Parent.InningStatistics [2].Runs;
					} else {
						secondTeamRuns = secondTeamRuns + Parent.InningStatistics [2].Runs;
					}
					
				}
				if (Parent.InningNumber >= 3) {
					if (Parent.InningStatistics [3].Team1.CompareTo (firstTeam) == 0) {
						firstTeamRuns = firstTeamRuns + Parent.InningStatistics [3].Runs;
					} else {
						secondTeamRuns = secondTeamRuns + Parent.InningStatistics [3].Runs;
					}
					
				}
				
				return (int)firstTeamRuns;
				
			}
		}
		/// <summary>
		/// Uses the same tally and returns the other side's runs.
		/// </summary>
		public int Total2 {
			get { 
				string firstTeam = Parent.InningStatistics [0].Team1;
				string secondTeam = Parent.InningStatistics [0].Team2;
				
				float firstTeamRuns = 0;
				float secondTeamRuns = 0;
				if (Parent.InningNumber >= 0) {
					firstTeamRuns = firstTeamRuns + Parent.InningStatistics [0].Runs;
					
				}
				if (Parent.InningNumber >= 1) {
					secondTeamRuns = secondTeamRuns + Parent.InningStatistics [1].Runs;
					
				}
				if (Parent.InningNumber >= 2) {
					if (Parent.InningStatistics [2].Team1.CompareTo (firstTeam) == 0) {
						firstTeamRuns = firstTeamRuns + Parent.InningStatistics [2].Runs;
					} else {
						secondTeamRuns = secondTeamRuns + Parent.InningStatistics [2].Runs;
					}
					
				}
				if (Parent.InningNumber >= 3) {
					if (Parent.InningStatistics [3].Team1.CompareTo (firstTeam) == 0) {
						firstTeamRuns = firstTeamRuns + Parent.InningStatistics [3].Runs;
					} else {
						secondTeamRuns = secondTeamRuns + Parent.InningStatistics [3].Runs;
					}
					
				}
				
				return (int)secondTeamRuns;
			}
		}
		/// <summary>
		/// In the fourth innings the match is done when the second side's total passes the first's,
		/// or when that innings' wickets reach Parent.Wickets. In the third innings it is done only
		/// when the batting side is all out and still behind. For example, A 400, B 150, then B
		/// batting again all out for 200 gives 350 &lt; 400, so the match is done.
		/// </summary>
		public bool IsGameDone {
			get { 
				bool gameDone = false;
				
				string firstTeam = Parent.InningStatistics [0].Team1;
				string secondTeam = Parent.InningStatistics [0].Team2;
				
				float firstTeamRuns = 0;
				float secondTeamRuns = 0;
				if (Parent.InningNumber >= 0) {
					firstTeamRuns = firstTeamRuns + Parent.InningStatistics [0].Runs;
					
				}
				if (Parent.InningNumber >= 1) {
					secondTeamRuns = secondTeamRuns + Parent.InningStatistics [1].Runs;
					
				}
				if (Parent.InningNumber >= 2) {
					if (Parent.InningStatistics [2].Team1.CompareTo (firstTeam) == 0) {
						firstTeamRuns = firstTeamRuns + Parent.InningStatistics [2].Runs;
					} else {
						secondTeamRuns = secondTeamRuns + Parent.InningStatistics [2].Runs;
					}
					
				}
				// Only this fourth-innings addition checks that the current innings entry is
				// non-null.
				if (Parent.InningNumber >= 3 && Parent.InningStatistics [Parent.InningNumber] != null) {
					if (Parent.InningStatistics [3].Team1.CompareTo (firstTeam) == 0) {
						firstTeamRuns = firstTeamRuns + Parent.InningStatistics [3].Runs;
					} else {
						secondTeamRuns = secondTeamRuns + Parent.InningStatistics [3].Runs;
					}
					
				}
				
				
				if (Parent.InningNumber == 3) {
					if (secondTeamRuns > firstTeamRuns || Parent.InningStatistics [3].Wickets == Parent.Wickets) {
						gameDone = true;
					}
				} else if (Parent.InningNumber == 2 && Parent.InningStatistics [2].Team1.CompareTo (firstTeam) == 0 && Parent.InningStatistics [2].Wickets == Parent.Wickets) {
					if (secondTeamRuns > firstTeamRuns) {
						gameDone = true;
					}
				} else if (Parent.InningNumber == 2 && Parent.InningStatistics [2].Team1.CompareTo (secondTeam) == 0 && Parent.InningStatistics [2].Wickets == Parent.Wickets) {
					if (firstTeamRuns > secondTeamRuns) {
						gameDone = true;
					}
				}
				
				return gameDone;
			}
		}
		/// <summary>
		/// Counts six balls for each entry in Over for every innings before the current one, so the
		/// current innings is left out. For example, at InningNumber 2 with 50 and 45 overs the
		/// result is 570.
		/// </summary>
		public int Balls {
			
			get { 
				int balls=0;
				for (int i = 0; i < Parent.InningNumber; ++i) {
					balls = balls + Parent.InningStatistics [i].Over.Count*6;
				}
				return balls;
			}
		}
		
		/// <summary>
		/// Show sets modal when it registers its render delegate. ProcessInput checks modal to
		/// decide whether to fade out and switch state itself, or just clear running and let the
		/// delegate finish.
		/// </summary>
		public bool modal;
		public bool running;
		public bool faded = true;
		private DateTime lastCheck = DateTime.Now;
		public DateTime start = DateTime.Now;
		public DateTime time = DateTime.Now;
		
		/// <summary>
		/// When ignore is set, when QuickSim is set, or in a career with any simulate flag, no
		/// screen is drawn. The first-run setup still runs once through ProcessInput(2), and then
		/// the callback runs.
		/// </summary>
		public override void Show(bool ignore = false, System.Action callback = null)
		{
			SDL.Clear(false);
			
			time = DateTime.Now;
			
			running = true;
			if (ignore || (!ignore && (Parent.QuickSim || (Parent.isCareer && (Parent.QuickSim || Parent.SimulateFromStart || Parent.SimulateUntilGame)))))
            {
                if (firstRun) { ProcessInput(2); }
				if(callback != null)
					callback();
				return;
           	}
			modal=true;
			bool first = true;

			OpenTK.Graphics.ES11.GL.Clear(OpenTK.Graphics.ES11.ClearBufferMask.ColorBufferBit);
			Cricket.Main.Game.Immediate();
			Cricket.Main.Game.Modal.Clear();
			
			// The delegate given to AddModal does the drawing and input for each pass while the
			// screen is shown.
			System.Action subMethod = null;
			subMethod = Cricket.Main.Game.AddModal((System.Action)delegate 
			{

				// Once running is false, cleared here or by ProcessInput, the delegate clears the
				// modal list, fades out and only then calls the callback.
				if (!running)
				{
					Cricket.Main.Game.Modal.Clear();
					ModalRenderFadeOut(() => {
						if(callback != null)
							callback();
					} );
					return;
				}
				
				OpenGL.Init2D();
				
				if(firstRun) ProcessInput(2);
				
				ProcessVisual(2, 2);
				
				// first is captured by the delegate, so the alarm sound plays on the first pass
				// only, and only when sound volume is above 0.01.
				if (first)
				{
					if (OptionsManager.Instance.SoundVolume > 0.01) SoundManager.Instance.PlaySound("sounds" + Game.PATH_SEPARATOR + "alarm.ogg", OptionsManager.Instance.SoundVolume, false);
					first = false;
				}
				
				global::Utility.Input.SDL.Update();
				global::Utility.Graphics.OpenGL.Update();
				
				OpenGL.Stop2D();
				// Input is read after SDL.Update. SDL.Clear(true) consumes the press so it does
				// not carry into the next state.
				if(global::Utility.Input.SDL.LeftButton || global::Utility.Input.SDL.KeyPressed)
				{
					SDL.Clear(true);
					running = false;
				}
			}, false);
		}
		/// <summary>
		/// Reloads the pitch list and regenerates weather and the field without changing the clock
		/// or the clouds.
		/// </summary>
		public void Random()
		{
			PitchDescriptionManager.Instance.Load(Cricket.Main.Game.APPFOLDER + Cricket.Main.Game.PitchesBDB);
			Parent.PitchDescription.GenerateWeather(Parent.Mode,Parent);
			Field.Instance(Parent).SetInstance(Parent);
			if (GameInstance.VERBOSE)
				GameInstance.NOPLn("\nGENERATING WEATHER\n");
		}
		/// <summary>
		/// The clock is set on every call. Only while firstRun is still set does a tournament or
		/// series fixture use its Time as HHMM, so 1430 becomes 14:30. Every other call takes
		/// Parent.StartTime in the same form.
		/// </summary>
		public override void ProcessInput(float ms)
		{
			if (firstRun && (Parent.IsTournament || Parent.IsSeries))
			{
				Parent.PitchDescription=PitchDescriptionManager.Instance.PitchList[Parent.CurrentFixture.Venue];
				Parent.PitchDescription=Parent.PitchDescription;
				
				int hours = Parent.CurrentFixture.Time / 100;
				int minutes = Parent.CurrentFixture.Time % 100;
				
				TimeManager.Instance.SetTime(Parent, hours, minutes, 0);
			}
			else
			{
				
				TimeManager.Instance.SetTime(Parent, Parent.StartTime / 100, Parent.StartTime % 100, 0);
			}
			bool reg=firstRun;
			
			if (firstRun)
			{
				firstRun = false;
				
				PitchDescriptionManager.Instance.Load(Cricket.Main.Game.APPFOLDER + Cricket.Main.Game.PitchesBDB);
				// If weather generation throws, the message is logged and setup goes on, so the
				// pitch keeps whatever description it had.
				try
				{
					Parent.PitchDescription.GenerateWeather(Parent.Mode,Parent);
					Pitch.Instance(Parent).Description = Parent.PitchDescription;
				}
				catch (Exception e)
				{
					GameInstance.NOPLn(e.Message);
				}
				Field.Instance(Parent).SetInstance(Parent);
				
				// Simulated play marks clouds as ready without building any, and ProcessVisual
				// still returns while Cloud is null. Otherwise any old cloud is stopped and a new
				// one is built inside the swipe-in. Its two density arguments grow as temperature
				// falls below 40 and as humidity rises.
				if (Parent.SimulateUntilGame || (Parent.IsCareer && (Parent.QuickSim || Parent.SimulateFromStart))) {	
					genCloud=true;
				} else {
					if(Parent.Cloud != null)
						Parent.Cloud.Stop();
					ModalSwipeIn(()=>{
					             	  
					 Parent.Cloud = new Clouds(Parent, 50000, 256, 256, ((Math.Max(0,40 - Parent.PitchDescription.Temperature) /20)+ Parent.PitchDescription.Humidity/100) * 1, ((Math.Max(0,40 - Parent.PitchDescription.Temperature)/25) + Parent.PitchDescription.Humidity/100) * 1, ((OptionsManager.Instance.QuickSimulation || (Parent.Index > -1) || (Parent.Child.Count > 0))), Parent.Index == -1);
			Parent.Cloud.Update(1, Parent); 
			
			genCloud = true;},"swipe-processing",true,true);
				}

				if (GameInstance.VERBOSE) GameInstance.NOPLn("\nGENERATING WEATHER\n");
				// The 30-second auto-advance counts from the end of setup, not from construction.
				start = DateTime.Now;
			}
			
			// Quick simulation runs 4 innings for Test mode and 2 otherwise, with QuickSimEnd set
			// to 2000. It clears the global QuickSimulation option so it applies once, and ends
			// the modal loop.
			if (Parent.QuickSim || Cricket.Main.GameObject.OptionsManager.Instance.QuickSimulation || Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat || Parent.QuickSim) {
				Parent.QuickSim = true;
				Parent.QuickSimInn = (Parent.Mode == GameInstance.GameMode.Test ? 4 : 2);
				Parent.QuickSimEnd = 2000;
				Cricket.Main.GameObject.OptionsManager.Instance.QuickSimulation = false;
				running = false;
			}
			// The screen advances on a key, a click, or after 30000 ms. Without a modal loop it
			// fades out and switches to GameStateChooseBatsman. Inside one it only clears running
			// and leaves the fade and callback to Show's delegate.
			if (SDL.KeyPressed || SDL.MouseClicked || DateTime.Now.Subtract(start).TotalMilliseconds > 30000)
			{
				SDL.Clear(false);
				if(!modal)
					ModalRenderFadeOut(() => {
				SwitchState(true, new GameStateChooseBatsman(false));	
				}
				);
				else
					running = false;
			}
		}
		private bool genCloud=false;
		public override void ProcessVisual(float ms, float ms2)
		{
			// Nothing is drawn until a cloud exists and has finished generating, or during
			// simulate-from-start quick play.
			if((Parent.QuickSim && Parent.SimulateFromStart) || (!genCloud || Parent.Cloud == null || Parent.Cloud.Generating)) return;
			
			if (Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat) return;
			
			// When another state sits on top and this screen is no longer running, drawing is
			// skipped.
			if(Parent.State.Count > 0 && (Parent.PeekIntoState.GetType() != typeof(GameStateShowWeather) && !running)) return;
			
			if(OptionsManager.Instance.QuickSimulation || (!running && Parent.State.Count > 0 && (Parent.PeekIntoState.GetType() != typeof(GameStateShowWeather)))) return;
			
			BackgroundManager.Instance.Draw(this,true);
			
			UIHeaderManager.Instance.ShowHeader(Parent.PitchDescription.Name,true,null,false);
			// Two windows split the inner area into a left half and a right half.
			UICore.DrawWindow(20, 50, (OpenGL.INNER_WIDTH / 2)-10, OpenGL.INNER_HEIGHT-30);
			UICore.DrawWindow((OpenGL.INNER_WIDTH / 2)+10, 50, (OpenGL.INNER_WIDTH ) - 20, OpenGL.INNER_HEIGHT-30);
			
			
			// Shifts everything down 25 units. The matching -25 translate at the end must stay
			// paired with it, or later drawing is offset.
			OpenTK.Graphics.ES11.GL.Translate(0,25,0);
			
			
			
			global::Resources.Fonts.Font f = UI.Theme.DefaultFont;
			// The wind label's measured size sets the left column's width and the vertical
			// centring of all four rows.
			Size textSize = f.Measure(((int)(Parent.PitchDescription.Wind.Length()*10)).ToString()+"kph");
			int r = 54;
			int spacing=r;
			int columnWidth = spacing + 20 + textSize.Width;
			int h = 60;
			int h2 = 60;
			int h3 = 60;
			int h4 = 60;
			
			// The left column is centred on a 300-unit block, and each row moves down 20 + 60 = 80
			// units.
			r = 300;
			int mult = r/4;
			spacing = 54;
			int y = OpenGL.INNER_HEIGHT/2 - (r/2) - 20;
			int x = OpenGL.INNER_WIDTH / 4 - (columnWidth)/2;
			
			OpenGL.SetColour(Color.White);
			UICore.RenderTexture(x + 5, y + 5, x + 5 + 54,y + 5 + 54, "texture://./textures/temp.png", false, true, true);
			OpenGL.SetColour(Color.White);
			f.Render(x + spacing + 20, y + (h/2) + textSize.Height/2, ((int)(Parent.PitchDescription.Temperature)).ToString()+"C");
			
			y += 20 + h;
			OpenGL.SetColour(Color.White);
			UICore.RenderTexture(x + 5, y + 5, x + 5 + 54,y + 5 + 54, "texture://./textures/cloud.png", false, true, true);
			f.Render(x + spacing + 20, y + (h2/2) + textSize.Height/2, ((int)(Parent.Cloud != null ? Parent.Cloud.CloudCover * 100 : 0)).ToString()+"%");
			
			y += 20 + h2;
			
			// Negative Y adds N and positive Y adds S. Negative X adds W and positive X adds E. A
			// zero component adds nothing. For example, wind (3, -4) reads "50kph NE", since the
			// length 5 is multiplied by 10.
			string predom="";
			if(Parent.PitchDescription.Wind.Y < 0) predom+="N";
			else if(Parent.PitchDescription.Wind.Y > 0) predom+="S";
			if(Parent.PitchDescription.Wind.X < 0) predom+="W";
			else if(Parent.PitchDescription.Wind.X > 0) predom+="E";
			
			OpenGL.SetColour(Color.White);
			UICore.RenderTexture(x + 5, y + 5, x + 5 + 54,y + 5 + 54, "texture://./textures/wind.png", false, true, true);
			OpenGL.SetColour(Color.White);
			f.Render(x + spacing + 20, y + (h3/2) + textSize.Height/2, ((int)(Parent.PitchDescription.Wind.Length()*10)).ToString()+"kph "+predom);
			
			y += 20 + h3;
			OpenGL.SetColour(Color.White);
			UICore.RenderTexture(x + 5, y + 5, x + 5 + 54,y + 5 + 54, "texture://./textures/rain.png", false, true, true);
			OpenGL.SetColour(Color.White);
			f.Render(x + spacing + 20, y + (h4/2) + textSize.Height/2, ((int)(Parent.PitchDescription.Humidity)).ToString()+"%");
			
			// The right column spans half the inner width minus 60 and is centred in the right
			// window.
			r = 390;
			columnWidth = OpenGL.INNER_WIDTH / 2 - 60;
			y = OpenGL.INNER_HEIGHT/2 - (r/2);
			x = (OpenGL.INNER_WIDTH  * 3) / 4 - (columnWidth)/2 - 5;

			y -= 20;
			OpenGL.SetColour(Colour.White);
			f.Render(x + (columnWidth/2) - f.Measure("BOUNCE").Width/2, y+20+(textSize.Height/2), "BOUNCE");
			y += 50;
			// Bounce is clamped to 0.8–1.2 and mapped onto 0.5–1.0, so 1.0 gives 0.75 and the
			// label "75". Seam, swing and spin map the same range onto 0–1, so 1.0 gives "50".
			float prog = Parent.PitchDescription.Bounce;
			if(prog < 0.8f) prog = 0.8f;
			if(prog > 1.2f) prog = 1.2f;
			float ff = 0.5f + ((prog - 0.8f)/0.4f) * 0.5f;

			// The bar is drawn only when it is wider than 9 units, but the number is always
			// rendered, so a value of 0.8 shows "0" with no bar.
			if(ff*columnWidth > 9)
				UICore.DrawProgress(x,y, x+(int)(ff*columnWidth),y+40);
			string st = ((int)(ff*100)).ToString()??"";
			OpenGL.SetColour(Color.White);
			f.Render(x + (columnWidth/2) - f.Measure(st).Width/2, y+20+(textSize.Height/2), st);
			
			y += 50;
			OpenGL.SetColour(Colour.White);
			f.Render(x + (columnWidth/2) - f.Measure("SEAM").Width/2, y+20+(textSize.Height/2), "SEAM");
			y += 50;
			prog = Parent.PitchDescription.Seam;
			if(prog < 0.8f) prog = 0.8f;
			if(prog > 1.2f) prog = 1.2f;
			ff = ((prog - 0.8f)/0.4f);

			if(ff*columnWidth > 9)
				UICore.DrawProgress(x,y, x+(int)(ff*columnWidth),y+40);
			st = ((int)(ff*100)).ToString()??"";
			OpenGL.SetColour(Color.White);
			f.Render(x + (columnWidth/2) - f.Measure(st).Width/2, y+20+(textSize.Height/2), st);
			
			y += 50;
			OpenGL.SetColour(Colour.White);
			f.Render(x + (columnWidth/2) - f.Measure("SWING").Width/2, y+20+(textSize.Height/2), "SWING");
			y += 50;
			prog = Parent.PitchDescription.Swing;
			if(prog < 0.8f) prog = 0.8f;
			if(prog > 1.2f) prog = 1.2f;
			ff = ((prog - 0.8f)/0.4f);

			if(ff*columnWidth > 9)
				UICore.DrawProgress(x,y, x+(int)(ff*columnWidth),y+40);
			st = ((int)(ff*100)).ToString()??"";
			OpenGL.SetColour(Color.White);
			f.Render(x + (columnWidth/2) - f.Measure(st).Width/2, y+20+(textSize.Height/2), st);
			
			y += 50;
			OpenGL.SetColour(Colour.White);
			f.Render(x + (columnWidth/2) - f.Measure("SPIN").Width/2, y+20+(textSize.Height/2), "SPIN");
			y += 50;
			prog = Parent.PitchDescription.Spin;
			if(prog < 0.8f) prog = 0.8f;
			if(prog > 1.2f) prog = 1.2f;
			ff = ((prog - 0.8f)/0.4f);

			if(ff*columnWidth > 9)
				UICore.DrawProgress(x,y, x+(int)(ff*columnWidth),y+40);
			st = ((int)(ff*100)).ToString()??"";
			OpenGL.SetColour(Color.White);
			f.Render(x + (columnWidth/2) - f.Measure(st).Width/2, y+20+(textSize.Height/2), st);
			
			
			
			OpenTK.Graphics.ES11.GL.Translate(0,-25,0);
			
			// The fade-in runs after the frame's drawing so it layers over the whole screen.
			ProcessFadeIn();
			
		}
	}
}
