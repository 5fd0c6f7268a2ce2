/*
 * Drives a device-details screen for one connected Bluetooth sensor, picked by the ID carried in
 * the resolved IDeviceInfoPayload. Init finds the sensor, builds the rows for its kind
 * (QuickCollect, QuickCollect2 or TLGB20 grease gun) and, for QuickCollect kinds, checks the
 * latest firmware before pushing state to the view through UpdateView. The presenter keeps the
 * fetched diagnostics, firmware bytes and flags in fields shared by Init, UpdateView, the button
 * handlers and the sensor callbacks. The expected order is Init, then PostInit to register for
 * sensor callbacks, and Cleanup when leaving. Row edits come back through the actions stored on
 * the row view models.
 */
using Sensor.Sensors;
using Plugin.BluetoothLE;
using BrilaNor.Core.Utils;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollect2;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Sensors.TLGB20;
using Sensor.Services;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.TinyIoC;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using static BrilaNor.Core.Utils.TK;

namespace BrilaNor.Core.Presenters
{
    public class DeviceInfoPresenter : IBluetoothSensorCallback
    {
        #region Variables
        /// <summary>
        /// Stays null until Init finds a connected sensor with a matching ID; every later handler
        /// reads it.
        /// </summary>
        public IBluetoothSensor CurrentDevice = null;

        private readonly IDeviceInfoView view;
        private readonly IFindSensorsService sensorsService;
        private readonly IQcFirmwareService qcFirmwareService;
        private readonly IDefaultSensorsService defaultSensorsService;
        private readonly IAppSettings settings;

        /// <summary>
        /// Downloaded firmware images; at most one is filled by Init, and FirmwareToUpdate prefers
        /// the BGM113 image when both are non-empty.
        /// </summary>
        private byte[] mk24Data;
        private byte[] bgm113Data;
        /// <summary>
        /// True while diagnostics or firmware info are being fetched, so UpdateView shows the
        /// checking state.
        /// </summary>
        private bool isCheckingQcFirmware;
        private QuickCollectDiagnosticData qcDiagnosticData;
        private GetQcFirmwareInfo qcLatestFirmware;
        /// <summary>
        /// Guards the QuickCollect branch of Init so repeated Init calls don't re-request
        /// diagnostics; PerformOtaClicked and a cancelled request clear it.
        /// </summary>
        private bool didRequestQcFirmwareInfo;
        /// <summary>
        /// Set when an update exists but the battery is under the threshold; UpdateView clears it
        /// after showing the warning once.
        /// </summary>
        private bool shouldShowBatteryLow;
        /// <summary>
        /// Byte count of the downloaded image; any value above zero makes UpdateView show an
        /// estimated upload time.
        /// </summary>
        private int fileSizeToUpdate;
        private bool hasQuickCollect2FirmwareUpdate;
        /// <summary>
        /// Completed by the diagnostics callback, the 15-second timeout, a disconnect or a sensor
        /// exception, whichever comes first; Cleanup cancels it.
        /// </summary>
        private TaskCompletionSource<bool> qcDiagnosticTcs;

        private XString name;
        private List<DeviceSectionViewModel> sectionViewModels;
        private readonly string sensorId;
        #endregion

        /// <summary>
        /// Resolves its services from the container at construction, so the device info payload
        /// must already hold the sensor ID.
        /// </summary>
        public DeviceInfoPresenter(IDeviceInfoView view)
        {
            this.view = view;
            sensorsService = CoreIocContainer.Resolve<IFindSensorsService>();
            qcFirmwareService = CoreIocContainer.Resolve<IQcFirmwareService>();
            defaultSensorsService = CoreIocContainer.Resolve<IDefaultSensorsService>();
            settings = CoreIocContainer.Resolve<BrilaNor.Core.Services.Users.IAppSettings>();

            var payload = CoreIocContainer.Resolve<IDeviceInfoPayload>();
            sensorId = payload.SensorId;
        }

        #region Lifecycle
        /// <summary>
        /// CurrentDevice is null until Init has run, so calling this earlier registers nothing.
        /// </summary>
        public void PostInit()
        {
            CurrentDevice?.SetCallback(this);
        }

        public void Cleanup()
        {
            CurrentDevice?.UnsetCallback(this);
            // Cancelling makes the awaiting Init throw TaskCanceledException and return without
            // touching the view again.
            qcDiagnosticTcs?.TrySetCanceled();
        }

