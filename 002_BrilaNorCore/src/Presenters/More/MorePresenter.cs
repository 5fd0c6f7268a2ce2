/*
 * Drives the account and settings menu: it builds the rows, routes row taps to view navigation or
 * actions, guards logout and passes banner messages on to the view. The constructor registers the
 * instance with the banner message service and with user settings, so banner show/hide and company
 * changes reach it. Populate gathers the unit, the accessible companies, the cached company name
 * and the version text, passes them to BuildMoreMenu and then shows any current banner. Some row
 * actions call Populate again on the main thread to refresh the values shown.
 */
using BrilaNor.Core.Utils;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Api;
using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Services;
using Foundation;

namespace BrilaNor.Core.Presenters.More;

public class MorePresenter : ICompanyChangedListener, IBannerMessageListener
{
    private readonly IMoreView view;
    private readonly IAuthService authService;
    private readonly ISessionUserService userService;
    private readonly IUserSettings userSettings;
    private readonly ISQLiteHierarchyAccessRepository hierarchyAccessRepository;
    private readonly IAppSettings appSettings;
    private readonly IRoutesSyncService routesSyncService;
    private readonly IAssetsDownloader assetsDownloader;
    private readonly IAdHocRouteUploadService adHocRouteUploadService;
    private readonly IUploadManager uploadManager;
    private readonly IPlatformInfo platformInfo;
    private readonly IBannerMessageService bannerMessageService;

    /// <summary>
    /// Cached display name of the selected company. Populate fills it only while it is null, and
    /// OnCompanyChanged overwrites it.
    /// </summary>
    private string selectedCompanyName;
    private const string PRIVACY_POLICY_URL = "https://support.example/hc/en-us/articles/privacy-notice";

    public MorePresenter(IMoreView view)
    {
        this.view = view;
        this.authService = CoreIocContainer.Resolve<IAuthService>();
        this.userService = CoreIocContainer.Resolve<ISessionUserService>();
        this.userSettings = CoreIocContainer.Resolve<IUserSettings>();
        this.hierarchyAccessRepository = CoreIocContainer.Resolve<ISQLiteHierarchyAccessRepository>();
        this.appSettings = CoreIocContainer.Resolve<IAppSettings>();
        this.routesSyncService = CoreIocContainer.Resolve<IRoutesSyncService>();
        this.assetsDownloader = CoreIocContainer.Resolve<IAssetsDownloader>();
        this.adHocRouteUploadService = CoreIocContainer.Resolve<IAdHocRouteUploadService>();
        this.uploadManager = CoreIocContainer.Resolve<IUploadManager>();
        this.platformInfo = CoreIocContainer.Resolve<IPlatformInfo>();
        this.bannerMessageService = CoreIocContainer.Resolve<IBannerMessageService>();
        // Registering here is what routes OnShowBanner, OnHideBanner and OnCompanyChanged
        // callbacks to this instance.
        this.bannerMessageService.AddListener(this);
        this.userSettings.AddCompanyChangedListener(this);
    }

    public void Logout()
    {
        // Logout is refused while route download, ad hoc route upload, the upload manager or asset
        // download reports work in progress. The view is told why, and no confirmation is
        // requested.
        if (this.routesSyncService.IsDownloading || this.adHocRouteUploadService.IsUploading || this.uploadManager.InProgress || this.assetsDownloader.IsDownloading)
        {
            this.view.OnPromptCannotLogoutWhenDownloading(TK.More.CannotLogout, TK.More.DownloadNeedsToBeComplete);
            return;
        }

        // The logout steps are passed as a callback for the view to run on confirmation; nothing
        // is logged out until the view invokes it.
        this.view.OnRequestLogout(TK.More.ConfirmLogoutTitle, TK.More.ConfirmLogoutContent, TK.More.Logout, TK.CancelButtonTitle, async () =>
        {
            CoreIocContainer.Resolve<IMainAppStart>().ResetStarted(); // Until fully logged out, indicate we're not started
            await this.authService.Logout();
            this.view.OnLoggedOut();
        });
    }

    /// <summary>
    /// Callers use ?. on the result and treat null as no connected sensor.
    /// </summary>
    IQuickCollectSensor GetConnectedQuickCollectSensor()
    {
        return CoreIocContainer.Resolve<IFindSensorsService>().GetConnectedQuickCollectSensor();
    }

