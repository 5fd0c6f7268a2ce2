/*
 * Compliance request data: category, title, route id and the asset ids it applies to, all set
 * together by Set.
 */
using System.Collections.Generic;

namespace BrilaNor.Core.Models;

public class SetCompliancePayload : ISetCompliancePayload
{
	public ComplianceCategory Category { get; private set; }
	public List<string> AssetIds { get; private set; }
	
	public string Title { get; private set; }
	
	public Core.SQLite.RouteId RouteId { get; private set; }

	public void Set(ComplianceCategory category, string title, Core.SQLite.RouteId routeId, params string[] assetIds)
	{
		Category = category;
		// Copies the params array into a new list; calling with no asset ids gives an empty list.
		AssetIds = new List<string>(assetIds);
		Title = title;
		RouteId = routeId;
	}
}
