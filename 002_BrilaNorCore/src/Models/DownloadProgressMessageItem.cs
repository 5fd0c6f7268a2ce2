/*
 * Carries one download progress update: the operation, a numeric value, an XString text and any
 * sync errors.
 */
using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Models;

public struct DownloadProgressMessageItem
{
    public DownloadProgressOperations Operation { get; set; }
    public double Value { get; set; }
    public XString StringValue { get; set; }
    public List<SyncErrorObject> SyncErrors { get; set; }
}
