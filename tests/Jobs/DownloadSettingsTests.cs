using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Services;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J37: the asset-image and additional-file download switches are stored in the user's settings.
public class DownloadSettingsTests
{
    [Fact]
    public async Task SwitchingAssetImagesOffIsStoredAndShownOnTheNextVisit()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        var (view, screen) = FakeView.Create<IDownloadSettingsView>();
        var presenter = new DownloadSettingsPresenter(view);
        await presenter.Populate();
        var items = screen.Last<List<DownloadSettingsItem>>(nameof(IDownloadSettingsView.OnUpdateView));
        Assert.All(items, i => Assert.True(i.Selected));

        // The switch sets Selected on its row before the change goes to the presenter.
        var assetImages = items.Single(i => i.SettingType == DownloadSettingTypes.AssetImages);
        assetImages.Selected = false;
        await presenter.SettingChanged(assetImages);

        Assert.False(await app.Get<IUserSettings>().GetDownloadAssetImages());
        var (again, againScreen) = FakeView.Create<IDownloadSettingsView>();
        await new DownloadSettingsPresenter(again).Populate();
        var shown = againScreen.Last<List<DownloadSettingsItem>>(nameof(IDownloadSettingsView.OnUpdateView));
        Assert.False(shown.Single(i => i.SettingType == DownloadSettingTypes.AssetImages).Selected);
        Assert.True(shown.Single(i => i.SettingType == DownloadSettingTypes.AdditionalFiles).Selected);
    }
}
