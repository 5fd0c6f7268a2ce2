/*
 * Declares a synchronous camera availability check and an alert to show when no camera is
 * available.
 */
namespace BrilaNor.Core.Utils
{
    public interface ICameraAvailabilityCheck
    {
        bool IsCameraAvailable();

        void ShowNoCameraAvailableAlert();
    }
}
