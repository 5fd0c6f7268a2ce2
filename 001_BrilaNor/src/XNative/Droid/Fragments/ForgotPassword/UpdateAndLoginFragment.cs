/*
 * Runs the dialog where the user types a new password twice and then updates it and signs in. Each
 * field's text goes to UpdatePasswordPresenter, which decides when the button is enabled and then
 * drives the outcome through IUpdatePasswordView. It can return to the login page, finish into the
 * main screen, or show an error. ShowError returns a Task that completes only when the alert is
 * dismissed, so the presenter can wait for the user before it continues.
 */
using System;
using System.Threading.Tasks;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Activities.Login;
using Android.Text;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.ForgotPassword
{
    public class UpdateAndLoginFragment
        : DialogFragment, IUpdatePasswordView
    {
        private TextView emailTextView;
        private EditText newPasswordEditText;
        private EditText confirmPasswordEditText;
        private Button updateAndLoginButton;
        private Button backButton;
        private UpdatePasswordPresenter presenter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_updateandlogin, container, false);

            emailTextView = view.FindViewById<TextView>(Resource.Id.emailTextView);

            newPasswordEditText = view.FindViewById<EditText>(Resource.Id.newPasswordEditText);
            newPasswordEditText.HintAndContentDescription(TK.ResetPassword.NewPasswordPlaceholder.Translate());
            
            confirmPasswordEditText = view.FindViewById<EditText>(Resource.Id.confirmPasswordEditText);
            confirmPasswordEditText.HintAndContentDescription(TK.ResetPassword.ConfirmPasswordPlaceholder.Translate());

            // These lambdas read the presenter field when they run, not when they are attached, so
            // assigning the presenter later in this method still works for user input.
            newPasswordEditText.TextChanged += (sender, args) => presenter.Password = newPasswordEditText.Text;
            confirmPasswordEditText.TextChanged += (sender, args) => presenter.ConfirmPassword = confirmPasswordEditText.Text;

            updateAndLoginButton = view.FindViewById<Button>(Resource.Id.updateAndLoginButton);
            updateAndLoginButton.TextAndContentDescription(TK.ResetPassword.UpdateAndLogin.Translate());
            // Stays disabled until the presenter calls SetLoginButtonEnabled(true).
            updateAndLoginButton.Enabled = false;
            // The async lambda means the click handler returns before UpdateAndLoginTapped
            // completes.
            updateAndLoginButton.Click += async (sender, args) =>
            {
                await presenter.UpdateAndLoginTapped();
            };

            backButton = view.FindViewById<Button>(Resource.Id.backButton);
            backButton.TextAndContentDescription(TK.ResetPassword.BackToLoginButtonTitle.Translate());
            backButton.Click += (sender, args) =>
            {
                presenter.BackToLoginTapped();
            };

            presenter = new UpdatePasswordPresenter(this);
            return view;
        }

        /// <summary>
        /// Uses a direct cast, so this method assumes the host activity is a LoginActivity.
        /// </summary>
        public void BackToLogin()
        {
            (Activity as LoginActivity).NavigateToLoginPage();
        }

        public void Finish()
        {
            // Finish and start Main page

            if (Activity is LoginActivity loginActivity)
            {
                // The popup is closed first, then MainActivity is started, and finally the login
                // activity is finished so it does not stay behind the main screen; a
                // non-LoginActivity host gets none of this.
                loginActivity.ClosePopup();
                loginActivity.StartActivity(typeof(MainActivity));
                loginActivity.Finish();
            }
        }

        public void SetLoginButtonEnabled(bool enabled)
        {
            updateAndLoginButton.Enabled = enabled;
        }

        public void SetEmail(string email)
        {
            emailTextView.Text = email;
        }

        public Task ShowError(XString title, XString message)
        {
            // A null message stays null through the conditional call and reaches the string
            // overload as null.
            return ShowError(
              title,
              message?.Translate());
        }

        public Task ShowError(XString title, string message)
        {
            // The source is completed by the alert's dismiss callback; TrySetResult ignores any
            // further completion after the first one.
            var onDismiss = new TaskCompletionSource<bool>();
            Activity.ShowAlert(
                 title.Translate(),
                 message,
                 TK.OKButtonTitle.Translate(),
                 () => onDismiss.TrySetResult(true));
            // The caller's await resumes only after the user dismisses the alert.
            return onDismiss.Task;
        }

        public void FocusPasswordField()
        {
            newPasswordEditText.RequestFocus();
        }
    }
}
