using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.UI;
using Cricket.Main.GameObject.Config;
using OpenTK.Graphics.ES11;
using Resources.Sprites;
using Utility.Graphics;
using Utility.Input;

using Font = Resources.Fonts.Font;

namespace Cricket.Main
{
	/// <summary>
	/// Base of every screen. A state lives on its GameInstance's stack; each frame the instance
	/// calls ProcessInput then ProcessVisual on the top state. The base keeps the option list
	/// (_option, a pull-out menu and a list), the selected index, the slide in/out animation,
	/// the modal fades and swipes, the tutorials and the escape handling shared by the screens.
	/// </summary>
	[Serializable]
	public class GameState
	{
		public GameInstance Parent;

		// Options of the screen; Index of the option under a tap, or -1.
		public List<MenuOption> _option = new List<MenuOption>();
		public int _index = -1;
		public int prevIndex = -1;
		public bool keyPressed = false;
		public bool firstRun = true;
		public bool firstRender = true;
		public bool IsDone = false;
		public bool Busy = false;
		public int error = 0;
		public string ErrorMessage = null;
		// Options lying in the header bar take taps only when this is set.
		public bool allowInHeader = false;
		public bool ReverseRender = false;
		public bool ignoreSelect = false;
		public string Text = "";

		// List rows: _listIndex is the keyboard row (counted from the scroll start), _first the
		// first row shown, scrollUp/scrollDown the option indices of the scroll buttons.
		public List<MenuList> _list = new List<MenuList>();
		public int _listIndex = -1;
		public int _first = 0;
		public int scrollUp = -1, scrollDown = -1;

		// Pull-out menu: its options are laid out from 0,0 and drawn in a panel below the header.
		public List<MenuOption> _pullout = new List<MenuOption>();
		public bool showPullout = false;
		public bool pulloutFromLeft = true;
		private float pulloutRatio = 0f;

		// Slide animation of the options: out to the right by AnimateOut, in from the left when
		// the screen comes back (for screens that run ProcessAnimation).
		public bool shouldAnimate = true;
		public bool enterAnimate = true;
		public static bool AnimatingOut = false;
		private bool animates = false, leaving = false;
		private float animX = 0f, animSpeed = 50f;

		// Fades: fadedOut once ModalRenderFadeOut finished, fadedIn once the state faded in.
		public bool fadedOut = false;
		public bool fadedIn = false;
		public bool faded = false;
		public bool showedLoader = false;

		public List<int> tutorialIndex = null;
		public List<string> tutorialText = null;
		public static bool StartShowingModalTutorial = false;

		// Set by GameInstance on the first run of the state.
		public int Version = -1;

		// Options drawn and skipped by the last draw.
		public static int Skipped = 0;
		public static int Rendered = 0;

		// Swipe transition: an image that covers the screen between screens.
		public static bool SwipedIn = false;
		public static bool Swiping { get { return Game.Modal.Contains(swipeModal); } }
		private static Action swipeModal;
		private static string lastSwipe = "swipe";
		private static float swipeX = 0f;

		// Vertical drag scrolling of the options.
		public static float lastDrag = -1f;
		public static float dragSpd = 1.5f;
		private float scrollY = 0f;

		// Escape handling last asked for by ProcessESC, reused by ForceESC.
		private bool escAnimate = false;
		[NonSerialized] private Action escCleared, escCallback;

		public GameState()
		{
		}

		#region Overridden by the screens

		public virtual void CreateMenu(bool onlyList = false)
		{
		}

		public virtual void ProcessInput(float ms)
		{
		}

		public virtual void ProcessVisual(float ms, float ratio)
		{
		}

		public virtual void Process(float ms, int overrideIdx)
		{
		}

		public virtual void DidScroll(int dir)
		{
		}

		public virtual void DoWork(float ms)
		{
		}

		/// <summary>
		/// A screen takes input unless it is sliding out, busy with a request or faded out.
		/// </summary>
		public virtual bool CanInteract()
		{
			return !AnimatingOut && !Busy && !fadedOut;
		}

