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
        await OnRow(list, text, row => Assert.True((id == null ? row : row.FindViewById<View>(Id(id))).PerformClick()));
    }

    /// <summary>Does it with the row of the list that shows the text on the main thread, once the row is there.</summary>
    static Task OnRow(string list, string text, Action<View> action) => Wait.Until(() =>
    {
        View row = null;
        Host.Run(() =>
        {
            row = RowNow(list, text);
            if (row != null) action(row);
        });
        return row != null;
    });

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

    /// <summary>The tabs for a stored user with TestData's route (and what more puts on the device), past what's new.</summary>
    public static async Task<TestApp> RoutesTab(Func<TestApp, Task> more = null)
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        if (more != null) await more(app);
        await TestApp.NewStart();
        await LaunchToTabs();
        await Shows("Morning round");
        return app;
    }

    /// <summary>Waits until the routes list has loaded (it takes no taps while it loads, the download button neither).</summary>
    public static Task RoutesLoaded() => Wait.Until(() => View<View>("downloadButton") is not { Enabled: false });

    /// <summary>Taps the routes tab's download once the list has loaded, and waits until it is done.</summary>
    public static async Task Download()
    {
        await RoutesLoaded();
        Tap("downloadButton");
        await Shows("Download completed");
    }

    /// <summary>Picks the tab in the bottom navigation; the routes list first ends its load (a load cut off by a log-out fails).</summary>
    public static async Task SelectTab(string tab)
    {
        await RoutesLoaded();
        Host.Run(() => View<Google.Android.Material.BottomNavigation.BottomNavigationView>("bottomNavigation").SelectedItemId = Id(tab));
    }

    /// <summary>Signed in against the server's stand-in (and what more does), the routes downloaded from the routes tab.</summary>
    public static async Task<TestApp> Downloaded(Func<TestApp, Task> more = null)
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        if (more != null) await more(app);
        await LaunchToTabs();
        await Download();
        return app;
    }

    /// <summary>Picks the item of the top activity's options menu.</summary>
    public static void Menu(string id) => Host.Run(() => ((AndroidX.Activity.ComponentActivity)Top).SelectMenuItem(Id(id)));

    /// <summary>The device's back button.</summary>
    public static void Back() => Host.Run(() => Top.OnBackPressed());

    /// <summary>Waits until the activity is on top and its queued work has run.</summary>
    public static async Task<T> Until<T>() where T : Activity
    {
        await Wait.Until(() => Top is T);
        Host.Idle();
        return (T)Top;
    }

    /// <summary>Waits until the screen shows the texts, all at once.</summary>
    public static async Task Shows(params string[] texts)
    {
        var screen = Screen;
        for (var end = DateTime.UtcNow.AddSeconds(10); !texts.All(screen.Contains) && DateTime.UtcNow < end; screen = Screen) await Task.Delay(20);
        foreach (var text in texts) Assert.Contains(text, screen);
    }

    /// <summary>Taps the visible view in the one with the id (null: the top activity's content) that shows the text (a choice, a button without an id).</summary>
    public static void TapText(string id, string text) => Host.Run(() =>
        Assert.True(Tree(id == null ? Top.FindViewById<View>(Android.Resource.Id.Content) : View<View>(id)).OfType<TextView>().First(v => v.Text == text).PerformClick(), text + " has no click handler"));

    static IEnumerable<View> Tree(View view) =>
        view.Visibility != ViewStates.Visible ? [] : view is ViewGroup group ? group.Children.ToList().SelectMany(Tree).Prepend(view) : [view];

    /// <summary>The keyboard's done key on the field.</summary>
    public static void Done(string id) => Host.Run(() => View<EditText>(id).OnEditorAction(Android.Views.InputMethods.ImeAction.Done));

    /// <summary>The drawable the image view (or the options menu's item with the id) shows, by its resource name.</summary>
    public static string Drawable(string id) =>
        (View<ImageView>(id)?.Drawable ?? (Top as AndroidX.Activity.ComponentActivity)?.OptionsMenu.FindItem(Id(id))?.Icon)?.ResourceName;

    /// <summary>Opens the route from the routes tab; its locations take taps once loaded, when the upload button hides (nothing walked yet).</summary>
    public static async Task OpenRoute(string route)
    {
        await TapRow("recyclerView", route);
        await Wait.Until(() => View<View>("upload_button")?.Visibility == ViewStates.Gone);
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

    /// <summary>The row of the list that shows the text, once shown.</summary>
    public static async Task<View> Row(string list, string text)
    {
        View row = null;
        await OnRow(list, text, r => row = r);
        return row;
    }

    static View RowNow(string list, string text) => View<RecyclerView>(list)?.Holders.FirstOrDefault(h => Host.Texts(h.ItemView).Contains(text))?.ItemView;

    /// <summary>The view with the id in the row of the list that shows the text, once shown.</summary>
    public static async Task<T> InRow<T>(string list, string text, string id) where T : View => (await Row(list, text)).FindViewById<T>(Id(id));

    /// <summary>Taps the view with the id in the popup window on screen, once shown.</summary>
    public static async Task TapInPopup(string id)
    {
        await Wait.Until(() => PopupWindow.Shown.ToList().Any(p => p.ContentView?.FindViewById<View>(Id(id)) != null));
        Host.Run(() => Assert.True(PopupWindow.Shown.ToList().Select(p => p.ContentView?.FindViewById<View>(Id(id))).First(v => v != null).PerformClick(), id + " has no click handler"));
    }

    /// <summary>Types into the input the dialog on screen focuses (an input added without an id).</summary>
    public static void TypeInDialog(string text) =>
        Host.Run(() => ((EditText)Host.Dialogs.Single().CurrentFocus).Type(text));

    /// <summary>Presses and holds the row of the list that shows the text, once shown.</summary>
    public static async Task LongPressRow(string list, string text)
    {
        await OnRow(list, text, row => row.PerformLongClick());
    }
}
