namespace BrilaNor.Core.Services
{
    public interface IVibrationService
    {
        /// <summary>
        /// Trigger a vibration in the device
        /// </summary>
        /// <param name="duration">If the platform supports duration of vibration, the value will be in milliseconds. Value is ignored on platforms that don't support duration.</param>
        void Vibrate(int duration = 0);
    }
}
