/*
 * Declares building an Email from FFT data, the machine, separate GE and velocity alarm statuses,
 * and the sensor's serial number, name and two revision strings.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using Sensor.Sensors.QuickCollectShared;

namespace BrilaNor.Core.Utils.EmailBuilder
{
    public interface IARMCSVEmailBuilder
    {
        Email Build(QuickCollectFFTData fftData, StandAloneModeMachine machine, AlarmStatus geAlarmStatus, AlarmStatus velocityAlarmStatus, string sensorSerialNumber, string sensorName, string bgm113revision, string mk24revision);
    }
}
