/*
 * Shows nearby Bluetooth sensors in a devices view and keeps one view model per sensor in step
 * with scan results and connection callbacks. The constructors resolve their services from the IoC
 * container. Init then shows any current banner, checks Android permissions and subscribes to
 * adapter status; a powered-on adapter starts a scan whose results feed UpdateAvailableSensors.
 * Every list change goes through UpdateAvailableSensorsIfNeeded, which compares the live list with
 * a copied snapshot on the main thread and pushes it to the view only when a shown field differs.
 * Selecting a row connects or navigates, and Cleanup must be called to detach callbacks and stop
 * scanning.
 */
using Foundation;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Plugin.BluetoothLE;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewModels;
using Sensor.Sensors;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace BrilaNor.Core.Presenters
{
    public class DevicesPresenter : IBluetoothSensorCallback, IBannerMessageListener
    {
        private readonly ILogger logger;
        private readonly IFindSensorsService sensorService;
        /// <summary>
        /// Live list shown by the view; DeviceSelected indexes into it by row position, so its
        /// order is the display order.
        /// </summary>
        private readonly List<DeviceViewModel> availableSensorModels = new List<DeviceViewModel>();
        /// <summary>
        /// Deep-copied snapshot of what the view last received. Null means nothing was pushed yet,
        /// so the next comparison always reports a change.
        /// </summary>
        private List<DeviceViewModel> previousAvailableSensorModels = null;
        private readonly IDefaultSensorsService defaultSensorsService = null;
        /// <summary>
        /// These three stay null when the iOS constructor is used; CheckAndroidPermissions reads
        /// them only when running on Android.
        /// </summary>
        private readonly IGlobalLocationUtil globalLocationUtil = null; //Android only
        private readonly IPermission locationPermission = null; //Android only
        private readonly IPermission bluetoothPermission = null; //Android only
        private readonly IDevicesView view;
        private readonly IBannerMessageService bannerMessageService;
        private readonly IQcFirmwareService qcFirmwareService;
        /// <summary>
        /// Sticky once set: later Init calls return at once instead of asking for permissions
        /// again.
        /// </summary>
        private bool permissionsDenied = false;
        /// <summary>
        /// Static hook invoked from OnConnectionStatus whenever a QuickCollect sensor reaches
        /// Connected.
        /// </summary>
        public static Action<IQuickCollectSensor> OnQuickCollectSensorConnected { get; set; }

        // Created in Android
        public DevicesPresenter(
            IDevicesView view,
            bool isInModal,
            IGlobalLocationUtil globalLocationUtil,
            IPermission locationPermission, IPermission bluetoothPermission) : this(view, isInModal)
        {
            // The chained two-argument constructor has already run, so services are resolved
            // before these Android-only fields are assigned.
            this.globalLocationUtil = globalLocationUtil;
            this.locationPermission = locationPermission;
            this.bluetoothPermission = bluetoothPermission;
        }

        // Created in iOS
        public DevicesPresenter(IDevicesView view, bool isInModal)
        {
            this.sensorService = CoreIocContainer.Resolve<IFindSensorsService>();
            this.bannerMessageService = CoreIocContainer.Resolve<IBannerMessageService>();
            this.defaultSensorsService = CoreIocContainer.Resolve<IDefaultSensorsService>();
            this.qcFirmwareService = CoreIocContainer.Resolve<IQcFirmwareService>();
            this.logger = CoreIocContainer.Resolve<ILogger>();
            this.availableSensorModels = new List<DeviceViewModel>();
            this.view = view;
            // Modal instances do not listen for banner changes, though Init still shows the
            // current banner once.
            if (!isInModal)
            {
                bannerMessageService.AddListener(this);
            }
        }


        /// <summary>
        /// Async void, so callers cannot await it. The view may already show the device list before
        /// the Bluetooth state is known.
        /// </summary>
        public async void Init()
        {
            view.SetAutomationIds("Devices.list");
            var message = bannerMessageService.GetCurrentMessage();
            if (message != null)
            {
                view.ShowBanner(message);
            }
            // If we detected a permission error, then don't keep spamming permission checks.
            if (permissionsDenied || !await CheckAndroidPermissions())
            {
                permissionsDenied = true;
                return;
            }

            // The listener is registered before the current state is read, and the current state
            // is then applied by hand. Without that manual call, a screen opened with the adapter
            // already on would never start scanning.
            sensorService.SetBluetoothStatusChanged(OnBluetoothStatus);
            var isEnabled = await sensorService.BluetoothEnabled();
            if (!isEnabled)
            {
                OnBluetoothStatus(AdapterStatus.PoweredOff);
                return;
            }
            OnBluetoothStatus(AdapterStatus.PoweredOn);
        }

        /// <summary>
        /// Reverses what Init, the constructor and connections registered. It is safe to call when
        /// the listener was never added, because removal is simply attempted.
        /// </summary>
        public void Cleanup()
        {
            var sensors = sensorService.GetAllSensors();
            foreach (var sensor in sensors)
            {
                sensor.UnsetCallback(this);
            }
            sensorService.UnsetBluetoothStatusChanged(OnBluetoothStatus);
            bannerMessageService.RemoveListener(this);
            // Passing null detaches view.OnScanning, which OnBluetoothStatus attached.
            sensorService.Scanning(null);
            sensorService.StopScan();
        }

        private void OnBluetoothStatus(AdapterStatus status)
        {
            if (status == AdapterStatus.PoweredOff)
            {
                // Both lists are emptied so the view shows no devices. A later power-on then
                // compares against an empty snapshot.
                previousAvailableSensorModels?.Clear();
                availableSensorModels.Clear();
                view.OnDeviceListUpdated(availableSensorModels);
                view.OnBluetoothDisabled();
            }
            else if (status == AdapterStatus.PoweredOn)
            {
                view.OnBluetoothEnabled();
                // StartScan runs first so the list is pruned before RefreshConnectionStatus copies
                // live connection states into the remaining models.
                sensorService.Scanning(view.OnScanning);
                StartScan();
                RefreshConnectionStatus();
            }
        }

        /// <summary>
        /// Only these five fields are compared, so a change in any other DeviceViewModel property
        /// does not by itself refresh the view.
        /// </summary>
        private bool ShouldUpdateAvailableSensors()
        {
            // Only update if we detect that there will be a change in the view model
            if (previousAvailableSensorModels == null || availableSensorModels == null)
            {
                return true;
            }
            if (previousAvailableSensorModels.Count != availableSensorModels.Count)
            {
                return true;
            }
            // Zip pairs the lists by position, so the same devices in a new order count as a
            // change. Example: snapshot [A,B] and live [B,A] give true on the first pair.
            foreach (var (a, b) in previousAvailableSensorModels.Zip(availableSensorModels, (a, b) => (a, b)))
            {
                if (a.DeviceType.Key != b.DeviceType.Key) { return true; }
                if (a.SerialNumber != b.SerialNumber) { return true; }
                if (a.VmState != b.VmState) { return true; }
                if (a.IsDefault != b.IsDefault) { return true; }
                if (a.NewerMK24FirmwareRevisionExists != b.NewerMK24FirmwareRevisionExists) { return true; }
            }
            return false;
        }

        private void UpdateAvailableSensorsIfNeeded()
        {
            // The check runs later on the main thread. The view gets the live list itself, while
            // the snapshot is a separate copy, so later edits to live models are detectable.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (!ShouldUpdateAvailableSensors())
                {
                    return;
                }
                previousAvailableSensorModels = availableSensorModels.Select(x => x.Copy()).ToList();
                view.OnDeviceListUpdated(availableSensorModels);
            }
            );
        }

        private void RefreshConnectionStatus()
        {
            foreach (var sensor in sensorService.GetAllSensors())
            {

                // Sensors with no matching row are ignored here. Connected ones get this presenter
                // as their callback so status changes flow back to OnConnectionStatus.
                var viewModel = availableSensorModels.FirstOrDefault(model => model.Id == sensor.ID);
                if (viewModel != null)
                {
                    viewModel.VmState = DeviceViewModel.ConvertDeviceStatus(sensor.ConnectionStatus);
                    if (sensor.ConnectionStatus == Plugin.BluetoothLE.ConnectionStatus.Connected)
                    {
                        sensor.SetCallback(this);
                    }
                }
            }
            UpdateAvailableSensorsIfNeeded();
        }

        /// <summary>
        /// Returns true off Android or when the mock flag is set. Android 12+ needs only the
        /// Bluetooth permission; older versions need location permission plus system-wide location
        /// turned on.
        /// </summary>
        private async Task<bool> CheckAndroidPermissions()
        {
            if (DeviceInfo.Platform == DevicePlatform.Android && !AppFeatureFlags.UseMockCGG)
            {
#pragma warning disable CA1416 // iOS is not supported for Android permission checking
                if (DeviceInfo.Version.Major >= 12) // Android 12 or later
                {
                    if (await bluetoothPermission.CheckStatusAsync() != PermissionStatus.Granted)
                    {
                        return await PermissionUtils.CheckAndRequestPermission(bluetoothPermission);
                    }
                }
                else
                {
                    if (!await PermissionUtils.CheckAndRequestPermission(locationPermission))
                    {
                        return false;
                    }
                    if (!globalLocationUtil.CheckGlobalLocationEnabled())
                    {
                        return false;
                    }
                }
#pragma warning restore CA1416
            }
            return true;
        }

        /// <summary>
        /// Rows that are Connecting or Connected survive a rescan. The snapshot is emptied so the
        /// following update is compared against nothing shown.
        /// </summary>
        private void StartScan()
        {
            StopScan();

            availableSensorModels.RemoveAll(s => s.VmState == DeviceViewModel.State.NotConnected || s.VmState == DeviceViewModel.State.Disconnecting);
            view.OnDeviceListUpdated(availableSensorModels);
            previousAvailableSensorModels?.Clear();

            // UpdateAvailableSensors is the scan-result callback; ResumeScan below reuses it
            // without the pruning done here.
            sensorService.Scan(UpdateAvailableSensors);
        }

        private void ResumeScan()
        {
            sensorService.ResumeScan(UpdateAvailableSensors);
        }

        public void StopScan()
        {
            sensorService.StopScan();
        }

        /// <summary>
        /// Returns false when another row is already Connecting, the row or sensor id is unknown,
        /// or a connected sensor of the same runtime type exists; the type check compares type
        /// names as strings. It returns true for any row not NotConnected without attempting a
        /// connection.
        /// </summary>
        private async Task<bool> ConnectToDevice(DeviceViewModel vm)
        {
            var otherSensorsConnecting = availableSensorModels.Any(connectingVm => (connectingVm.VmState == DeviceViewModel.State.Connecting));

            if (otherSensorsConnecting)
            {
                return false;
            }

            var connectingSensor = availableSensorModels.Find(v => v.Id.Equals(vm.Id));

            if (connectingSensor == null)
            {
                return false;
            }

            var found = sensorService.GetSensorWithId(vm.Id);

            if (found == null)
            {
                return false;
            }

            var enumeratedSensorTypes = sensorService.GetAllSensorsWithStatus(ConnectionStatus.Connected);

            // If we try to Connect to a sensor of the same type as one of our existing, enumerated sensors, don't do it.
            if (enumeratedSensorTypes.Any(s => s.GetType().ToString().Equals(found.GetType().ToString())))
            {
                return false;
            }

            if (vm.VmState == DeviceViewModel.State.NotConnected)
            {
                // The row is marked Connecting first, which also blocks a second selection through
                // the check at the top of this method.
                connectingSensor.VmState = DeviceViewModel.State.Connecting;
                UpdateAvailableSensorsIfNeeded();

                //Some devices can't stop scanning and connect at the same time
                StopScan();
                // The 100 ms pause gives the stopped scan time to settle before connecting.
                // Scanning resumes only after OnConnectionStatus reports Connected.
                await Task.Delay(100);

                found.Connect(this);
            }

            return true;
        }

        /// <summary>
        /// Reconciles rows with the latest scan. Example: rows A,B and scan B,C,C remove A, add C
        /// once, log distinct 2 vs count 3, then refresh names and default flags on B and C.
        /// </summary>
        private void UpdateAvailableSensors(List<IBluetoothSensor> sensors)
        {
            foreach (var vm in availableSensorModels.Where(vm => !sensors.Any(s => s.ID == vm.Id)).ToList())
            {
                availableSensorModels.Remove(vm);
            }

            foreach (var s in sensors.DistinctBy(s => s.ID).Where(s => !availableSensorModels.Any(vm => vm.Id == s.ID)).ToList())
            {
                if (s.ConnectionStatus == ConnectionStatus.Connected)
                {
                    s.SetCallback(this);
                }
                var viewModel = new DeviceViewModel(s)
                {
                    IsDefault = IsDefaultSensor(s.ID.ToString())
                };

                availableSensorModels.Add(viewModel);
            }

            //It's a known fact that some sensors are allowed to advertise more than once with different naming, so filter out the dups
            var distinctSensors = sensors.DistinctBy(s => s.ID).ToList();
            if (distinctSensors.Count != sensors.Count)
            {
                logger.Error($"Duplicates in sensors list. Distinct count: {distinctSensors.Count}, Sensors count: {sensors.Count}");
            }
            // ToDictionary throws on repeated keys, which is why the de-duplicated list is used.
            var sensorsDict = distinctSensors.ToDictionary(s => s.ID);
            foreach (var vm in availableSensorModels)
            {
                if (sensorsDict.TryGetValue(vm.Id, out var s))
                {
                    // The sensor's advertised Name is stored as the row's serial number, so it
                    // follows renames between scans.
                    vm.SerialNumber = s.Name;
                }
            }

            foreach (var vm in availableSensorModels)
            {
                vm.IsDefault = IsDefaultSensor(vm.Id.ToString());
            }

            UpdateAvailableSensorsIfNeeded();
        }

        private bool IsDefaultSensor(string sensorID)
        {
            var searchDefaultSensors = defaultSensorsService.GetDefaultSensors();
            // Ids are compared as strings, and a null default set means no sensor is default.
            return searchDefaultSensors != null && searchDefaultSensors.Sensors.Any(s => s.ID.Equals(sensorID));
        }

        /// <summary>
        /// An index past the end returns false. A Connected row navigates to device info and then
        /// falls through to return false, because the NotConnected branches do not apply. A
        /// NotConnected row first disconnects the connected row's sensor, if one exists, before
        /// connecting.
        /// </summary>
        public async Task<bool> DeviceSelected(int index)
        {
            if (index > availableSensorModels.Count - 1)
            {
                return false;
            }

            var vm = availableSensorModels[index];

            if (!vm.HasValidFirmwareVersion)
            {
                // Do nothing if firmware version is invalid
                return false;
            }

            if (vm.VmState == DeviceViewModel.State.Connected)
            {
                CoreIocContainer.Resolve<IDeviceInfoPayload>().Populate(vm.Id.ToString());
                view.NavigateToDeviceInfo();
            }

            var connectedSensors = availableSensorModels.FirstOrDefault(m => m.VmState == DeviceViewModel.State.Connected);

            if (vm.VmState == DeviceViewModel.State.NotConnected && connectedSensors != null)
            {
                var toDisconnect = sensorService.GetSensorWithId(connectedSensors.Id);
                if (toDisconnect != null)
                {
                    toDisconnect.Disconnect();
                    return await ConnectToDevice(vm);
                }
            }

            if (vm.VmState == DeviceViewModel.State.NotConnected && await ConnectToDevice(vm))
            {
                return true;
            }

            return false;
        }

