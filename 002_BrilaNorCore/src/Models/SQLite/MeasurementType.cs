/*
 * Kinds of measurement a point can take, each with an explicit integer value. Because the numbers
 * are written out, reordering or inserting members does not change any existing member's value.
 */
namespace BrilaNor.Core.Models.SQLite;

public enum MeasurementType
{
    Acceleration = 0,
    Compliance = 1,
    Media = 2,
    Envelope2 = 3,
    Envelope3 = 4,
    MultiChoice = 5,
    Numeric = 6,
    SingleChoice = 7,
    Temperature = 8,
    Velocity = 9,
    Lubrication = 10,
    AlarmList = 11,
    Note = 12,
    Qualitative = 13,
    Signature = 14,
    SignatureWithMultichoice = 15,
    Stethoscope = 16,
    GreaseDispenser = 17,
    Vibration = 18,
    VibrationAndTemperature = 19,
    DoubleUFOVibration = 20,
}
