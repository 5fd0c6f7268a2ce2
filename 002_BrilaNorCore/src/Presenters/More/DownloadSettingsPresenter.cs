/*
 * Builds the list of download toggles shown by the view and writes the user's changes back to user
 * settings. Populate reads each stored flag, wraps it in a DownloadSettingsItem and hands the
 * whole list to the view. SettingChanged is then called with one of those items and saves its
 * Selected value to the setting that matches its SettingType.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.More;

public class DownloadSettingsPresenter
{
    private readonly IDownloadSettingsView view;
    private readonly IUserSettings userSettings;

    private List<DownloadSettingsItem> Settings { get; set; } = new List<DownloadSettingsItem>();

    public DownloadSettingsPresenter(IDownloadSettingsView view)
        : this(view, CoreIocContainer.Resolve<IUserSettings>())
    {
    }

    public DownloadSettingsPresenter(IDownloadSettingsView view, IUserSettings userSettings)
    {
        this.view = view;
        this.userSettings = userSettings;
    }

    public async Task Populate()
    {
        // Clearing first lets Populate run again without duplicating rows, and the view receives
        // this same list instance each time.
        this.Settings.Clear();
        var assetImagesItem = new DownloadSettingsItem
        {
            SettingType = DownloadSettingTypes.AssetImages,
            Selected = await this.userSettings.GetDownloadAssetImages(),
            Title = TK.More.AssetImages
        };
        this.Settings.Add(assetImagesItem);

        var additionalFilesItem = new DownloadSettingsItem
        {
            SettingType = DownloadSettingTypes.AdditionalFiles,
            Selected = await this.userSettings.GetDownloadAdditionalFiles(),
            Title = TK.More.AdditionalFiles
        };
        this.Settings.Add(additionalFilesItem);

        this.view.OnUpdateView(this.Settings);
    }

    public async Task SettingChanged(DownloadSettingsItem item)
    {
        // A SettingType other than the two handled here matches no case, so nothing is saved.
        switch (item.SettingType)
        {
            case DownloadSettingTypes.AssetImages:
                await this.userSettings.SetDownloadAssetImages(item.Selected);
                break;
            case DownloadSettingTypes.AdditionalFiles:
                await this.userSettings.SetDownloadAdditionalFiles(item.Selected);
                break;
        }
    }
}