        public async Task Init()
        {
            // AutomationId prefixes each name, giving "DeviceInfo.button_disconnect" and
            // "DeviceInfo.text_empty_state".
            view.SetAutomationIds(AutomationId("button_disconnect"), AutomationId("text_empty_state"));
            // Matches by string form of the sensor ID among connected sensors only; if none
            // matches, Find yields null and the switch falls to the default branch.
            CurrentDevice = sensorsService.GetAllSensorsWithStatus(ConnectionStatus.Connected)
                .Find(s => s.ID.ToString().Equals(sensorId));

            // Computed before the switch, so a null device still gets a name (TK.Empty) for
            // UpdateView.
            name = DeviceTypeNameFromBluetoothDevice(CurrentDevice);
            view.OnHideUpdateFirmwareTime();
            switch (CurrentDevice)
            {
                case QuickCollectSensor qcSensor:
                    {
                        // Guard skips the whole fetch on later Init calls; only the final
                        // UpdateView then runs with the state already stored.
                        if (!didRequestQcFirmwareInfo)
                        {
                            isCheckingQcFirmware = true;
                            didRequestQcFirmwareInfo = true;
                            // Shows the checking state before any awaited work begins.
                            UpdateView();

                            // Reise my voice, cause GetFirmwareDiagnostics's callback may never be called in some scenarios.
                            qcDiagnosticTcs = new TaskCompletionSource<bool>();
                            // After 15000 ms the token fires and completes the task with false, so
                            // Init moves on even if no callback arrives.
                            using (var cancellation = new CancellationTokenSource(15000))
                            {
                                // Registered before the diagnostics request so a timeout cannot be
                                // missed.
                                cancellation.Token.Register(() =>
                                {
                                    qcDiagnosticTcs?.TrySetResult(false);
                                });

                                // OnQuickCollectDiagnosticData stores the data first and then
                                // completes the task, so qcDiagnosticData is set once the await
                                // resumes.
                                qcSensor.GetFirmwareDiagnostics(OnQuickCollectDiagnosticData);
                                try
                                {
                                    await qcDiagnosticTcs.Task;
                                }
                                catch (TaskCanceledException)
                                {
                                    // qcDiagnosticTcs has been cancelled by Cleanup(), so we reset the device data to allow a new request.
                                    didRequestQcFirmwareInfo = false;
                                    isCheckingQcFirmware = false;
                                    return;
                                }
                            }
                            // Cleared so later callbacks and Cleanup no longer touch a finished
                            // task.
                            qcDiagnosticTcs = null;

                            // Null here means the timeout, a disconnect or a sensor exception
                            // ended the wait without data; the sensor is reset and the screen
                            // leaves the checking state with no rows.
                            if (qcDiagnosticData == null)
                            {
                                await qcSensor.ResetWithoutQueue();
                                isCheckingQcFirmware = false;
                                UpdateView();
                                return;
                            }
                            // Rows are shown as soon as diagnostics arrive, before the network
                            // check for firmware.
                            sectionViewModels = CreateQcModels(qcDiagnosticData);
                            UpdateView();

                            bool hasFirmwareUpdateMk24 = false;
                            bool hasFirmwareUpdateBgm113 = false;
                            // Without a serial number the firmware check is skipped and both
                            // update flags stay false.
                            if (!qcSensor.Serial.IsNullOrEmpty())
                            {
                                await GetQCFirmwareVersions();
                                // Lifted comparison on nullable revisions: if the latest info or
                                // its Mk24 entry is missing, the result is false and no update is
                                // offered. Example: latest revision 12 against device revision 10
                                // gives true.
                                hasFirmwareUpdateMk24 = AppFeatureFlags.OverrideQcFirmwareVersionCheck ||  // BrilaNorTest
                                    qcLatestFirmware?.Mk24?.Revision > qcDiagnosticData.Mk24Revision;
                                hasFirmwareUpdateBgm113 = qcLatestFirmware?.Bgm?.Revision > qcDiagnosticData.Bgm113Revision;
                            }
                            // Threshold is 50 percent normally and 10 when the override flag is
                            // on.
                            var minBatteryLevel = AppFeatureFlags.OverrideQcFirmwareVersionCheck ? 10 : 50; // BrilaNorTest
                            // Example: an update is available and battery is 40 with the normal
                            // threshold 50, so the warning is shown and no image is downloaded
                            // below.
                            shouldShowBatteryLow =
                                  (hasFirmwareUpdateMk24 || hasFirmwareUpdateBgm113)
                                  && qcDiagnosticData.BatteryLevel < minBatteryLevel;

                            if (!shouldShowBatteryLow)
                            {
                                // Mk24 is checked first, so when both parts have updates only the
                                // Mk24 image is downloaded.
                                if (hasFirmwareUpdateMk24)
                                {
                                    mk24Data = await qcFirmwareService.GetFileFromUrl(qcLatestFirmware.Mk24.Uri);
                                    // A failed or empty download leaves the size at zero, so no
                                    // upload time is shown.
                                    fileSizeToUpdate = mk24Data?.Length ?? 0;
                                }
                                else if (hasFirmwareUpdateBgm113)
                                {
                                    bgm113Data = await qcFirmwareService.GetFileFromUrl(qcLatestFirmware.Bgm.Uri);
                                    fileSizeToUpdate = bgm113Data?.Length ?? 0;
                                }
                            }

                            isCheckingQcFirmware = false;
                        }
                        // Runs on every Init for this sensor kind, including when the guard
                        // skipped the fetch.
                        UpdateView();
                        break;
                    }
                case QuickCollect2Sensor qc2Sensor:
                    {
                        isCheckingQcFirmware = true;
                        // Rows come straight from properties already on the sensor, so they are
                        // shown before the firmware check.
                        sectionViewModels = CreateQc2Models(qc2Sensor);
                        UpdateView();

                        await GetQCFirmwareVersions();
                        var hasFirmwareUpdate = false;
                        // Only a version string starting with "v" is compared; any other form
                        // leaves the flag false.
                        if (qcLatestFirmware?.Cmdt392?.Version?.StartsWith("v") == true)
                        {
                            var fromVersionStr = qcLatestFirmware.Cmdt392.Version;
                            // Drops the leading "v"; example: "v1.4.0" parses to 1.4.0 and,
                            // against a device revision "1.3.2", gives an update. A string that
                            // fails to parse on either side means no update.
                            if (Version.TryParse(fromVersionStr.Substring(1, fromVersionStr.Length - 1), out var latestFwVersion)
                                && Version.TryParse(qc2Sensor.Mk24CoreFirmwareRevision, out var deviceFwProcessor))
                            {
                                hasFirmwareUpdate = latestFwVersion > deviceFwProcessor;
                            }
                        }
                        hasQuickCollect2FirmwareUpdate = hasFirmwareUpdate
                            || AppFeatureFlags.OverrideQcFirmwareVersionCheck; // BrilaNorTest

                        isCheckingQcFirmware = false;
                        // Rebuilt after the awaited check so the rows use the sensor values read
                        // at this point.
                        sectionViewModels = CreateQc2Models(qc2Sensor);
                        UpdateView();
                        break;
                    }
                case ITLGB20Sensor tlgb20Sensor:
                    {
                        // Rows are built only once per presenter, so a repeated Init reuses them,
                        // including edits written back into the rows.
                        if (sectionViewModels == null)
                        {
                            var serialNr = tlgb20Sensor.SerialNumber;
                            var latestFirmware = tlgb20Sensor.BleFirmwareRevision;
                            sectionViewModels = CreateGreaseGunViewModels(CurrentDevice, serialNr, latestFirmware);
                        }
                        UpdateView();
                        break;
                    }
                default:
                    {
                        // Reached for a null device or any unsupported sensor type.
                        view.OnDeviceGotDisconnected();
                        break;
                    }
            }
        }

