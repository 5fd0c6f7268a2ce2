/*
 * SQLite row for an ad hoc route plant. The company id is set on save from the caller and is not
 * carried back by ToBusinessObject.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite;

[Table("adhoc_route_plant")]
public class SQLiteAdHocRoutePlant
{
	[PrimaryKey]
	public string Id { get; set; }
	public string Name { get; set; }
	[Indexed]
	public string CompanyId { get; set; }
	public string SiteId { get; set; }
	public string SiteName { get; set; }
	public DateTime? AssetsLastDownloaded { get; set; }
	[Indexed]
	public bool Selected { get; set; }
	/// <summary>
	/// companyId is not part of AdHocRoutePlant, so the caller must pass it.
	/// </summary>
	public static SQLiteAdHocRoutePlant FromPlant(AdHocRoutePlant plant, string companyId)
	{
		return new SQLiteAdHocRoutePlant
		{
			Id = plant.Id,
			Name = plant.Name,
			CompanyId = companyId,
			SiteId = plant.SiteId,
			SiteName = plant.SiteName,
			Selected = plant.Selected,
			AssetsLastDownloaded = plant.AssetsLastDownloaded
		};
	}
	/// <summary>
	/// Copies every field except CompanyId back into a new AdHocRoutePlant.
	/// </summary>
	public AdHocRoutePlant ToBusinessObject()
	{
		return new AdHocRoutePlant()
		{
			Id = Id,
			Name = Name,
			SiteId = SiteId,
			SiteName = SiteName,
			Selected = Selected,
			AssetsLastDownloaded = AssetsLastDownloaded
		};
	}
}
