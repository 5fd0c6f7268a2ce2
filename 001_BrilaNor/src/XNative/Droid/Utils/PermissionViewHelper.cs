/*
 * Shows a permission rationale as an OK/Cancel dialog and returns a task that completes when the
 * user answers.
 */
using Android.App;
using BrilaNor.Core.Utils;
using System.Threading.Tasks;

namespace BrilaNor.XNative.Droid.Utils
{
    public static class PermissionViewHelper
    {
       public static Task ShowPermissionRationale(this Activity activity, XString rationale)
        {
            // With no usable activity the task completes at once, so callers never wait on a
            // dialog that cannot appear.
            if (activity == null || activity.IsFinishing)
            {
                return Task.CompletedTask;
            }

            // The bool records whether OK was pressed. OK sets true before the dismiss event, so
            // false wins only after Cancel or another dismissal, and callers never see the value
            // because a plain Task is returned.
            var tcs = new TaskCompletionSource<bool>();
                   
            // OK, Cancel and dismissal all complete the task, so the permission request follows.
            activity.ShowPromptDialogPositiveNegative(null, 
                rationale,
                TK.OKButtonTitle, 
                TK.CancelButtonTitle, 
                ()=>tcs.TrySetResult(true))
                .DismissEvent += (_, _) => tcs.TrySetResult(false);

            return tcs.Task;
         }
    }
}
