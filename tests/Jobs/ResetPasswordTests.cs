/*
 * Runs the reset-password flow through its three presenters against the test backend. RequestCode
 * asks for a code by e-mail; VerifyAndUpdate enters a code, sets a new password and returns the
 * update screen's recorded calls. With a code other than the backend's, the update screen shows
 * the incorrect-code error and goes back to login, and the stored password stays as it was.
 */
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// Reset password's error path beside its screen test (AccountScreenTests): a wrong code changes nothing.
public class ResetPasswordTests
{
    [Fact]
    public async Task WrongCodeShowsIncorrectVerificationCode()
    {
        var app = await TestApp.StartWithBackendAsync();
        await RequestCode("ida.inspector@example.com");
        var code = app.Backend.GetResetCode("ida.inspector@example.com");
        // Picks a code that cannot match the real one: if the backend issued 000000, 111111 is
        // used, otherwise 000000.
        var screen = await VerifyAndUpdate(code == "000000" ? "111111" : "000000", "Renewed#2025");

        Assert.Same(TK.ResetPassword.VerificationCodeIncorrectBody, screen.Of(nameof(IUpdatePasswordView.ShowError)).Single()[1]);
        Assert.Single(screen.Of(nameof(IUpdatePasswordView.BackToLogin)));
        Assert.Equal("Inspect#2024", app.Backend.Data.Users.Single(u => u.Id == "u-1").Password);
    }

    private static async Task RequestCode(string email)
    {
        var (view, screen) = FakeView.Create<IResetPasswordView>();
        var presenter = new ResetPasswordPresenter(view);
        presenter.InitView();
        presenter.EmailText = email;
        await presenter.SendLinkTapped();
        Assert.Single(screen.Of(nameof(IResetPasswordView.GoToVerifyCode)));
    }

    private static async Task<FakeView> VerifyAndUpdate(string code, string password)
    {
        var (verify, verifyScreen) = FakeView.Create<IVerifyCodeView>();
        var verifyPresenter = new VerifyCodePresenter(verify);
        verifyPresenter.InitView();
        verifyPresenter.VerificationCodeText = code;
        Assert.True(verifyScreen.Last<bool>(nameof(IVerifyCodeView.OnEnableVerifyCodeButton)));
        verifyPresenter.VerifyCodeTapped();
        // The verify step moves on to the update screen even with a wrong code; the code is
        // rejected only when the password update is sent, where ShowError is recorded.
        Assert.Single(verifyScreen.Of(nameof(IVerifyCodeView.GoToUpdatePasswordView)));

        var (update, updateScreen) = FakeView.Create<IUpdatePasswordView>();
        var updatePresenter = new UpdatePasswordPresenter(update);
        updatePresenter.Password = updatePresenter.ConfirmPassword = password;
        await updatePresenter.UpdateAndLoginTapped();
        return updateScreen;
    }
}
