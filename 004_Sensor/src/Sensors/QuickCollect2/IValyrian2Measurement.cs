/*
 * Internal contract for a measurement that takes raw packet bytes one call at a time and can be
 * marked completed.
 */
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Plugin.BluetoothLE;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollect2.Parsers;
using Sensor.Sensors.QuickCollectShared;


namespace Sensor.Sensors.QuickCollect2;

internal interface IValyrian2Measurement
{
    void HandlePacket(byte[] data);
    void SetCompleted();
}
