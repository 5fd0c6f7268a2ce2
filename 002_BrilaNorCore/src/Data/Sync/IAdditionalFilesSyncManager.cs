/*
 * Additional-file sync step. It downloads by point ids, calling back when downloading starts. It
 * also downloads a given file list, appending failures to a shared error list and offsetting
 * progress by a step number. It removes unused files and pushes status text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Sync
{
    using Foundation;
    using global::BrilaNor.Core.Api.AdditionalFiles;
    using global::BrilaNor.Core.Data.Sync.Progress;
    using global::BrilaNor.Core.Utils;

    public interface IAdditionalFilesSyncManager : IProgressCounterDelegate
    {
        Task DownloadAdditionalFilesForPoint(IEnumerable<string> pointIds, Action downloadStarted);
        Task DownloadAdditionalFiles(List<AdditionalFile> additionalFiles, List<SyncErrorObject> concreteSyncErrors, int stepOffset);

        Action<XString, bool>? UpdateTextAction { get; set; }
        Task RemoveUnusedAdditionalFiles();
    }
}