    /// <summary>
    /// The rows form a flat list in display order, where each IsSection item starts a group. The
    /// company row is added only when addCompanyRow is true. The switch row stores its state as the
    /// string "true" or "false" in Value.
    /// </summary>
    List<MoreItem> BuildMoreMenu(XString unitString, bool addCompanyRow, string selectedCompany, string appVersionString)
    {
        var result = new List<MoreItem>
        {
            new MoreItem { IsSection = true, Section = MoreSection.User, Title = TK.Empty },
            new MoreItem
            {
                Section = MoreSection.User,
                Command = MoreCommand.UserInfo,
                Title = XString.Literal(this.userService.ActiveUser.FullName()),
                Value = this.userService.ActiveUser.Email
            },
            new MoreItem { Section = MoreSection.User, Command = MoreCommand.Logout, Title = TK.More.Logout },
            new MoreItem { IsSection = true, Section = MoreSection.Settings, Title = TK.More.SettingsTitle }
        };

        if (addCompanyRow)
            result.Add(new MoreItem { Section = MoreSection.Settings, Command = MoreCommand.SelectCompany, Title = TK.More.Company, Value = selectedCompany, HasAccessory = true });

        result.Add(new MoreItem { Section = MoreSection.Settings, Command = MoreCommand.UnitSettings, Title = TK.More.MeasurementUnit, TranslatedValue = unitString, HasAccessory = true });
        result.Add(new MoreItem { Section = MoreSection.Settings, Command = MoreCommand.DownloadSettings, Title = TK.More.DownloadSettings, HasAccessory = true });
        result.Add(new MoreItem { Section = MoreSection.Settings, Command = MoreCommand.CheckForAppUpdatesSettings, Title = TK.More.CheckForAppUpdatesTitle, HasSwitch = true, Value = this.appSettings.CheckForAppUpdates ? "true" : "false" });

        result.Add(new MoreItem { IsSection = true, Section = MoreSection.Support, Title = TK.More.SupportTitle });
        result.Add(new MoreItem { Section = MoreSection.Support, Command = MoreCommand.Support, Title = TK.More.Support, HasAccessory = true });
        result.Add(new MoreItem { Section = MoreSection.Support, Command = MoreCommand.DebugSupport, Title = TK.More.DebugSupport, HasAccessory = true });

        result.Add(new MoreItem { IsSection = true, Section = MoreSection.Legal, Title = TK.Empty });
        result.Add(new MoreItem { Section = MoreSection.Legal, Command = MoreCommand.UserLicenseAgreement, Title = TK.More.UserLicenseAgreement, HasAccessory = true });
        result.Add(new MoreItem { Section = MoreSection.Legal, Command = MoreCommand.PrivacyPolicy, Title = TK.More.PrivacyPolicy, HasAccessory = true });
        result.Add(new MoreItem { Section = MoreSection.Legal, Title = TK.More.Acknowledgments, HasAccessory = true, Command = MoreCommand.Acknowledgements });
        result.Add(new MoreItem { Section = MoreSection.Legal, Title = TK.More.Version, Value = appVersionString });

        // The test section is added only in the Test or None stage, and only when
        // AppFeatureFlags.StartedByAppium is false.
        if (SelectedStage.Stage == Stage.Test || SelectedStage.Stage == Stage.None)
        {
            if (!AppFeatureFlags.StartedByAppium)
            {
                result.Add(new MoreItem { IsSection = true, Section = MoreSection.Test, Title = XString.Literal("Test") });
                result.Add(new MoreItem { Section = MoreSection.Test, Command = MoreCommand.AllowQcFirmwareUpdates, Title = XString.Literal("Override QC firmware version check"), Value = AppFeatureFlags.OverrideQcFirmwareVersionCheck ? "Yes" : "No" });

                // keepSensorAlive is null when no sensor is connected, which shows as "Not
                // connected"; otherwise it shows as "Yes" or "No".
                var keepSensorAlive = this.GetConnectedQuickCollectSensor()?.ShouldKeepAlive;
                var keepSensorAliveString = keepSensorAlive.HasValue ? (keepSensorAlive.Value ? "Yes" : "No") : "Not connected";
                result.Add(new MoreItem { Section = MoreSection.Test, Command = MoreCommand.DisableQcInactivityTimer, Title = XString.Literal("Keep QuickCollect sensor alive"), Value = keepSensorAliveString });
            }
        }

        return result;
    }

