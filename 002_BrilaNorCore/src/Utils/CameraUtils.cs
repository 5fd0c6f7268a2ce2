namespace BrilaNor.Core.Utils
{
    public static class CameraUtils
    {
        /// <summary>
        /// Check if cameras are available on phone. It will show an alert if not.
        /// </summary>
        /// <returns>True if a camera is available, False if not</returns>
        public static bool CheckCameraAvailable(ICameraAvailabilityCheck view)
        {
            // The alert is shown here, so callers only need to stop when this returns false.
            if (!view.IsCameraAvailable())
            {
                view.ShowNoCameraAvailableAlert();
                return false;
            }
            return true;
        }
    }
}
