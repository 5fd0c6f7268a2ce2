/*
 * Handles the verification-code step of a password reset. VerificationCodeText enables the verify
 * button only for exactly six characters. VerifyCodeTapped stores the code in
 * IResetPasswordPayload, where UpdatePasswordPresenter reads VerificationCode, and moves to the
 * update-password view. ResendCodeTapped asks IAuthService to send a new code to the payload's
 * email. It disables the resend button and shows an activity indicator until that call ends.
 */
using System.Threading.Tasks;
using Foundation;
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Services;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters
{
    public class VerifyCodePresenter
    {
        private readonly IVerifyCodeView view;
        private readonly IAuthService authService;
        private readonly ILogger logger;
        private readonly IResetPasswordPayload resetPasswordPayload;

        private string verificationCodeText;

        public string VerificationCodeText
        {
            get => verificationCodeText;
            set
            {
                verificationCodeText = value;
                // A null value gives false, because null?.Length is null and null == 6 is false.
                // "12345" keeps the button off and "123456" turns it on; characters are counted,
                // not digits.
                view.OnEnableVerifyCodeButton(verificationCodeText?.Length == 6);
            }
        }

        public VerifyCodePresenter(IVerifyCodeView view) : this(
            view,
            CoreIocContainer.Resolve<IAuthService>(),
            CoreIocContainer.Resolve<IResetPasswordPayload>(),
            CoreIocContainer.Resolve<ILogger>())
        {
        }

        public VerifyCodePresenter(
            IVerifyCodeView view,
            IAuthService authService,
            IResetPasswordPayload resetPasswordPayload,
            ILogger logger)
        {
            this.view = view;
            this.authService = authService;
            this.resetPasswordPayload = resetPasswordPayload;
            this.logger = logger;

            // The verify button starts disabled until VerificationCodeText is set.
            view.OnEnableVerifyCodeButton(false);
            view.FocusCodeField();
        }

        public void VerifyCodeTapped()
        {
            // Stores the text as typed, with no further check; the six-character rule is enforced
            // only through the button.
            resetPasswordPayload.VerificationCode = verificationCodeText;
            view.GoToUpdatePasswordView();
        }

        public async Task ResendCodeTapped()
        {
            try
            {
                view.SetResendCodeButtonEnabled(false);
                view.ShowActivityIndicator(true);
                await authService.InitiateForgotPassword(resetPasswordPayload.EmailAddress);
            }
            catch (ApiResponseException e) when (e.Message == "attempt limit exceeded")
            {
                //Initiate forgot password call succeeds, but reset password call fails to retain unused code
            }
            catch (ApiResponseException e) when (e.Message == "user has no verified email or phone number")
            {
                //Initiate forgot password call succeeds, but reset password call fails to retain unused code
            }
            catch (System.Exception e)
            {
                logger.Error(e, "Could not resend forgot password verification code");
            }
            finally
            {
                // Runs whatever the outcome, so the resend button and activity indicator are
                // always restored.
                view.SetResendCodeButtonEnabled(true);
                view.ShowActivityIndicator(false);
            }
        }

        public void BackToLoginTapped()
        {
            view.GoBackToLogin();
        }

        public void InitView()
        {
            view.SetAutomationIds("VerifyCode.text_title",
                                  "VerifyCode.text_field_code",
                                  "VerifyCode.button_resend_code",
                                  "VerifyCode.button_verify_code",
                                  "VerifyCode.button_back");
        }
    }
}
