using System;
using OpenTK.Graphics;
using Utility.Graphics;
using Utility.Input;
using Android.Animation;
using System.Linq;
using Cricket.Main.Auxiliary;
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using System.Drawing.Imaging;
using Resources.Textures;

namespace Cricket.Main{
/// <summary>
/// Cinematic that walks the fielders back to their original spots. It ends when none of them is
/// moving or when the user taps.
/// </summary>
[Serializable] public class GameStateNewField : GameStateCinematic{
	private static Colour disable = new Colour(0.5f, 0.5f, 0.5f, 1);
	// Colors of the pitch region
	private Colour normal = new Colour(0.05f, 0.31f, 0.38f, 0.6f);
	private DateTime timer;
	private bool first = true;
	public DateTime start = DateTime.Now;
	private int index = -1;
	private int facing1;
	public float startX = OpenGL.Width;
	private int frames;
	private float wakeup;
	public float speedX;

	public bool stateSend = true;
	public DateTime _lastUpdate = DateTime.Now;
	public DateTime _lastSpeedUpdate = DateTime.Now;
	public int updatesPerSecond = 5;
	public int speedUpdatesPerSecond = 20;
	public bool sendSpeed = true;

	/// <summary>
	/// Basic constructor that will set the start timer and clear the done flag
	/// </summary>
	public GameStateNewField() : base(){
		// Set up the start time
		timer = DateTime.Now;
		IsDone = false;

		firstRun = true;
	}

	/// <summary>
	/// Called before updates to process data
	/// </summary>
	public override void BeforeInput(){
		// Runs before each update so the fielders get their shift before they move.
		FieldingAux.ShiftAll(Parent);
	}

	public override int GetPause(){
		bool moving = false;
		for (int i = 0; i < Parent.Fielders; i++){
			if (Parent.Fielder[i].Moving){
				moving = true;
				break;
			}
		}
		// A longer pause is returned while any fielder is moving, and a short one once all have
		// stopped.
		if (!moving){
			return 100;
		}
		return 10000;
	}

	/// <summary>
	/// Renders the prompt that lets the user skip this scene
	/// </summary>
	/// <params name="ms">Milliseconds passed since last update</params>
	public override void RenderHUD(float ms){
		// Only start showing the skip prompt when the stage has advanced to 2
		if (stage > 1){
			// Show the skip message
			UICore.Blink("TAP TO SKIP", 0, 100);
		}
	}

	/// <summary>
	/// Only the first fielder found moving is checked each frame, because of the break. The others
	/// are stopped only if they are not moving.
	/// </summary>
	public override void UpdateInput(float ms){
		// Store info if any fielder is moving
		bool oneMoving = false;

		// Update all fielders first
		for (int i = 0; i < Parent.Fielders; i++){
			// Update the fielder
			Parent.Fielder[i].Update(ms, false);
		}

		// Reset position now
		for (int i = 0; i < Parent.Fielders; i++){
			// Check if this fielder is moving
			if (Parent.Fielder[i].Moving && Parent.Fielder[i].UpdateSheets(true)){
				// Stop the fielder once within 10 of the original position
				if (Parent.Fielder[i].Position.Sub(Parent.Fielder[i].OriginalPosition).Length() <= 10){
					// Once within 10 units of the original position, the fielder is
					// stopped. The snap-back below then places them.
					Parent.Fielder[i].Stop();
				}
				// Remember some one is moving
				oneMoving = true;
				break;
			}else if (!Parent.Fielder[i].Moving){
				// Fielders that are already idle are stopped again, to settle their state.
				Parent.Fielder[i].Stop();
			}
		}

		// Check if nothing is moving
		// Or if the user tapped to skip
		if (!oneMoving && stage > 4 || SDL.LeftButton){
			// Reset to original pos
			for (int i = 0; i < Parent.Fielders; i++){
				// Set up to the saved position
				Parent.Fielder[i].Position = Parent.Fielder[i].OriginalPosition.Copy();
				// Go ahead and face the batter
				Parent.Fielder[i].Face();
			}

			// We are done with our state now
			IsDone = true;

			// Clear any last input
			SDL.Clear(false);
		}
	}
} // End of GameStateNewField

} // End of namespace
