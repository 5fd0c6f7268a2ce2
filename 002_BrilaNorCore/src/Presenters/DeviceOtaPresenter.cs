/*
 * Runs a firmware over-the-air update on a connected QuickCollect sensor and reports its progress
 * and outcome to a view. The constructor takes the firmware bytes and services from the container.
 * Init or RetryUpload finds a sensor and registers the presenter as its Bluetooth callback.
 * StartOTA then builds a handler for the file, subscribes to its progress and status streams on
 * the main-thread scheduler and starts the upload. The status and connection callbacks share
 * onFailedCalled, so the plain OnFail is raised at most once per attempt. The last progress value
 * decides whether a disconnect counts as failure or as a reconnect case after a full upload.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Foundation;
using Plugin.BluetoothLE;
using Sensor.Sensors;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollect.Ota;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Services;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters;

public class DeviceOtaPresenter : IBluetoothSensorCallback
{
    /// <summary>
    /// These are remaining-time thresholds. An estimate appears only once progress is above 2.
    /// Under 0.75 remaining minutes it reads "less than one minute", under 1.5 it reads "one
    /// minute", and otherwise it shows whole minutes rounded up.
    /// </summary>
    private const double TimeCalculationMinValue = 2d;
    private const double SecondCalculationMinValue = 0.75;
    private const double MinuteCalculationMinValue = 1.5;

    readonly ILogger logger;
    readonly IFindSensorsService sensorsService;
    readonly IPlatformInfo platformInfo;
    readonly IDeviceOtaView view;
    readonly IMainThreadScheduler scheduler;
    readonly IQuickCollectWorkaroundSettings workaroundSettings;
    /// <summary>
    /// The same bytes go to the handler factory and to StartOtaProcess on every attempt, including
    /// retries.
    /// </summary>
    readonly byte[] file;
    private QuickCollectSensor sensor;
    private IQuickCollectOta quickCollectOta;
    private IDisposable progressSub;
    private IDisposable statusSub;
    private Guid sensorId;
    private string sensorName;
    /// <summary>
    /// Holds the last reported progress, which the connection and exception callbacks use to tell
    /// whether the upload had reached 100.
    /// </summary>
    private QuickCollectOtaBase.OtaProgress progress;
    /// <summary>
    /// Makes sure the view's OnFail is called at most once per attempt, since a failure status and
    /// the disconnect that follows can both report failure.
    /// </summary>
    private bool onFailedCalled = false;

    public DeviceOtaPresenter(IDeviceOtaView view)
    {
        var payload = CoreIocContainer.Resolve<IDeviceOtaPayload>();
        this.file = payload.File;
        this.sensorsService = CoreIocContainer.Resolve<IFindSensorsService>();
        this.logger = CoreIocContainer.Resolve<ILogger>();
        this.scheduler = CoreIocContainer.Resolve<IMainThreadScheduler>();
        this.platformInfo = CoreIocContainer.Resolve<IPlatformInfo>();
        this.workaroundSettings = CoreIocContainer.Resolve<IQuickCollectWorkaroundSettings>();
        this.view = view;
    }

    public void Dispose()
    {
        progressSub?.Dispose();
        statusSub?.Dispose();
    }

    public string DeviceName() => sensorName;
    
    public async Task Init()
    {
        // The `as` cast gives null both when no sensor is connected and when the sensor is another
        // type, and both cases end in the no-device message.
        sensor = await sensorsService.GetFullyConnectedQuickCollectSensor() as QuickCollectSensor;
        if (sensor != null)
        {
            // The callback is registered before the upload starts, so disconnects during it reach
            // OnConnectionStatus.
            sensor.SetCallback(callback: this);
            // Id and name are kept so RetryUpload can find the same sensor later and name it in
            // its error message.
            sensorId = sensor.ID;
            sensorName = sensor.Name;
            await StartOTA();
        }
        else
        {
            view.OnFailWithMessage(TK.Devices.NoDeviceConnected);
        }
    }

    public async Task RetryUpload()
    {
        view.OnProgress(0, TK.Empty);
        sensor = await sensorsService.GetFullyConnectedQuickCollectSensor() as QuickCollectSensor;
        if (sensor == null)
        {
            // When nothing is fully connected, this looks the sensor up by the saved id and wraps
            // the found device in a new QuickCollectSensor.
            var newSensor = await sensorsService.FindSensorById(sensorId, device => 
                new QuickCollectSensor(device, scheduler, logger, workaroundSettings, ""));
            sensor = newSensor as QuickCollectSensor;
        }
        
        if (sensor != null)
        {
            sensor.SetCallback(callback: this);
            view.OnRetryStarted();
            await StartOTA();
        }
        else
        {
            view.OnFailWithMessage(TK.Points.CouldNotConnectTo(sensorName));
        }
    }

    private async Task StartOTA()
    {
        // Clearing the flag lets a new attempt report failure again.
        onFailedCalled = false;
        var fastWriteWithoutResponse = CoreIocContainer.Resolve<IFastWriteWithoutResponse>();
        quickCollectOta = OtaHandlerFactory.GetOtaHandlerForFile(file, sensor, sensorsService, scheduler, fastWriteWithoutResponse, platformInfo);
        
        // Old subscriptions are disposed before new ones are made, so retries do not stack
        // duplicate handlers on the view.
        progressSub?.Dispose();
        progressSub = quickCollectOta.OtaProgressSubscription()
            .ObserveOn(scheduler)
            .Subscribe(progress =>
            {
                this.progress = progress;

                // The text uses the rounded value, while the view's bar gets a truncated value.
                // For example, 49.6 shows 50 in the text and 49 on the bar.
                var percentage = (int) Math.Round(progress.Progress);
                XString progressString;

                // With progress at 2 or below, or no positive remaining duration, the text falls
                // back to "calculating".
                if (progress.Progress > TimeCalculationMinValue && progress.RemainingDuration > TimeSpan.Zero)
                {
                    var remainingMinutes = progress.RemainingDuration.TotalMinutes;
                    
                    if (remainingMinutes < SecondCalculationMinValue)
                    {
                        progressString = TK.Devices.OtaProgressLessThanOneMinuteRemaining(percentage);
                    }
                    else if (remainingMinutes < MinuteCalculationMinValue)
                    {
                        progressString = TK.Devices.OtaProgressOneMinuteRemaining(percentage);
                    }
                    else
                    {
                        // Partial minutes round up, so 3.2 remaining minutes shows as 4.
                        var remainingRoundedUpMinutes = (int) Math.Ceiling(remainingMinutes);
                        progressString = TK.Devices.OtaProgressMinutesRemaining(percentage, remainingRoundedUpMinutes);
                    }
                }
                else
                {
                    progressString = TK.Devices.OtaProgressCalculatingRemaining(percentage);
                }
                
                view.OnProgress((int)progress.Progress, progressString);
            });

        statusSub?.Dispose();
        statusSub = quickCollectOta.OtaStatusSubscription()
            .ObserveOn(scheduler)
            .Subscribe(async otaStatus =>
            {
                switch (otaStatus)
                {
                    case QuickCollectConstants.OtaStatus.OtaStatusFinished:
                        view.OnSuccess();
                        break;
                    // The flag is set here so that a disconnect caused by the reset cannot also
                    // raise the plain OnFail. The view gets the restart message instead.
                    case QuickCollectConstants.OtaStatus.OtaFileVersionIncorrect:
                        quickCollectOta?.Dispose();
                        quickCollectOta = null;
                        onFailedCalled = true;
                        try
                        {
                            // Reset errors are swallowed so the failure report below still runs.
                            await sensor.ResetWithoutQueue();
                        }
                        catch (Exception)
                        {
                            // The sensor may already be disconnected; the failure is still reported below.
                        }
                        view.OnFailWithMessage(TK.Devices.OtaFailedPleaseRestartMsg);
                        break;
                    case QuickCollectConstants.OtaStatus.OtaErrorTimeout:
                    case QuickCollectConstants.OtaStatus.OtaErrorFileChecksumLengthMismatch:
                    case QuickCollectConstants.OtaStatus.OtaErrorFileChecksumNotFound:
                    case QuickCollectConstants.OtaStatus.OtaErrorRemoteChecksumLengthIncorrect:
                    case QuickCollectConstants.OtaStatus.OtaErrorChecksumMismatch:
                    case QuickCollectConstants.OtaStatus.OtaStatusFail:
                    case QuickCollectConstants.OtaStatus.OtaFibreFail:
                        // The handler is disposed and cleared before the reset. A disconnect
                        // callback that follows then finds it null, and CallOnFailIfNeeded keeps
                        // the failure report single.
                        quickCollectOta?.Dispose();
                        quickCollectOta = null;
                        try
                        {
                            await sensor.ResetWithoutQueue();
                        }
                        catch (Exception)
                        {
                            // The sensor may already be disconnected; the failure is still reported below.
                        }
                        CallOnFailIfNeeded();
                        break;
                    // Validation-start statuses, like any status not listed here, need no action
                    // from the view.
                    case QuickCollectConstants.OtaStatus.OtaStatusCompleteAsyncImageValidationStarted:
                    case QuickCollectConstants.OtaStatus.OtaStatusCompleteSyncImageValidationStarted:
                        break;
                }
            });
            
        await quickCollectOta.StartOtaProcess(file);
    }

    private void CallOnFailIfNeeded()
    {
        if (onFailedCalled == false)
        {
            onFailedCalled = true;
            view.OnFail();    
        }
    }

    public void OnBatteryLevel(IBluetoothSensor sensor, int batteryLevel)
    {
            
    }

    public void OnConnectionStatus(IBluetoothSensor sensor, ConnectionStatus status)
    {
        // A disconnect below 100 is a failure. At 100 or more, the handler is dropped and the
        // sensor passed to this callback is asked to reconnect with this presenter as its
        // callback.
        if (status == ConnectionStatus.Disconnected && progress.Progress < 100)
        {
            quickCollectOta?.Dispose();
            quickCollectOta = null;
            CallOnFailIfNeeded();
        }
        else if (status == Plugin.BluetoothLE.ConnectionStatus.Disconnected && progress.Progress >= 100)
        {
            quickCollectOta?.Dispose();
            quickCollectOta = null;
            sensor.Connect(this);
        }
    }

    public void OnException(IBluetoothSensor sensor, BluetoothDeviceException e)
    {
        // Exceptions are logged only while the upload is below 100. Nothing is shown to the view
        // here.
        if (progress.Progress < 100)
        {
            logger.WithParams(e.SensorLogParameters)
                .Error(e.InnerException ?? e, "OTA firmware update failed");
        }
    }
}
