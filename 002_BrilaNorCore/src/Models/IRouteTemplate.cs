/*
 * Identifies a route template by id and name, with an ETag string alongside.
 */
namespace BrilaNor.Core.Models;
public interface IRouteTemplate
{
    string Id { get; set; }
    string Name { get; set; }
    string ETag { get; set; }
}
