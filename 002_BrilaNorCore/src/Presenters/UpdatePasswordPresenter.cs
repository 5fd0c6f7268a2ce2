/*
 * Handles the set-new-password screen for both a first sign-in challenge and a forgotten-password
 * reset, as described by IResetPasswordPayload. The password setters check that the password has
 * at least 8 characters and matches its confirmation, and toggle the login button.
 * UpdateAndLoginTapped completes the challenge or reset through IAuthService, then logs in with
 * the new password. On any failure it shows an error and returns to the login view through
 * AlertAndBack.
 */
using BrilaNor.Core.Services;
using System.Threading.Tasks;
using BrilaNor.Core.TinyIoC;
using System;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Api.Utils;
using System.Net.Http;
using Foundation;

namespace BrilaNor.Core.Presenters
{
    public class UpdatePasswordPresenter
    {
        private readonly IUpdatePasswordView view;
        private readonly IAuthService authService;
        private readonly IResetPasswordPayload resetPasswordPayload;

        private readonly ILogger logger;

        private string password;
        private string confirmPassword;

        public UpdatePasswordPresenter(IUpdatePasswordView view)
        {
            this.view = view;
            authService = CoreIocContainer.Resolve<IAuthService>();
            resetPasswordPayload = CoreIocContainer.Resolve<IResetPasswordPayload>();
            logger = CoreIocContainer.Resolve<ILogger>();

            // The constructor writes to the view immediately, so the view must be ready to accept
            // calls when the presenter is created.
            view.SetEmail(resetPasswordPayload.EmailAddress);
            view.FocusPasswordField();
        }

        public async Task UpdateAndLoginTapped()
        {
            // At tap time only a null password or a mismatch is rejected. The eight-character rule
            // acts only through the button state set by ValidatePasswords.
            if (password == null || password != confirmPassword)
            {
                await view.ShowError(
                    TK.Login.PasswordsDoNotMatchTitle,
                    TK.Login.PasswordsDoNotMatchMessage);
                return;
            }

            try
            {
                // Disabled before the auth calls and never re-enabled in this method. Every path
                // ends by leaving the screen through view.Finish or view.BackToLogin.
                view.SetLoginButtonEnabled(false);
                // An Action other than InitialSet or Reset skips straight to Login.
                switch (resetPasswordPayload.Action)
                {
                    case PasswordAction.InitialSet:
                        await authService.CompleteSignInChallenge(resetPasswordPayload.EmailAddress, password);
                        break;
                    case PasswordAction.Reset:
                        await authService.CompleteForgotPassword(resetPasswordPayload.VerificationCode, password, resetPasswordPayload.EmailAddress);
                        break;
                }
                await authService.Login(resetPasswordPayload.EmailAddress, password);
                view.Finish();
            }
            catch (HttpRequestException e) when (e.Message.Equals("expired verification code"))
            {
                logger.Warn(e, "failed to reset password: verification code expired");
                await AlertAndBack(
                    TK.ResetPassword.VerificationCodeExpiredTitle,
                    TK.ResetPassword.VerificationCodeExpiredBody);
            }
            catch (HttpRequestException e) when (e.Message.Equals("incorrect verification code"))
            {
                logger.Warn(e, "failed to reset password: invalid verification code");
                await AlertAndBack(
                    TK.ResetPassword.VerificationCodeIncorrectTitle,
                    TK.ResetPassword.VerificationCodeIncorrectBody);
            }
            catch (Exception e)
            {
                logger.Error(e, "failed to reset password");
                await AlertAndBack(TK.ErrorOccurred, literalString: e.Message);
            }
        }

        /// <summary>
        /// Alerts user with a dialog, then switches back to login view.  We need to do this
        /// to reset what's going on here with authService.StartSignInChallenge, because otherwise
        /// we'll get stuck re-navigating to this class when we try to take the user back to login view.
        /// </summary>
        private async Task AlertAndBack(XString title, XString message = null, string literalString = null)
        {
            // When both are given, literalString takes precedence over message.
            if (literalString != null)
            {
                await view.ShowError(title, literalString);
            } else
            {
                await view.ShowError(title, message);
            }
            view.BackToLogin();
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
                ValidatePasswords();
            }
        }

        public string ConfirmPassword
        {
            get
            {
                return confirmPassword;
            }
            set
            {
                confirmPassword = value;
                ValidatePasswords();
            }
        }

        private void ValidatePasswords()
        {
            // Example: "abc12345" with the same confirmation is valid at 8 characters, while
            // "abc1234" is not at 7. A null or empty password stops the check before Length is
            // read.
            var valid = !string.IsNullOrEmpty(password) &&
                        (password == confirmPassword) &&
                        !(password.Length < 8);

            view.SetLoginButtonEnabled(valid);
        }

        public void BackToLoginTapped()
        {
            view.BackToLogin();
        }
    }
}
