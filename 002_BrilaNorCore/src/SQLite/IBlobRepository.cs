/*
 * Base contract for repositories whose stored data can be deleted by route template id.
 */
namespace BrilaNor.Core.SQLite;

public interface IBlobRepository
{
	Task DeleteBlob(string routeTemplateId);
}