        /// <summary>
        /// Pushes the whole current state to the view; it is called after each step of Init so the
        /// screen reflects progress.
        /// </summary>
        private void UpdateView()
        {
            view.OnDeviceName(name);

            // A missing or disconnected device short-circuits the rest, so no rows or firmware
            // state are shown for it.
            if (CurrentDevice == null || CurrentDevice.ConnectionStatus == Plugin.BluetoothLE.ConnectionStatus.Disconnected)
            {
                view.OnDeviceGotDisconnected();
                return;
            }

            if (sectionViewModels != null)
            {
                view.OnViewModelsCreated(sectionViewModels);
            }

            if (isCheckingQcFirmware)
            {
                view.OnCheckFirmwareStart();
            }
            else
            {
                view.OnCheckFirmwareDone();
            }

            // The QuickCollect2 update prompt takes precedence over the upload time estimate.
            if (hasQuickCollect2FirmwareUpdate)
            {
                view.OnShowUpdateQuickCollect2Firmware();
            }
            else if (fileSizeToUpdate > 0)
            {
                view.OnShowUpdateFirmwareTime(UploadMinutesFromFileSize(fileSizeToUpdate));
            }

            if (shouldShowBatteryLow)
            {
                view.OnBatteryLow();
                // Reset so the warning appears only on the first UpdateView after it was set.
                shouldShowBatteryLow = false;
            }
        }
        #endregion

