/*
 * Declares two result enums: SyncToRemoteResult with three outcomes and SetCustomNodeIdResult with
 * four.
 */
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.Services
{
    public enum SyncToRemoteResult
    {
        Updated,
        NotUpdated,
        Deleted
    }

    public enum SetCustomNodeIdResult
    {
        Outdated,
        Local,
        Remote,
        Deleted
    }
}
