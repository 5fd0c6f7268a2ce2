/*
 * View contract for login: fill and enable the credential fields and login button, show warnings
 * or errors, toggle a spinner and the bottom buttons, and move to the main page or to a password
 * update.
 */
namespace BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;

public interface ILoginView
{
    void SetUsernameAndPassword(string username, string password);
    void SetLoginButtonEnabled(bool isEnabled);
    void ShowWarningMessage(XString title, XString message, XString action);
    void ShowErrorMessage(XString title, XString message, XString action);
    void PasswordUpdateNeeded();
    void GoToMainPage();
    void SetUsernameFieldEnabled(bool enabled);
    void SetPasswordFieldEnabled(bool enabled);
    void SetSpinnerVisible(bool visible);
    void SetBottomButtonsVisible(bool visible);
    void FocusUsernameField();

    void DisableLoginElements();
    /// <summary>
    /// Takes ids for the title, email and password fields, login, forgot password, force update
    /// view, text and button, and the SSO button; callers must keep this argument order.
    /// </summary>
    void SetAutomationIds(string titleTextId, string emailTextFieldId, string passwordTextFieldId, string loginButtonId, string forgotPasswordButtonId, string forceUpdateAppViewId, string foceUpdateAppTextId, string forceUpdateAppButtonId, string ssoLoginButtonId);
}
