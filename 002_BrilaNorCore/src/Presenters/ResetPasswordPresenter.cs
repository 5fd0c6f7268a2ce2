/*
 * Runs the reset-password screen: the email setter enables the send button whenever the text is
 * non-empty. Sending stores the address and a reset action in the shared payload and asks the auth
 * service to start the forgot-password flow. The screen moves on to code verification only when
 * that call succeeds. The first constructor resolves its dependencies from the container; the
 * second takes them directly.
 */
using Foundation;
using BrilaNor.Core.Services;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using System;
using System.Threading.Tasks;

namespace BrilaNor.Core.Presenters
{
    public class ResetPasswordPresenter
    {
        private readonly IResetPasswordView view;
        private readonly IAuthService authService;
        private readonly IResetPasswordPayload resetPasswordPayload;
        private readonly ILogger logger;
        private string emailText;

        public string EmailText
        {
            get => emailText;
            set
            {
                emailText = value;
                view.OnEnableLinkButton(IsEmailValid);
            }
        }

        /// <summary>
        /// Any non-empty text counts as valid; no address format is checked.
        /// </summary>
        private bool IsEmailValid => !string.IsNullOrEmpty(emailText);

        public ResetPasswordPresenter(IResetPasswordView view)
            : this
            (
                view,
                CoreIocContainer.Resolve<IAuthService>(),
                CoreIocContainer.Resolve<IResetPasswordPayload>(),
                CoreIocContainer.Resolve<ILogger>()
            )
        { }

        public ResetPasswordPresenter(IResetPasswordView view, IAuthService authService, IResetPasswordPayload resetPasswordPayload, ILogger logger)
        {
            this.view = view;
            this.authService = authService;
            this.resetPasswordPayload = resetPasswordPayload;
            this.logger = logger;
            // The button starts disabled until EmailText is set to non-empty text.
            view.OnEnableLinkButton(false);
            view.FocusEmailField();
        }

        public void InitView()
        {
            view.SetAutomationIds("ResetPassword.text_reset_password", "ResetPassword.text_field_email", 
                "ResetPassword.button_send", "ResetPassword.button_back");
        }

        public void BackToLoginTapped()
        {
            view.GoBackToLogin();
        }

        public async Task SendLinkTapped()
        {
            if (!IsEmailValid)
            {
                return;
            }

            view.SetLinkButtonHidden(true);
            view.ShowActivityIndicator(true);
            
            // The payload is cleared and filled before the request, so it holds this address and
            // the reset action even when the request fails.
            resetPasswordPayload.Clear();
            resetPasswordPayload.EmailAddress = emailText;
            resetPasswordPayload.Action = PasswordAction.Reset;
            try
            {
                await authService.InitiateForgotPassword(emailText);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to send forgot password link");
                view.ShowAlert(TK.ErrorOccurred);
                return;
            }
            finally
            {
                view.ShowActivityIndicator(false);
                view.SetLinkButtonHidden(false);
            }
            
            view.GoToVerifyCode();
        }
    }
}