        #region Empty State Functions

        /// <summary>
        /// Compares the stored default sensor IDs with the string form of the current ID; a null
        /// list of defaults counts as not default.
        /// </summary>
        private bool IsDefaultDevice()
        {
            if (CurrentDevice == null)
            {
                return false;
            }

            var defaultDevices = defaultSensorsService.GetDefaultSensors();
            return defaultDevices != null && defaultDevices.Sensors.Any(s => s.ID.Equals(CurrentDevice.ID.ToString()));
        }
        #endregion

        #region Button Handlers
        /// <summary>
        /// A QuickCollect2 update is handed to a separate app through the view instead of running
        /// OTA here.
        /// </summary>
        public void PerformOtaClicked()
        {
            if (hasQuickCollect2FirmwareUpdate)
            {
                view.OnOpenQuickCollectApp();
                return;
            }

            // This is FIRMWARE UPDATE POINT
            var firmware = FirmwareToUpdate();
            CoreIocContainer.Resolve<IDeviceOtaPayload>().Populate(firmware);
            view.OnHideUpdateFirmwareTime();
            view.OnPerformOta();

            // Do not reuse any data. Kill them.
            sectionViewModels = null;
            qcDiagnosticData = null;
            didRequestQcFirmwareInfo = false;
            mk24Data = null;
            bgm113Data = null;
            qcLatestFirmware = null;
            fileSizeToUpdate = 0;
            AppFeatureFlags.OverrideQcFirmwareVersionCheck = false; // BrilaNorTest
        }
        #endregion

        #region Private
        /// <summary>
        /// Any failure is swallowed, leaving qcLatestFirmware at its previous value (null at
        /// first), which the callers treat as no update.
        /// </summary>
        private async Task GetQCFirmwareVersions()
        {
            try
            {
                qcLatestFirmware = await qcFirmwareService.GetLatestFirmwareInfo();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Estimates upload minutes from 20-byte slots at 0.09 s each. Example: 200000 bytes gives
        /// 10000 slots, 900 s, so 15 minutes; integer division drops any partial slot.
        /// </summary>
        private float UploadMinutesFromFileSize(int fSize)
        {
            var numSlots = fSize / 20;
            var timePerSlot = 0.09f;
            var time = numSlots * timePerSlot * (1/60f);

            return time;
        }

        /// <summary>
        /// Returns the BGM113 image when it has content, otherwise the Mk24 image, which may be
        /// null.
        /// </summary>
        private byte[] FirmwareToUpdate()
        {
            if (bgm113Data?.Length > 0)
            {
                return bgm113Data;
            }

            return mk24Data;
        }

        /// <summary>
        /// The lubricant is kept in app settings under the sensor ID string, and only for the
        /// concrete TLGB20Sensor type.
        /// </summary>
        private string GetGreaseType()
        {
            return !(CurrentDevice is TLGB20Sensor)
                ? null
                : settings.GetValue(CurrentDevice.ID.ToString(), null);
        }

        /// <summary>
        /// Stored as the input-completed action of the lubricant row, so the typed text arrives
        /// here.
        /// </summary>
        public void SetGreaseType(string greaseType)
        {
            if (!(CurrentDevice is TLGB20Sensor))
            {
                return;
            }

            settings.SetValue(CurrentDevice.ID.ToString(), (string)greaseType);
        }

        /// <summary>
        /// Sends the name to the device only when it differs from the current name; as async void,
        /// a failure is not seen by the caller.
        /// </summary>
        public async void SetGreaseGunName(string name)
        {
            if (CurrentDevice is ITLGB20Sensor greaseSensor && !name.Equals(((IBluetoothSensor)greaseSensor).Name))
            {
                await greaseSensor.SetDeviceName(name);
            }
        }

        /// <summary>
        /// Tries three parsings in turn and reports 0 with false if all fail. Thousands separators
        /// are not allowed in the first two tries.
        /// </summary>
        private bool ValidateNumber(string text, out float result)
        {
            // First, try with the default culture.
            if (float.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out result))
            {
                return true;
            }

            // Second, try the invariant culture (decimal delimiter: .) given that European users tend to use the comma (,)
            // should also cover cases where they are using a Windows/browser without regional configuration.
            if (float.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out result))
            {
                return true;
            }

            // Let's try one more time with the most common delimiter
            if (text.Contains(",") && float.TryParse(text.Replace(",", "."), out result))
            {
                return true;
            }

            result = 0;
            return false;
        }

