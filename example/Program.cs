// Does the Android host's part and no more: creates the app's Application, runs its OnCreate,
// launches the MainLauncher activity on stubs/Android, and prints the screen once the launcher
// has routed on (login with no stored user, else the tabs).
using Android.App;
using BrilaNor.Droid;

var launcher = typeof(MainApplication).Assembly.GetTypes()
    .Single(t => t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));

Host.Create<MainApplication>();
Host.Launch(launcher);
for (var waited = 0; Host.Top?.GetType() == launcher && waited < 30000; waited += 100)
{
    Thread.Sleep(100);
}
Host.Idle();
Console.Write(Host.Screen());
