/*
 * Database setup contract: upgrade, master, log and user repository initialisation, and ghost
 * route cleanup.
 */
namespace BrilaNor.Core.SQLite;

public interface ISQLiteHelperRepository
{
	Task Upgrade();
	Task InitMasterRepositories();
	void InitLogRepository();
	Task InitUserRepositories();
	Task CleanGhostRoute();
}
