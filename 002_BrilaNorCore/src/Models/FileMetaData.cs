/*
 * File metadata that maps names to XY measurement locations, plus an extension method that builds
 * one from any IFileMetaData.
 */
namespace BrilaNor.Core.Models;

public class FileMetaData : IFileMetaData
{
	public FileMetaData()
	{
		// A new instance starts with an empty dictionary, so MeasurementLocations is not null
		// until someone assigns null.
		MeasurementLocations = new();
	}

	public Dictionary<string, XYCoordinate> MeasurementLocations { get; set; }
}

public static class FileMetaDataExtensions
{
	public static FileMetaData FromInterface(this IFileMetaData metaData)
	{
		return new FileMetaData()
		{
			MeasurementLocations = metaData.MeasurementLocations
		};
	}
}
