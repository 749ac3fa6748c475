using System;
	using System.Drawing;
using Resources;
	using Utility;
	using Resources.Fonts;
	using Utility.Graphics;
	using Cricket.Main;
using Utility.Input;

namespace Cricket.Main.UI {
	[Serializable]
	public class MenuTrackBar {

		public int 			Min;
		public int 			Max;
		private int 			Value;
		private int 			Size;
		public int 			X1;
		public int 			Y1;
		public int 			X2;
		public int 			Y2;
		public bool 			Disabled;
		public bool 			dragging;

		public MenuTrackBar(int _x1,int _y1,int _x2,int _y2,int _min,int _max,int _value,int _size) {

			// Caps the thumb length at Max so it can never be longer than the whole range.
			Size = Math.Min(_max,_size);
			X1 = _x1;
			Y1 = _y1;
			X2 = _x2;
			Y2 = _y2;
			Min = _min;
			Max = _max;
			Value = _value;
			Disabled = false;
		}
			/// <summary>
			/// whether the point passed in is over the current option
			/// </summary>
			/// <param name="mx">the x coordinate of the point</param>
			/// <param name="my">the y coordinate of the point</param>
			/// <returns>true if the point is over</returns>
		public virtual bool MouseOver(int mx,int my) { 
			if ((( mx>= this.X1) 			// minimum bound for mouse X coord
				 && (my>= this.Y1) 			// minimum bound for mouse Y coord
				 && (mx<this.X2) 	// maximum bound for mouse X coord
				 && (my<this.Y2)		// maximum bound for mouse Y coord
				)){
				SDL.cursor = "action";
				if (SDL.LeftButton || SDL.dragging) {
					// The longer side picks the axis: wider than tall slides left/right, otherwise
					// up/down.
					if (this.X2 - this.X1 > this.Y2 - this.Y1) {
						SDL.cursor = "slide_left";
					}else {
						SDL.cursor = "slide_up";
					}
				}
			}

			return (( mx >= this.X1) 			// minimum bound for mouse X coord
				 && (my >= this.Y1) 			// minimum bound for mouse Y coord
				 && (mx < this.X2) 	// maximum bound for mouse X coord
				 && (my < this.Y2)		// maximum bound for mouse Y coord
				);	// true if mouse is over it
		}

		/// <summary>
		/// Returns the new value while the bar is pressed or being dragged, and -1 otherwise, so
		/// callers must treat -1 as "no change".
		/// </summary>
		public int Update() {
			if (!SDL.dragging) {
				dragging = false;
			}
			// Once a drag has started, the bar keeps following the pointer even after it leaves
			// the bounds, until SDL.dragging ends.
			if (this.MouseOver(SDL.MouseX,SDL.MouseY) && (SDL.LeftButton || SDL.dragging) || dragging) {
				dragging = SDL.dragging;

				if (this.X2 - this.X1 > this.Y2 - this.Y1) {
					SDL.cursor = "slide_left";
					// Maps the pointer offset onto Min..Max, e.g. bar from 100 to 300, Min 0, Max
					// 50, pointer at 200 gives 25.
					this.Value = (int)(((float)(SDL.MouseX - this.X1) / (float)(this.X2 - this.X1)) * (this.Max - this.Min) + this.Min);
					// Clamping to Max-Size keeps the thumb end inside the bar; Min is applied
					// last, so Min wins when Size exceeds Max-Min.
					this.Value = Math.Min(this.Value,this.Max-this.Size); //Ensure Value never results in mouse being outside the desired Max range.
					this.Value = Math.Max(this.Value, this.Min);//Ensure Value never results in mouse being outside the desired Min range.
				}else {
					SDL.cursor = "slide_up";
					this.Value = (int)(((float)(SDL.MouseY - this.Y1) / (float)(this.Y2 - this.Y1)) * (this.Max - this.Min) + this.Min);
					this.Value = Math.Min(this.Value,this.Max-this.Size);
					this.Value = Math.Max(this.Value, this.Min);
				}
				return this.Value;
			}return -1;
		}

		/// <summary>
		/// Clamps against 0 rather than Min, so a non-zero Min is not enforced here.
		/// </summary>
		public void SetValue(int _value) {
			this.Value = _value;
			this.Value = Math.Max(0,Math.Min(Value,Max - Size));//do not let the value of the trackbar exceed the desired range, keeping it inbounds.
		}

		public bool Inside {
			get {
				// True when any part of the bar overlaps the screen, and only then is the bar
				// drawn.
				return (X1<OpenGL.INNER_WIDTH && X2>=0 && Y1<OpenGL.INNER_HEIGHT && Y2>=0);
			}
		}

		public void Draw() {			// because it's entirely being drawn we don't need to do much,
			OpenGL.SetColour(Color.White); // no text is being drawn and it also doesn't have anything else

			if (!Inside) {
				return;
			}
				UICore.DrawWindow(X1,Y1,X2,Y2);
				int b2x1=-1,b2y1=-1,b2x2=-1,b2y2=-1;
				// Skipping an empty range avoids dividing by Max-Min of zero.
				if (this.Max>this.Min) {
					if (this.X2 - this.X1 > this.Y2 - this.Y1) {
						b2x1=(int)(0+X1+(X2-X1)*((float)(this.Value-this.Min)/(float)(this.Max-this.Min)));
						b2x2=(int)(0+X1+(X2-X1)*((float)(this.Value+Math.Min(Max,Size)-this.Min)/(float)(this.Max-this.Min)))-1;
						b2y1=Y1;
						b2y2=Y2;

						int s = b2x2 - b2x1 + 1;

						// Keeps the thumb at least 20 pixels long so it stays grabbable when Size
						// is small against the range.
						if (s < 20) {
							s = 20;
						}

						b2x2 = Math.Min(X2,b2x1 + s);
					}else {
						b2x1=X1;
						b2y1=(int)(0+Y1+(Y2-Y1)*((float)(this.Value-this.Min)/(float)(this.Max-this.Min)));
						b2x2 = X2;
						b2y2=(int)(0+Y1+(Y2-Y1)*((float)(this.Value+Math.Min(Max,Size)-this.Min)/(float)(this.Max-this.Min)))-1;

						int s = b2y2 - b2y1 + 1;

						if (s < 20) {
							s = 20;
						}
						b2y2 = Math.Min(Y2,b2y1 + s);
					}
					// Adjusts the thumb left edge so it stays at least 20 pixels wide after the
					// clip to X2.
					int x=Math.Max(b2x2-b2x1,20);
					int x2=Math.Min(Math.Max(b2x2,b2x1+20),b2x2);
					int x1=x2-x;
					UICore.DrawButton(x1,b2y1,x2,b2y2);
				}
		}
	}
}
