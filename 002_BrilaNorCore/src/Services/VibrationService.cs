/*
 * Wraps MAUI device vibration so that failures, including devices without vibration support, are
 * logged at debug level instead of thrown.
 */
using Foundation;

namespace BrilaNor.Core.Services
{
    public class VibrationService : IVibrationService
    {
        private readonly ILogger logger;

        public VibrationService(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// duration is in seconds; 0, the default, uses the platform's default vibration length.
        /// </summary>
        public void Vibrate(int duration = 0)
        {
            try
            {
                if (duration == 0)
                {
                    Microsoft.Maui.Devices.Vibration.Vibrate();
                }
                else
                {
                    Microsoft.Maui.Devices.Vibration.Vibrate(TimeSpan.FromSeconds(duration));
                }
            }
            catch (Microsoft.Maui.ApplicationModel.FeatureNotSupportedException ex)
            {
                // Vibration not supported on device
                logger.Debug(ex, "Vibration is not suppoerted on current device");
            }
            catch (Exception ex)
            {
                // Any other failure is also swallowed, so callers never see an exception.
                logger.Debug(ex, "Vibration failed");
            }
        }
    }
}