		/// <summary>
		/// Runs the state on its own inside a modal, two fixed 2 ms steps a frame, until it is done;
		/// then calls callback. With ignore the state is not shown and callback runs at once.
		/// </summary>
		public virtual void Show(bool ignore = false, Action callback = null)
		{
			if (ignore)
			{
				if (callback != null)
					callback();
				return;
			}

			SDL.Clear(false, 300);
			IsDone = false;
			Action modal = null;
			modal = Game.AddModal(() =>
			{
				OpenGL.Init2D();
				ProcessInput(2f);
				ProcessVisual(2f, 2f);
				SDL.Update();
				OpenGL.Update();
				OpenGL.Stop2D();

				if (IsDone)
				{
					Game.RemoveModal(modal);
					if (callback != null)
						callback();
				}
			});
		}

		#endregion

		#region State tests

		/// <summary>
		/// A state is invalid to draw once it is no longer the top of its instance's stack, as when
		/// its own input of this frame has left it; the screens then skip the frame.
		/// </summary>
		public bool IsStateInvalid()
		{
			return Parent.State.Count == 0 || Parent.PeekIntoState != this;
		}

		/// <summary>
		/// True when the instance runs child matches or is itself a child match.
		/// </summary>
		public bool IsChildInstance()
		{
			return Parent != null && (Parent.Child.Count > 0 || Parent.Index != -1);
		}

		/// <summary>
		/// True while the match is simulated rather than played: the screens draw the simulation.
		/// </summary>
		public bool IsStateSimulated()
		{
			return IsChildInstance() || Parent.SimulateUntilNextFormat || Parent.SimulateUntilGame || Parent.SimulateFromStart || Parent.QuickSim;
		}

		public bool IsInGame()
		{
			return OpenGL.IsIngame(this);
		}

		#endregion

		#region Options

		/// <summary>
		/// Adds a row of four options: the row's frame, a "prev" arrow (leftIndex), the label
		/// "text: value" and a "next" arrow (rightIndex). A disabled side cannot be tapped. The label takes taps only
		/// when it gets an index (options with Index -1 are never selected).
		/// </summary>
		public void AddMultioptionButton(int x1, int y1, int x2, int y2, int leftIndex, bool leftEnabled, int rightIndex, bool rightEnabled, string text = null, string value = null, Font font = null, int index = -1, Colour colour = null)
		{
			int w = y2 - y1;
			_option.Add(new MenuWindow(x1, y1, x2, y2, ""));
			_option.Add(new MenuOptionImage(x1, y1, x1 + w, y2, leftIndex, !leftEnabled, "gui", "gui", "prev"));
			MenuOption label = new MenuOption(x1 + w + MenuOption.BUFFER * 2, y1, x2 - w - MenuOption.BUFFER * 2, y2, text ?? "", index);
			label.Value = value;
			label.forceFont = font;
			if (colour != null)
				label.overrideColor = colour.ToColor;
			_option.Add(label);
			_option.Add(new MenuOptionImage(x2 - w, y1, x2, y2, rightIndex, !rightEnabled, "gui", "gui", "next"));
		}

		/// <summary>
		/// Adds a content row showing "text||value" in two columns; it takes taps only when it
		/// gets an index.
		/// </summary>
		public void AddContentButton(int x1, int y1, int x2, int y2, string text, string value, Font font = null, int index = -1, Colour colour = null)
		{
			MenuOption option = new MenuOption(x1, y1, x2, y2, text + "||" + value, index);
			option.forceFont = font;
			if (colour != null)
				option.overrideColor = colour.ToColor;
			_option.Add(option);
		}

		private bool IsFixed(MenuOption o)
		{
			// Options inside the header bar neither scroll nor slide.
			return o.Y2 <= UIHeader.HEADER_HEIGHT;
		}

		private int OptionAt(List<MenuOption> options, int mx, int my, float ox, float oy, bool pullout = false)
		{
			if (options == null)
				return -1;
			// The option drawn last lies on top, so it is tested first.
			for (int n = 0; n < options.Count; n++)
			{
				MenuOption o = options[ReverseRender ? n : options.Count - 1 - n];
				if (o.Index == -1)
					continue;
				bool inHeader = !pullout && IsFixed(o);
				if (inHeader && !allowInHeader)
					continue;
				if (OverMoved(o, mx, my, (int)(inHeader ? 0 : ox), (int)(inHeader ? 0 : oy)))
					return o.Index;
			}
			return -1;
		}

