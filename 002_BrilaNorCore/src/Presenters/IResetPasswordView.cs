/*
 * View contract for requesting a password reset: enable or hide the link button, show activity and
 * alerts, and go back to login or on to code verification.
 */
namespace BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;

public interface IResetPasswordView
{
    void OnEnableLinkButton(bool enable);
    void GoBackToLogin();
    void GoToVerifyCode();
    void ShowActivityIndicator(bool show);
    void SetLinkButtonHidden(bool hidden);
    void FocusEmailField();
    void ShowAlert(XString message);
    void SetAutomationIds(string resetPasswordTextId, string emailTextFieldId, string sendButtonId, string backButtonId);
}
