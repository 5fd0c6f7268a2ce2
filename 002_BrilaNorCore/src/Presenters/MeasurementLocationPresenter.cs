/*
 * Acts as the presenter for a vibration measurement point: it finds or connects a QuickCollect
 * Bluetooth sensor, turns the sensor's connection events into a UI state on the view, and starts
 * measurements using a fixed shaft speed. Init takes the node from the vibration payload, runs the
 * shared view setup, and then feeds the current Bluetooth state into OnBluetoothStatus. That path
 * checks Android permissions and then either adopts an already connected sensor, auto-connects to
 * the saved default sensor, or reports that no default was found. The sensor reports back through
 * the IBluetoothSensorCallback methods, and DevicesPresenter raises a static event when a sensor
 * connects elsewhere. Dispose unhooks the static event, the sensor callback and the Bluetooth
 * status handler.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Presenters.MeasurementLocations;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewHelpers;
using System.Linq;
using System.Threading.Tasks;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.Services.AssetImage.Cache;
using Sensor.Sensors;
using System;
using Plugin.BluetoothLE;
using BrilaNor.Core.Services;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Sensor.Services;
using Sensor.Sensors.QuickCollect;
using System.Collections.Generic;
using Foundation;
using Sensor.Sensors.QuickCollectShared;

namespace BrilaNor.Core.Presenters
{
    public class MeasurementLocationPresenter : NodePresenter, IBluetoothSensorCallback
    {
        private IQuickCollectSensor _qcDevice;
        /// <summary>
        /// Holds -1 until a speed is known. CheckSpeed overwrites it with the stored speed and
        /// SetFixedSpeedRpm with user input. StartMeasurement passes it to the measurement handler
        /// and caches it after a successful start.
        /// </summary>
        private double fixedSpeedRpm = -1;

        public string DeviceName
        {
            get
            {
                // Falls back from the live sensor's name to the saved default sensor's name, then
                // to a fixed label.
                return ((IBluetoothSensor)QcDevice)?.Name ?? defaultSensorModel?.Name ?? "QuickCollect";
            }
        }

        public Guid? ReconnectDeviceId
        {
            get
            {
                // The Uc and UcMaxx model numbers yield null even when a device is present.
                // Otherwise the live device ID is returned, else the default model's ID string is
                // parsed as a Guid, which throws if that string is not a valid Guid.
                if (QcDevice?.ModelNumber is QuickCollectModelNumber.Uc or QuickCollectModelNumber.UcMaxx)
                {
                    return null;
                }
                return QcDevice != null ? ((IBluetoothSensor)QcDevice).ID : 
                    defaultSensorModel != null ? new Guid(defaultSensorModel.ID) : 
                    null;
            }
        }

        private IQuickCollectSensor QcDevice
        {
            get
            {
                return _qcDevice;
            }
            set
            {
                // Assigning the same instance does nothing. Assigning any other value, null
                // included, calls ThrowAway on the previous device first, so every replacement
                // discards the old sensor.
                if (QcDevice == value)
                {
                    return;
                }

                _qcDevice?.ThrowAway();
                _qcDevice = value;
            }
        }

        private readonly IMeasurementLocationView view;
        private readonly Sensor.Services.IFindSensorsService sensorsService;
        private readonly IAssetImageProvider assetImageProvider;
        private readonly INodeSpeedService nodeSpeedService;
        private readonly IMeasurementSessionService measurementSessionService;
        private readonly IMainThreadScheduler mainThreadScheduler;
        private readonly Sensor.Services.IQuickCollectWorkaroundSettings workaroundSettings;
        private readonly DefaultSensors defaultSensors;
        
        /// <summary>
        /// Set in OnBluetoothStatus to the first default sensor whose Type string matches the
        /// QuickCollectSensor type name. It may be null when no such default is saved.
        /// </summary>
        private DefaultSensorModel defaultSensorModel;
        private MLMeasurementHandler measurementHandler;
        /// <summary>
        /// Wraps OnConnectedSetup as a fire-and-forget Action. Dispose sets it to null, which turns
        /// the later ?.Invoke calls into no-ops.
        /// </summary>
        private Action onDefaultConnectedAction;
        /// <summary>
        /// Checked after each await in Init, so a presenter disposed while loading stops before
        /// touching the view again.
        /// </summary>
        private bool isDisposed;
        
        private readonly IPermission blePermission;
        private readonly IPermission locationPermission;
        private readonly IGlobalLocationUtil globalLocationUtil;
        
        private DeviceNodeUiState uiState;

        private DeviceNodeUiState UiState
        {
            get
            {
                return uiState;
            }
            set
            {
                // Only a real change reaches the view.
                if (uiState != value)
                {
                    uiState = value;

                    // The NoDefaultFound alert is shown once per measurement session. The first
                    // time, the session flag is set and NoDefaultFound is shown. Later, the view
                    // gets Initial instead while the stored state still becomes NoDefaultFound.
                    if (uiState == DeviceNodeUiState.NoDefaultFound)
                    {
                        var shouldShow = !measurementSessionService.DidShowDeviceNotConnectedAlert;
                        if (!shouldShow)
                        {
                            view?.OnSetUiState(DeviceNodeUiState.Initial);
                            return;
                        }
                        else
                        {
                            measurementSessionService.DidShowDeviceNotConnectedAlert = true;
                        }
                    }

                    view?.OnSetUiState(uiState);
                }
            }
        }
        
        /// <summary>
        /// Caches the result of CheckAndroidPermissions, whether true or false. Later PoweredOn
        /// events reuse it without asking again for the lifetime of this presenter.
        /// </summary>
        private bool? savedAndroidPermission = null;

        public MeasurementLocationPresenter(IMeasurementLocationView view, IPermission blePermission, IGlobalLocationUtil globalLocationUtil, IPermission locationPermission) : base(view)
        {
            this.view = view;
            this.blePermission = blePermission;
            this.globalLocationUtil = globalLocationUtil;
            this.locationPermission = locationPermission;
            var defaultSensorsService = CoreIocContainer.Resolve<IDefaultSensorsService>();
            // The default sensor list is read only once, at construction.
            defaultSensors = defaultSensorsService.GetDefaultSensors();

            sensorsService = CoreIocContainer.Resolve<Sensor.Services.IFindSensorsService>();
            measurementSessionService = CoreIocContainer.Resolve<IMeasurementSessionService>();
            assetImageProvider = CoreIocContainer.Resolve<IAssetImageProvider>();
            nodeSpeedService = CoreIocContainer.Resolve<INodeSpeedService>();
            mainThreadScheduler = CoreIocContainer.Resolve<IMainThreadScheduler>();
            workaroundSettings = CoreIocContainer.Resolve<IQuickCollectWorkaroundSettings>();

            // This is a static event, so it must be removed in Dispose or the event keeps this
            // presenter reachable.
            DevicesPresenter.OnQuickCollectSensorConnected += OnQuickCollectSensorConnected;
            sensorsService.SetBluetoothStatusChanged(OnBluetoothStatus);
            onDefaultConnectedAction = async () => await OnConnectedSetup();
        }

        public override void Dispose()
        {
            // The flag is set first so that Init's pending continuations see it.
            isDisposed = true;
            base.Dispose();
            DevicesPresenter.OnQuickCollectSensorConnected -= OnQuickCollectSensorConnected;
            ((IBluetoothSensor)QcDevice)?.UnsetCallback(this);
            sensorsService.UnsetBluetoothStatusChanged(OnBluetoothStatus);
            onDefaultConnectedAction = null;
        }

        public async Task StartMeasurement()
        {
            if (node is ViewHelpers.MeasurementLocation measurementLocation)
            {
                // Only MeasurementLocation nodes can be measured. This needs Init to have created
                // measurementHandler, and the speed is cached only when the handler reports
                // success.
                if (await measurementHandler.StartMLMeasurement(MeasurementRepository, measurementLocation, view, QcDevice, fixedSpeedRpm))
                {
                    nodeSpeedService.SetCachedSpeed(RouteId.Id, measurementLocation.Node.Shaft, fixedSpeedRpm);
                }
            }
        }

        public void SetFixedSpeedRpm(string value)
        {
            // Input that is not an integer, such as "12.5" or an empty string, leaves the previous
            // speed unchanged. "1500" sets 1500.
            if (!int.TryParse(value, out var speed))
            {
                return;
            }

            fixedSpeedRpm = speed;
        }

        public async Task Init()
        {
            var nodePayload = CoreIocContainer.Resolve<IVibrationPointPayload>();
            node = nodePayload.MultiNode;

            // A point without a LocationId shows an error and returns before InitView, so no
            // subscriptions, Bluetooth work or handler are set up.
            if (string.IsNullOrEmpty(node.LocationId))
            {
                logger
                    .WithParam("pointId", node.PointId)
                    .Error("LocationId is not set for this point.");
                view.OnShowMeasureButton(false);
                view.OnShowError(XString.Literal("Invalid point"), XString.Literal("This point is missing locationId and data can not be collected. Please contact customer support."), null);
                return;
            }

            InitView();

            // The current adapter state goes through OnBluetoothStatus as if an adapter event had
            // arrived. That method is async void, so Init carries on without waiting for the
            // connect path.
            var permissionGranted = await sensorsService.BluetoothEnabled();
            OnBluetoothStatus(permissionGranted ? AdapterStatus.PoweredOn : AdapterStatus.PoweredOff);

            measurementHandler = new MLMeasurementHandler(MeasurementService, RouteId, node);
            IEnumerable<ISignatureMeasurement> measurements = await measurementHandler.LoadPreviousVibrationMeasurements();
            // A presenter disposed during loading stops here.
            if (isDisposed)
            {
                return;
            }

            await CheckSpeed();
            if (isDisposed)
            {
                return;
            }

            view.SetHasData(measurements.Any());

            // Runs setup right away only if a sensor is already connected by now. Otherwise the
            // connection callbacks run it through onDefaultConnectedAction.
            if (QcDevice != null && UiState == DeviceNodeUiState.Connected)
            {
                await OnConnectedSetup();
            }

            // A failure to load the asset image is logged and does not stop the rest of Init.
            try
            {
                var image = await assetImageProvider.Get(node.AssetId);
                if (image != null)
                {
                    // The image coordinate is looked up from the IDs of this node's child nodes.
                    var coordinate = image.GetCoordinate(node.Nodes.Select(n => n.Id).ToList());
                    view.SetAssetImage(image.ImageData, coordinate);
                }
            }
            catch (Exception ex)
            {
                logger
                    .WithParam("assetId", node.AssetId)
                    .WithParam("nodeId", node.PointId)
                    .WithParam("routeId", RouteId)
                    .Error(ex, "Could not get Asset image");
            }

            view.SetAutomationIds(
                "QuickCollectDeviceNode.button_view_collected_data",
                "QuickCollectDeviceNode.button_collect_data",
                "QuickCollectDeviceNode.text_field_rpm"
            );
        }

        public async Task TryAutoConnect(string deviceId, Func<IDevice, IBluetoothSensor> factory)
        {
            // Nothing is attempted while Bluetooth is off.
            if (!await sensorsService.BluetoothEnabled())
            {
                return;
            }

            // Navigation is blocked during the search and allowed again whether or not a sensor is
            // found.
            view.AllowNavigation(false);

            UiState = DeviceNodeUiState.Connecting;
            var found = await sensorsService.FindSensorById(new Guid(deviceId), factory);
            // The as-cast turns any sensor that is not a QuickCollect into null, which is handled
            // as not found. The setter also throws away the previous device.
            QcDevice = found as IQuickCollectSensor;

            if (QcDevice == null)
            {
                UiState = DeviceNodeUiState.NoDefaultFound;
                view.AllowNavigation(true);
                return;
            }

            view.AllowNavigation(true);

            ((IBluetoothSensor)QcDevice).SetCallback(this);

            // Setup is started before the state switches to Connected.
            onDefaultConnectedAction?.Invoke();
            UiState = DeviceNodeUiState.Connected;
        }


        /// <summary>
        /// async void, so callers don't wait for it. The measure button appears only when the
        /// device is connected and the point has no measurement yet on this route.
        /// </summary>
        public async void RefreshUiState()
        {
            var hasData = await MeasurementRepository.HasMeasurementForPoint(node, RouteId.Id);
            view.SetHasData(hasData);
            view.OnShowMeasureButton(QcDevice?.ConnectionStatus == ConnectionStatus.Connected && !hasData);
        }

        public void ShowCollectedData()
        {
            if (node == null)
            {
                return;
            }

            // The collected-data payload is filled before the view is asked to show that data.
            CoreIocContainer.Resolve<ICollectedDataPayload>().Populate(RouteId.Id, node.PointId);
            view.OnShowCollectedData();
        }

        /// <summary>
        /// Adopts a sensor connected from the devices page and replaces any current device, which
        /// is thrown away. It registers this presenter as the callback and then refreshes the
        /// buttons.
        /// </summary>
        private void OnQuickCollectSensorConnected(IQuickCollectSensor sensor)
        {
            QcDevice = sensor;
            ((IBluetoothSensor)QcDevice).SetCallback(this);
            UiState = DeviceNodeUiState.Connected;
            RefreshUiState();
        }

        private async Task CheckSpeed()
        {
            var speed = await nodeSpeedService.GetSpeed(RouteId.Id, node.Node.Shaft, node.Node.Id, node.AllNodeIds);
            // Overwritten even when the stored speed is zero or negative. A positive value such as
            // 1200 fills the RPM field; otherwise the field gets focus for entry.
            fixedSpeedRpm = speed;

            if (fixedSpeedRpm > 0)
            {
                view.SetTextInputValue(fixedSpeedRpm.ToString());
            }
            else
            {
                view.SetTextInputFocused();
            }
        }

        /// <summary>
        /// Needs QcDevice to be set. While the sensor is measuring, the measure button is left as
        /// it is. Otherwise it is shown only if the point has no data yet.
        /// </summary>
        private async Task OnConnectedSetup()
        {
            view.SetDeviceBatteryLevel(((IBluetoothSensor)QcDevice).BatteryLevel);
            var hasData = await MeasurementRepository.HasMeasurementForPoint(node, RouteId.Id);
            if (!((IBluetoothSensor)QcDevice).IsMeasuring())
            {
                view?.OnShowMeasureButton(!hasData);
            }
        }

        private async void OnBluetoothStatus(AdapterStatus status)
        {
            // Any state other than PoweredOn resets the view directly to Initial. This bypasses
            // the UiState setter, so the stored state is unchanged.
            if (status != AdapterStatus.PoweredOn)
            {
                view.OnSetUiState(DeviceNodeUiState.Initial);
            }

            view.OnBluetoothStatus(status == AdapterStatus.PoweredOn);

            if (status == AdapterStatus.PoweredOn)
            {
                var permission = savedAndroidPermission ?? await CheckAndroidPermissions();
                savedAndroidPermission = permission;
                if (!permission)
                    return;

                // Prefers a sensor that is already fully connected. A null result also throws away
                // the current device.
                QcDevice = await sensorsService.GetFullyConnectedQuickCollectSensor();
                defaultSensorModel = defaultSensors?.Sensors.Find(s => s.Type == typeof(QuickCollectSensor).ToString());
                if (QcDevice != null)
                {
                    ((IBluetoothSensor)QcDevice).SetCallback(this);
                    UiState = DeviceNodeUiState.Connected;
                }
                else if (defaultSensorModel != null)
                {
                    // With no connected sensor but a saved default, it tries to reconnect by that
                    // default's ID and builds a QuickCollectSensor for the device that is found.
                    await TryAutoConnect(defaultSensorModel.ID, device => new QuickCollectSensor(device, mainThreadScheduler, logger, workaroundSettings, ""));
                }
                else
                {
                    UiState = DeviceNodeUiState.NoDefaultFound;
                }
            }
        }

        private async Task<bool> CheckAndroidPermissions()
        {
            // Platforms other than Android need no check and return true.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                // Below Android 12, this needs location permission and system location switched
                // on. From 12 on, it checks the Bluetooth permission and asks only when the
                // permission is not already granted.
                if (DeviceInfo.Version.Major < 12)
                {
                    if (!await PermissionUtils.CheckAndRequestPermission(locationPermission))
                        return false;
                    
                    if (!globalLocationUtil.CheckGlobalLocationEnabled())
                        return false;
                }
                else
                {
                    var result = await blePermission.CheckStatusAsync();
                    if (result != PermissionStatus.Granted)
                    {
                        if (await blePermission.RequestAsync() != PermissionStatus.Granted)
                            return false;
                    }
                }
            }
            
            return true;
        }

        public void OnBatteryLevel(IBluetoothSensor sensor, int batteryLevel)
        {
            view.SetDeviceBatteryLevel(batteryLevel);
        }

        public void OnConnectionStatus(IBluetoothSensor sensor, ConnectionStatus status)
        {
            // Events from sensors other than the current device are ignored. Statuses other than
            // these three leave the state unchanged.
            if (sensor.ID.Equals(((IBluetoothSensor)QcDevice).ID))
            {
                if (status == ConnectionStatus.Disconnected)
                {
                    UiState = DeviceNodeUiState.Disconnected;
                }

                if (status == ConnectionStatus.Connecting)
                {
                    UiState = DeviceNodeUiState.Connecting;
                }

                if (status == ConnectionStatus.Connected)
                {
                    UiState = DeviceNodeUiState.Connected;
                    // Runs setup after the state becomes Connected, so battery level and the
                    // measure button refresh on every reconnect.
                    onDefaultConnectedAction?.Invoke();
                }
            }
        }

        public void OnException(IBluetoothSensor sensor, BluetoothDeviceException e)
        {
            // Logs the inner exception when there is one, otherwise the wrapper itself.
            logger.WithParam("pointId", node.PointId).WithParams(e.SensorLogParameters).Warn(e.InnerException ?? e, "Measurement failed");

            // On a timeout, TimedOut is shown unless the state is already Disconnected, and
            // QuickCollect sensors are then disconnected. Any other error shows Error unless the
            // state is already Disconnected.
            if (e.ErrorCode == BluetoothDeviceErrorCode.Timeout)
            {
                if (uiState != DeviceNodeUiState.Disconnected)
                {
                    UiState = DeviceNodeUiState.TimedOut;
                }

                if (sensor is QuickCollectSensor && sensor != null)
                {
                    sensor.Disconnect();
                }
            }
            else if (uiState != DeviceNodeUiState.Disconnected)
            {
                UiState = DeviceNodeUiState.Error;
            }
        }
    }
}
