/*
 * Declares async storage for ObjectEntityBase records keyed by a string id. It also offers a typed
 * lookup for stand-alone machine objects and a clear-all operation.
 */
using System.Threading.Tasks;

namespace BrilaNor.Core.SQLite
{
	public interface ISQLiteObjectRepository
	{
		Task<ObjectEntityBase> GetById (string id);
		/// <summary>
		/// When update is omitted it defaults to false.
		/// </summary>
		Task<bool> Add (ObjectEntityBase obj, bool update = false);
		Task<bool> DeleteById (string id);
		Task<bool> AddOrUpdate (ObjectEntityBase obj);
		Task<StandAloneModeMachineObjectEntity> GetStandAloneMachine (string id);
		Task ClearAll();
	}
}
