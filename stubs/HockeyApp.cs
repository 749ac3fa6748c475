// Stand-in for the crash/feedback/update SDK (HockeyApp.Android, .Metrics): sends nothing and
// shows nothing.
namespace HockeyApp.Android
{
    public static class FeedbackManager
    {
        public static void ShowFeedbackActivity(global::Android.Content.Context context) { }
    }

    public static class UpdateManager
    {
        public static void Register(global::Android.App.Activity activity, string appIdentifier) { }
        public static void Unregister() { }
    }

    public class CrashManagerListener
    {
        public virtual bool ShouldAutoUploadCrashes() => false;
    }

    public static class CrashManager
    {
        /// <summary>
        /// Empty here; the real Register looks for saved crash reports and sends them or asks the
        /// user.
        /// </summary>
        public static void Register(global::Android.Content.Context context, string appIdentifier, CrashManagerListener listener) { }
    }
}

namespace HockeyApp.Android.Metrics
{
    public static class MetricsManager
    {
        public static void Register(global::Android.App.Application application, string appIdentifier) { }
    }
}