    public async Task Populate()
    {
        var unitString = this.appSettings.UseMetricUnit ? TK.More.Metric : TK.More.Imperial;
        var companies = (await this.hierarchyAccessRepository.GetUserAccessibleCompanies()).ToList();
        // The company selector row appears only when the user can access more than one company;
        // with one or none, the name is not looked up.
        var addCompanySelectRow = companies.Count() > 1;

        // The name is looked up only while the cache is empty. If the stored id matches no
        // accessible company, Find yields null and the lookup repeats on the next Populate.
        if (addCompanySelectRow && this.selectedCompanyName == null)
        {
            var company =  await this.userSettings.GetSelectedCompanyId();
            this.selectedCompanyName = companies.Find(c => c.NodeId == company)?.Name;
        }

        // Example: AppVersion 2.1 and AppBuild 57 in the Test stage give "2.1 (57) Test"; in Prod
        // the stage suffix is left off.
        var appVersion = this.platformInfo.AppVersion + " (" + this.platformInfo.AppBuild + ")";
        if (SelectedStage.Stage != Stage.Prod)
            appVersion += $" {SelectedStage.Stage}";

        this.view.OnUpdateView(this.BuildMoreMenu(unitString, addCompanySelectRow, this.selectedCompanyName, appVersion));

        // A message that is already active when the menu is built is shown here; changes after
        // that arrive through OnShowBanner and OnHideBanner.
        var message = this.bannerMessageService.GetCurrentMessage();
        if (message != null)
            this.view.ShowBanner(message);
    }

    public void SetCheckForAppUpdates(bool enabled)
    {
        this.appSettings.CheckForAppUpdates = enabled;
    }

    public void MoreItemSelected(MoreItem item)
    {
        switch (item.Command)
        {
            case MoreCommand.Logout:
                this.Logout();
                break;
            case MoreCommand.SelectCompany:
                // A company row flagged PreventClicks does not open the selector.
                if (item.PreventClicks) break;
                this.view.OnOpenCompanySelector();
                break;
            case MoreCommand.DownloadSettings:
                this.view.OnOpenDownloadSettings();
                break;
            case MoreCommand.UnitSettings:
                this.view.OnOpenUnitSelection();
                break;
            case MoreCommand.UserLicenseAgreement:
                this.view.OnOpenUserLicenseAgreement();
                break;
            case MoreCommand.PrivacyPolicy:
                this.view.OnOpenPrivacyPolicy(PRIVACY_POLICY_URL);
                break;
            case MoreCommand.Acknowledgements:
                this.view.OnOpenAcknowledgments();
                break;
            case MoreCommand.Support:
                this.view.OnOpenSupport();
                break;
            case MoreCommand.DebugSupport:
                this.view.OnOpenMeasurementSupport();
                break;
            case MoreCommand.AllowQcFirmwareUpdates:
                // Flips a static, process-wide flag, then queues a rebuild of the menu on the main
                // thread so the Yes/No value updates.
                AppFeatureFlags.OverrideQcFirmwareVersionCheck = !AppFeatureFlags.OverrideQcFirmwareVersionCheck;
                MainThread.BeginInvokeOnMainThread(async () => await Populate());
                break;
            case MoreCommand.UserInfo:
                // Tapping the user row shares the user's database file only outside the Prod
                // stage; in Prod the tap does nothing.
                if (SelectedStage.Stage != Stage.Prod)
                    this.ShareUserDatabase();
                break;
            case MoreCommand.DisableQcInactivityTimer:
                // With no connected sensor nothing is disabled, but the menu is still refreshed.
                this.GetConnectedQuickCollectSensor()?.DisableInactivityTimer();
                MainThread.BeginInvokeOnMainThread(async () => await Populate());
                break;
            case MoreCommand.ResetSensor:
                this.GetConnectedQuickCollectSensor()?.Reset();
                break;
        }
    }

    void ShareUserDatabase()
    {
        // The source provider derives the database name from the active user's email, and the view
        // is given that name to share.
        var source = CoreIocContainer.Resolve<ISQLiteDatabaseSourceProvider>();
        string userDbName = source.GetDatabaseName(this.userService.ActiveUser.Email);
        this.view.OnShareFile(userDbName);
    }

    public void OnCompanyChanged(string id, string name)
    {
        // Only the cached name changes; the menu shows it on the next Populate.
        this.selectedCompanyName = name;
    }

    /// <summary>
    /// Forwards the banner service's notifications straight to the view.
    /// </summary>
    public void OnShowBanner(BannerMessage message)
    {
        this.view.ShowBanner(message);
    }

    public void OnHideBanner()
    {
        this.view.HideBanner();
    }

}
