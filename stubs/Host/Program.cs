// Stand-in for the phone: starts the game's Android activity (filled in by the Android stand-in work).
public static class Program
{
    public static int Main(string[] args) { return 0; }
}
