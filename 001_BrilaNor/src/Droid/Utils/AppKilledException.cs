/*
 * Exception that carries the activity that was current when it was created.
 */
using Android.App;

namespace BrilaNor.Droid.Utils;

public class AppKilledException : Exception
{
    public Activity CurrentActivity { get; }

    public AppKilledException(Activity currentActivity)
    {
        CurrentActivity = currentActivity;
    }
}