		public void UpdateOptionIndex(Action<int> changed = null)
		{
			UpdateOptionIndex(_option, changed);
		}

		/// <summary>
		/// Follows the touch: a drag scrolls the options, a tap selects the Index of the option
		/// under it (the pull-out first while it is shown) or -1. Without a tap the index is -1
		/// again, unless a key chose it. changed gets each new index.
		/// </summary>
		public void UpdateOptionIndex(List<MenuOption> options, Action<int> changed = null)
		{
			if (SDL.dragging && !showPullout)
			{
				if (lastDrag >= 0)
					Scroll((SDL.MouseY - lastDrag) * dragSpd);
				lastDrag = SDL.MouseY;
			}
			else
				lastDrag = -1f;

			if (!SDL.LeftButton)
			{
				if (!keyPressed)
					_index = -1;
				return;
			}

			int idx = -1;
			if (showPullout)
				idx = OptionAt(_pullout, SDL.MouseX, SDL.MouseY, PulloutX, PulloutY, true);
			if (idx == -1)
				idx = OptionAt(options, SDL.MouseX, SDL.MouseY, 0, scrollY);

			if (idx != _index && changed != null)
				changed(idx);
			_index = idx;
			keyPressed = false;
		}

		private void Scroll(float dy)
		{
			int bottom = 0;
			foreach (MenuOption o in _option)
				if (!IsFixed(o))
					bottom = Math.Max(bottom, o.Y2);
			// Only content taller than the screen scrolls, and never past its first or last row.
			float min = Math.Min(0, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder - bottom);
			float old = scrollY;
			scrollY = Math.Max(min, Math.Min(0, scrollY + dy));
			if (scrollY != old)
				DidScroll(scrollY < old ? 1 : -1);
		}

		private List<int> Selectable()
		{
			List<int> r = new List<int>();
			foreach (MenuOption o in _option)
				if (o.Index != -1 && !o.Disabled && !r.Contains(o.Index))
					r.Add(o.Index);
			return r;
		}

		/// <summary>
		/// Left/right keys move _index to the previous/next enabled option in list order, wrapping
		/// at both ends; the first key with nothing selected picks the last/first option. (Up/down
		/// belong to the list rows, see UpdateListIndex, and to the screens' own lists.)
		/// </summary>
		public void UpdateOptionIndexByKey()
		{
			bool prev = SDL.Key(SDL.SDLK_LEFT) && !SDL.OldKey(SDL.SDLK_LEFT);
			bool next = SDL.Key(SDL.SDLK_RIGHT) && !SDL.OldKey(SDL.SDLK_RIGHT);
			if (!prev && !next)
				return;
			SDL.oldKey[prev ? SDL.SDLK_LEFT : SDL.SDLK_RIGHT] = true;

			List<int> sel = Selectable();
			if (sel.Count == 0)
				return;

			int pos = sel.IndexOf(_index);
			if (pos == -1)
				pos = prev ? sel.Count - 1 : 0;
			else if (prev)
				pos = (pos + sel.Count - 1) % sel.Count;
			else
				pos = (pos + 1) % sel.Count;

			_index = sel[pos];
			keyPressed = true;
		}

		/// <summary>
		/// Up/down keys move _listIndex over the list rows start .. start + _list.Count - 1 while no
		/// option is selected, and a tap sets it to the row under it (-1 elsewhere, as _index is
		/// for the options); the row is highlighted.
		/// </summary>
		public void UpdateListIndex(int start = 0)
		{
			if (_list == null || _list.Count == 0)
				return;

			if (SDL.LeftButton)
			{
				_listIndex = -1;
				for (int i = 0; i < _list.Count && _index == -1; i++)
					if (OverMoved(_list[i], SDL.MouseX, SDL.MouseY, (int)OffsetX, (int)scrollY))
						_listIndex = start + i;
			}

			if (_index == -1)
			{
				bool up = SDL.Key(SDL.SDLK_UP) && !SDL.OldKey(SDL.SDLK_UP);
				bool down = SDL.Key(SDL.SDLK_DOWN) && !SDL.OldKey(SDL.SDLK_DOWN);
				if (up || down)
				{
					if (_listIndex < start)
						_listIndex = start;
					else
						_listIndex = Math.Max(start, Math.Min(start + _list.Count - 1, _listIndex + (up ? -1 : 1)));
					keyPressed = true;
					SDL.oldKey[up ? SDL.SDLK_UP : SDL.SDLK_DOWN] = true;
				}
			}

			for (int i = 0; i < _list.Count; i++)
				_list[i].Highlighted = (i == _listIndex - start);
		}

