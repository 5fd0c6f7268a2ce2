/*
 * Runs the password-reset dialog, where the user enters an email address. User input goes to
 * ResetPasswordPresenter, and the presenter calls back through the IResetPasswordView methods to
 * enable or hide the reset button, show the spinner, move focus, raise alerts and navigate.
 * OnCreateView sets everything up in order: it finds the views, applies translated texts, attaches
 * handlers, creates the presenter and then calls InitView. The reset button starts disabled and
 * stays that way until the presenter calls OnEnableLinkButton. Tapping the background clears focus
 * from the email field.
 */
using System;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Activities.Login;
using Android.Content;
using Android.Text;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.ForgotPassword
{
    public class ForgotPasswordFragment
        : DialogFragment, View.IOnClickListener, IResetPasswordView
    {
        private EditText emailEditText;
        private Button resetButton;
        private Button backButton;
        private ProgressBar spinner;
        private TextView headerText;
        private ResetPasswordPresenter presenter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_forgotpassword, container, false);

            emailEditText = view.FindViewById<EditText>(Resource.Id.emailEditText);
            // The hint is the translated username placeholder, and the extension receives " to
            // reset" as extra text next to it.
            emailEditText.HintAndContentDescriptionPlus(TK.Login.UsernamePlaceholder.Translate(), " to reset");
            
            resetButton = view.FindViewById<Button>(Resource.Id.resetButton);
            resetButton.TextAndContentDescription(TK.ResetPassword.ResetButtonText.Translate());
            
            backButton = view.FindViewById<Button>(Resource.Id.backButton);
            backButton.TextAndContentDescription(TK.ResetPassword.BackToLoginButtonTitle.Translate());
            
            spinner = view.FindViewById<ProgressBar>(Resource.Id.loadingSpinner);
            headerText = view.FindViewById<TextView>(Resource.Id.forgotPasswordLabel);
            
            // Only the root view is registered with this listener, so OnClick fires for taps on
            // the dialog background.
            view.SetOnClickListener(this);
            resetButton.Click += ResetButton_Click;
            backButton.Click += BackButton_Click;
            // The button starts disabled so the user cannot send before typing; the presenter
            // turns it on through OnEnableLinkButton.
            resetButton.Enabled = false;

            // The handler reads the presenter field when it fires, so the presenter has to be
            // assigned before the view reaches the user, which happens below before the return.
            emailEditText.TextChanged += EmailEditText_TextChanged;

            presenter = new ResetPasswordPresenter(this);

            // Runs after every field above is assigned, so any view callback the presenter makes
            // here finds its views.
            presenter.InitView();

            return view;
        }

        private void EmailEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Passes the whole current text on every change; the presenter, not this method,
            // decides whether the button is enabled.
            presenter.EmailText = emailEditText.Text;
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            presenter.BackToLoginTapped();
        }

        /// <summary>
        /// The handler is async void because it is an event handler, so the click returns before
        /// the send work finishes.
        /// </summary>
        private async void ResetButton_Click(object sender, EventArgs e)
        {
            await presenter.SendLinkTapped();
        }

        public void OnClick(View v)
        {
            // Clears focus only when a tap lands outside the email field while the field holds
            // focus; otherwise it does nothing.
            if (!v.Equals(emailEditText) && emailEditText.HasFocus)
            {
                emailEditText.ClearFocus();
            }
        }       

        public void OnEnableLinkButton(bool enable)
        {
            resetButton.Enabled = enable;
        }

        public void GoBackToLogin()
        {
            // Dismisses this dialog, which uncovers whatever the dialog was shown over.
            Dismiss();
        }

        /// <summary>
        /// The conditional cast means nothing happens when the host activity is not a
        /// LoginActivity.
        /// </summary>
        public void GoToVerifyCode()
        {
            (Activity as LoginActivity)?.NavigateTo(new VerifyCodeFragment());
        }

        public void ShowActivityIndicator(bool show)
        {
            // Gone frees the spinner's layout space instead of leaving a blank gap.
            if (show)
            {
                spinner.Visibility = ViewStates.Visible;
            }
            else
            {
                spinner.Visibility = ViewStates.Gone;
            }
        }

        public void SetLinkButtonHidden(bool hidden)
        {
            resetButton.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
        }

        public void FocusEmailField()
        {
            emailEditText.RequestFocus();
        }

        public void ShowAlert(XString message)
        {
            // Context is null once the fragment is detached, so a late presenter callback is
            // dropped instead of raising an alert.
            if (Context == null) return;

            Context.ShowAlert(
                TK.ErrorOccurred.Translate(),
                message.Translate(),
                TK.OKButtonTitle.Translate());
        }

        /// <summary>
        /// Writes the ids straight into ContentDescription, replacing any value already set on
        /// these views.
        /// </summary>
        public void SetAutomationIds(string resetPasswordTextId, string emailTextFieldId, string sendButtonId, string backButtonId)
        {
            headerText.ContentDescription = resetPasswordTextId;
            emailEditText.ContentDescription = emailTextFieldId;
            resetButton.ContentDescription = sendButtonId;
            backButton.ContentDescription = backButtonId;
        }
    }
}
