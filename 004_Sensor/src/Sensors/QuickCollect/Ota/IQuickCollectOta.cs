namespace Sensor.Sensors.QuickCollect.Ota;

/// <summary>
/// One firmware image upload to a QuickCollect sensor, reporting progress and status while it
/// runs.
/// </summary>
public interface IQuickCollectOta : IDisposable
{
    public IObservable<QuickCollectOtaBase.OtaProgress> OtaProgressSubscription();
    public IObservable<QuickCollectConstants.OtaStatus> OtaStatusSubscription();
    public Task StartOtaProcess(byte[] file);
}
