/*
 * Chooses how a numeric value is drawn: as a level gauge or a circular gauge.
 */
namespace BrilaNor.Core.Models.SQLite;
public enum VisualizationType
{
    LevelGauge = 0,
    CircularGauge = 1,
}
