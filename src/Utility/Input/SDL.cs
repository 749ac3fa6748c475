/*
 * Bridges Android sound and touch events to the game through static state. Sounds are looked up by
 * raw resource name, their ids cached, played through MainActivity and logged in a short history;
 * PreloadSounds prepares every raw resource on a background thread. Touch input enters through
 * TouchEvent, which scales screen pixels to the game's inner resolution, tells taps from drags and
 * turns some gestures into entries in the key array. Game code then reads that state through
 * LeftButton, KeyPressed, DeltaX and similar members. Start must run before the key arrays are
 * used, and Clear resets the input state between screens.
 */
using System;
using System.Collections.Generic;
using TouchTracking;
using Xamarin.Essentials;
using static Android.Print.PrintAttributes;
using static Android.Renderscripts.Sampler;
using Android.Graphics;

namespace Utility.Input
{
    [System.Serializable]
    public class SDL
    {
        /// <summary>
        /// A point in the game's inner resolution; the instances held in Touch are updated in
        /// place.
        /// </summary>
        public class MouseLoc {
            public int x;
            public int y;
        };

        /// <summary>
        /// Set to true only by the loader thread in PreloadSounds, after every raw resource has
        /// been passed to PrepareSound.
        /// </summary>
        public static bool LoadedSounds = false;
        /// <summary>
        /// Cache from raw resource name to Android resource id, shared with the loader thread,
        /// hence the lock in KeyToID.
        /// </summary>
        public static Dictionary<string, int> ResourceID = new Dictionary<string, int>();
        /// <summary>
        /// Cache from name prefix to the count returned by GetCountOfResources.
        /// </summary>
        public static Dictionary<string, int> ResourceCount = new Dictionary<string, int>();

        /// <summary>
        /// One entry of SoundHistory; type is the caller's tag, -1 when none was given, and stream
        /// is what MainActivity.PlaySound returned.
        /// </summary>
        public class PlayingSound
        {
            public string key;
            public int type;
            public DateTime played;
            public int stream;
        }
        public static List<PlayingSound> SoundHistory = new List<PlayingSound>();
        /// <summary>
        /// Android's GetIdentifier returns 0 for a name with no raw resource, and that 0 is cached
        /// as well, so later lookups skip the query; PlaySound treats ids below 1 as missing.
        /// </summary>
        public static int KeyToID(string key)
        {
            lock (ResourceID)
            {
                if (ResourceID.ContainsKey(key))
                {
                    return ResourceID[key];
                }
                else
                {
                    int id = Cricket.Main.Game.Context.Resources.GetIdentifier(key, "raw", Cricket.Main.Game.Context.PackageName);
                    ResourceID.Add(key, id);
                    return id;
                }
            }
        }
        public static void PrepareSound(string key)
        {
            CricketHeroesAndroid.MainActivity.PrepareSound(KeyToID(key));
        }
        /// <summary>
        /// Resets the caller's variable to -1, the same value PlaySound returns when nothing
        /// played.
        /// </summary>
        public static void StopSound(ref int id)
        {
            CricketHeroesAndroid.MainActivity.StopSound(id); id = -1;
        }
        public static void FadeSound(int id, float volume, float ratio)
        {
            CricketHeroesAndroid.MainActivity.FadeSound(id, volume, ratio);
        }
        /// <summary>
        /// Counts fields of the generated Resource.Raw whose names contain the prefix anywhere, not
        /// only at the start: prefix "hit" matches both "hit1" and "bighit". Results, zero
        /// included, are cached per prefix.
        /// </summary>
        public static int GetCountOfResources(string prefix)
        {
            if (ResourceCount.ContainsKey(prefix))
            {
                return ResourceCount[prefix];
            }
            else
            {
                int count = 0;
                System.Reflection.FieldInfo[] infos = typeof(CricketHeroesAndroid.Resource.Raw).GetFields();
                foreach (System.Reflection.FieldInfo info in infos)
                {
                    string key = info.Name;
                    if (key.IndexOf(prefix) != -1)
                    {
                        count++;
                    }
                }
                ResourceCount.Add(prefix, count);
                return count;
            }
        }
        /// <summary>
        /// Returns at once; the thread walks every raw resource field and prepares it by name at
        /// below-normal priority.
        /// </summary>
        public static void PreloadSounds()
        {
            if (LoadedSounds == false)
            {
                Cricket.Main.GameInstance.NOPLn("Loading sounds in a background thread");
                System.Threading.Thread loader = new System.Threading.Thread(() =>
                {
                    int count = 0;
                    System.Reflection.FieldInfo[] infos = typeof(CricketHeroesAndroid.Resource.Raw).GetFields();
                    foreach (System.Reflection.FieldInfo info in infos)
                    {
                        string key = info.Name;
                        PrepareSound(key);
                        count++;
                    }
                    Cricket.Main.GameInstance.NOPLn("Processed " + count.ToString() + " sounds");
                    LoadedSounds = true;
                    return;
                });
                loader.Priority = System.Threading.ThreadPriority.BelowNormal;
                loader.Start();
            }
        }
        /// <summary>
        /// An entry matches when its key equals key or its type equals type, so either filter alone
        /// is enough. With both defaults the result is empty, and entries stored with type -1 can
        /// only be found by key.
        /// </summary>
        public static List<PlayingSound> SearchSoundHistory(int type = -1, string key = null)
        {
             List<PlayingSound> results = new List<PlayingSound>();
            foreach (var history in SoundHistory)
            {
                if ((key != null && history.key == key)|| (type != -1 && history.type == type))
                {
                    results.Add(history);
                }
            }
            return results;
        }
        /// <summary>
        /// Returns the stream from MainActivity, or -1 without playing or logging when the key has
        /// no raw resource.
        /// </summary>
        public static int PlaySound(string key, float volumeMixer = 1f, int loops = 0, int type = -1, float rate = 1f)
        {
            int id = KeyToID(key);
            if (id < 1)
            {
                return -1;
            }
            else
            {
                int stream = CricketHeroesAndroid.MainActivity.PlaySound(id, volumeMixer, loops, rate);
                SoundHistory.Add(new PlayingSound() { key = key, type = type, played = DateTime.Now, stream = stream });
                // Drops the oldest entries so that only the 32 newest plays stay in the history.
                while (SoundHistory.Count > 32)
                {
                    SoundHistory.RemoveAt(0);
                }
                return stream;
            }
        }

