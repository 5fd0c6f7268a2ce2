/*
 * Route template data: an id, a name, an ETag and the list of point ids it covers.
 */
using System.Collections.Generic;

namespace BrilaNor.Core.Models;

public class BraretoRouteTemplate : IRouteTemplate
{
	public IList<string> PointIds { get; set; }
	public string Id { get; set; }
	public string Name { get; set; }
	public string ETag { get; set; }
}
