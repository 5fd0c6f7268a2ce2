/*
 * SQLite row for an ad hoc route measurement location in the adhoc_route_measurement_location
 * table. Saving always writes the MeasurementLocation node type string and a caller-supplied plant
 * id.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite;
[Table("adhoc_route_measurement_location")]
public class SQLiteAssetsMeasurementLocation
{
	[PrimaryKey]
	public string Id { get; set; }
	[Indexed]
	public string ParentId { get; set; }
	public string NodeType { get; set; }
	public string Label { get; set; }
	public string Description { get; set; }
	public long? Position { get; set; }
	[Indexed]
	public string PlantId { get; set; }

	public double Rpm { get; set; }

	public string ShaftId { get; set; }

	/// <summary>
	/// Does not read NodeType or PlantId back, since AdHocRouteMeasurementLocation receives neither
	/// here.
	/// </summary>
	public AdHocRouteMeasurementLocation ToBusinessObject()
	{
		return new AdHocRouteMeasurementLocation()
		{
			Id = Id,
			ParentId = ParentId,
			Label = Label,
			Description = Description,
			Position = Position,
			Rpm = Rpm,
			ShaftId = ShaftId
		};
	}

	/// <summary>
	/// NodeType is fixed to the MeasurementLocation string whatever the input, and plantId comes
	/// from the caller.
	/// </summary>
	public static SQLiteAssetsMeasurementLocation FromMeasurementLocation(AdHocRouteMeasurementLocation ml, string plantId)
	{
		return new SQLiteAssetsMeasurementLocation()
		{
			Id = ml.Id,
			ParentId = ml.ParentId,
			NodeType = NodeTypeUtils.ToString(Models.SQLite.NodeType.MeasurementLocation),
			Label = ml.Label,
			Description = ml.Description,
			Position = ml.Position,
			Rpm = ml.Rpm,
			ShaftId = ml.ShaftId,
			PlantId = plantId
		};
	}
}
