/*
 * Builds one diagnostic record from up to four response frames, each starting with 0x4F and
 * carrying a page index in byte 1. Page 0 creates a fresh record, and pages 1 to 3 write fields
 * into the record held in the shared static field, so page 0 has to come first. A call returns
 * true only for page 3; DiagnosticData hands back whatever has been gathered so far.
 */
using System;
using System.Linq;

namespace Sensor.Sensors.QuickCollect.Parsers;

internal static class QuickCollectControlResponseParser
{
    /// <summary>
    /// Static, so every caller of this class shares and overwrites one record.
    /// </summary>
    private static QuickCollectDiagnosticData diagnosticData;

    public static bool ParseDiagnosticData(byte[] data)
    {
        // Any other first byte throws; the length is not checked, and pages 0, 1 and 3 read up to
        // byte 19.
        if (data[0] != 0x4F)
        {
            throw new Exception("Incorrect data. Expecting 0x4F (Diagnostic Data)");
        }

        // Page 0: four 32-bit integers at offsets 4, 8, 12 and 16; bytes 2 and 3 are not read.
        if (data[1] == 0x00)
        {
            diagnosticData = new QuickCollectDiagnosticData
            {
                Bgm113Revision = BitConverter.ToInt32(
                        data.ToList()
                            .GetRange(4, 4)
                            .ToArray()
                ),
                Mk24Revision = BitConverter.ToInt32(
                        data.ToList()
                            .GetRange(8, 4)
                            .ToArray()
                ),
                SerialNumber = BitConverter.ToInt32(
                        data.ToList()
                            .GetRange(12, 4)
                            .ToArray()
                ),
                SystemUptime = BitConverter.ToInt32(
                        data.ToList()
                            .GetRange(16, 4)
                            .ToArray()
                )
            };
        }

        // Page 1: battery level is the single byte at offset 2, followed by four floats at 4, 8,
        // 12 and 16.
        if (data[1] == 0x01)
        {
            diagnosticData.BatteryLevel = data[2];
            diagnosticData.BatteryVoltage =
                    BitConverter.ToSingle(
                            data.ToList()
                                .GetRange(4, 4)
                                .ToArray()
                    );
            diagnosticData.AccelerationMultiplier =
                    BitConverter.ToSingle(
                            data.ToList()
                                .GetRange(8, 4)
                                .ToArray()
                    );
            diagnosticData.VelocityMultiplier =
                    BitConverter.ToSingle(
                            data.ToList()
                                .GetRange(12, 4)
                                .ToArray()
                    );
            diagnosticData.EnvelopeMultiplier =
                    BitConverter.ToSingle(
                            data.ToList()
                                .GetRange(16, 4)
                                .ToArray()
                    );
        }

        // Page 2: three temperature floats at offsets 4, 8 and 12.
        if (data[1] == 0x02)
        {
            diagnosticData.Mk24InternalTemp =
                    BitConverter.ToSingle(
                            data.ToList()
                                .GetRange(4, 4)
                                .ToArray()
                    );
            diagnosticData.IrSensorTargetTemp =
                    BitConverter.ToSingle(
                            data.ToList()
                                .GetRange(8, 4)
                                .ToArray()
                    );
            diagnosticData.IrSensorAmbientTemp =
                    BitConverter.ToSingle(
                            data.ToList()
                                .GetRange(12, 4)
                                .ToArray()
                    );
        }

        // Every index other than 3, including unknown ones, returns false after any matching page
        // has been applied.
        if (data[1] != 0x03)
        {
            return false;
        }

        diagnosticData.MemsX = BitConverter.ToSingle(
                data.ToList()
                    .GetRange(4, 4)
                    .ToArray()
        );
        diagnosticData.MemsY = BitConverter.ToSingle(
                data.ToList()
                    .GetRange(8, 4)
                    .ToArray()
        );
        diagnosticData.MemsZ = BitConverter.ToSingle(
                data.ToList()
                    .GetRange(12, 4)
                    .ToArray()
        );
        diagnosticData.CalibrationDate = BitConverter.ToInt32(
                data.ToList()
                    .GetRange(16, 4)
                    .ToArray()
        );
        return true;
    }

    /// <summary>
    /// Returns the current record, which may lack the later pages if page 3 has not arrived.
    /// </summary>
    public static QuickCollectDiagnosticData DiagnosticData()
    {
        return diagnosticData;
    }
}
