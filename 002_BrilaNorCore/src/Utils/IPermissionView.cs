/*
 * Declares the view side of permission prompts using XString texts; only the rationale display is
 * awaitable.
 */
namespace BrilaNor.Core.Utils
{
    public interface IPermissionView
    {
        // View API
        void OnShowPermissionDeniedAlert(XString title, XString message);
        Task OnShowRationaleForPermissionRequest(XString rationale);
    }
}
