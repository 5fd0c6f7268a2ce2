namespace BrilaNor.Core.Models.SQLite;

/// <summary>
/// Explicit values are stored in the database; keep them stable.
/// </summary>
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
}