        public const float SPEED = 100.0f;
        public const float VERTICAL_SPEED = 40.0f;
        public const float POWER_JUMP = 7.0f;
        public static float cDX = 0.0f;
        public static float cDY = 0.0f;
        public static bool UseTouchscreen = true;

        /// <summary>
        /// TouchEvent reads the values 1, 2, 4 and 5: on a drag it moves 1 to 3, and a drag release
        /// moves 5 to -1.
        /// </summary>
        public static int powerStatus = -1;

        /// <summary>
        /// TouchEvent sets this to 32 on every moved touch, and to 64 when it moves powerStatus
        /// from 1 to 3.
        /// </summary>
        public static float power = 1.0f;

        /// <summary>
        /// Start point of the current touch in inner-resolution coordinates, -1 when no touch is
        /// anchored.
        /// </summary>
        public static int DragX {
            get { return dragX; }
        }
        public static int DragY
        {
            get { return dragY; }
        }

        /// <summary>
        /// Current and previous touch position in inner-resolution coordinates; -1 after a release
        /// or Clear.
        /// </summary>
        private static int mouseX;
        private static int mouseY;
        private static int oldMouseX;
        private static int oldMouseY;
        private static int lastClickX;
        private static int lastClickY;
        /// <summary>
        /// Set on a drag release: the vector from the drag start to the release point and its
        /// length.
        /// </summary>
        private static int deltaX;
        private static int deltaY;
        private static float delta;


        private static bool leftButton;
        private static bool rightButton;
        private static bool oldLeftButton;
        private static bool oldRightButton;

        /// <summary>
        /// Each holds 256 entries once Start has run; before that they are null and every key
        /// accessor throws.
        /// </summary>
        public static bool[] oldKey;
        public static bool[] key;

        private static IntPtr mJoy;

        private static float dx = 0.0f;
        private static float dy = 0.0f;
        private static float pdx = 0.0f;
        private static float pdy = 0.0f;
        private static int dir = -1;