        public async void SetGreaseDensity(string density)
        {
            var greaseSensor = CurrentDevice as ITLGB20Sensor;
            // Accepts only values from 0.01 to 2.55 inclusive; anything else, or unparsable text,
            // shows the invalid message.
            if (ValidateNumber(density, out var res) && res >= 0.01f && res <= 2.55f)
            {
                if (greaseSensor != null)
                {
                    await greaseSensor.SetGreaseDensity(res);

                    // The density row exists only in the first section of grease gun rows, where
                    // it was inserted when the sensor was non-null.
                    var row = sectionViewModels[0].Rows.Find(r => r.RowType == DeviceInfoRowType.GreaseDensityRow);
                    row.TextRight = $"{res}";
                }
            }
            else
            {
                view.OnInvalidGreaseDensity(TK.Devices.InvalidGreaseDensityMessage);
            }

            // Refreshes rows after both valid and invalid input.
            view.OnViewModelsCreated(sectionViewModels);
        }

        /// <summary>
        /// Persists the choice first, then mirrors it into the switch row of the first section if
        /// that row exists; QuickCollect2 rows have no switch row, so nothing changes there.
        /// </summary>
        public void DefaultSwitchChanged(bool isDefault)
        {
            if (isDefault)
            {
                defaultSensorsService.AddOrUpdateDefaultSensor(CurrentDevice);
            }
            else
            {
                defaultSensorsService.RemoveDefaultSensor(CurrentDevice);
            }

            var row = sectionViewModels?[0].Rows.Where(row => row.RowType == DeviceInfoRowType.SwitchRow).FirstOrDefault();
            if (row != null)
            {
                row.IsDefaultDevice = isDefault;
            }
        }

        #region Hard-Coded Strings
        /// <summary>
        /// Any QuickCollect kind maps to one name; a null or other sensor gets TK.Empty.
        /// </summary>
        private XString DeviceTypeNameFromBluetoothDevice(IBluetoothSensor bluetoothSensor)
        {
            return bluetoothSensor switch
            {
                IQuickCollectSensor _ => TK.Devices.QuickCollect,
                TLGB20Sensor _ => TK.Devices.GreaseGun,
                _ => TK.Empty,
            };
        }
        #endregion

        #region Automation Id Creation
        private string AutomationId(string listItemIdentifier)
        {
            return $"DeviceInfo.{listItemIdentifier}";
        }
        #endregion

