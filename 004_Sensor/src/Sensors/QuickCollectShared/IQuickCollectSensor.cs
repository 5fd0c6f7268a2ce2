using System;
using System.Collections.Generic;
using Plugin.BluetoothLE;
using Sensor.Sensors.QuickCollect;

namespace Sensor.Sensors.QuickCollectShared;

/// <summary>
/// This is the common contract for QuickCollect data collectors of every model in
/// QuickCollectModelNumber.
/// </summary>
public interface IQuickCollectSensor : IBluetoothSensor
{
    public string Serial { get; set; }
    public string FirmwareRevision { get; set; }
    public QuickCollectModelNumber ModelNumber { get; set; }
    public string Mk24CoreFirmwareRevision { get; set; }
    /// <summary>
    /// This is read-only here. Callers cannot switch sensor source through this interface.
    /// </summary>
    public bool IsExternalSensorUsed { get; }
    public QuickCollectConstants.QuickCollectMeasureStatus CurrentMeasureStatus { get; set; }
    public IDevice GetDevice();
    public void Reset();
    public void DisableInactivityTimer();
    public bool ShouldKeepAlive { get; set; }

    /// <summary>
    /// onCompleted gets the finished result and onProgress gets progress updates. onProgress and
    /// onFailed are optional and default to null, so callers may leave out error handling.
    /// </summary>
    public void StartAllInOneMeasurement(string guid, Action<QuickCollectFFTData> onCompleted,  Action<int> onProgress = null, Action onFailed = null);
    public void StartSignatureMeasurement(string guid, Action<ISignatureData> onCompleted, Action<int> onProgress = null, Action onFailed = null);
    /// <summary>
    /// Stops a capture started by either StartAllInOneMeasurement or StartSignatureMeasurement.
    /// </summary>
    public void StopDataCapture();

    /// <summary>
    /// Overall readings go to onData until StopOverallMeasurement is called.
    /// </summary>
    public void StartOverallMeasurement(Action<QuickCollectOverallData> onData);
    public void StopOverallMeasurement();

    /// <summary>
    /// onStatus reports the WriteCommandStatus of the write, ending in Success, Failed or DidNotRespond.
    /// </summary>
    public void WriteSettings(string pointId, QuickCollectDataStatus settings, Action<WriteCommandStatus> onStatus);

    public void TurnOffLED(Action<WriteCommandStatus> action);
    /// <summary>
    /// This is nullable, so callers must handle null when no ICP status is available.
    /// </summary>
    public QuickCollectConstants.ExternalSensorICPStatus? GetExternalSensorICPStatus();
    public void GetFirmwareDiagnostics(Action<QuickCollectDiagnosticData> onData);

    public List<IGattCharacteristic> GetAllCharacteristics();

    public Action OnDisconnected { get; set; }

    /// <summary>
    /// This is a settable flag that the caller keeps for the state after an OTA update.
    /// </summary>
    public bool CompletedOtaUpdate { get; set; }

    /// <summary>
    /// "Rushes" a write command and sets characteristics
    /// back so there is minimal writes left
    /// </summary>
    void ThrowAway();
    
}
