/*
 * View contract for updating a password: set the email, enable login, show errors as awaitable
 * tasks, focus the field, and finish or go back.
 */
namespace BrilaNor.Core.Presenters;
using System.Threading.Tasks;
using BrilaNor.Core.Utils;

public interface IUpdatePasswordView
{
    void BackToLogin();
    void Finish();
    void SetLoginButtonEnabled(bool enabled);
    void SetEmail(string email);
    Task ShowError(XString title, XString message);
    Task ShowError(XString title, string message);
    void FocusPasswordField();
}
