/*
 * Describes a plant that can be picked for an ad hoc route, with its site, last asset download
 * time and a selection flag.
 */
namespace BrilaNor.Core.Models;

public class AdHocRoutePlant
{
    public string Id { get; set; }

    public string Name { get; set; }

    public DateTime? AssetsLastDownloaded { get; set; }

    public string SiteId { get; set; }

    public string SiteName { get; set; }

    public bool Selected { get; set; }
}