        /// <summary>
        /// Sets current and previous position to the same point and zeroes the deltas, so no
        /// movement is reported for the jump.
        /// </summary>
        public static void WarpMouse(int x, int y)
        {
            mouseX = x;
            mouseY = y;
            oldMouseX = x;
            oldMouseY = y;
            deltaX = 0;
            deltaY = 0;
        }

        public static bool IsRightAnalogue { get {
                return false;
            } }

        public static float PDX
        {
            get
            {
                return pdx;
            }
            set
            {
                pdx = value;
            }
        }
        public static float PDY
        {
            get
            {
                return pdy;
            }
            set
            {
                pdy = value;
            }
        }

        public static bool useGamepad = false;
        public static bool UseGamepad
        {
            get
            {
                return useGamepad;
            }
            set
            {
                useGamepad = value;
            }
        }

        public static int Dir
        {
            get
            {
                return dir;
            }
            set
            {
                dir = value;
            }
        }

        public static float DX
        {
            get
            {
                return dx;
            }
            set
            {
                dx = value;
            }
        }
        public static float DY
        {
            get
            {
                return dy;
            }
            set
            {
                dy = value;
            }
        }

        public static int MouseX
        {
            get
            {
                return mouseX;
            }
        }
        /// <summary>
        /// Drag start minus current position, so it is positive while the finger is left of where
        /// it went down: start 100, current 40 gives 60.
        /// </summary>
        public static int DiffX
        {
            get
            {
                return dragX - mouseX;
            }
        }
        public static int DiffY
        {
            get
            {
                return dragY - mouseY;
            }
        }
        public static int MouseY
        {
            get
            {
                return mouseY;
            }
        }
        public static int OldMouseX
        {
            get
            {
                return oldMouseX;
            }
        }
        public static int OldMouseY
        {
            get
            {
                return oldMouseY;
            }
        }
        public static float Delta
        {
            get
            {
                return delta;
            }
        }
        public static int DeltaX
        {
            get
            {
                return deltaX;
            }
        }
        public static int DeltaY
        {
            get
            {
                return deltaY;
            }
        }
        /// <summary>
        /// Clears the previous states too, so a pending tap release no longer reads as a click.
        /// </summary>
        public static void ResetMouse()
        {
            leftButton = false;
            oldLeftButton = false;
            rightButton = false;
            oldRightButton = false;
        }
        public static bool LeftButton
        {
            get
            {
                // Reports the release edge rather than the held state: true only after
                // TouchEvent's tap-release branch has copied true into oldLeftButton and cleared
                // leftButton. The setter writes the raw held state.
                bool response = (!leftButton) && oldLeftButton ? true : false;
                return response;
            }
            set
            {
                leftButton = value;
            }
        }
        public static bool RightButton
        {
            get
            {
                return rightButton;
            }
        }
        public static bool OldLeftButton
        {
            get
            {
                return oldLeftButton;
            }
        }
        public static bool OldRightButton
        {
            get
            {
                return oldRightButton;
            }
        }
        public static void SetKey(int index, bool value)
        {
            key[index] = value;
        }
        public static bool Key(int index)
        {
            return key[index];
        }
        public static bool OldKey(int index)
        {
            return oldKey[index];
        }
        public static bool MouseMoved { get; set; }
        public static bool MouseClicked
        {
            get
            {
                // Release edge of either button, built the same way as LeftButton.
                return (((!leftButton) && oldLeftButton) || ((!rightButton) && oldRightButton));
            }
        }
        public static bool MouseDown
        {
            get
            {
                // Raw held state; TouchEvent sets leftButton to !dragging, so this turns false
                // once a touch becomes a drag.
                return (leftButton || rightButton) ;
            }
        }
        public static void ResetKeys()
        {
            for (int i=0;i<key.Length;i++)
            {
                oldKey[i] = false;
                key[i] = false;
            }
        }
        public static bool KeyPressed {
            get {
                for (int i = 0; i < key.Length; i++)
                {
                    // A key counts as pressed when it is down now but not before; TouchEvent
                    // writes gesture keys with oldKey false, so they read as new presses until
                    // cleared. Indices in ignoreKeys never count.
                    if (oldKey.Length > i && !oldKey[i] && key[i] && !ignoreKeys.Contains(i))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public static bool KeyDown
        {
            get
            {
                for (int i = 0; i < key.Length; i++)
                {
                    if (oldKey.Length>i && key[i] && !ignoreKeys.Contains(i))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public static int KeyPress { get { return -1;
            } }
        public static void ResetKey(int index)
        {
            oldKey[index] = false;
            key[index] = false;
        }
        /// <summary>
        /// Mouse fields start at -1, so the first touch always differs from the previous position
        /// and is processed.
        /// </summary>
        public static bool Start()
        {
            mouseX = -1;
            mouseY = -1;
            oldMouseX = mouseX;
            oldMouseY = mouseY;
            leftButton = false;
            rightButton = false;
            oldLeftButton = leftButton;
            oldRightButton = rightButton;
            oldKey = new bool[256];
            key = new bool[256];
            return true;
        }
        public static int LastClickX
        {
            get
            {
                return lastClickX;
            }
        }
        public static int LastClickY
        {
            get
            {
                return lastClickY;
            }
        }
        public static void Stop()
        {
        }
        /// <summary>
        /// Also zeroes the sensor values held by MainActivity. When wait is true it then calls
        /// GameView.WaitForRender with delay.
        /// </summary>
        public static void Clear(bool wait = false, int delay=300)
        {
            for (int i = 0; i < oldKey.Length; i++)
            {
                oldKey[i] = false;
            }
            for (int i = 0; i < key.Length; i++)
            {
                key[i] = false;
            }
            leftButton = false;
            rightButton = false;
            oldLeftButton = false;
            oldRightButton = false;
            mouseX = -1;
            mouseY = -1;
            dragX = -1;
            dragY = -1;
            oldMouseX = -1;
            oldMouseY = -1;
            SwipeRight = false;
            SwipeLeft = false;
            deltaX=0;
            deltaY = 0;
            delta = 0.0f;
            oldDragging = false;
            dragging = false;
            MouseMoved = false;
            CricketHeroesAndroid.MainActivity.SensorDX = 0;
            CricketHeroesAndroid.MainActivity.SensorDY = 0;
            CricketHeroesAndroid.MainActivity.SensorDZ = 0;
            up = false;

            if (wait)
            {
                CricketHeroesAndroid.GameView.WaitForRender(delay);
            }
        }
        public static int GetGamepadButton()
        {
            // Index of the lowest gamepad button that is down, or -1 when none is.
            for (int i = 0; i < 16; i++)
            {
                if (gamepadButtons[i])
                {
                    return i;
                }
            }
            return -1;
        }
        static bool[] gamepadButtons = new bool[16];
        static int cx = -1;
        static int cy = -1;

        static int dragX = -1;
        static int dragY = -1;
        public static bool SwipeLeft = false;
        public static bool SwipeRight = false;
        public static int lastKey = -1;

        public static DateTime lastTicks = DateTime.MinValue;
        public static int deltaTicks = 0;

        public static int LEFT_BUTTON_DELAY = 100;

        /// <summary>
        /// Key indices that KeyPressed and KeyDown skip.
        /// </summary>
        public static List<int> ignoreKeys = new List<int>() {9, 277, 300, 301, 307, 308 };

        private static DateTime leftButtonTapAt = DateTime.Now;

        public static DateTime lastKeyDown { get; set; }

       

        /// <summary>
        /// Divides by the ratio of screen size to inner size: with Width 1920 and INNER_WIDTH 960
        /// the ratio is 2, so a touch at x 1000 becomes 500. The int casts truncate.
        /// </summary>
        public static void UpdateMouse(Android.Views.MotionEvent e)
        {
                mouseX = (int)(e.GetX());
                mouseY = (int)(e.GetY());
            // have to scale this with game resolution
            bool scaleMotion = true;
            if (scaleMotion)
            {
                mouseX = (int)(mouseX / ((float)Utility.Graphics.OpenGL.Width / (float)Utility.Graphics.OpenGL.INNER_WIDTH));
                mouseY = (int)(mouseY / ((float)Utility.Graphics.OpenGL.Height / (float)Utility.Graphics.OpenGL.INNER_HEIGHT));
            }
        }


        /// <summary>
        /// Indices into the key array; TouchEvent sets SDLK_ESCAPE for the bottom-of-screen
        /// gesture.
        /// </summary>
        public static int SDLK_q = 99;
        public static int SDLK_w = 105;
        public static int SDLK_e = 87;
        public static int SDLK_a = 83;
        public static int SDLK_s = 101;
        public static int SDLK_d = 86;
        public static int SDLK_z = 108;
        public static int SDLK_x = 106;
        public static int SDLK_c = 85;
        public static int SDLK_i = 91;
        public static int SDLK_o = 97;
        public static int SDLK_k = 93;
        public static int SDLK_l = 94;
        public static int SDLK_UP = 45;
        public static int SDLK_DOWN = 46;
        public static int SDLK_LEFT = 47;
        public static int SDLK_RIGHT = 48;
        public static int SDLK_ESCAPE = 50;
        public static int SDLK_LSHIFT = 1;
        public static int SDLK_RSHIFT = 2;
        public static int SDLK_ENTER = 49;
        public static int SDLK_BACKSPACE = 53;
        public static int SDLK_SPACE = 51;

        public static void ClearIdle()
        {
            SDL.lastEvent = DateTime.Now;
        }
        /// <summary>
        /// Every TouchEvent refreshes lastEvent; with idleTimeout 20000 the game counts as idle
        /// after 20 seconds without a touch.
        /// </summary>
        public static bool IsIdle { get
            {
                return ((DateTime.Now.Subtract(lastEvent)).TotalMilliseconds >= idleTimeout);
            } }

        public static DateTime lastDown = DateTime.Now;

        /// <summary>
        /// Same scaling as UpdateMouse, but for pointer idx; the locals shadow the static fields,
        /// so the shared mouse position stays unchanged.
        /// </summary>
        public static MouseLoc GetMouse(Android.Views.MotionEvent e, int idx)
        {
            int mouseX, mouseY;
            mouseX = (int)(e.GetX(idx));
            mouseY = (int)(e.GetY(idx));
            // have to scale this with game resolution
            bool scaleMotion = true;
            if (scaleMotion)
            {
                mouseX = (int)(mouseX / ((float)Utility.Graphics.OpenGL.Width / (float)Utility.Graphics.OpenGL.INNER_WIDTH));
                mouseY = (int)(mouseY / ((float)Utility.Graphics.OpenGL.Height / (float)Utility.Graphics.OpenGL.INNER_HEIGHT));
            }
            MouseLoc loc = new MouseLoc() { x = mouseX, y = mouseY };
            return loc;
        }
        /// <summary>
        /// Pointer id to last known position of each finger currently on the screen.
        /// </summary>
        public static Dictionary<int, MouseLoc> Touch = new Dictionary<int, MouseLoc>();

        /// <summary>
        /// Chooses a branch by searching the action's name for "down", "move", "up" or "cancel", so
        /// an action named PointerDown takes the same branch as Down.
        /// </summary>
        public static void MultiTouchEvent(Android.Views.MotionEvent e)
        {
            int idx = e.ActionIndex;
            int id = e.GetPointerId(idx);
            if (e.Action.ToString().ToLower().IndexOf("down") != -1)
            {
                // add it
                var loc = GetMouse(e, idx);
                if (Touch.ContainsKey(id))
                {
                    Touch[id].x = loc.x;
                    Touch[id].y = loc.y;
                }
                else
                {
                    Touch.Add(id, new MouseLoc() { x = loc.x, y = loc.y });
                }
            }
            else if (e.Action.ToString().ToLower().IndexOf("move") != -1)
            {
                // A move event carries every pointer, so each pointer's stored position is
                // refreshed, not only the one at ActionIndex.
                for (idx = 0; idx < e.PointerCount; idx++)
                {
                    id = e.GetPointerId(idx);
                    var loc = GetMouse(e, idx);
                    if (Touch.ContainsKey(id))
                    {
                        Touch[id].x = loc.x;
                        Touch[id].y = loc.y;
                    }
                    else
                    {
                        Touch.Add(id, new MouseLoc() { x = loc.x, y = loc.y });
                    }
                }
            }
            else if (e.Action.ToString().ToLower().IndexOf("up") != -1 || e.Action.ToString().ToLower().IndexOf("cancel") != -1)
            {
                // clear it
                if (e.Action.ToString().ToLower().IndexOf("cancel") != -1)
                {
                    // A cancel drops every tracked pointer; an up removes only the pointer at
                    // ActionIndex.
                    Touch.Clear();
                }
                else if (Touch.ContainsKey(id))
                {
                    Touch.Remove(id);
                }
            }
        }

        public static bool shouldMouseOverride = false;

        public static string cursor = "cursor";

        public static bool oldDragging = false;
        /// <summary>
        /// Becomes true once a move goes more than DRAG_SENSITIVITY pixels from the drag start on
        /// either axis, and stays true until the finger lifts.
        /// </summary>
        public static bool dragging = false;
        public static bool up = false;
        public static float SWIPE_SENSITIVITY = 50;
        public static float DRAG_SENSITIVITY = 5;
        public static bool idle = false;
        public static DateTime lastEvent = DateTime.Now;
        public static int idleTimeout = 20000;

        /// <summary>
        /// Always returns true, and every call refreshes the idle timer.
        /// </summary>
        public static bool TouchEvent(Android.Views.MotionEvent e)
        {
            lastEvent = DateTime.Now;
            bool showThinker = false;
            if (e.Action == Android.Views.MotionEventActions.Down || e.Action == Android.Views.MotionEventActions.Move)
            {
                UpdateMouse(e);

                // Events that leave the position unchanged are ignored.
                if (mouseX != oldMouseX || mouseY != oldMouseY)
                {
                    // The start point is taken only while no touch is held, so it stays at the
                    // first contact for the rest of the gesture.
                    if (leftButton == false && !dragging)
                    {
                        dragX = mouseX;
                        dragY = mouseY;
                    }
                    float xdiff = (mouseX - dragX);
                    float ydiff = (mouseY - dragY);

                    oldLeftButton = false;
                    oldDragging = false;
                    // Down at (100, 200) then a move to (103, 204) is still a tap; a move to (110,
                    // 200) has xdiff 10, above 5, and becomes a drag.
                    dragging = (e.Action == Android.Views.MotionEventActions.Move && (Math.Abs(xdiff) > DRAG_SENSITIVITY || Math.Abs(ydiff) > DRAG_SENSITIVITY)) || dragging;
                    // A touch reads as a held left button until it becomes a drag.
                    leftButton = !dragging;
                    leftButtonTapAt = DateTime.Now;

                    MouseMoved = true;
                    oldMouseX = mouseX;
                    oldMouseY = mouseY;
                    up = false;
                    power = 32;
                    int dirKey = -1;
                    if (powerStatus == 4)
                    {
                        // Swipe keys are taken from the options: a drag starting at x 300 that is
                        // now at 240 has xdiff -60, beyond -50, and selects KeyA.
                        if (xdiff < -SWIPE_SENSITIVITY)
                        {
                            dirKey = Cricket.Main.GameObject.OptionsManager.Instance.KeyA;
                         }
                        else if (xdiff > SWIPE_SENSITIVITY)
                        {
                            dirKey = Cricket.Main.GameObject.OptionsManager.Instance.KeyD;
                        }

                    }
                    else if (powerStatus == 1 && Cricket.Main.GameObject.OptionsManager.Instance.SwipeControls == false)
                    {
                        powerStatus = 3;
                        int speed = 90;
                        power = 4 * 16;
                    }
                    else if (powerStatus == 2)
                    {

                    }


                    float dist = (int)Math.Sqrt(xdiff * xdiff + ydiff * ydiff);
                    // Each processed move replaces the whole key state, so at most one gesture key
                    // is down afterwards.
                    Array.Clear(key, 0, key.Length);
                    Array.Clear(oldKey, 0, oldKey.Length);
                    if (dirKey!=-1)
                    {
                        // oldKey false with key true makes KeyPressed report the key as a new
                        // press.
                        oldKey[dirKey] = false;
                        key[dirKey] = true;
                    }

                }
            }
            else if (e.Action == Android.Views.MotionEventActions.Up && dragging && (!leftButton))
            {
                UpdateMouse(e);

                float xdiff = (mouseX - dragX);
                float ydiff = (mouseY - dragY);

                // oldDragging stays true after a release, so callers can tell a drag just ended.
                oldDragging = true;
                dragging = false;
                

                up = true;

                Array.Clear(key, 0, key.Length);
                Array.Clear(oldKey, 0, oldKey.Length);
                if (dragY != -1 || dragX != -1)
                {
                    deltaX = (int)xdiff;
                    deltaY = (int)ydiff;
                    delta = (float)Math.Sqrt(xdiff * xdiff + ydiff * ydiff);
                    if (powerStatus == 5)
                    {
                        powerStatus = -1;
                    }

                    int x = mouseX - dragX;
                    // A drag that starts within 50 pixels of the bottom and ends at or above the
                    // middle plus 50 asks for the escape key: with INNER_HEIGHT 720, a start below
                    // 670 and an end at 410 or above. It is granted only in game, and during a
                    // delivery state only once battingAux.playedShot is true.
                    if (dragY > Utility.Graphics.OpenGL.INNER_HEIGHT - 50 && mouseY <= Utility.Graphics.OpenGL.INNER_HEIGHT / 2 + 50 && key != null)
                    {
                        // double tap starting at the bottom of the screen!!
                        showThinker = Cricket.Main.GameInstance.ActiveInstance != null && Cricket.Main.Game.FirstState != null && Cricket.Main.Game.FirstState.IsInGame() && (Cricket.Main.Game.FirstState.GetType() != typeof(Cricket.Main.GameStateDeliver) || (Cricket.Main.Game.FirstState as Cricket.Main.GameStateDeliver).battingAux.playedShot);

                    }
                    else
                    {
                        int dirKey = -1;
                        if (powerStatus == 1)
                        {
                                if (Cricket.Main.GameObject.OptionsManager.Instance.SwipeControls)
                                {
                                }
                        }
                        if (dirKey != -1)
                        {
                            CricketHeroesAndroid.GameView.WaitForRender(300);

                            oldKey[dirKey] = false;
                            key[dirKey] = true;
                            x = (int)(Math.Sqrt(xdiff * xdiff + ydiff * ydiff));
                            if (powerStatus == 1)
                            {
                                powerStatus = 3;
                                power = (int)(Math.Min(1, (x) / 70f) * 64);
                            }
                            else if (powerStatus == 2)
                            {
                                powerStatus = 3;
                                if (ydiff < 0)
                                {
                                    x = (int)(Math.Sqrt(xdiff * xdiff + ydiff * ydiff));
                                    power = (int)(Math.Min(1, (x) / 70f) * 64);
                                }
                                else
                                {
                                    power = 0;

                                }
                            }
                            else
                            {
                                if (dragX != -1)
                                {
                                    x = (mouseX - dragX);
                                    SwipeLeft = (x < -50);
                                    SwipeRight = (x > 50);
                                    dragX = -1;
                                }
                            }
                        }

                    }

                }

                oldMouseX = -1;
                oldMouseY = -1;
                MouseMoved = false;
                // Both button states are cleared, so a drag release never reads as a click.
                oldLeftButton = false;
                leftButton = false;
            } else if (e.Action == Android.Views.MotionEventActions.Up && leftButton == true)
            {
                UpdateMouse(e);
                Array.Clear(key, 0, key.Length);
                Array.Clear(oldKey, 0, oldKey.Length);


                up = true;

                oldMouseX = -1;
                oldMouseY = -1;
                MouseMoved = false;
                // Copies true into oldLeftButton before clearing leftButton, which is what makes
                // LeftButton and MouseClicked report this tap.
                oldLeftButton = leftButton;
                leftButton = false;
                dragX = -1;
                dragY = -1;
            }
            // Written after all the key clears above, so the escape key survives until the next
            // event clears it.
            if (showThinker)
            {
                oldKey[SDLK_ESCAPE] = false;
                key[SDLK_ESCAPE] = true;
            }
            return true;
        }

        public static void Update()
        {
        }

        public static void WaitForInput()
        {
        }

        /// <summary>
        /// Resets the input state through Clear and returns at once; neither argument is read.
        /// </summary>
        public static void WaitForNoInput(bool onlyPresses=false, int maxWait=-1)
        {
            Clear();
        }

    }
}