#region Implement   IBluetoothSensorCallback

        public void OnBatteryLevel(IBluetoothSensor sensor, int batteryLevel)
        {
            //do nothing
        }

        /// <summary>
        /// Works on a copy of the list so the search is not disturbed if the list changes
        /// meanwhile. Unknown sensors and unchanged states are ignored.
        /// </summary>
        public void OnConnectionStatus(IBluetoothSensor sensor, ConnectionStatus status)
        {
            var viewModel = availableSensorModels.ToList().Find(vm => vm.Id.Equals(sensor.ID));

            if (viewModel == null)
            {
                return;
            }

            if (AppFeatureFlags.StartedByAppium && status == ConnectionStatus.Connected && sensor is IQuickCollectSensor qcSensor)
            {
                qcSensor.DisableInactivityTimer();
            }

            if (viewModel.StateEqualsDeviceState(status)) return; //do nothing

            viewModel.VmState = DeviceViewModel.ConvertDeviceStatus(status);
            UpdateAvailableSensorsIfNeeded();

            if (status == ConnectionStatus.Connected)
            {
                view.OnDeviceConnected();
                if (sensor is IQuickCollectSensor quickCollectSensor) OnQuickCollectSensorConnected?.Invoke(quickCollectSensor);
                // Resumes the scan that ConnectToDevice stopped before connecting.
                ResumeScan();
                if (viewModel.IsQuickCollectSensor && !viewModel.SerialNumber.IsNullOrEmpty())
                {
                    // The firmware check runs on the thread pool. Its result reaches the view
                    // through the main-thread dispatch in UpdateAvailableSensorsIfNeeded.
                    Task.Run(() => CheckFirmwareRevision(viewModel));
                }
            }
        }

        public void OnException(IBluetoothSensor sensor, BluetoothDeviceException e)
        {
            var status = e.ErrorCode;
            var viewModel = availableSensorModels.ToList().Find(vm => vm.Id.Equals(sensor.ID));

            logger.WithParams(e.SensorLogParameters).Warn(e.InnerException ?? e, "Devices list failed");
            // Only these three error codes drop the row, restart scanning and alert the user; any
            // other code is only logged.
            switch (status)
            {
                case BluetoothDeviceErrorCode.ConnectionAttemptFailed:
                case BluetoothDeviceErrorCode.DeviceNotFound:
                case BluetoothDeviceErrorCode.Timeout:
                    sensor?.Disconnect();
                    availableSensorModels.Remove(viewModel);
                    StartScan();
                    view.ShowConnectionFailedAlert();
                    break;
            }
        }

        /// <summary>
        /// QuickCollect1 compares integer revisions: server 12 against device "10" sets true, and
        /// an unparsable device value leaves the flag unchanged. QuickCollect2 strips a leading
        /// "v": "v1.4.2" against "1.3.9" sets true, and a server string without "v" leaves it
        /// unchanged.
        /// </summary>
        private async Task CheckFirmwareRevision(DeviceViewModel vm)
        {
            if (AppFeatureFlags.OverrideQcFirmwareVersionCheck)
            {
                vm.NewerMK24FirmwareRevisionExists = true;
                UpdateAvailableSensorsIfNeeded();
                return;
            }
            var qc = await sensorService.GetFullyConnectedQuickCollectSensor();
            var firmwareInfo = await qcFirmwareService.GetLatestFirmwareInfoCached();
            switch (vm.Family)
            {
                case DeviceFamily.QuickCollect1:
                    if (int.TryParse(qc.Mk24CoreFirmwareRevision, out var deviceRevision))
                    {
                        vm.NewerMK24FirmwareRevisionExists = firmwareInfo.Mk24.Revision > deviceRevision;
                    }
                    break;
                case DeviceFamily.QuickCollect2:
                    var rawVersion = firmwareInfo.Cmdt392.Version;
                    if (rawVersion.StartsWith("v"))
                    {
                        var serverVersion = new Version(rawVersion[1..]);
                        var deviceVersion = new Version(qc.Mk24CoreFirmwareRevision);
                        vm.NewerMK24FirmwareRevisionExists = serverVersion > deviceVersion;
                    }
                    break;
            }
            UpdateAvailableSensorsIfNeeded();
        }
#endregion

#region IBannerMessageListener
        /// <summary>
        /// Both banner callbacks forward straight to the view; they arrive only when this presenter
        /// was registered as a listener outside a modal.
        /// </summary>
        public void OnShowBanner(BannerMessage message)
        {
            view.ShowBanner(message);
        }

        public void OnHideBanner()
        {
            view.HideBanner();
        }
#endregion
    }
}
