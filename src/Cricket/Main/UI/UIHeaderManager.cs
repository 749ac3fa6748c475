using System;
using System.Drawing;
using Utility.Graphics;

namespace Cricket.Main.UI
{
	/// <summary>
	/// Draws the header bar of the screens: the title (a UIHeader that slides in with a new screen
	/// and out while the screen animates out) with an optional button on each side.
	/// </summary>
	public class UIHeaderManager
	{
		private static UIHeaderManager instance;

		public static UIHeaderManager Instance
		{
			get
			{
				if (instance == null)
					instance = new UIHeaderManager();
				return instance;
			}
		}

		private UIHeader header;
		private GameState owner;
		private bool wentOut = false;

		private const int BUTTON_WIDTH = 140;
		private const int BUTTON_MARGIN = 8;

		/// <summary>
		/// Draws the header with title. The left button (leftText, tapped when leftEnabled) calls
		/// left, the right one calls right. With animateOut the title slides out. The screens name
		/// that flag in four ways (animateOut, animation, state, fadeOut); all mean the same.
		/// </summary>
		public void ShowHeader(string title, bool show = true, string leftText = null, bool leftEnabled = true, Action left = null, string rightText = null, bool rightEnabled = false, Action right = null, bool animateOut = false, bool animation = false, bool state = false, bool fadeOut = false)
		{
			if (!show)
				return;

			bool leaving = animateOut || animation || state || fadeOut;
			title = title ?? "";

			// A new screen (or one coming back after sliding out) slides its title in; a screen
			// whose title text changes just shows the new text.
			if (header == null || owner != Game.FirstState || (wentOut && !leaving))
			{
				header = new UIHeader(title);
				owner = Game.FirstState;
				wentOut = false;
			}
			header.Header = title;

			if (leaving)
			{
				if (!wentOut)
				{
					header.Reset();
					wentOut = true;
				}
				header.AnimateOut();
			}
			else
				header.AnimateIn();

			header.Draw(leftText != null, rightText != null);

			// Taps reach the buttons only while the screen is steady: not while it slides out and
			// not under a tutorial, whose tap Game handles.
			bool input = !leaving && !GameState.AnimatingOut && Game.Tutorial.Count == 0;
			int y1 = BUTTON_MARGIN, y2 = UIHeader.HEADER_HEIGHT - BUTTON_MARGIN;

			if (leftText != null && !leaving)
			{
				if (UICore.DrawImmediateButton(BUTTON_MARGIN, y1, BUTTON_MARGIN + BUTTON_WIDTH, y2, -1f, leftText, false, !leftEnabled || !input) && left != null)
					left();
			}
			if (rightText != null && !leaving)
			{
				int x2 = OpenGL.INNER_WIDTH - BUTTON_MARGIN;
				if (UICore.DrawImmediateButton(x2 - BUTTON_WIDTH, y1, x2, y2, -1f, rightText, false, !rightEnabled || !input) && right != null)
					right();
			}
			OpenGL.SetColour(Color.White);
		}
	}
}