		#endregion

		#region Escape

		/// <summary>
		/// On the escape key (the phone's back key) runs the escape: see _ProcessESC.
		/// </summary>
		public void ProcessESC(bool animate = false, Action cleared = null, Action escape = null)
		{
			escAnimate = animate;
			escCleared = cleared;
			escCallback = escape;

			if (SDL.Key(SDL.SDLK_ESCAPE) && !SDL.OldKey(SDL.SDLK_ESCAPE))
				_ProcessESC(animate, cleared, escape);
		}

		/// <summary>
		/// As ProcessESC, but escaping leaves every state for next.
		/// </summary>
		public void ProcessESC(bool animate, GameState next)
		{
			if (next == null)
				ProcessESC(animate);
			else
				ProcessESC(animate, null, () =>
				{
					Parent.RemoveAllStates();
					Parent.AddState(next, false);
				});
		}

		/// <summary>
		/// Escapes now: clears the input, calls cleared, then (after sliding the options out when
		/// animate is set) calls escape, or without one returns to the previous state.
		/// </summary>
		public void _ProcessESC(bool animate = false, Action cleared = null, Action escape = null)
		{
			GoBack(animate, cleared, escape ?? (() =>
			{
				if (Parent.State.Count > 1 && Parent.PeekIntoState == this)
					Parent.RemoveState();
			}));
		}

		private void GoBack(bool animate, Action cleared, Action escape)
		{
			SDL.Clear(false, 300);
			keyPressed = false;
			if (cleared != null)
				cleared();

			if (animate)
				AnimateOut(ProcessVisual, escape);
			else
				escape();
		}

		/// <summary>
		/// Escapes from a header button: with a callback that is the escape, otherwise the escape
		/// last asked for by ProcessESC, or a return to the previous state.
		/// </summary>
		public void ForceESC(Action escape = null)
		{
			if (escape != null)
				_ProcessESC(true, null, escape);
			else
				_ProcessESC(escAnimate, escCleared, escCallback);
		}

		/// <summary>
		/// Replaces this state by next on the instance's stack. next passes AddState's checks
		/// (over, innings and match ends), as the match loop's callers rely on.
		/// </summary>
		public void SwitchState(bool immediate, GameState next)
		{
			Parent.RemoveState();
			Parent.AddState(next);
		}

		#endregion

		#region Animation

		/// <summary>
		/// Slides the options (and the header) out to the right inside a modal that draws the
		/// state with render each frame, then calls callback. The modal goes before any other, so
		/// a screen run by a modal slides out before that modal's next frame. The index is kept in
		/// prevIndex for CreateMenu when the screen comes back.
		/// </summary>
		public void AnimateOut(RenderCallback render, Action callback)
		{
			if (AnimatingOut)
				return;

			animX = OffsetX;
			AnimatingOut = true;
			leaving = true;
			prevIndex = _index;
			animSpeed = 50f;

			Action modal = null;
			modal = Game.AddModal(() =>
			{
				OpenGL.Init2D();
				render(2f, 2f);
				OpenGL.Stop2D();

				animX += animSpeed;
				animSpeed *= 1.125f;
				if (animX > OpenGL.INNER_WIDTH)
				{
					Game.RemoveModal(modal);
					AnimatingOut = false;
					leaving = false;
					animX = 0f;
					animSpeed = 50f;
					if (callback != null)
						callback();
				}
			}, true);
		}

		/// <summary>
		/// Puts the options off the left edge, so that a screen coming back (see
		/// GameInstance.RemoveState) slides them in again.
		/// </summary>
		public void ResetAnimation()
		{
			leaving = false;
			animX = -OpenGL.INNER_WIDTH;
			animSpeed = 50f;
		}

