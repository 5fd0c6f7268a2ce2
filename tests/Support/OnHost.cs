using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.XNative.Droid;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Activities.OnBoarding;

namespace BrilaNor.Tests.Support;

/// <summary>
/// The app on the Android stand-in as a person uses it: views found by their id in the layouts,
/// typed into and tapped on the main thread, and the screen read as the host prints it.
/// </summary>
public static class OnHost
{
    public static Activity Top => Host.Top;

    public static string Screen => Host.Screen();

    public static int Id(string name) => Android.Content.Res.Resources.App.GetIdentifier(name, "id", null);

    /// <summary>The view with the id on the top activity, or in a dialog over it.</summary>
    public static T View<T>(string id) where T : View =>
        Top?.FindViewById<T>(Id(id)) ?? Host.Dialogs.Select(d => d.FindViewById<T>(Id(id))).FirstOrDefault(v => v != null);

    public static void Type(string id, string text) => Host.Run(() => View<EditText>(id).Type(text));

    public static void Tap(string id) => Host.Run(() => Assert.True(View<View>(id).PerformClick(), id + " has no click handler"));

    /// <summary>Taps the row of the list that shows the text (or the view with the id in it), once shown.</summary>
    public static async Task TapRow(string list, string text, string id = null)
    {
        await Shows(text);
        Host.Run(() =>
        {
            var row = View<RecyclerView>(list).Holders.First(h => Host.Texts(h.ItemView).Contains(text)).ItemView;
            Assert.True((id == null ? row : row.FindViewById<View>(Id(id))).PerformClick());
        });
    }

    /// <summary>Presses the button of the alert dialog on screen.</summary>
    public static void Press(Android.Content.DialogButtonType button) =>
        Host.Run(() => Host.Dialogs.OfType<AlertDialog>().Single().Press((int)button));

    /// <summary>Starts from the launcher for a signed-in user and goes past what's new to the tabs.</summary>
    public static async Task<MainActivity> LaunchToTabs()
    {
        Host.Launch(typeof(InitialActivity));
        await Until<OnBoardingActivity>();
        Back();
        return await Until<MainActivity>();
    }

    /// <summary>The device's back button.</summary>
    public static void Back() => Host.Run(() => Top.OnBackPressed());

    /// <summary>Waits until the activity is on top and its queued work has run.</summary>
    public static async Task<T> Until<T>() where T : Activity
    {
        await Wait.Until(() => Top is T);
        Host.Idle();
        return (T)Top;
    }

    /// <summary>Waits until the screen shows the text.</summary>
    public static async Task Shows(string text)
    {
        var screen = Screen;
        for (var end = DateTime.UtcNow.AddSeconds(10); !screen.Contains(text) && DateTime.UtcNow < end; screen = Screen) await Task.Delay(20);
        Assert.Contains(text, screen);
    }

    /// <summary>Picks the item with the text from the list of the alert dialog on screen.</summary>
    public static async Task Pick(string item)
    {
        await Shows(item);
        Host.Run(() =>
        {
            var dialog = Host.Dialogs.OfType<AlertDialog>().Single();
            dialog.PickItem(dialog.Items.ToList().IndexOf(item));
        });
    }

    /// <summary>Types into the input the dialog on screen focuses (an input added without an id).</summary>
    public static void TypeInDialog(string text) =>
        Host.Run(() => ((EditText)Host.Dialogs.Single().CurrentFocus).Type(text));

    /// <summary>Presses and holds the row of the list that shows the text, once shown.</summary>
    public static async Task LongPressRow(string list, string text)
    {
        await Shows(text);
        Host.Run(() => View<RecyclerView>(list).Holders.First(h => Host.Texts(h.ItemView).Contains(text)).ItemView.PerformLongClick());
    }
}
