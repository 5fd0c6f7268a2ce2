/*
 * Drives the main tab bar. It resolves its services from the container, listens for company
 * changes and, on the first Populate, restores the selected company name or asks the view to pick
 * one before marking the app started through the shared IMainAppStart. Separate check methods show
 * or remove banners for optional updates, for a required minimum version and for an expired login.
 * The login banner's action leads into a password re-entry flow that disables the app while it
 * runs. The view answers company selection and session refresh prompts by completing tasks.
 */
using BrilaNor.Core.Utils;
using BrilaNor.Core.Utils.ErrorHandling.Exceptions;
using BrilaNor.Core.Services;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.TinyIoC;
using Foundation;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Data.Sync;

namespace BrilaNor.Core.Presenters;

public class MainTabBarPresenter : IPresenterLifecycleAsync, ICompanyChangedListener
{
    private readonly IMainTabBarView view;
    private readonly IAppVersionService appVersionService;
    private readonly IUserSettings userSettings;
    private readonly IAuthService authService;
    private readonly IMainAppStart mainAppStart;
    private readonly INetwork network;
    private readonly ISessionUserService sessionUserService;
    private readonly IBannerMessageService bannerMessageService;
    private readonly ISQLiteHierarchyAccessRepository accessRepository;
    private readonly ILogger logger;
    private readonly Services.Users.IAppSettings appSettings;

    /// <summary>
    /// True until the first Populate call. Later calls return early, so the company is restored and
    /// SetStarted is called once per presenter.
    /// </summary>
    private bool isFirstRun;

    /// <summary>
    /// Time of the last update check that passed the throttle. MinValue lets the first check always
    /// proceed.
    /// </summary>
    private DateTime checkedAppVersionTimestamp = DateTime.MinValue;

    public MainTabBarPresenter(IMainTabBarView view)
    {
        this.view = view;
        isFirstRun = true;

        appVersionService = CoreIocContainer.Resolve<IAppVersionService>();
        userSettings = CoreIocContainer.Resolve<IUserSettings>();
        authService = CoreIocContainer.Resolve<IAuthService>();
        mainAppStart = CoreIocContainer.Resolve<IMainAppStart>();
        accessRepository = CoreIocContainer.Resolve<ISQLiteHierarchyAccessRepository>();
        network = CoreIocContainer.Resolve<INetwork>();
        sessionUserService = CoreIocContainer.Resolve<ISessionUserService>();
        bannerMessageService = CoreIocContainer.Resolve<IBannerMessageService>();
        logger = CoreIocContainer.Resolve<ILogger>();
        appSettings = CoreIocContainer.Resolve<Services.Users.IAppSettings>();

        // CleanUp removes every company listener, not just this one.
        userSettings.AddCompanyChangedListener(this);

        // Maps each tab to the automation identifier the view applies to it.
        view.OnSetAutomationIds(new Dictionary<AppTabs, string>
        {
            { AppTabs.Routes, "BottomTab.tab_routes" },
            { AppTabs.Hierarchy, "BottomTab.tab_hierarchy" },
            { AppTabs.LiveReading, "BottomTab.tab_live_reading" },
            { AppTabs.Devices, "BottomTab.tab_devices" },
            { AppTabs.More, "BottomTab.tab_more" },
        });
    }

    public void InitView()
    {
    }

    public void ConnectListeners()
    {
    }

    public void DisconnectListeners()
    {
    }

    /// <summary>
    /// Returns false only when the company selector is shown and the view completes it with false.
    /// The app is then not marked started, and later calls return true without showing the selector
    /// again.
    /// </summary>
    public async Task<bool> Populate()
    {
        if (!isFirstRun)
        {
            return true;
        }

        // Cleared before the first await, so a second call made during the awaits returns true
        // instead of running again.
        isFirstRun = false;

        var companyId = await userSettings.GetSelectedCompanyId();
        var accessibleCompanies = await accessRepository.GetUserAccessibleCompanies();
        if (!string.IsNullOrEmpty(companyId))
        {
            // A stored id that matches no accessible company, or a company with an empty name, is
            // treated like having no selection.
            var companyName = accessibleCompanies.Where(c => c.NodeId == companyId).FirstOrDefault()?.Name;
            if (!string.IsNullOrEmpty(companyName))
            {
                view.OnSetCompanyName(companyName);
            }
            else
            {
                if (!await ShowCompanySelector())
                {
                    return false;
                }
            }
        }
        else
        {
            if (!await ShowCompanySelector())
            {
                return false;
            }
        }

        mainAppStart.SetStarted();
        return true;
    }