		/// <summary>
		/// While shouldAnimate is set, slides the options back to their places, faster each frame.
		/// Only screens that call this every frame have their options moved by the animation.
		/// </summary>
		public void ProcessAnimation()
		{
			animates = true;
			if (!shouldAnimate || AnimatingOut)
				return;

			if (animX < 0)
				animX = Math.Min(0f, animX + animSpeed);
			else
				animX = Math.Max(0f, animX - animSpeed);
			animSpeed *= 1.125f;
			if (animX == 0f)
			{
				animSpeed = 50f;
				shouldAnimate = false;
			}
		}

		private float OffsetX
		{
			get { return (leaving || (animates && shouldAnimate)) ? animX : 0f; }
		}

		#endregion

		#region Pull-out

		private float PulloutX
		{
			get
			{
				int w = UICore.BUTTON_WIDTH;
				return pulloutFromLeft ? -w + w * pulloutRatio : OpenGL.INNER_WIDTH - w * pulloutRatio;
			}
		}

		private float PulloutY
		{
			get { return UIHeader.HEADER_HEIGHT + UICore.BUTTON_PADDING; }
		}

		private void AnimatePullout(bool show, Action callback)
		{
			showPullout = true;
			float step = 0.05f;
			Action modal = null;
			modal = Game.AddModal(() =>
			{
				OpenGL.Init2D();
				ProcessVisual(2f, 2f);
				OpenGL.Stop2D();

				pulloutRatio += show ? step : -step;
				step *= 1.125f;
				if (pulloutRatio >= 1f || pulloutRatio <= 0f)
				{
					pulloutRatio = show ? 1f : 0f;
					showPullout = show;
					Game.RemoveModal(modal);
					SDL.Clear(false, 300);
					if (callback != null)
						callback();
				}
			});
		}

		public void AnimateInPullout(Action callback = null)
		{
			AnimatePullout(true, callback);
		}

		public void AnimateOutPullout(Action callback = null)
		{
			AnimatePullout(false, callback);
		}

		/// <summary>
		/// Draws the pull-out panel and its options at the panel's current position.
		/// </summary>
		public void RenderPullout(float ms)
		{
			// A backend callback may build a new pull-out beside this frame (the main menu's CreateMenu), so the
			// list is read by index, as RenderOptions does, and a row still being added is left for the next frame.
			List<MenuOption> pullout = _pullout;
			if (pullout == null || pullout.Count == 0)
				return;

			int bottom = 0;
			for (int i = 0; i < pullout.Count; i++)
				bottom = Math.Max(bottom, pullout[i]?.Y2 ?? 0);

			float px = PulloutX, py = PulloutY;
			OpenGL.SetColour(Color.White);
			UICore.DrawWindow(px - UICore.BUTTON_PADDING, py - UICore.BUTTON_PADDING, px + UICore.BUTTON_WIDTH + UICore.BUTTON_PADDING, py + bottom + UICore.BUTTON_PADDING);
			for (int i = 0; i < pullout.Count; i++)
				if (pullout[i] != null)
					DrawMoved(pullout[i], (int)px, (int)py, ms);
		}

		// Draws an option moved by dx, dy and puts it back, so its own bounds (used by its
		// on-screen test and by the taps) stay where CreateMenu put it.
		private void DrawMoved(MenuOption o, int dx, int dy, float ms)
		{
			o.X1 += dx; o.X2 += dx; o.Y1 += dy; o.Y2 += dy;
			o.Draw(_index, ms);
			o.X1 -= dx; o.X2 -= dx; o.Y1 -= dy; o.Y2 -= dy;
		}

