// Stand-in for Xamarin.Android's Android.Views and Android.Views.InputMethods: the view the
// activity shows, the touches the host sends it, and the on-screen keyboard service (there is none).
using System;
using Android.Content;
using Android.OS;

namespace Android.Views
{
    public class View
    {
        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }

        class Token : IBinder { }

        public View(Context context) { }

        public StatusBarVisibility SystemUiVisibility { get; set; }
        public IBinder WindowToken { get; } = new Token();
        public event EventHandler<KeyEventArgs> KeyPress;

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>A key from the keyboard reaches the view's KeyPress handlers, as Android delivers it.</summary>
        public bool DispatchKeyEvent(KeyEvent e)
        {
            var args = new KeyEventArgs(false, e.KeyCode, e);
            KeyPress?.Invoke(this, args);
            return args.Handled;
        }
    }

    public enum Keycode { Back = 4, Del = 67, Enter = 66, Space = 62 }
    public enum KeyEventActions { Down = 0, Up = 1 }

    /// <summary>A key press or release, with the character it types (0 for none).</summary>
    public class KeyEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code, int unicodeChar = 0) { Action = action; KeyCode = code; UnicodeChar = unicodeChar; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public int UnicodeChar { get; }
    }

    public enum StatusBarVisibility { Visible = 0, Hidden = 1 }

    [Flags]
    public enum SystemUiFlags
    {
        LowProfile = 0x1, HideNavigation = 0x2, Fullscreen = 0x4,
        LayoutHideNavigation = 0x200, LayoutFullscreen = 0x400, ImmersiveSticky = 0x1000
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, PointerUp = 6 }

    /// <summary>One touch event: the action, which pointer it is about, and every pointer's id and position in view pixels.</summary>
    public class MotionEvent
    {
        readonly int[] ids;
        readonly float[] xs, ys;

        public MotionEvent(MotionEventActions action, int actionIndex, int[] pointerIds, float[] xs, float[] ys)
        {
            Action = action;
            ActionIndex = actionIndex;
            ids = pointerIds;
            this.xs = xs;
            this.ys = ys;
        }

        /// <summary>A one-finger event (pointer id 0).</summary>
        public MotionEvent(MotionEventActions action, float x, float y)
            : this(action, 0, new[] { 0 }, new[] { x }, new[] { y }) { }

        public MotionEventActions Action { get; }
        public int ActionIndex { get; }
        public int PointerCount => ids.Length;
        public int GetPointerId(int pointerIndex) => ids[pointerIndex];
        public float GetX() => xs[0];
        public float GetY() => ys[0];
        public float GetX(int pointerIndex) => xs[pointerIndex];
        public float GetY(int pointerIndex) => ys[pointerIndex];
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags { Forced = 2 }
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }

    /// <summary>There is no on-screen keyboard here: requests to show or hide it change nothing.</summary>
    public class InputMethodManager
    {
        public bool ShowSoftInput(View view, ShowFlags flags) => false;
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}
