/*
 * SQLite row for an ad hoc route asset, with conversions both ways to AdHocRouteAsset. Node type
 * and criticality are stored as strings, so a value can round-trip through the database. The plant
 * id is supplied by the caller on save and is not copied back into the business object.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite;

[Table("adhoc_route_asset")]
public class SQLiteAdHocRouteAsset
{
	[PrimaryKey] 
	public string Id { get; set; }

	[Indexed] 
	public string ParentId { get; set; }

	public string NodeType { get; set; }
	public string CreatedAt { get; set; }
	public string Label { get; set; }
	public string Description { get; set; }
	public string Position { get; set; }

	[Indexed] 
	public string PlantId { get; set; }

	public string Criticality { get; set; }

	/// <summary>
	/// plantId comes from the caller because the node itself does not supply it.
	/// </summary>
	public static SQLiteAdHocRouteAsset FromNode(AdHocRouteAsset node, string plantId)
	{
		return new SQLiteAdHocRouteAsset
		{
			Id = node.Id,
			ParentId = node.ParentId,
			NodeType = Models.SQLite.NodeTypeUtils.ToString(node.NodeType),
			CreatedAt = node.CreatedAt,
			Label = node.Label,
			Description = node.Description,
			Position = node.Position,
			PlantId = plantId,
			Criticality = GetCriticalityStringValue(node.Criticality)
		};
	}

	/// <summary>
	/// An unknown or null node type falls back to Point instead of failing.
	/// </summary>
	public AdHocRouteAsset BusinessObject => new()
	{
		Id = Id ,
		ParentId = ParentId,
		NodeType = Models.SQLite.NodeTypeUtils.TryParse(NodeType, out var nodeType) ? nodeType : Models.SQLite.NodeType.Point,
		CreatedAt = CreatedAt,
		Label = Label,
		Description = Description,
		Position = Position,
		Criticality = ParseCriticality(Criticality)
	};

	/// <summary>
	/// Only the exact lowercase words match; any other text, null included, gives null criticality.
	/// </summary>
	private static Criticality? ParseCriticality(string criticality) {
		switch(criticality) {
			case "high":
				return Models.Criticality.High;
			case "medium":
				return Models.Criticality.Medium;
			case "low":
				return Models.Criticality.Low;
			default:
				return null;
		}
	}

	/// <summary>
	/// Mirror of ParseCriticality, so High is stored as "high" and reads back as High; a null
	/// criticality is stored as null.
	/// </summary>
	private static string GetCriticalityStringValue(Criticality? criticality) {
		if(criticality.HasValue) {
			switch(criticality) {
				case Models.Criticality.High:
					return "high";
				case Models.Criticality.Medium:
					return "medium";
				case Models.Criticality.Low:
					return "low";
			}
		}
		return null;
	}
}
