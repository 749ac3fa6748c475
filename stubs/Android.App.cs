// Stand-in for Xamarin.Android's Android.App (Activity, Application, ActivityAttribute, Result,
// ActionBar): the application context the host makes, and the activity life cycle it drives.
using System;
using System.Drawing;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>The process-wide application: its files folder and screen are chosen by the host.</summary>
    public class Application : Context
    {
        /// <summary>The application context (set by the host before the activity starts).</summary>
        public static Context Context { get; set; }

        readonly string filesDir;
        internal readonly Size ScreenSize;
        internal readonly AudioManager Audio = new AudioManager();

        public Application(string filesDir, Size screenSize)
        {
            this.filesDir = System.IO.Path.GetFullPath(filesDir);
            System.IO.Directory.CreateDirectory(this.filesDir);
            ScreenSize = screenSize;
        }

        public override string FilesDir => filesDir;
    }

    public class Activity : Context
    {
        public Stream VolumeControlStream { get; set; }
        public Context ApplicationContext => Application.Context;
        public Application Application => (Application)Application.Context;
        /// <summary>The view last given to SetContentView (what the screen shows).</summary>
        public View ContentView { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() { }

        public void SetContentView(View view) { ContentView = view; }

        public void StartActivity(Intent intent)
        {
            intent.Start?.Invoke();
        }

        internal void PerformCreate(Bundle b) => OnCreate(b);
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformDestroy() => OnDestroy();
    }

    /// <summary>What the system uses to drive an activity through its life cycle.</summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
        public void CallActivityOnResume(Activity activity) => activity.PerformResume();
        public void CallActivityOnPause(Activity activity) => activity.PerformPause();
        public void CallActivityOnDestroy(Activity activity) => activity.PerformDestroy();
    }

    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public bool HardwareAccelerated { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public abstract class ActionBar { }
}