		/// <summary>
		/// The touch test where the option is drawn (so a row scrolled onto the screen is inside it).
		/// </summary>
		private static bool OverMoved(MenuOption o, int mx, int my, int dx, int dy)
		{
			o.X1 += dx; o.X2 += dx; o.Y1 += dy; o.Y2 += dy;
			bool over = o.MouseOver(mx, my);
			o.X1 -= dx; o.X2 -= dx; o.Y1 -= dy; o.Y2 -= dy;
			return over;
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Draws the options, each at its place plus the slide and scroll offsets (options in the
		/// header stay put), counting them in Rendered/Skipped.
		/// </summary>
		public void RenderOptions(float ms)
		{
			Skipped = 0;
			Rendered = 0;
			if (_option == null)
				return;

			int ox = (int)OffsetX;
			for (int n = 0; n < _option.Count; n++)
			{
				MenuOption o = _option[ReverseRender ? _option.Count - 1 - n : n];
				if (IsFixed(o))
					o.Draw(_index, ms);
				else
					DrawMoved(o, ox, (int)scrollY, ms);
			}
		}

		/// <summary>
		/// Draws the list rows.
		/// </summary>
		public void RenderList()
		{
			if (_list == null)
				return;

			foreach (MenuList l in _list)
				DrawMoved(l, (int)OffsetX, (int)scrollY, -1);
		}

		/// <summary>
		/// Draws the screen's options, its list and, while shown, the pull-out.
		/// </summary>
		public void RenderBase(float ms)
		{
			RenderOptions(ms);
			RenderList();
			if (showPullout)
				RenderPullout(ms);
		}

		/// <summary>
		/// In a match the back gesture starts at the bottom edge (see SDL.TouchEvent); this draws
		/// its handle there.
		/// </summary>
		public void RenderBack(float ms)
		{
			if (!IsInGame())
				return;

			OpenGL.DrawBox(OpenGL.INNER_WIDTH / 2 - 50, OpenGL.INNER_HEIGHT - 8, OpenGL.INNER_WIDTH / 2 + 50, OpenGL.INNER_HEIGHT - 4, Theme.TransparentWhite);
			OpenGL.SetColour(Color.White);
		}

		/// <summary>
		/// The back button of the menus is the header's left button and the phone's back key, which
		/// reaches ProcessESC as the escape key, so there is nothing more to show.
		/// </summary>
		public void ShowBackButton()
		{
		}

		/// <summary>
		/// Draws the pointer with the cursor SDL last asked for (only without a touch screen) and
		/// resets it.
		/// </summary>
		public void RenderCursor()
		{
			if (!SDL.UseTouchscreen && SDL.MouseX >= 0 && SDL.MouseY >= 0)
			{
				OpenGL.SetColour(Color.White);
				SpritesheetManager.Instance.GetSpriteSheet("gui").BlitSprite2D("gui", SDL.cursor, 0, SDL.MouseX, SDL.MouseY, true, true);
			}
			SDL.cursor = "cursor";
		}

		/// <summary>
		/// Draws the state as the backdrop of a modal: the match scene for an in-game state, then
		/// the state's own drawing, then with overlay a dark veil.
		/// </summary>
		public void RenderBackground(int ms, bool overlay)
		{
			OpenGL.Init2D();
			if (IsInGame() && Parent != null)
				Parent.Display(ms);
			ProcessVisual(ms, ms);
			if (overlay)
				OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, Theme.Dark);
			OpenGL.SetColour(Color.White);
			OpenGL.Stop2D();
		}

		/// <summary>
		/// Draws the state once inside a running modal.
		/// </summary>
		public void UpdateInModal()
		{
			RenderBackground(2, false);
			SDL.Update();
			OpenGL.Update();
		}

		/// <summary>
		/// Clears the screen to black.
		/// </summary>
		public void BlankScreen()
		{
			GL.ClearColor(0f, 0f, 0f, 1f);
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
		}

		#endregion

		#region Modal fades

		private void ModalFade(bool fadeOut, Action callback, Colour colour, bool overlay)
		{
			Colour c = (colour ?? Theme.Darkest).Copy();
			float target = c.Alpha;
			// DrawBox blends the screen by the box alpha, so alpha 1 leaves it as it is.
			float t = 0f;
			Action modal = null;
			modal = Game.AddModal(() =>
			{
				bool prev = fadedOut;
				fadedOut = false;
				RenderBackground(2, overlay);
				fadedOut = prev;

				t = Math.Min(1f, t + 0.1f);
				float k = fadeOut ? t : 1f - t;
				c.Alpha = 1f - (1f - target) * k;
				OpenGL.Init2D();
				OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, c);
				OpenGL.SetColour(Color.White);
				OpenGL.Stop2D();

				if (t >= 1f)
				{
					Game.RemoveModal(modal);
					fadedOut = fadeOut;
					fadedIn = !fadeOut;
					if (callback != null)
						callback();
				}
			});
		}

		/// <summary>
		/// Darkens the screen over the state to colour (Theme.Darkest by default) in a modal; then
		/// the state counts as faded out and callback runs.
		/// </summary>
		public void ModalRenderFadeOut(Action callback, Colour colour = null, bool overlay = false)
		{
			ModalFade(true, callback, colour, overlay);
		}

