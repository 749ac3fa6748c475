// Stand-in for the phone: makes the application context, starts the app's launcher activity as
// Android would, then reads one command a line from standard input (as a tester's `adb shell
// input` would): tap X Y · drag X1 Y1 X2 Y2 · text WORD · back · wait MS · shot FILE.png · pause ·
// resume · quit.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Views;
using OpenTK.Platform.Android;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = "appdata";
        var size = new Size(960, 540);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--size") { var wh = args[i + 1].Split('x'); size = new Size(int.Parse(wh[0]), int.Parse(wh[1])); }
        }

        var phone = new Phone(data, size);
        string line;
        while ((line = Console.ReadLine()) != null && phone.Run(line)) { }
        phone.Quit();
        Environment.Exit(0);
        return 0;
    }
}

/// <summary>The phone: the app's files folder, its launcher activity and the touches, keys and
/// buttons a user gives it.</summary>
public class Phone
{
    readonly Instrumentation system = new Instrumentation();
    public readonly Activity Activity;
    bool paused;   // Android pauses an activity once: quit after pause does not pause it again

    public Phone(string data, Size size)
    {
        // The app's files folder; the game's own write folder (ApplicationData) lies inside it, as on the phone.
        var app = new Application(data, size);
        string config = Path.Combine(app.FilesDir, ".config");
        Directory.CreateDirectory(config);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        Application.Context = app;

        // The launcher activity named by the app's manifest ([Activity(MainLauncher = true)]).
        Type launcher = Assembly.Load("Cricket").GetTypes().Single(t => typeof(Activity).IsAssignableFrom(t)
            && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        Activity = (Activity)Activator.CreateInstance(launcher);
        system.CallActivityOnCreate(Activity, null);
        system.CallActivityOnResume(Activity);
    }

    /// <summary>Carries out one command line; false on quit.</summary>
    public bool Run(string line)
    {
        string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return true;
        var view = (AndroidGameView)Activity.ContentView;
        float[] n = a.Skip(1).Select(s => float.TryParse(s, out float f) ? f : 0).ToArray();
        switch (a[0])
        {
            case "tap":
                view.OnTouchEvent(new MotionEvent(MotionEventActions.Down, n[0], n[1]));
                Thread.Sleep(100);
                view.OnTouchEvent(new MotionEvent(MotionEventActions.Up, n[0], n[1]));
                break;
            case "drag":
                const int steps = 10;
                view.OnTouchEvent(new MotionEvent(MotionEventActions.Down, n[0], n[1]));
                for (int i = 1; i <= steps; i++)
                {
                    Thread.Sleep(16);
                    view.OnTouchEvent(new MotionEvent(MotionEventActions.Move, n[0] + (n[2] - n[0]) * i / steps, n[1] + (n[3] - n[1]) * i / steps));
                }
                Thread.Sleep(100);   // the finger rests at the drop before it lifts, as in a tap
                view.OnTouchEvent(new MotionEvent(MotionEventActions.Up, n[2], n[3]));
                break;
            case "text":
                // The on-screen keyboard: each character, then its Done key.
                foreach (char c in line.Substring(line.IndexOf(' ') + 1))
                {
                    view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, 0, c));
                    view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, 0, c));
                }
                view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Enter));
                view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Enter));
                break;
            case "back": Activity.OnBackPressed(); break;
            case "wait": Thread.Sleep((int)n[0]); break;
            case "shot": if (!view.SaveFrame(a[1])) Console.Error.WriteLine("no frame shown yet"); break;
            case "pause": if (!paused) system.CallActivityOnPause(Activity); paused = true; break;
            case "resume": system.CallActivityOnResume(Activity); paused = false; break;
            case "quit": return false;
            default: Console.Error.WriteLine("unknown command: " + a[0]); break;
        }
        return true;
    }

    public void Quit()
    {
        if (!paused) system.CallActivityOnPause(Activity);
        system.CallActivityOnDestroy(Activity);
    }
}
