namespace BrilaNor.Core.Models;
using System.Collections.Generic;
using BrilaNor.Core.SQLite;

/// <summary>
/// Carries the category, title and asset ids from the asset screen into the compliance screen.
/// </summary>
public interface ISetCompliancePayload
{
    public ComplianceCategory Category { get; }
    List<string> AssetIds { get; }

    /// <summary>
    /// params allows one or several assets to get the same status in one call.
    /// </summary>
    public void Set(ComplianceCategory category, string title, RouteId routeId, params string[] assetIds);

    /// <summary>
    /// The title of the screen, also the name of the asset group
    /// </summary>
    string Title { get; }
    RouteId RouteId { get; }
}