		/// <summary>
		/// Brings the state back from dark in a modal; then it counts as faded in and callback
		/// runs.
		/// </summary>
		public void ModalRenderFadeIn(Action callback = null, Colour colour = null, bool overlay = false)
		{
			ModalFade(false, callback, colour, overlay);
		}

		/// <summary>
		/// Fades the state in the first time it is drawn after becoming the top state: this frame
		/// is darkened and the next ones brighten.
		/// </summary>
		public void ProcessFadeIn()
		{
			if (fadedIn || fadedOut || AnimatingOut || Game.Modal.Count > 0 || Game.Tutorial.Count > 0)
				return;
			fadedIn = true;
			OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, Theme.Darkest);
			OpenGL.SetColour(Color.White);
			ModalRenderFadeIn();
		}

		#endregion

		#region Swipes

		private static string SwipeTexture(string name)
		{
			return "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + name + ".png";
		}

		/// <summary>
		/// Draws the swipe image name (the last one when null) at the swipe's position.
		/// </summary>
		public static void _RenderSwiped(string name = null)
		{
			if (name != null)
				lastSwipe = name;
			Game.showedSwipe = true;
			OpenGL.SetColour(Color.White);
			UICore.RenderTexture(swipeX, 0, swipeX + OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, SwipeTexture(lastSwipe), false, false, false);
		}

		/// <summary>
		/// Draws the swipe image covering the screen, clearing first with clear and adding the
		/// loader with loader.
		/// </summary>
		public static void RenderSwiped(string name = null, bool clear = true, bool loader = false)
		{
			if (clear)
				GL.Clear(ClearBufferMask.ColorBufferBit);
			swipeX = 0f;
			SwipedIn = true;
			_RenderSwiped(name);
			if (loader)
				UICore.ShowLoader(true, false);
		}

		private void ModalSwipe(bool swipeIn, Action callback, string name, bool render, bool loader)
		{
			// One swipe at a time: screens ask for it again on every frame they draw.
			if (Swiping)
				return;
			float speed = 50f;
			swipeX = swipeIn ? -OpenGL.INNER_WIDTH : 0f;
			Action modal = null;
			swipeModal = modal = Game.AddModal(() =>
			{
				if (render)
					RenderBackground(2, false);
				OpenGL.Init2D();
				_RenderSwiped(name);
				OpenGL.Stop2D();

				swipeX += speed;
				speed *= 1.125f;
				if ((swipeIn && swipeX >= 0) || (!swipeIn && swipeX >= OpenGL.INNER_WIDTH))
				{
					Game.RemoveModal(modal);
					SwipedIn = swipeIn;
					swipeX = 0f;
					if (swipeIn && loader)
					{
						OpenGL.Init2D();
						RenderSwiped(name, false, true);
						OpenGL.Stop2D();
					}
					if (callback != null)
						callback();
				}
			}, CricketHeroesAndroid.MainActivity.game?.inModal == true);   // asked from inside a modal (Game runs only the first), it runs before that modal goes on
		}

		/// <summary>
		/// Slides the swipe image in from the left over the state (drawn under it with render);
		/// once it covers the screen the loader is added with loader and callback runs.
		/// </summary>
		public void ModalSwipeIn(Action callback, string name = "swipe", bool render = true, bool loader = false)
		{
			ModalSwipe(true, callback, name, render, loader);
		}

		/// <summary>
		/// Slides the swipe image out to the right, uncovering the state, then calls callback.
		/// </summary>
		public void ModalSwipeOut(Action callback, string name = "swipe", bool render = true)
		{
			ModalSwipe(false, callback, name, render, false);
		}

		#endregion

		#region Tutorials

		/// <summary>
		/// Shows the first tutorial of the screen (tutorialText[i], pointing at the option with
		/// Index tutorialIndex[i], -1 for none) that the player has not seen, one at a time; with
		/// only set, just that one. Seen tutorials are kept in the settings until cleared.
		/// </summary>
		public void ProcessTutorials(int only = -1)
		{
			if (tutorialIndex == null || tutorialText == null || StartShowingModalTutorial || Game.Tutorial.Count > 0 || AnimatingOut || Game.Modal.Count > 0)
				return;

			for (int i = 0; i < Math.Min(tutorialIndex.Count, tutorialText.Count); i++)
			{
				if (only != -1 && i != only)
					continue;
				string key = "tutorial-" + GetType().Name + "-" + i;
				if (SettingsManager.Instance.SettingIs(key, "true"))
					continue;
				SettingsManager.Instance.UpdateSetting(key, "true");
				ShowTutorial(tutorialIndex[i], tutorialText[i], true);
				return;
			}
		}

