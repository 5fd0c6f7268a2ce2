/*
 * Context extension methods that show AndroidX alert dialogs, either fire-and-forget with
 * callbacks or awaited through a TaskCompletionSource. The XString overloads translate their keys
 * and turn a null title or message into an empty string. The awaited forms share AwaitDialog,
 * which shows the dialog and completes the task with -2 if it is dismissed before a button or item
 * sets a result. The secret-input prompt keeps its confirm button disabled until text is entered.
 */
using Android.Content;
using Android.InputMethodServices;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using System;
using System.Threading.Tasks;

namespace BrilaNor.XNative.Droid.Utils
{
    public static class DialogExtensions
    {
        /// <summary>
        /// A null buttonTitle falls back to the translated OK title, and all strings are translated
        /// before the string overload builds the dialog.
        /// </summary>
        public static void ShowAlert(this Context context, XString title, XString message, XString buttonTitle = null, Action onClickAction = null, bool isCancellable = true) 
        {
            ShowAlert(context, title != null ? title.Translate() : string.Empty, message != null ? message.Translate() : string.Empty, buttonTitle != null ? buttonTitle.Translate() : TK.OKButtonTitle.Translate(), onClickAction, isCancellable);
        }

        /// <summary>
        /// Shows the message only, with an empty title and the default OK button.
        /// </summary>
        public static void ShowAlert(this Context context, XString message) => ShowAlert(context, null, message);

        public static void ShowAlert(this Context context, string title, string message, string buttonTitle = null, Action onClickAction = null, bool isCancellable = true)
        {
            var builder = new AlertDialog.Builder(context);
            builder.SetCancelable(isCancellable);
            builder.SetTitle(title);
            builder.SetMessage(message);
            // Uses a single neutral button; tapping it closes the dialog and runs the optional
            // action.
            builder.SetNeutralButton(buttonTitle ?? TK.OKButtonTitle.Translate(), (s, a) => onClickAction?.Invoke());
            builder.Create().Show();
        }

        /// <summary>
        /// Completes with the tapped button's Which code, or -2 when the dialog is dismissed
        /// another way.
        /// </summary>
        public static async Task<int> ShowAlertWithResult(this Context context, string title, string message, string negative, string positive)
        {
            return await InternalShowAlertWithResult(context, title, message, negative, positive);
        }

        public static async Task ShowOKAlert(this Context context, string title, string message)
        {
            await InternalShowOKAlert(context, title, message);
        }


        /// <summary>
        /// Returns the shown dialog so callers can attach to it, as PermissionViewHelper does with
        /// DismissEvent.
        /// </summary>
        public static Android.App.Dialog ShowPromptDialogPositiveNegative(this Context context, XString title, XString message, XString positive, XString negative, Action positiveAction, Action negativeAction = null)
        {
            return new AlertDialog.Builder(context)
                .SetTitle(title != null ? title.Translate() : string.Empty)
                .SetMessage(message != null ? message.Translate() : string.Empty)
                .SetPositiveButton(positive.Translate(), (s, a) => positiveAction?.Invoke())
                .SetNegativeButton(negative.Translate(), (s, a) => negativeAction?.Invoke())
                .Show();
        }
        
        /// <summary>
        /// Completes with (true, entered text) on the positive button and with (false, null) on the
        /// negative button or any other dismissal. A button tap is followed by the dismiss event,
        /// and TrySetResult lets only the first of these results win.
        /// </summary>
        public static Task<(bool, string)> ShowPromptDialogWithSecretInput(this Context context, XString title, XString message, XString positive, XString negative)
        {
            var completionSource = new TaskCompletionSource<(bool, string)>();

            // Create the secret input.
            var secretInput = new EditText(context);
            secretInput.SetSingleLine();
            // The password input type together with the transformation masks the typed characters.
            secretInput.SetRawInputType(Android.Text.InputTypes.TextVariationPassword);
            secretInput.TransformationMethod = new Android.Text.Method.PasswordTransformationMethod();
            // Add margin to match the cancel and done buttons.
            var frameLayout = new FrameLayout(context);
            var layoutParams = new FrameLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent,Android.Views.ViewGroup.LayoutParams.WrapContent);
            layoutParams.MarginStart = context.Resources.GetDimensionPixelSize(Resource.Dimension.dialog_margin);
            layoutParams.MarginEnd = context.Resources.GetDimensionPixelSize(Resource.Dimension.dialog_margin);
            secretInput.LayoutParameters = layoutParams;
            frameLayout.AddView(secretInput);
            var dialog = new AlertDialog.Builder(context)
               .SetTitle(title != null ? title.Translate() : string.Empty)
               .SetMessage(message != null ? message.Translate() : string.Empty)
               .SetView(frameLayout)
               .SetPositiveButton(positive.Translate(), (_, _) =>
               {
                   completionSource.TrySetResult((true, secretInput.Text));
               })
               .SetNegativeButton(negative.Translate(), (_, _) =>
               {
                   completionSource.TrySetResult((false, null));
               })
               .Show();
            dialog.DismissEvent += (_, _) =>
            {
                completionSource.TrySetResult((false, null));
            };
            // Disable the create/edit button if the text is empty.
            secretInput.TextChanged += (_, args) =>
            {
                // The button is looked up on each change and enabled only while the text is
                // non-empty.
                var button = dialog.GetButton((int)DialogButtonType.Positive);
                if (button != null)
                {
                    button.Enabled = !args.Text.IsNullOrEmpty();
                }
            };
            // GetButton returns buttons only after Show, so the initial disable comes last; the
            // button starts disabled because the field is empty.
            var okButton = dialog.GetButton((int)DialogButtonType.Positive);
            if (okButton != null)
            {
                okButton.Enabled = false;
            }
            return completionSource.Task;
        }

