// Stand-in for the Android device's start of an app: compiled into the app, it hands the app's
// assembly and the command line's URL to the launcher.
internal static class AndroidHost
{
    private static int Main(string[] args) => Android.App.Launcher.Run(typeof(AndroidHost).Assembly, args);
}