		/// <summary>
		/// Queues a tutorial over this state (after fading it out with fade); Game draws it until
		/// a tap and then fades the state back in.
		/// </summary>
		public void ShowTutorial(int index, string text, bool fade)
		{
			StartShowingModalTutorial = true;
			Action show = () =>
			{
				Game.Tutorial.Add(() => RenderTutorial(index, text));
				Game.TutorialState.Add(this);
				Game.TutorialTimestamp.Add(DateTime.Now);
			};
			if (fade)
				ModalRenderFadeOut(show);
			else
				show();
		}

		private void RenderTutorial(int index, string text)
		{
			OpenGL.Init2D();
			ProcessVisual(2f, 2f);
			OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, Theme.Dark);

			MenuOption target = null;
			if (index != -1)
			{
				foreach (MenuOption o in _option)
					if (o.Index == index)
						target = o;
			}
			if (target != null)
				target.Draw(target.Index, 1000f, true);

			Font f = Theme.DefaultFont;
			List<string> lines = UICore.Split(text, OpenGL.INNER_WIDTH - 200, f);
			int h = 0, w = 0;
			foreach (string l in lines)
			{
				Size s = f.Measure(l);
				h = Math.Max(h, s.Height);
				w = Math.Max(w, s.Width);
			}
			int total = lines.Count * (h + 5) - 5;
			// The text sits in the half of the screen away from the option it points at.
			int cy = (target != null && target.CenterY < OpenGL.INNER_HEIGHT / 2) ? OpenGL.INNER_HEIGHT * 3 / 4 : OpenGL.INNER_HEIGHT / 2;
			if (target != null && target.CenterY >= OpenGL.INNER_HEIGHT / 2)
				cy = OpenGL.INNER_HEIGHT / 4 + UIHeader.HEADER_HEIGHT / 2;
			UICore.DrawWindow(OpenGL.INNER_WIDTH / 2 - w / 2 - 15, cy - total / 2 - 10, OpenGL.INNER_WIDTH / 2 + w / 2 + 15, cy + total / 2 + 10);
			OpenGL.SetColour(Color.White);
			for (int i = 0; i < lines.Count; i++)
				f.Render(OpenGL.INNER_WIDTH / 2 - w / 2, cy - total / 2 + h + i * (h + 5), lines[i]);
			OpenGL.Stop2D();
		}

		#endregion

		#region Keyboard

		/// <summary>
		/// Opens the phone's keyboard to edit Text, starting from text: each typed character or
		/// deletion updates Text and calls changed; enter calls accept and back calls cancel, and
		/// both close the keyboard. The tap that opened it is used up, so the next frame does not
		/// open it again.
		/// </summary>
		public void ShowKeyboard(Action changed, Action accept, Action cancel, string text)
		{
			SDL.Clear();
			Text = text ?? "";
			CricketHeroesAndroid.MainActivity.Instance.ShowOnscreenKeyboard(e =>
			{
				if (e.Event.Action != Android.Views.KeyEventActions.Down)
					return;
				e.Handled = true;
				if (e.KeyCode == Android.Views.Keycode.Enter || e.KeyCode == Android.Views.Keycode.Back)
				{
					CricketHeroesAndroid.MainActivity.Instance.HideOnscreenKeyboard();
					Action done = e.KeyCode == Android.Views.Keycode.Enter ? accept : cancel;
					if (done != null)
						done();
					return;
				}
				if (e.KeyCode == Android.Views.Keycode.Del)
				{
					if (Text.Length == 0)
						return;
					Text = Text.Substring(0, Text.Length - 1);
				}
				else if (e.Event.UnicodeChar != 0)
					Text += (char)e.Event.UnicodeChar;
				else
					return;
				if (changed != null)
					changed();
			});
		}

		#endregion
	}
}
