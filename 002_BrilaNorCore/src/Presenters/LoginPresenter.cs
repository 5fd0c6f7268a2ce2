/*
 * Runs the login screen, which has two sign-in paths: a username and password, or an interactive
 * Microsoft identity (MSAL) SSO flow. Both paths need a network connection. Each one disables the
 * form while running, restores it on failure and opens the main page on success. The Username and
 * Password setters re-validate on every change, so the login button is enabled only while both
 * fields are non-empty. InitView checks the minimum app version and the device clock when the
 * screen opens.
 */
using System;
using Foundation;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using BrilaNor.Core.Api;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.AssetImage.Cache;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Utils.ErrorHandling.Exceptions;
using static BrilaNor.Core.Utils.TK;
using static BrilaNor.Core.Utils.TK.Login;

namespace BrilaNor.Core.Presenters;

public class LoginPresenter
{
    private readonly ILoginView view;
    private readonly IAuthService authService;
    private readonly ILogger logger;
    private readonly IResetPasswordPayload resetPasswordPayload;
    private readonly IAppVersionService appVersionService;
    private readonly INetwork network;
    private readonly ITimeCheckService timeCheckService;
    private readonly IMsalPlatformAppBuilder platformAppBuilder;
    private readonly IPlatformInfo platformInfo;

    private string username;
    private string password;

    private string prefilledUsername;
    private string prefilledPassword;

    /// <summary>
    /// Each assignment re-runs ValidateCredentials, so the login button state follows both fields
    /// as the user types.
    /// </summary>
    public string Username { 
        get => username; 
        set
        {
            username = value;
            ValidateCredentials();
        }
    }
    public string Password { 
        get => password;
        set
        {
            password = value;
            ValidateCredentials();
        } 
    }

    public LoginPresenter(ILoginView loginView) :
        this(loginView, CoreIocContainer.Resolve<IAuthService>(), CoreIocContainer.Resolve<ILogger>(),
            CoreIocContainer.Resolve<IResetPasswordPayload>(), 
            CoreIocContainer.Resolve<IAppVersionService>(),
            CoreIocContainer.Resolve<INetwork>(),
            CoreIocContainer.Resolve<ITimeCheckService>(),
            CoreIocContainer.Resolve<IMsalPlatformAppBuilder>(),
            CoreIocContainer.Resolve<IPlatformInfo>())
    {
    }

    public LoginPresenter(ILoginView view, IAuthService authService, ILogger logger, IResetPasswordPayload resetPasswordPayload, 
        IAppVersionService appVersionService, INetwork network, ITimeCheckService timeCheckService, IMsalPlatformAppBuilder platformAppBuilder, IPlatformInfo platformInfo)
    {
        this.view = view;
        this.authService = authService;
        this.logger = logger;
        this.resetPasswordPayload = resetPasswordPayload;
        this.appVersionService = appVersionService;
        this.network = network;
        this.timeCheckService = timeCheckService;
        this.platformAppBuilder = platformAppBuilder;
        this.platformInfo = platformInfo;

        // default
        SetIsLoggingIn(false);
        ValidateCredentials();

        view.FocusUsernameField();
    }

    public async Task OnLoginTapped()
    {
        // The connection is checked before the form is disabled, so an offline tap leaves the form
        // unchanged.
        if (!network.IsConnected)
        {
            view.ShowErrorMessage(Login.CouldNotLoginTitle, Login.NeedsInternetToLogin, TK.OKButtonTitle);
            return;
        }

        SetIsLoggingIn(true);

        // LoginWithPassword has already shown any error, so this only restores the form.
        if (!await LoginWithPassword())
        {
            SetIsLoggingIn(false);
            return;
        }

        view.GoToMainPage();
    }

    public async Task<string> GetAppDownloadUrl()
    {
        return await appVersionService.GetAppDownloadUrl(false);
    }

    /// <summary>
    /// One flag drives every control: inputs, the login button and the bottom buttons are disabled
    /// or hidden while the spinner shows, and the reverse when the flag is false.
    /// </summary>
    private void SetIsLoggingIn(bool loggingIn)
    {
        view.SetLoginButtonEnabled(!loggingIn);
        view.SetUsernameFieldEnabled(!loggingIn);
        view.SetPasswordFieldEnabled(!loggingIn);
        view.SetSpinnerVisible(loggingIn);
        view.SetBottomButtonsVisible(!loggingIn);
    }