        #region List View Model
        /// <summary>
        /// Builds a settings section with the default switch and an info section; with null
        /// diagnostics the diagnostic fields show empty text and a negative battery level shows
        /// "-".
        /// </summary>
        private List<DeviceSectionViewModel> CreateQcModels(QuickCollectDiagnosticData diagnosticData)
        {
            var models = new List<DeviceSectionViewModel>();
            var defaultInfo = new DeviceSectionViewModel
            {
                TitleText = TK.LiveReading.Settings,
                FooterText = TK.Devices.DefaultDeviceInfo,
                AutomationId = AutomationId("device_settings"),
                Rows = new List<DeviceInfoViewModel>
                    {
                        new()
                            {
                                TextLeft = Devices.SetAsDefault,
                                RowType = DeviceInfoRowType.SwitchRow,
                                IsDefaultDevice = IsDefaultDevice(),
                                AutomationId = AutomationId("switch_default")
                            }
                    }
            };
            models.Add(defaultInfo);

            var batteryLevel = diagnosticData == null
                ? ""
                : diagnosticData.BatteryLevel < 0 ? "-" : $"{diagnosticData.BatteryLevel}%";

            // Model number is read from the current device, not from the diagnostics.
            var data = CurrentDevice as IQuickCollectSensor;
            var infoTitle = new DeviceSectionViewModel
            {
                TitleText = Devices.SensorInfoTitle,
                AutomationId = AutomationId("device_info_title"),
                Rows = new List<DeviceInfoViewModel>
                    {
                        new()
                            {
                                RowType = DeviceInfoRowType.ValueRow,
                                TextLeft = Devices.DeviceSerialNumber,
                                TextRight = diagnosticData == null ? "" : diagnosticData.SerialNumber.ToString(),
                                AutomationId = AutomationId("device_serial_number")
                            },
                        new()
                            {
                                RowType = DeviceInfoRowType.ValueRow,
                                TextLeft = Devices.BtFwRevision,
                                TextRight = diagnosticData == null
                                    ? ""
                                    : diagnosticData.Bgm113Revision.ToString(),
                                AutomationId = AutomationId("device_ble_fw")
                            },
                        new()
                            {
                                RowType = DeviceInfoRowType.ValueRow,
                                TextLeft = Devices.CoreFwRevision,
                                TextRight = diagnosticData == null ? "" : diagnosticData.Mk24Revision.ToString(),
                                AutomationId = AutomationId("device_core_fw")
                            },
                        new()
                            {
                                RowType = DeviceInfoRowType.ValueRow,
                                TextLeft = Devices.DeviceModel,
                                TextRight = QuickCollectModelName.Name(data.ModelNumber),
                                AutomationId = AutomationId("device_model")
                            },
                        new()
                            {
                                RowType = DeviceInfoRowType.ValueRow,
                                TextLeft = Devices.BatteryLevel,
                                TextRight = batteryLevel,
                                AutomationId = AutomationId("device_battery_level")
                            }
                    }
            };
            models.Add(infoTitle);

            return models;
        }

        private List<DeviceSectionViewModel> CreateQc2Models(QuickCollect2Sensor sensor)
        {
            var models = new List<DeviceSectionViewModel>();

            // A negative battery level is shown as "-", otherwise as a percentage.
            var batteryLevel = sensor.BatteryLevel < 0 ? "-" : $"{sensor.BatteryLevel}%";
            var infoTitle = new DeviceSectionViewModel
            {
                TitleText = Devices.SensorInfoTitle,
                AutomationId = AutomationId("device_info_title"),
                Rows = new List<DeviceInfoViewModel>()
                    {
                        new()
                            {
                                RowType = DeviceInfoRowType.ValueRow,
                                TextLeft = Devices.DeviceSerialNumber,
                                TextRight = sensor.Serial ?? "",
                                AutomationId = AutomationId("device_serial_number")
                            },
                        new()
                            {
                                RowType = DeviceInfoRowType.ValueRow,
                                TextLeft = Devices.CoreFwRevision,
                                TextRight = sensor.Mk24CoreFirmwareRevision ?? "",
                                AutomationId = AutomationId("device_core_fw")
                            },
                        new()
                            {
                                RowType = DeviceInfoRowType.ValueRow,
                                TextLeft = Devices.DeviceModel,
                                TextRight = QuickCollectModelName.Name(sensor.ModelNumber),
                                AutomationId = AutomationId("device_model")
                            },
                        new()
                            {
                                RowType = DeviceInfoRowType.ValueRow,
                                TextLeft = Devices.BatteryLevel,
                                TextRight = batteryLevel,
                                AutomationId = AutomationId("device_battery_level")
                            }
                    }
            };
            models.Add(infoTitle);

            return models;
        }

