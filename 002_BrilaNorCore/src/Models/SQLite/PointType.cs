namespace BrilaNor.Core.Models.SQLite;
/// <summary>
/// NB! Do not change any of PointType values, they are used to store values in the database.</summary>
public enum PointType
{
    InspectionPoint = 0,
    MeasurementPoint = 1,
    LubricationPoint = 2,
}
