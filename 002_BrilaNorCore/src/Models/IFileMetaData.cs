/*
 * Contract for file metadata: a dictionary from string keys to XY coordinates.
 */
using System.Collections.Generic;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Models;

public interface IFileMetaData
{
	Dictionary<string, XYCoordinate> MeasurementLocations { get; set; }
}
