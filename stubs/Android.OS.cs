// Stand-in for Xamarin.Android's Android.OS (Bundle, Process, IBinder).
namespace Android.OS
{
    public class Bundle { }

    public interface IBinder { }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>Kills the process at once, as the platform does.</summary>
        public static void KillProcess(int pid) => System.Diagnostics.Process.GetProcessById(pid).Kill();
    }
}