    public void CleanUp()
    {
        bannerMessageService.RemoveAllMessages();
        bannerMessageService.RemoveAllListeners();

        userSettings.RemoveAllCompanyChangedListeners();
    }

    /// <summary>
    /// Waits until the view sets a result on the completion source. If the view never does, the
    /// awaiting Populate never finishes.
    /// </summary>
    private async Task<bool> ShowCompanySelector()
    {
        var completion = new TaskCompletionSource<bool>();
        view.OnShowCompanySelector(completion);
        return await completion.Task;
    }

    public async Task CheckIfUpdateIsAvailable()
    {
        if (!appSettings.CheckForAppUpdates)
        {
            // With update checks turned off, any banner left from an earlier check is removed.
            bannerMessageService.RemoveMessage("AppUpdate");
            return;
        }

        // Throttles checks to one every four hours. For example, after a check at 09:00, calls
        // before 13:00 return here.
        if (DateTime.Now < checkedAppVersionTimestamp.AddHours(4))
        {
            return;
        }
        if (!network.IsConnected)
        {
            return;
        }
        // Set only after the connectivity test, so an offline call does not start the four-hour
        // wait.
        checkedAppVersionTimestamp = DateTime.Now;

        var showUpdateAlert = await appVersionService.ShouldShowUpdateAvailableAlert(false);
        var url = await appVersionService.GetAppDownloadUrl(false);
        // Both a positive decision and a download URL are needed. Otherwise nothing is shown, and
        // an existing update banner stays.
        if (showUpdateAlert && url != null)
        {
            var bannerAction = new BannerAction
            {
                Title = TK.AppUpdateConfirmButton,
                OnTap = () =>
                {
                    // The banner is removed before the store opens, so it does not stay after the
                    // tap.
                    bannerMessageService.RemoveMessage("AppUpdate");
                    view.OnGoToStore(url);
                }
            };
            var bannerMessage = new BannerMessage("AppUpdate", TK.AppUpdateTitle, BannerType.Info, bannerAction, false);
            bannerMessageService.ShowBanner(bannerMessage);
        }
    }

    /// <summary>
    /// Returns true when the version is below the minimum and a URL exists. It then shows an error
    /// banner and disables the app. In every other case the app is re-enabled, including a low
    /// version with no URL.
    /// </summary>
    public async Task<bool> CheckIfCurrentVersionIsBelowMinimum()
    {
        var isCurrentVersionAboveMinimum = await appVersionService.IsCurrentVersionAboveMinimum(false);
        var url = await appVersionService.GetAppDownloadUrl(false);
        if (!isCurrentVersionAboveMinimum && url != null)
        {
            var bannerAction = new BannerAction
            {
                Title = TK.Info,
                OnTap = () => view.OnShowUpdateRequiredInfo(TK.Login.ForceUpdateAppButtonTitle, TK.Login.ForceUpdateAppMessage, TK.AppUpdateConfirmButton, TK.CancelButtonTitle, url),
            };
            var bannerMessage = new BannerMessage("ForceUpdateAppRequired", TK.Login.ForceUpdateAppRequiredTitle, BannerType.Error, bannerAction, false);
            bannerMessageService.ShowBanner(bannerMessage);
            mainAppStart.SetEnabled(false);
            return true;
        }
        else
        {
            mainAppStart.SetEnabled(true);
            return false;
        }
    }

    /// <summary>
    /// Returns whether the refresh token has expired. When offline, or when signed in through MSAL,
    /// it returns false and leaves the banners as they are.
    /// </summary>
    public async Task<bool> CheckIfLoginExpired()
    {
        if (!network.IsConnected)
        {
            return false;
        }
        if (authService.IsLoggedInWithMsal)
        {
            return false;
        }
        bool isMainUserRefreshTokenExpired = await sessionUserService.HasActiveUserRefreshTokenExpired();
        if (isMainUserRefreshTokenExpired)
        {
            // NoDismiss keeps the banner until a later check finds the token valid or the login
            // banners are removed after a refresh.
            bannerMessageService.ShowBanner(new BannerMessage("LoginExpired", TK.LoginExpired, BannerType.Info, new BannerAction
            {
                Title = TK.Login.LoginButtonTitle,
                OnTap = () => ShowRefreshSessionAlert()
            }, NoDismiss: true));
        }
        else
        {
            bannerMessageService.RemoveMessage("LoginExpired");
        }
        return isMainUserRefreshTokenExpired;
    }

