using BrilaNor.Core.Models.SQLite;
using System.Collections.Generic;

namespace BrilaNor.Core.SQLite;

/// <summary>
/// Stores custom ids linked to nodes, along with where each link came from.
/// </summary>
public interface ISQLiteCustomNodeIdRepository
{
	/// <summary>
	/// Conditional replacement of a row based on <paramref name="timestampMs"/>.
	/// Only if the <paramref name="timestampMs"/> is newer than what is already in the database
	/// will it be replaced. Otherwise nothing is done and the existing row returned.
	/// </summary>
	Task<CustomNodeIdRecord> ReplaceIfNewer(
		string nodeId,
		string customNodeId,
		long timestampMs,
		CustomIdOrigin origin);

	/// <summary>
	/// Check if the nodeId has a custom id which isn't currently server-side assigned
	/// </summary>
	Task<bool> IsLinked(string nodeId);

	/// <summary>
	/// Get a list of the OGN of the nodes corresponding to <paramref name="customNodeId"/>
	/// </summary>
	Task<List<string>> FindNodeIds(string customNodeId);

	/// <summary>
	/// Completes with records changed on the device that are still waiting to sync.
	/// </summary>
	Task<List<CustomNodeIdRecord>> GetLocalChanges();
	/// <summary>
	/// Cheaper check than GetLocalChanges when only presence matters.
	/// </summary>
	Task<bool> HasLocalChanges();

	/// <summary>
	/// Unlink a custom node id by <paramref name="nodeId"/>
	/// </summary>
	Task Delete(string nodeId);
}
