/*
 * A login screen that implements ILoginView for a LoginPresenter. OnCreate finds the views, sets
 * their translated texts and hooks up their handlers, and creates the presenter only after that,
 * so the view methods the presenter calls back always find their fields set. Text edits are copied
 * into the presenter's Username and Password. Taps on the login, SSO and update buttons go to the
 * presenter's async handlers, and the presenter drives the screen back through methods such as
 * SetSpinnerVisible, ShowErrorMessage and GoToMainPage. Touches anywhere on the login frame hide
 * the keyboard and dismiss the current warning snackbar.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using Microsoft.Identity.Client;
using BrilaNor.Core.Api;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Utils;
using BrilaNor.XNative.Droid.CustomViewComponents;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments.ForgotPassword;
using BrilaNor.XNative.Droid.Utils;
using Foundation;
using AndroidColor = Android.Graphics.Color;

namespace BrilaNor.XNative.Droid.Activities.Login
{
    [Activity(Label = "LoginActivity", Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginActivity : BaseCompatActivity, ILoginView, View.IOnTouchListener
    {
        EditText userNameEditText;
        EditText passwordEditText;
        TextInputLayout passwordTextInputLayout;
        Button loginButton;
        Button forgotPasswordButton;
        View loginLoadView;
        TextView appNameLabel;

        RelativeLayout forceUpdateAppView;
        TextView forceUpdateAppText;
        Button forceUpdateAppButton;

        /// <summary>
        /// Only the indefinite warning snackbar is kept here, so that OnTouch can dismiss it on the
        /// next touch. Error snackbars are not stored and time out on their own.
        /// </summary>
        Snackbar indefiniteSnackbar;

        Button ssoLoginButton;

        LoginPresenter presenter;

        /// <summary>
        /// Counts finger releases on the app name label. Developer mode is enabled when the count
        /// reaches exactly 7. Later taps make it 8, 9 and so on, so the check fires only once.
        /// </summary>
        private int tapCount = 0;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_login);

            appNameLabel = FindViewById<TextView>(Resource.Id.txtAppName);
            // The label gets the touch listener only outside the Prod stage, so the seven-tap
            // developer mode trigger does not exist in production.
            if (SelectedStage.Stage != Stage.Prod)
            {
                appNameLabel.SetOnTouchListener(this);
            }

            var loginFrame = FindViewById<View>(Resource.Id.loginFrame);
            loginFrame.SetOnTouchListener(this);

            loginButton = FindViewById<Button>(Resource.Id.btnLogin);
            loginButton.TextAndContentDescription(TK.Login.LoginButtonTitle.Translate());

            // The password is masked again before the presenter starts the login.
            loginButton.Click += async (s, a) =>
            {
                HidePassword();
                await presenter.OnLoginTapped();
            };

            loginLoadView = FindViewById<View>(Resource.Id.cardView);

            userNameEditText = FindViewById<EditText>(Resource.Id.userEditText);
            userNameEditText.HintAndContentDescription(TK.Login.UsernamePlaceholder.Translate());
            userNameEditText.AfterTextChanged += (s, a) =>
            {
                // These listeners are attached before the presenter is created at the end of
                // OnCreate. Text changes made before then are not forwarded.
                if (presenter is null) return;
                presenter.Username = userNameEditText.Text;
            };

            passwordTextInputLayout = FindViewById<TextInputLayout>(Resource.Id.passwordInputLayout);
            passwordEditText = FindViewById<EditText>(Resource.Id.passwordEditText);
            passwordEditText.HintAndContentDescription(TK.Login.PasswordPlaceholder.Translate());
            passwordEditText.AfterTextChanged += (s, a) =>
            {
                if (presenter is null) return;
                presenter.Password = passwordEditText.Text;
            };

            forgotPasswordButton = FindViewById<Button>(Resource.Id.btnForgotPassword);
            forgotPasswordButton.TextAndContentDescription(TK.Login.ForgotPasswordTitle.Translate());
            forgotPasswordButton.Click += ForgotPassWord_Click;

            ssoLoginButton = FindViewById<Button>(Resource.Id.btnSSOLogin);
            ssoLoginButton.TextAndContentDescription(TK.Login.SSOLoginButtonTitle.Translate());
            ssoLoginButton.Click += SSOLogin_Click;

            forceUpdateAppView = FindViewById<RelativeLayout>(Resource.Id.forceUpdateAppView);
            forceUpdateAppText = FindViewById<TextView>(Resource.Id.forceUpdateAppText);
            forceUpdateAppText.Text = TK.Login.ForceUpdateAppMessage.Translate();
            forceUpdateAppButton = FindViewById<Button>(Resource.Id.forceUpdateButton);
            forceUpdateAppButton.Text = TK.Login.ForceUpdateAppButtonTitle.Translate();
            forceUpdateAppButton.Click += OnUpdateApp_Click;

            // Below API 30, LightStatusBar is set as the only system UI flag, which replaces any
            // other flags. From API 30 on, the window fits its content inside the system bars.
            if ((int)Build.VERSION.SdkInt < 30)
            {
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
            }
            else
            {
                Window.SetDecorFitsSystemWindows(true);
            }

            OnBackPressedDispatcher.AddCallback(this, new BackPressedCallback(null));
            presenter = new LoginPresenter(this);
            // OnCreate is async void, so the Android lifecycle goes on (for example to OnResume)
            // before InitView finishes.
            await presenter.InitView();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Gives the activity result to MSAL so that an interactive sign-in it started through
            // another activity can finish.
            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }

        public override void OnTopResumedActivityChanged(bool isTopResumedActivity)
        {
            base.OnTopResumedActivityChanged(isTopResumedActivity);
            // The password is masked whenever this activity stops being the top resumed one or
            // loses window focus, so it is not left shown in clear text.
            HidePassword();
        }
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            if (!hasFocus) HidePassword();
        }

        void HidePassword()
        {
            if (passwordTextInputLayout is null) return;
            // Turning the end icon off and back on to the password toggle resets the toggle, which
            // masks the password again.
            passwordTextInputLayout.EndIconMode = TextInputLayout.EndIconNone;
            passwordTextInputLayout.EndIconMode = TextInputLayout.EndIconPasswordToggle;
        }

        private void ForgotPassWord_Click(object sender, EventArgs e)
        {
            NavigateTo(new ForgotPasswordFragment());
        }

        private async void SSOLogin_Click(object sender, EventArgs e)
        {
            await presenter.OnSSOLoginTapped();
        }

        /// <summary>
        /// Adds the dialog fragment over the whole content area and onto the back stack under its
        /// class name, so Back removes it. CommitAllowingStateLoss lets this commit even after the
        /// state was saved, but the transaction may then not survive a restore.
        /// </summary>
        public void NavigateTo(DialogFragment frag)
        {
            HidePassword();
            SupportFragmentManager
            .BeginTransaction()
            .Add(global::Android.Resource.Id.Content, frag)
            .AddToBackStack(frag.Class.CanonicalName)
            .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Removes every currently added fragment in one transaction, which leaves the activity's
        /// own login layout showing.
        /// </summary>
        public void NavigateToLoginPage()
        {
            var ft = SupportFragmentManager.BeginTransaction();
            foreach (var fragment in SupportFragmentManager.Fragments)
            {
                ft.Remove(fragment);
            }
            ft.CommitAllowingStateLoss();
        }

        private async void OnUpdateApp_Click(object sender, EventArgs e)
        {
            // A null URL shows an error that uses the same text key for title and message. If no
            // app can open the URL, the ActivityNotFoundException is caught and nothing happens.
            String url = await presenter.GetAppDownloadUrl();
            if (url is null)
            {
                ShowErrorMessage(TK.Login.CouldNotRedirectToStore, TK.Login.CouldNotRedirectToStore, TK.OKButtonTitle);
                return;
            }
            try
            {
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                // Asks Android to start the viewer in a new task.
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {

            }
        }

        public void SetLoginButtonEnabled(bool isEnabled)
        {
            loginButton.Enabled = isEnabled;
        }

        /// <summary>
        /// The snackbar is anchored to the login button's view and shows up to three lines. It is
        /// returned so that callers can keep the indefinite one.
        /// </summary>
        private Snackbar ShowMessage(AndroidColor backgroundColor, AndroidColor textColor, XString message, int duration)
        {
            Snackbar snackbar = loginButton
                .MakeWithDuration(message.Translate(), duration)
                .WithColor(backgroundColor, textColor)
                .WithNumberOfLines(3);

            snackbar.Show();

            return snackbar;
        }

        public void ShowWarningMessage(XString title, XString message, XString action)
        {
            // Does nothing when the activity has no base context. The warning stays until a touch
            // reaches OnTouch or a later warning replaces the stored reference.
            if (BaseContext is null) return;
            indefiniteSnackbar = ShowMessage(Colors.Alert400.ToNativeColor(), Colors.TextBlack.ToNativeColor(),
                message,
                Snackbar.LengthIndefinite);
        }

        /// <summary>
        /// Ask for presenting error message
        /// </summary>
        /// <param name="message"></param>
        public void ShowErrorMessage(XString title, XString message, XString action)
        {
            // Errors use LengthLong and are not stored, so touches do not dismiss them.
            if (BaseContext is null) return;
            ShowMessage(Colors.Danger600.ToNativeColor(), Colors.White.ToNativeColor(), message, Snackbar.LengthLong);
        }

        public void PasswordUpdateNeeded()
        {
            NavigateTo(new UpdateAndLoginFragment());
        }

        public void GoToMainPage()
        {
            // Starts MainActivity and then finishes this activity, so Back from the main page does
            // not come back to login.
            this.ClosePopup();
            StartActivity(typeof(MainActivity));
            Finish();
        }

        public void SetUsernameFieldEnabled(bool enabled)
            => userNameEditText.Enabled = enabled;

        public void SetPasswordFieldEnabled(bool enabled)
            => passwordEditText.Enabled = enabled;

        /// <summary>
        /// Invisible, not Gone, keeps the spinner's space in the layout, so the other views do not
        /// move when it toggles.
        /// </summary>
        public void SetSpinnerVisible(bool visible)
            => loginLoadView.Visibility = visible ? ViewStates.Visible : ViewStates.Invisible;

        public void SetBottomButtonsVisible(bool visible)
        {
            forgotPasswordButton.Visibility = visible ? ViewStates.Visible : ViewStates.Invisible;
            ssoLoginButton.Visibility = visible ? ViewStates.Visible : ViewStates.Invisible;
        }

        public void FocusUsernameField()
            => userNameEditText.RequestFocus();

        /// <summary>
        /// On a finger release, the keyboard is hidden for the touched view. Only the app name
        /// label also counts taps. Any touch event, including down and move, dismisses the stored
        /// warning. Returning true consumes the event, so the touched view does its own touch
        /// handling no more.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                if (v == appNameLabel)
                {
                    var imm = (InputMethodManager)GetSystemService(InputMethodService);
                    imm?.HideSoftInputFromWindow(v.WindowToken, HideSoftInputFlags.None);
                    if (++tapCount == 7)
                    {
                        presenter.EnableDeveloperMode();
                        appNameLabel.SetTextColor(AndroidColor.Red);
                    }
                }
                else
                {
                    var imm = (InputMethodManager)GetSystemService(InputMethodService);
                    imm?.HideSoftInputFromWindow(v.WindowToken, HideSoftInputFlags.None);
                }
            }

            indefiniteSnackbar?.Dismiss();
            indefiniteSnackbar = null;
            return true;
        }

        public void SetUsernameAndPassword(string username, string password)
        {
            // The AfterTextChanged handlers also copy these values into the presenter.
            userNameEditText.Text = username;
            passwordEditText.Text = password;
        }

        /// <summary>
        /// Locks the screen for a forced update. The fields are disabled, the three buttons are set
        /// to Gone so they leave the layout, and the update panel is shown.
        /// </summary>
        public void DisableLoginElements()
        {
            userNameEditText.Enabled = false;
            passwordEditText.Enabled = false;
            loginButton.Visibility = ViewStates.Gone;
            ssoLoginButton.Visibility = ViewStates.Gone;
            forgotPasswordButton.Visibility = ViewStates.Gone;
            forceUpdateAppView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Assigns each given id as the ContentDescription of its view, which replaces any
        /// description set earlier.
        /// </summary>
        public void SetAutomationIds(
            string titleTextId,
            string emailTextFieldId,
            string passwordTextFieldId,
            string loginButtonId,
            string forgotPasswordButtonId,
            string forceUpdateAppViewId,
            string foceUpdateAppTextId,
            string forceUpdateAppButtonId,
            string ssoLoginButtonId)
        {
            appNameLabel.ContentDescription = titleTextId;
            userNameEditText.ContentDescription = emailTextFieldId;
            passwordEditText.ContentDescription = passwordTextFieldId;
            loginButton.ContentDescription = loginButtonId;
            forgotPasswordButton.ContentDescription = forgotPasswordButtonId;
            forceUpdateAppView.ContentDescription = forceUpdateAppViewId;
            forceUpdateAppText.ContentDescription = foceUpdateAppTextId;
            forceUpdateAppButton.ContentDescription = forceUpdateAppButtonId;
            ssoLoginButton.ContentDescription = ssoLoginButtonId;
        }
    }
}
