/*
 * Maps a QuickCollect ICP status error to one popup on the view. It chooses the popup by comparing
 * the string forms of the expected and actual states, and passes titles, messages and button texts
 * taken from TK. The checks run in order and the first match wins, and an error that matches none
 * of them shows nothing.
 */
using BrilaNor.Core.Utils;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollectShared;
using System;
using static BrilaNor.Core.Utils.TK.Points;

namespace BrilaNor.Core.ViewHelpers
{
    public static class QcIcpErrorDialogs
    {

        public static void DisplayErrorDialog(this QuickCollectICPStatusError error, IQuickCollectICPStatusErrorDialogs view)
        {
            if (error.Expected.ToString() == "Enabled")
            {
                view.OnShowConnectExtensionPopup(ExtensionSensorNotConnectedTitle, TK.CancelButtonTitle, TK.Retry);
            }
            else if (error.Expected.ToString() == "Disabled")
            {
                view.OnShowDisconnectExtensionPopup(DisconnectExtensionSensorTitle, DisconnectExtensionSensorMessage, TK.CancelButtonTitle, TK.Retry);
            }
            else if (error.Expected.ToString() == "ConnectedOk"
                  && error.Actual.ToString() == "ConnectedOcFault")
            {
                // A ConnectedOk expectation shows a popup only when the actual state is an OC or
                // SC fault. The two cases differ only in the title.
                view.OnShowFaultExtensionPopup(ExtensionSensorConnectionOCFaultTitle, ExtensionSensorConnectionFaultMessage, TK.CancelButtonTitle, TK.Retry);
            }
            else if (error.Expected.ToString() == "ConnectedOk"
                  && error.Actual.ToString() == "ConnectedScFault")
            {
                view.OnShowFaultExtensionPopup(ExtensionSensorConnectionSCFaultTitle, ExtensionSensorConnectionFaultMessage, TK.CancelButtonTitle, TK.Retry);
            }
            else if (error.Type == Types.UnexpectedState && error.Expected is QuickCollectModelNumber expected)
            {
                // Reached only for UnexpectedState errors whose expected value is a model number,
                // which is shown by its model name.
                view.OnQcInvalidDeviceModel(QuickCollectModelName.Name(expected));
            }
            else if (error.Type == Types.UnexpectedState && error.Expected is string errorString
                  && errorString == "390_EXTENSION_SENSOR_UNSUPPORTED")
            {
                // The unsupported-extension marker string reports the two model names, joined by a
                // slash, as the expected device.
                view.OnQcInvalidDeviceModel(QuickCollectModelName.Name(QuickCollectModelNumber.Model339) 
                            + "/" + QuickCollectModelName.Name(QuickCollectModelNumber.Model346));
            }
        }
    }
}