    /// <summary>
    /// Started from banner taps as fire-and-forget, so the caller cannot await it or see its
    /// outcome.
    /// </summary>
    private async void ShowRefreshSessionAlert()
    {
        var routesSyncService = CoreIocContainer.Resolve<IRoutesSyncService>();
        var adHocRouteUploadService = CoreIocContainer.Resolve<IAdHocRouteUploadService>();
        var uploadManager = CoreIocContainer.Resolve<Data.Sync.Upload.IUploadManager>();
        var assetsDownloader = CoreIocContainer.Resolve<IAssetsDownloader>();

        // A re-login is refused with an alert while any route download, ad-hoc upload, upload
        // manager job or asset download is running.
        if (routesSyncService.IsDownloading ||
            adHocRouteUploadService.IsUploading ||
            uploadManager.InProgress ||
            assetsDownloader.IsDownloading)
        {
            view.ShowDownloadOrUploadInProgressAlert(TK.More.CannotRefreshLogin, TK.More.DownloadNeedsToBeComplete);
        }
        else
        {
            // With no active username there is nothing to refresh, so the user is logged out.
            if (sessionUserService.ActiveUser?.Username is not { } username)
            {
                await Logout();
                return;
            }
            var (didConfirm, password) = await view.OnShowRefreshSessionAlert(TK.LoginExpiredTitle, TK.LoginExpiredRefreshMessage(username), TK.Login.LoginButtonTitle, TK.CancelButtonTitle);
            if (!didConfirm)
            {
                return;
            }

            // The app stays disabled during the refresh. The finally block re-enables it on every
            // outcome, including after a logout.
            bannerMessageService.ShowBanner(new BannerMessage("LoggingIn", TK.LoggingIn, BannerType.Info, null, NoDismiss: false));
            mainAppStart.SetEnabled(false);
            try
            {
                if (await authService.RefreshLogin(password))
                {
                    RemoveLoginBannerMessages();
                }
                else
                {
                    ShowRefreshSessionFailedBanner();
                }
            }
            catch (BraretoRoleException)
            {
                // For this exception type the user is logged out rather than offered a retry
                // banner.
                RemoveLoginBannerMessages();
                await Logout();
            }
            catch (Exception ex)
            {
                // Any other failure is logged and shown with the same retry banner as a rejected
                // password.
                logger.Warn(ex, "Refresh login failed");
                RemoveLoginBannerMessages();
                ShowRefreshSessionFailedBanner();
            }
            finally
            {
                mainAppStart.SetEnabled(true);
            }
        }
    }

    private void RemoveLoginBannerMessages()
    {
        // Removes the expired, in-progress and failed banners together, so no stale login banner
        // remains.
        bannerMessageService.RemoveMessages(new[] { "LoginExpired",
                                            "LoggingIn",
                                            "CouldNotLogin" });
    }

    private void ShowRefreshSessionFailedBanner()
    {
        // Its action reopens the refresh alert, so the user can retry until a refresh succeeds or
        // the prompt is cancelled.
        bannerMessageService.ShowBanner(new BannerMessage("CouldNotLogin", TK.Login.CouldNotLoginTitle, BannerType.Error, new BannerAction
        {
            Title = TK.Login.LoginButtonTitle,
            OnTap = () => ShowRefreshSessionAlert()
        }, NoDismiss: true));
    }

    public async Task ShowOnboardingIfNeeded()
    {
        if (!AppFeatureFlags.EnableOnBoarding)
        {
            return;
        }
        if (!await userSettings.GetBool("HasShownOnBoarding"))
        {
            // The flag is stored before the screens are shown, so onboarding appears at most once
            // even if showing them is interrupted.
            await userSettings.SetBool("HasShownOnBoarding", true);
            view.OnShowOnboardingScreens();
        }
    }

    private async Task Logout()
    {
        // Clears both flags first, so a later SetStarted fires OnStarted again.
        mainAppStart.ResetStarted();
        await authService.Logout();
        view.GoToLoginView();
    }

    /// <summary>
    /// Called by the user settings when the company changes. Only the displayed name is updated.
    /// </summary>
    public void OnCompanyChanged(string id, string name)
    {
        view.OnSetCompanyName(name);
    }
}
