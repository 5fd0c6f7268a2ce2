/*
 * Base class for the app's fragments. It reaches the host activity's navigation service and, when
 * the host is MainActivity, its toolbar title. It supplies default click handlers, keyboard
 * hiding, a debug-only main-thread check and a translated options dialog. Navigation and dialogs
 * are skipped while the fragment is not attached, because both need a live activity or context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Fragment.App;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Services;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments
{
    public abstract class BaseFragment : Fragment, View.IOnClickListener, View.IOnLongClickListener
    {
        private bool fragmentDebugInfoEnabled;
        private bool fragmentDebugShouldBreakOnNonMainThread;

        /// <summary>
        /// Evaluates to null when the fragment has no activity or the activity does not implement
        /// INavigationActivity.
        /// </summary>
        protected AndroidNavigationService NavigationService => (this.Activity as INavigationActivity)?.NavigationService;

        /// <summary>
        /// Title is set here as page specific, well be able to customize on the toolbar the main menu toolbar layout
        /// </summary>
        public string Title
        {
            set
            {
                // Write-only setter that acts only when the host is MainActivity. The company name
                // is shown only when IsRootFragment is true, so set IsRootFragment before
                // assigning Title.
                if (this.Activity is MainActivity mainActivity)
                {
                    mainActivity.SetTitle(value);
                    mainActivity.SetShouldShowCompanyName(this.IsRootFragment);
                }
            }
        }

        public bool IsRootFragment { get; set; }

        /// <summary>
        /// Subclasses that register this fragment as a click listener must override this, because
        /// the base version throws on every click.
        /// </summary>
        public virtual void OnClick(View v)
        {
            throw new NotImplementedException("Must implement in subclass");
        }

        /// <summary>
        /// Returning false tells Android the long click was not consumed.
        /// </summary>
        public virtual bool OnLongClick(View v)
        {
            return false;
        }

        protected void NavigateTo(BaseFragment fragment)
        {
            // Skipped while detached, because NavigationService depends on this.Activity.
            if (!this.IsAdded)
            {
                return;
            }

            this.NavigationService.NavigateTo(fragment);
        }

        protected void HideKeyboard(View v)
        {
            // Context is null once detached, so the whole call becomes a no-op. Flag 0 requests no
            // special hide behaviour.
            var imm = (InputMethodManager)this.Context?.GetSystemService(Context.InputMethodService);
            imm?.HideSoftInputFromWindow(v.WindowToken, 0);
        }

        /// <summary>
        /// Conditional("DEBUG") removes every call to this method, argument evaluation included,
        /// from non-DEBUG builds. The check acts only when both debug flags are true.
        /// </summary>
        [Conditional("DEBUG")]
        protected void DebugCheckFragmentMainThread([CallerMemberName] string memberName = "")
        {
            if (!this.fragmentDebugInfoEnabled)
            {
                return;
            }

            // Breaks into the debugger only when the caller is off the main thread and breaking is
            // enabled.
            if (!MainThread.IsMainThread && this.fragmentDebugShouldBreakOnNonMainThread)
            {
                Debugger.Break();
            }
        }

        protected void ShowOptions(IEnumerable<XString> actions, Action<int> onSelectedIndex)
        {
            if (!this.IsAdded)
            {
                return;
            }

            // Each XString is translated before display, and the chosen index goes to
            // onSelectedIndex.
            this.Context.ShowOptionsDialogWithAction(actions.Select(x => x.Translate()).ToArray(), onSelectedIndex, string.Empty);
        }
    }
}
