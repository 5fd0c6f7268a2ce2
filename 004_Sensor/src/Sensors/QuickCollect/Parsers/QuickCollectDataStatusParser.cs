/*
 * Decodes a packed status frame into QuickCollectDataStatus by masking and shifting bit fields.
 * Bytes 0 to 3 are always read. Bytes 4 to 7 are read only when the frame is longer than four
 * bytes; otherwise fixed defaults fill those fields. The enum casts are unchecked, so an unlisted
 * bit pattern yields an enum value with no named member.
 */
namespace Sensor.Sensors.QuickCollect.Parsers;

using Sensor.Sensors.QuickCollectShared;

internal class QuickCollectDataStatusParser
{
    /// <summary>
    /// Needs at least four bytes, and a frame of five to seven bytes throws when data[7] is read.
    /// </summary>
    public QuickCollectDataStatus Parse(byte[] data)
    {
        // Byte 0 bit 0 is TWF capturing, bit 1 TWF ready, bit 2 AiO capturing and bit 3 AiO ready;
        // byte 2 bit 0 is run mode.
        var isTWFCapturing = ( data[0] & 0x01 ) == 0x01;
        var isTWFDataReady = ( data[0] & 0x02 ) == 0x02;
        var isRunModeEnabled = ( data[2] & 0b00000001 ) == 0b00000001;

        var isAiOCapturing = ( data[0] & 0x04 ) == 0x04;
        var isAiODataReady = ( data[0] & 0x08 ) == 0x08;

        // Byte 1 holds the sample rate in bits 0 to 2 and the sample amount in bits 4 to 6, with
        // bits 3 and 7 ignored: 0x35 gives rate 5 and amount 3.
        var sampleRate = (QuickCollectConstants.SampleRate)(byte)( data[1] & 0x07 ); //cmdt390 has just 3 bits
        var sampleAmount = (QuickCollectConstants.SampleAmount)(byte)( ( data[1] & 0x70 ) >> 4 );
        // ICP status sits in bits 3 to 5 of byte 2: 0x19 gives status 3, with run mode also set.
        var icpStatus =
                ( data[2] & 0b00111000 ) >> 3;
        // The external sensor counts as used only when the status is exactly ConnectedOk.
        var isExternalSensorUsed =
                QuickCollectConstants.ExternalSensorICPStatus.ConnectedOk == (QuickCollectConstants.ExternalSensorICPStatus)( byte )icpStatus;
        var externalSensorICPStatus = (QuickCollectConstants.ExternalSensorICPStatus)( byte )icpStatus;

        // Byte 3 holds the envelope band in bits 0 and 1, the view signal in bits 2 and 3, and the
        // y-axis unit in bits 4 to 7.
        var environmentSelectionBand =
                (QuickCollectConstants.EnvelopeSelection)(byte)( data[3] & 0b00000011 );
        var viewSignal = (QuickCollectConstants.ViewSignal)(byte)( ( data[3] & 0b00001100 ) >> 2 );
        var yAxisUnit = (QuickCollectConstants.Y_AxisUnits)(byte)( ( data[3] & 0b11110000 ) >> 4 );

        // These defaults stand whenever the frame has only four bytes.
        var externalSensorUnit = QuickCollectConstants.ExternalSensorUnits.UNIT_G;
        var externalSensorSensitivity = QuickCollectConstants.ExternalSensorSensitivity.e100_mV_EU;
        var externalSensorICP = QuickCollectConstants.ExternalSensorIcp.eREQUIRED;
        var xAxisUnit = QuickCollectConstants.X_AxisUnits.HZ;
        var yAxisDisplay = QuickCollectConstants.Y_AxisDisplay.LINEAR;
        var inputRange = QuickCollectConstants.InputRange.e100g;
        var detectionType = QuickCollectConstants.DetectionType.DETECTION_RMS;
        var highPassFilter = QuickCollectConstants.HighPassFilter.eOFF;
        var windowType = QuickCollectConstants.WindowType.WINDOW_HANNING;
        var temperature = default(QuickCollectConstants.TemperatureType);

        // Byte 4: unit in the low nibble, sensitivity in bits 4 to 6, ICP in bit 7. Byte 5: x unit
        // in bits 0 and 1, display in bits 2 and 3, range in bits 4 to 7. Byte 6: detection in
        // bits 0 to 2, filter in bits 3 to 5, window in bits 6 and 7. Byte 7 holds the temperature
        // type in bits 0 and 1.
        if (data.Length > 4)
        {
            externalSensorUnit  = (QuickCollectConstants.ExternalSensorUnits)(byte)( data[4] & 0x0F );
            externalSensorSensitivity =
                    (QuickCollectConstants.ExternalSensorSensitivity)(byte)( ( data[4] & 0x70 ) >>
                                                                             4 );
            externalSensorICP = (QuickCollectConstants.ExternalSensorIcp)(byte)( ( data[4] & 0x80 ) >> 7 );
            xAxisUnit           = (QuickCollectConstants.X_AxisUnits)(byte)( data[5] & 0x03 );
            yAxisDisplay        = (QuickCollectConstants.Y_AxisDisplay)(byte)( ( data[5] & 0x0C ) >> 2 );
            inputRange          = (QuickCollectConstants.InputRange)(byte)( ( data[5] & 0xF0 ) >> 4 );
            detectionType       = (QuickCollectConstants.DetectionType)(byte)( data[6] & 0x07 );
            highPassFilter      = (QuickCollectConstants.HighPassFilter)(byte)( ( data[6] & 0x38 ) >> 3 );
            windowType          = (QuickCollectConstants.WindowType)(byte)( ( data[6] & 0xC0 ) >> 6 );
            temperature         = (QuickCollectConstants.TemperatureType)(byte)( data[7] & 0x03 );
        }

        return new QuickCollectDataStatus
        {
                IsTWFCapturing = isTWFCapturing,
                IsTWFDataReady = isTWFDataReady,
                IsAiOCapturing = isAiOCapturing,
                IsAiODataReady = isAiODataReady,
                IsExternalSensorUsed = isExternalSensorUsed,
                SampleRate = sampleRate,
                SampleAmount = sampleAmount,
                ExternalSensorICPStatus = externalSensorICPStatus,
                IsRunModeEnabled = isRunModeEnabled,
                EnvelopeSelectionBand = environmentSelectionBand,
                ViewSignal = viewSignal,
                YAxisUnit = yAxisUnit,
                ExternalSensorUnit = externalSensorUnit,
                ExternalSensorSensitivity = externalSensorSensitivity,
                ExternalSensorICP = externalSensorICP,
                XAxisUnit = xAxisUnit,
                YAxisDisplay = yAxisDisplay,
                InputRange = inputRange,
                DetectionType = detectionType,
                HighPassFilter = highPassFilter,
                WindowType = windowType,
                Temperature = temperature
        };
    }
}