    private void ValidateCredentials()
    {
        view.SetLoginButtonEnabled(!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password));
    }

    private async Task<bool> LoginWithPassword()
    {
        bool success;
        try
        {
            // The username is trimmed and lowercased, while the password is only trimmed. For
            // example, " AbC " becomes "abc".
            success = await authService.Login(Username.Trim().ToLower(), Password.Trim());
        }
        catch (BraretoRoleException)
        {
            view.ShowErrorMessage(Login.CouldNotLoginTitle, Login.LoginNoAccess, TK.OKButtonTitle);
            return false;
        }
        catch (Exception e) when (e.Message.Equals("NEW_PASSWORD_REQUIRED"))
        {
            resetPasswordPayload.Action = PasswordAction.InitialSet;
            resetPasswordPayload.EmailAddress = username.Trim().ToLower();
            view.PasswordUpdateNeeded();
            return false;
        }
        catch (Exception e)
        {
            logger.Error(e, "failed to login");
            view.ShowErrorMessage(Login.CouldNotLoginTitle, TK.ErrorOccurred, TK.OKButtonTitle);
            return false;
        }

        // A false result without an exception is treated as invalid credentials.
        if (!success)
        {
            view.ShowErrorMessage(Login.CouldNotLoginTitle, Login.InvalidCredentialsTitle, TK.OKButtonTitle);
        }

        return success;
    }

    public void EnableDeveloperMode()
    {
        // The value is discarded, so any effect comes only from evaluating the SelectedStage.Stage
        // getter.
        _ = SelectedStage.Stage;
    }

    public async Task InitView()
    {
        view.SetAutomationIds("Login.text_title", "Login.text_field_email", "Login.text_field_password", "Login.button_login", "Login.button_forgot_password", "Login.view_force_update_app", "Login.text_force_update_app", "Login.button_force_update_app", "Login.button_sso_login");
        // The time check starts here but is awaited only after the version check, so both checks
        // run at the same time.
        var checkTime = timeCheckService.IsTimeOK();
        if (!await appVersionService.IsCurrentVersionAboveMinimum(true))
        {
            // An app version below the minimum disables the login elements.
            view.DisableLoginElements();
        }

        // A wrong device time only produces a warning; login is not blocked.
        if (!await checkTime)
        {
            logger.Warn("Device time is not correct");
            view.ShowWarningMessage(
                Login.IncorrectTimeTitle, 
                Login.IncorrectTimeMessage, 
                TK.OKButtonTitle);
        }
    }

    public async Task OnSSOLoginTapped()
    {
        if (!network.IsConnected)
        {
            view.ShowErrorMessage(Login.CouldNotLoginTitle, Login.NeedsInternetToLogin, TK.OKButtonTitle);
            return;
        }

        SetIsLoggingIn(true);

        if (!await LoginWithSSO())
        {
            SetIsLoggingIn(false);
            return;
        }

        view.GoToMainPage();
    }

    private async Task<bool> LoginWithSSO()
    {
        // Requests only the openid scope; authService uses just the ID token from the result.
        var scopes = new[] { "openid" };

        IPublicClientApplication app = MsalApp.Create(platformAppBuilder);

        AuthenticationResult authResult;
        try
        {
            // An embedded web view is used on iOS; other platforms use the default browser flow.
            authResult = await app.AcquireTokenInteractive(scopes).WithUseEmbeddedWebView(platformInfo.PlatformOS == PlatformOS.iOS).ExecuteAsync();
        }
        catch (MsalClientException e)
        {
            // A cancelled sign-in returns false silently. Other MSAL client errors are logged and
            // shown to the user.
            if (e.ErrorCode != "authentication_canceled")
            {
                logger.Error(e, "failed to login");
                view.ShowErrorMessage(Login.CouldNotLoginTitle, TK.ErrorOccurred, TK.OKButtonTitle);
            }

            return false;
        }
        catch (Exception e)
        {
            logger.Error(e, "failed to login");
            view.ShowErrorMessage(Login.CouldNotLoginTitle, TK.ErrorOccurred, TK.OKButtonTitle);
            return false;
        }

        try
        {
            // Passes the MSAL ID token to the app's own auth service. Role and other failures are
            // handled the same way as in the password login.
            return await authService.LoginWithMsalToken(authResult.IdToken, true);
        }
        catch (BraretoRoleException)
        {
            view.ShowErrorMessage(Login.CouldNotLoginTitle, Login.LoginNoAccess, TK.OKButtonTitle);
            return false;
        }
        catch (Exception e)
        {
            logger.Error(e, "failed to login");
            view.ShowErrorMessage(Login.CouldNotLoginTitle, TK.ErrorOccurred, TK.OKButtonTitle);
            return false;
        }
    }
}