        /// <summary>
        /// Reports the tapped item's index, or -1 when the user cancels with back or a tap outside
        /// the dialog.
        /// </summary>
        public static void ShowOptionsDialogWithAction(this Context context, string[] options, Action<int> action, string title="")
        {
            var builder = new AlertDialog.Builder(context);

            if (!string.IsNullOrEmpty(title))
            {
               builder.SetTitle(title);
            }

            builder.SetItems(options, (sender, args) => action?.Invoke(args.Which));
            builder.SetOnCancelListener(new OnCancelListener(()=> action.Invoke(-1)));

            builder.Create().Show();
        }

        /// <summary>
        /// Awaits the tapped item's index, or -2 if the list is dismissed without a choice.
        /// </summary>
        public static async Task<int> ShowOptionsDialog(this Context context, string[] options, string title="")
        {
            return await InternalShowOptionsDialog(context, options, title);
        }

        /// <summary>
        /// A Java-side cancel listener that wraps a .NET action, because SetOnCancelListener takes
        /// a Java interface rather than a delegate.
        /// </summary>
        public class OnCancelListener : Java.Lang.Object, IDialogInterfaceOnCancelListener
        {
            private Action action;

            public OnCancelListener(Action action)
            {
                this.action = action;
            }

            public void OnCancel(IDialogInterface dialog)
            {
                action();
            }
        }

        static async Task<int> InternalShowOptionsDialog(this Context context, string[] options, string title="")
        {
            var completionSource = new TaskCompletionSource<int>();

            var builder = new AlertDialog.Builder(context);

            if (!string.IsNullOrEmpty(title))
            {
                builder.SetTitle(title);
            }

            // An item tap completes the task before the dialog closes, so AwaitDialog's later -2
            // is ignored by TrySetResult.
            builder.SetItems(options, (sender, args) => completionSource.SetResult(args.Which));

            return await AwaitDialog(builder.Create(), completionSource);
        }

        static async Task<int> AwaitDialog(AlertDialog dialog, TaskCompletionSource<int> completionSource)
        {
            dialog.Show();
            // The handler is attached after Show but still fires on the later dismissal, and
            // TrySetResult keeps any earlier button or item result.
            dialog.DismissEvent += (s, e) => completionSource.TrySetResult(-2);

            return await completionSource.Task;
        }

        static async Task<int> InternalShowAlertWithResult(Context context, string title, string message, string negative, string positive)
        {
            var CompletionSource = new TaskCompletionSource<int>();

            var Builder = new AlertDialog.Builder(context);
            Builder.SetTitle(title);
            Builder.SetMessage(message);
            // Both buttons report args.Which, so callers tell them apart by its value rather than
            // by separate handlers.
            Builder.SetNegativeButton(negative, (sender, args) => CompletionSource.SetResult(args.Which));
            Builder.SetPositiveButton(positive, (sender, args) => CompletionSource.SetResult(args.Which));

            return await AwaitDialog(Builder.Create(), CompletionSource);
        }

        /// <summary>
        /// Waits until OK is tapped or the dialog is dismissed, and discards which of the two
        /// happened.
        /// </summary>
        static async Task InternalShowOKAlert(Context context, string title, string message)
        {
            var completionSource = new TaskCompletionSource<int>();
            
            var Builder = new AlertDialog.Builder(context);
            Builder.SetTitle(title);
            Builder.SetMessage(message);
            Builder.SetPositiveButton(TK.OKButtonTitle.Translate(), (sender, args) => completionSource.SetResult(args.Which));

            await AwaitDialog(Builder.Create(), completionSource);
        }
    }
}
