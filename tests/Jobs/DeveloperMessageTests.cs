using System.Reflection;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Presenters;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J42: the route list shows the next developer message once per app run; a closed one stays away.
public class DeveloperMessageTests
{
    [Fact]
    public async Task NextMessageIsShownOncePerRunAndAClosedOneIsNotShownAgain()
    {
        // The device runs Android 7: the app has a message for it.
        Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.N;
        try
        {
            var app = await TestApp.StartAsync();
            await TestData.SignedInUser(app);
            // A new app run: the presenter's once-per-run flag starts set.
            typeof(DeveloperMessagePresenter).GetField("showMessages", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, true);

            var (view, screen) = FakeView.Create<IDeveloperMessageView>();
            new DeveloperMessagePresenter(view).InitView();
            for (var i = 0; i < 500 && screen.Of(nameof(IDeveloperMessageView.ShowDeveloperMessage)).Count == 0; i++)
            {
                await Task.Delay(10);
            }
            var shown = Assert.Single(screen.Of(nameof(IDeveloperMessageView.ShowDeveloperMessage)));
            Assert.Equal(("Upgrade Android", "Future versions of BrilaNor will require Android O or newer."), ((string)shown[0], (string)shown[1]));
            ((Action)shown[2])();

            // Another route list in the same run shows nothing.
            var (other, otherScreen) = FakeView.Create<IDeveloperMessageView>();
            new DeveloperMessagePresenter(other).InitView();
            Assert.Empty(otherScreen.Of(nameof(IDeveloperMessageView.ShowDeveloperMessage)));

            // The closed message is stored as not to be shown again.
            var repository = app.Get<IDeveloperMessageRepository>();
            for (var i = 0; i < 500 && await repository.GetNextMessage() != null; i++)
            {
                await Task.Delay(10);
            }
            Assert.Null(await repository.GetNextMessage());
        }
        finally
        {
            Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.Tiramisu;
        }
    }
}
