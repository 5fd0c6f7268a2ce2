/*
 * Connects the lubrication screen to a grease gun over Bluetooth and relays what the gun reports.
 * InitView first uses a grease gun that is already connected; if there is none, it tries to
 * connect to the user's default grease gun. Once a gun is found, the presenter registers itself
 * and several callbacks on it, then sends the gun the remaining volume and unit. Dispensed amounts
 * and the Done status are passed back to the owning LubricationPresenter. Progress, navigation and
 * error changes are sent to the view, mostly on the main thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Foundation;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using static BrilaNor.Core.Utils.TK;
using static BrilaNor.Core.Utils.TK.Points;
using Sensor.Sensors;
using Sensor.Sensors.TLGB20;
using Sensor.Sensors.TLGB20.TLGB20Models;
using Sensor.Services;
using LubricationUnit = Sensor.Sensors.TLGB20.TLGB20Models.LubricationUnit;

namespace BrilaNor.Core.Presenters;

public class GreaseGunV2Presenter : IBluetoothSensorCallback
{
    private readonly IFindSensorsService findSensorsService;
    private readonly IAppSettings settings;
    private readonly IDefaultSensorsService defaultSensorsService;
    private readonly IMainThreadScheduler mainThreadScheduler;
    private readonly ILogger logger;
    private readonly LubricationPresenter lubePresenter;
    private readonly IGreaseGunView view;

    /// <summary>
    /// Volume and unit from the last valid InitView call; StartUsingGreaseGun sends them to the
    /// device.
    /// </summary>
    private double lubricantVolume = 0;
    private LubricationUnit unit = LubricationUnit.Invalid;
    private ITLGB20Sensor greaseGun;


    public GreaseGunV2Presenter(LubricationPresenter lubePresenter, IGreaseGunView view)
    {
        findSensorsService = CoreIocContainer.Resolve<IFindSensorsService>();
        settings = CoreIocContainer.Resolve<IAppSettings>();
        defaultSensorsService = CoreIocContainer.Resolve<IDefaultSensorsService>();
        mainThreadScheduler = CoreIocContainer.Resolve<IMainThreadScheduler>();
        logger = CoreIocContainer.Resolve<ILogger>();

        this.lubePresenter = lubePresenter;
        this.view = view;
    }

    /// <summary>
    /// Callers cannot await this because it is async void, so LubricationPresenter.Init carries on
    /// while the gun is being found or connected.
    /// </summary>
    public async void InitView(double lubricantVolume, LubricationUnit unit)
    {
        // Returns before any state is stored, so an invalid unit leaves the previous volume, unit
        // and gun untouched.
        if (unit == LubricationUnit.Invalid)
        {
            view?.ShowErrorMessage(
                Lubrication.InvalidGreaseUnit, 
                Lubrication.CannotUseGreaseGunWithInvalidUnit, 
                TK.OKButtonTitle);
            return;
        }

        this.unit = unit;
        this.lubricantVolume = lubricantVolume;

        // Takes the first connected sensor that implements ITLGB20Sensor. Registering this
        // presenter as its callback lets OnConnectionStatus and OnException receive its events.
        greaseGun = (ITLGB20Sensor)findSensorsService.GetAllSensorsWithStatus(Plugin.BluetoothLE.ConnectionStatus.Connected).FirstOrDefault(s => s is ITLGB20Sensor);
        greaseGun?.SetCallback(this);

        if (greaseGun != null)
        {
            await StartUsingGreaseGun(greaseGun);
        }
        else
        {
            // A null result means auto-connect gave up: Bluetooth was off, no default grease gun
            // was set, or the device was not found.
            greaseGun = await TryAutoConnect();

            if (greaseGun != null)
            {
                greaseGun?.SetCallback(this);
                
                await StartUsingGreaseGun(greaseGun);
            }
        }
    }

    public async Task ToggleFlashlight()
    {
        // Reads the current flashlight state and sends the opposite command.
        var isFlashLightOn = await greaseGun.IsFlashLightOn();
        await greaseGun.SendCommand(isFlashLightOn ? TLGB20Command.FlashlightCloseOK : TLGB20Command.FlashlightOpen);
    }

    private async Task StartUsingGreaseGun(ITLGB20Sensor greaseGun)
    {
        // The listeners are registered before the settings are sent, so status changes that the
        // device reports in response reach ListenForStatus.
        view.ShowToggleFlashlightButton(true);
        SetGreaseType(greaseGun);
        ListenForData(greaseGun);
        ListenForStatus(greaseGun);
        ListenForActionButton(greaseGun);

        await greaseGun.SendLubricationSettings((float) lubricantVolume, unit);
    }

    private void SetGreaseType(ITLGB20Sensor sensor)
    {
        // The grease type is stored in app settings under the sensor ID string. A null or empty
        // value shows NoGreaseTypeSet.
        var greaseType = settings.GetValue(sensor.ID.ToString(), null);
        view.SetGreaseType(!string.IsNullOrEmpty(greaseType)
            ? ConnectedToGreaseGunWith(greaseType)
            : NoGreaseTypeSet);
    }

    private async Task<TLGB20Sensor> TryAutoConnect()
    {
        var defaultSensors = defaultSensorsService.GetDefaultSensors();
        // A default sensor entry matches only when its Type string equals the full type name of
        // TLGB20Sensor.
        var model = defaultSensors?.Sensors.FirstOrDefault(s => s.Type.Equals(typeof(TLGB20Sensor).ToString()));
        return await ConnectUsingModel(model);
    }

    private async Task<TLGB20Sensor> ConnectUsingModel(Models.DefaultSensorModel greasegunModel)
    {
        // These two early returns show no progress or error. Only a failed lookup by ID reaches
        // GreaseGunNotConnected.
        if (!await findSensorsService.BluetoothEnabled())
        {
            return null;
        }

        if (greasegunModel == null)
        {
            return null;
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            view.ShowProgress(ConnectingTo(greasegunModel.Name));
            view.SetNavigationEnabled(false);
        });

        // Guid.Parse throws FormatException if the stored ID is not a GUID. The factory wraps the
        // found device in a TLGB20Sensor that uses the main-thread scheduler.
        var greaseGun = (TLGB20Sensor)await findSensorsService.FindSensorById(Guid.Parse(greasegunModel.ID), device => new TLGB20Sensor(device, mainThreadScheduler));
        if (greaseGun == null)
        {
            GreaseGunNotConnected(greasegunModel.Name);
        }
        
        return greaseGun;
    }

    private void GreaseGunNotConnected(string name)
    {
        // Uses the generic "could not connect" text when the model has no name.
        var errorMessage = name != null
            ? CouldNotConnectTo(name)
            : CouldNotConnectToGreaseGun;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            view.HideProgress();
            view.SetNavigationEnabled(true);
            view.ShowErrorMessage(
                TK.ErrorOccurred, 
                errorMessage, 
                TK.OKButtonTitle, 
                null);
        });
    }

    private void ListenForData(ITLGB20Sensor greaseGun)
    {
        // TotalQuantity is passed on as is; LubricationPresenter adds the amount already recorded
        // before it is displayed.
        greaseGun.OnDataAction(data =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                lubePresenter?.OnAmountUpdated(data.TotalQuantity);
            });
        });
    }

    private void ListenForActionButton(ITLGB20Sensor greaseGun)
    {
        greaseGun.OnActionButtonPressedAction(action =>
        {
            // Only the Next button action is handled; any other action is ignored.
            if (action == TLGB20ActionButtonPressedCommand.Next)
            {
                view.NavigateToNextPoint();
            }
        });
    }

    private void ListenForStatus(ITLGB20Sensor greaseGun)
    {
        greaseGun.OnLubricationStatusAction(status =>
        {
            // The switch runs on the main thread because every branch updates the view. Statuses
            // not listed here change nothing.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                switch (status)
                {
                    case LubricationStatus.Initialized:
                        view.ShowProgress(SendingSettingsToDevice);
                        view.SetNavigationEnabled(false);
                        break;
                    case LubricationStatus.Ready:
                        // Waits one second before hiding the "sending settings" progress and
                        // re-enabling navigation.
                        await Task.Delay(1000);
                        view.HideProgress();
                        view.SetNavigationEnabled(true);
                        if (AppFeatureFlags.UseMockCGG)
                        {
                            await greaseGun.TriggerMockDataCollection();
                        }

                        break;
                    case LubricationStatus.Lubricating:
                        view.SetNavigationEnabled(false);
                        view.ShowProgress(Lubricating);
                        break;
                    case LubricationStatus.Done:
                        // The amount is finalized before navigation is re-enabled, so the saving
                        // flag in LubricationPresenter blocks navigation while the measurement is
                        // stored.
                        lubePresenter?.OnAmountFinalized();
                        
                        view.SetNavigationEnabled(true);
                        view.HideProgress();
                        break;
                }
            });
        });
    }

    /// <summary>
    /// Battery level reports are ignored.
    /// </summary>
    public void OnBatteryLevel(IBluetoothSensor sensor, int batteryLevel)
    {
    }

    public void OnConnectionStatus(IBluetoothSensor sensor, Plugin.BluetoothLE.ConnectionStatus status)
    {
        // Only Disconnected is handled. The view is reset to its no-gun state and the user is told
        // the device disconnected.
        if (status != Plugin.BluetoothLE.ConnectionStatus.Disconnected)
        {
            return;
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            view.ShowToggleFlashlightButton(false);
            view.HideSensorInfo();
            view.HideProgress();
            view.SetNavigationEnabled(true);

            view.ShowErrorMessage(
                DeviceDisconnected, 
                null, 
                TK.OKButtonTitle, 
                null);
        });
    }

    public void OnException(IBluetoothSensor sensor, BluetoothDeviceException e)
    {
        // Logs the inner exception when one exists, otherwise the BluetoothDeviceException itself,
        // together with the sensor's log parameters.
        logger.WithParams(e.SensorLogParameters).Warn(e.InnerException ?? e, "GreaseGun failed");
    }
}
