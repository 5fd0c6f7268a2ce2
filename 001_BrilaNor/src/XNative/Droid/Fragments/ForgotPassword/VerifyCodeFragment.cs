/*
 * Shows the verification-code step of password reset as a dialog and hands every user action to a
 * VerifyCodePresenter, which drives the screen back through the IVerifyCodeView methods below.
 * OnCreateView finds and labels the views and wires the handlers. Only then does it create the
 * presenter and call InitView, because the presenter's callbacks use those view fields. The screen
 * navigates away only when its host activity is a LoginActivity.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ConstraintLayout.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.XNative.Droid.Activities.Login;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.Core.Utils;

namespace BrilaNor.XNative.Droid.Fragments.ForgotPassword
{
    /// <summary>
    /// Acts as a passive view: the typed code and when the buttons are enabled are decided by the
    /// presenter, not kept here.
    /// </summary>
    public class VerifyCodeFragment : DialogFragment, IVerifyCodeView
    {
        private TextView titleText;
        private EditText codeEditText;
        private Button verifyButton;
        private Button resendCodeButton;
        private Button backButton;
        private ProgressBar spinner;

        private VerifyCodePresenter presenter;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_verify_code, container, false);

            codeEditText = view.FindViewById<EditText>(Resource.Id.codeEditText);
            codeEditText.HintAndContentDescription(TK.ResetPassword.VerificationCode.Translate());
            verifyButton = view.FindViewById<Button>(Resource.Id.verifyButton);
            verifyButton.TextAndContentDescription(TK.ResetPassword.Verify.Translate());
            resendCodeButton = view.FindViewById<Button>(Resource.Id.resendCodeButton);
            resendCodeButton.TextAndContentDescription(TK.ResetPassword.DidntGetTheCode.Translate());
            backButton = view.FindViewById<Button>(Resource.Id.backButton);
            spinner = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            titleText = view.FindViewById<TextView>(Resource.Id.verifyCodeText);
            
            // Starts disabled so nothing can be submitted until the presenter turns it on through
            // OnEnableVerifyCodeButton.
            verifyButton.Enabled = false;

            codeEditText.TextChanged += CodeEditText_TextChanged;
            verifyButton.Click += VerifyButton_Click;
            resendCodeButton.Click += ResendCodeButton_Click;
            backButton.Click += BackButton_Click;

            // Created last because InitView may call back into methods such as SetAutomationIds or
            // FocusCodeField, which dereference the fields assigned above.
            presenter = new VerifyCodePresenter(this);
            presenter.InitView();

            return view;
        }
        
        private void BackButton_Click(object sender, EventArgs e)
        {
            presenter.BackToLoginTapped();
        }

        private async void ResendCodeButton_Click(object sender, EventArgs e)
        {
            await presenter.ResendCodeTapped();
        }

        private void VerifyButton_Click(object sender, EventArgs e)
        {
            presenter.VerifyCodeTapped();
        }

        private void CodeEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Pushes the whole current text on every edit, so the presenter already holds the
            // latest code when Verify is tapped.
            presenter.VerificationCodeText = codeEditText.Text;
        }
        
        public void OnEnableVerifyCodeButton(bool enable)
        {
            verifyButton.Enabled = enable;
        }

        public void GoBackToLogin()
        {
            // Does nothing if the host is not a LoginActivity, so this fragment can only navigate
            // when shown inside one.
            if (Activity is LoginActivity loginActivity)
            {
                loginActivity.NavigateToLoginPage();
            }
        }

        public void GoToUpdatePasswordView()
        {
            if (Activity is LoginActivity loginActivity)
            {
                loginActivity.NavigateTo(new UpdateAndLoginFragment());
            }
        }

        public void SetResendCodeButtonEnabled(bool enabled)
        {
            resendCodeButton.Enabled = enabled;
        }

        public void ShowActivityIndicator(bool show)
        {
            spinner.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        public void FocusCodeField()
        {
            codeEditText.RequestFocus();
        }

        /// <summary>
        /// Replaces the ContentDescription values set by the extension calls in OnCreateView, so
        /// whichever runs later decides what screen readers and automation see.
        /// </summary>
        public void SetAutomationIds(string titleTextId, string codeTextFieldId, string resendCodeButtonId, string verifyButtonId, string backButtonId)
        {
            titleText.ContentDescription = titleTextId;
            codeEditText.ContentDescription = codeTextFieldId;
            resendCodeButton.ContentDescription = resendCodeButtonId;
            verifyButton.ContentDescription = verifyButtonId;
            backButton.ContentDescription = backButtonId;
        }
    }
}
