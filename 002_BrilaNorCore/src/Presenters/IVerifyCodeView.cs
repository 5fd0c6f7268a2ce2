/*
 * View contract for entering a verification code: enable verify and resend buttons, show activity,
 * focus the field, and go back to login or on to updating the password.
 */
namespace BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;

public interface IVerifyCodeView
{
    void OnEnableVerifyCodeButton(bool enable);
    void GoBackToLogin();
    void GoToUpdatePasswordView();
    void SetResendCodeButtonEnabled(bool enabled);
    void ShowActivityIndicator(bool show);
    void FocusCodeField();
    void SetAutomationIds(string titleTextId, string codeTextFieldId, string resendCodeButtonId, string verifyButtonId, string backButtonId);
}
