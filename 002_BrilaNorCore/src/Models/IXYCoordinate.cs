/*
 * A named position given by X and Y values.
 */
namespace BrilaNor.Core.Models;
public interface IXYCoordinate
{
    string Name { get; set; }
    double X { get; set; }
    double Y { get; set; }
}
