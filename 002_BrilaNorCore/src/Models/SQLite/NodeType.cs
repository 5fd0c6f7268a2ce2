/*
 * Kinds of hierarchy node with fixed integer values, from company, site and plant down to point
 * and measurement location.
 */
namespace BrilaNor.Core.Models.SQLite;
public enum NodeType
{
    Company = 0,
    Site = 1,
    Plant = 2,
    System = 3,
    FunctionalLocation = 4,
    Asset = 5,
    Point = 6,
    MeasurementLocation = 7,
}
