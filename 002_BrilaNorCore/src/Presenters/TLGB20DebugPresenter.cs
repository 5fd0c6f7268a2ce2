/*
 * Backs a debug screen for a connected TLGB20 sensor. The constructor takes a connected
 * ITLGB20Sensor from IFindSensorsService and forwards its lubrication-status, data, button and
 * command-response events to ITLGB20DebugView as text. It also registers itself as the sensor's
 * IBluetoothSensorCallback for battery, connection and exception events. Init fills cggInfoDict
 * from the sensor's properties. The query methods and OnBatteryLevel then update single entries
 * and resend the whole dictionary. Init must run before those, since they write into cggInfoDict.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sensor.Sensors;
using Sensor.Sensors.TLGB20;
using Sensor.Sensors.TLGB20.TLGB20Models;
using BrilaNor.Core.Utils;
using BrilaNor.Core.TinyIoC;
using Sensor.Services;
using Plugin.BluetoothLE;

namespace BrilaNor.Core.Presenters
{
    public class TLGB20DebugPresenter : IBluetoothSensorCallback
    {
        /// <summary>
        /// Every output reaches the view as a string or a string dictionary; no sensor model types
        /// cross into it.
        /// </summary>
        public interface ITLGB20DebugView
        {
            void OnLubricationStatus(string lubricationStatus);
            void OnData(string data);
            void OnCommandResponse(string response);
            void OnActionButtonPressed(string cmd);
            void OnGreaseGunInfo(Dictionary<string, string> cggInfoDict);
        }

        readonly ITLGB20Sensor cgg;
        /// <summary>
        /// Null until Init runs. The same instance is changed in place and passed again on each
        /// update.
        /// </summary>
        Dictionary<string, string> cggInfoDict;

        readonly ITLGB20DebugView view;

        /// <summary>
        /// Holds one entry for each of six commands, each built with CommandParameters from the
        /// command alone.
        /// </summary>
        public readonly Dictionary<TLGB20Command, CommandParameters> CommandsMap = new Dictionary<TLGB20Command, CommandParameters>
        {
            { TLGB20Command.GetVoltageAndCurrent, new CommandParameters(TLGB20Command.GetVoltageAndCurrent) },
            { TLGB20Command.GetLubricationStatus, new CommandParameters(TLGB20Command.GetLubricationStatus) },
            { TLGB20Command.SetLubricationTime, new CommandParameters(TLGB20Command.SetLubricationTime) },
            { TLGB20Command.SetFlashlight, new CommandParameters(TLGB20Command.SetFlashlight) },
            { TLGB20Command.StartLubrication, new CommandParameters(TLGB20Command.StartLubrication) },
            { TLGB20Command.StopLubrication, new CommandParameters(TLGB20Command.StopLubrication) },
        };

        public TLGB20DebugPresenter(ITLGB20DebugView view)
        {
            this.view = view;
            var sensorFinder = CoreIocContainer.Resolve<IFindSensorsService>();
            // Takes the first connected sensor that is an ITLGB20Sensor, in the order the finder
            // returns them.
            cgg = (ITLGB20Sensor) sensorFinder.GetAllSensorsWithStatus(ConnectionStatus.Connected).Find(s => s is ITLGB20Sensor);

            cgg.OnLubricationStatusAction((status) =>
            {
                view.OnLubricationStatus(status.ToString());
            });

            cgg.OnDataAction((data) =>
            {
                view.OnData(data.ToString());
            });
            cgg.OnActionButtonPressedAction((buttonCmd) =>
            {
                view.OnActionButtonPressed(buttonCmd.ToString());
            });
            cgg.OnCommandResponseAction((cmdResponse) =>
            {
                // Example text for a successful command: "Command response", then "Command: " with
                // the response, then "Success: YES", each on its own line.
                var success = cmdResponse.Success ? "YES" : "NO";
                var response =
                    $"Command response\n" +
                    $"Command: {cmdResponse.Response}\n" +
                    $"Success: {success}";

                view.OnCommandResponse(response);
            });
            // Registered after the event handlers, so battery, connection and exception callbacks
            // come through IBluetoothSensorCallback rather than the actions above.
            cgg.SetCallback(this);
        }

        public void Init()
        {
            cggInfoDict =
                    new Dictionary<string, string>
                    {
                            { "Name", cgg.Name },
                            { "BatteryLevel", cgg.BatteryLevel.ToString() },
                            { "Manufacturer", cgg.Manufacturer },
                            { "ModelNumber", cgg.ModelNumber },
                            { "SerialNumber", cgg.SerialNumber },
                            { "HardwareRevision", cgg.HardwareRevision },
                            { "FirmwareRevision", cgg.FirmwareRevision },
                            { "BleFirmwareRevision", cgg.BleFirmwareRevision },
                            { "BleHardwareRevision", cgg.BleHardwareRevision },
                            { "MainboardFirmwareRevision", cgg.MainboardFirmwareRevision },
                            { "GreaseDensity", cgg.GreaseDensity.ToString() },
                            { "FlashlightOn", cgg.FlashlightOn ? "Yes" : "No" },
                            { "GunColor", cgg.GunColor.ToString() },
                    };
            view.OnGreaseGunInfo(cggInfoDict);
        }

        public async Task SendLubricationSettings(float totalQuantity, LubricationUnit unit)
        {
            await cgg.SendLubricationSettings(totalQuantity, unit);
        }

        /// <summary>
        /// When data is omitted, null is passed through to the sensor.
        /// </summary>
        public async Task SendCommand(TLGB20Command cmd, byte[] data = null)
        {
            await cgg.SendCommand(cmd, data);
        }

        public async Task IsFlashlightOn()
        {
            var isOn = await cgg.IsFlashLightOn();
            // Reads the live state from the sensor, overwrites the value captured by Init, and
            // resends the dictionary.
            this.cggInfoDict["FlashlightOn"] = isOn ? "Yes" : "No";
            view.OnGreaseGunInfo(cggInfoDict);
        }

        public async Task GetGunColor()
        {
            var color = await cgg.GetGunColor();
            this.cggInfoDict["GunColor"] = color.ToString();
            view.OnGreaseGunInfo(cggInfoDict);
        }

        public async Task GetGreaseDensity()
        {
            var density = await cgg.GetGreaseDensity();
            this.cggInfoDict["GreaseDensity"] = density.ToString();
            view.OnGreaseGunInfo(cggInfoDict);
        }

        public async Task ReadConfiguration()
        {
            await cgg.ReadConfiguration();
        }

        public async Task SetName(string name)
        {
            await cgg.SetDeviceName(name);
        }

        public void OnBatteryLevel(IBluetoothSensor sensor, int batteryLevel)
        {
            // Overwrites the BatteryLevel entry that Init filled from the property.
            cggInfoDict["BatteryLevel"] = batteryLevel.ToString();
            view.OnGreaseGunInfo(cggInfoDict);
        }

        public void OnConnectionStatus(IBluetoothSensor sensor, ConnectionStatus status)
        {
            view.OnData($"Connection status: {status}");
        }

        public void OnException(IBluetoothSensor sensor, BluetoothDeviceException e)
        {
            // Sends the exception message and stack trace through the data channel, not a separate
            // error output.
            view.OnData("*** Exception *** Message: " + e.Message + "\nStacktrace: " + e.StackTrace);
        }
    }
}