        /// <summary>
        /// With a non-null sensor the settings section ends up ordered as name, density, lubricant,
        /// default switch, because the two inserts go at the front.
        /// </summary>
        private List<DeviceSectionViewModel> CreateGreaseGunViewModels(IBluetoothSensor tLGB20Sensor, string serialNr, string fwRevision)
        {
            // Null sensor gives empty battery text; a negative level gives "-".
            var batteryLevel = tLGB20Sensor == null
                ? ""
                : tLGB20Sensor.BatteryLevel < 0 ? "-" : $"{tLGB20Sensor.BatteryLevel}%";

            var models = new List<DeviceSectionViewModel>();
            var settingsSection = new DeviceSectionViewModel
            {
                TitleText = TK.LiveReading.Settings,
                FooterText = TK.Devices.DefaultDeviceInfo,
                AutomationId = AutomationId("device_settings"),
                Rows = new List<DeviceInfoViewModel>()
                    {
                        new()
                            {
                                TextLeft = Devices.Lubricant,
                                TextRight = GetGreaseType(),
                                HintText = Devices.GreaseDenomination,
                                RowType = DeviceInfoRowType.LubricantRow,
                                OnInputCompletedAction = SetGreaseType,
                                AutomationId = AutomationId("device_lubricant")
                            },
                        new()
                            {
                                TextLeft = Devices.SetAsDefault,
                                RowType = DeviceInfoRowType.SwitchRow,
                                IsDefaultDevice = IsDefaultDevice(),
                                AutomationId = AutomationId("switch_default")
                            }
                    }
            };

            // Name and density rows need sensor properties, so they are added only when a sensor
            // is given.
            if (tLGB20Sensor != null)
            {
                var tlgb20Sensor = tLGB20Sensor as ITLGB20Sensor;
                settingsSection.Rows.Insert(0,
                    new DeviceInfoViewModel
                    {
                        TextLeft = Devices.DeviceName,
                        TextRight = tLGB20Sensor.Name,
                        HintText = Devices.DeviceName,
                        RowType = DeviceInfoRowType.DeviceNameRow,
                        OnInputCompletedAction = SetGreaseGunName,
                        AutomationId = AutomationId("device_set_name_row")
                    });
                settingsSection.Rows.Insert(1,
                    new DeviceInfoViewModel
                    {
                        TextLeft = Devices.GreaseDensity,
                        TextRight = $"{tlgb20Sensor.GreaseDensity}",
                        HintText = Devices.GreaseDensity,
                        RowType = DeviceInfoRowType.GreaseDensityRow,
                        OnInputCompletedAction = SetGreaseDensity,
                        AutomationId = AutomationId("device_set_grease_density")
                    });
            }
            models.Add(settingsSection);

            // No AutomationId is set on this section, unlike the other sections.
            var infoSection = new DeviceSectionViewModel()
            {
                TitleText = Devices.SensorInfoTitle,
                Rows = new List<DeviceInfoViewModel>()
                    {
                        new()
                            {
                                TextLeft = Devices.DeviceSerialNumber,
                                TextRight = serialNr,
                                RowType = DeviceInfoRowType.ValueRow,
                                AutomationId = AutomationId("device_serial_number")
                            },
                        new()
                            {
                                TextLeft = Devices.BtFwRevision,
                                TextRight = fwRevision,
                                RowType = DeviceInfoRowType.ValueRow,
                                AutomationId = AutomationId("device_ble_fw")
                            },
                        new()
                            {
                                TextLeft = Devices.BatteryLevel,
                                TextRight = batteryLevel,
                                RowType = DeviceInfoRowType.ValueRow,
                                AutomationId = AutomationId("device_battery_level")
                            }
                    }
            };
            models.Add(infoSection);
            return models;
        }
        #endregion
        #endregion

        #region Sensor Callback
        /// <summary>
        /// Battery updates are ignored; the battery row keeps the value read when rows were built.
        /// </summary>
        public void OnBatteryLevel(IBluetoothSensor sensor, int batteryLevel)
        {
        }

        public void OnConnectionStatus(IBluetoothSensor sensor, Plugin.BluetoothLE.ConnectionStatus status)
        {
            // Completing the pending request with false unblocks Init, which then finds no
            // diagnostics and takes the reset path.
            if (status == Plugin.BluetoothLE.ConnectionStatus.Disconnected)
            {
                qcDiagnosticTcs?.TrySetResult(false);
                view?.OnDeviceGotDisconnected();
            }
        }

        public void OnException(IBluetoothSensor sensor, BluetoothDeviceException e)
        {
            // Completes the wait with true, but without stored data Init still takes the
            // null-diagnostics path.
            qcDiagnosticTcs?.TrySetResult(true);
        }

        /// <summary>
        /// Data is stored before completion so the resumed Init reads it.
        /// </summary>
        private void OnQuickCollectDiagnosticData(QuickCollectDiagnosticData data)
        {
            qcDiagnosticData = data;
            qcDiagnosticTcs?.TrySetResult(true);
        }
        #endregion
    }
}
