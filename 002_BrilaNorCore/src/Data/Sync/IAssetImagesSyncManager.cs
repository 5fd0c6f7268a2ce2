/*
 * Asset image sync step. It downloads images for a company from a list of infos, appending
 * failures to a shared error list and offsetting progress by a step number. It also handles image
 * infos with cancellation, removes unused images and pushes status text with a flag.
 */
using BrilaNor.Core.Api.AssetImage;
using BrilaNor.Core.Data.Sync.Progress;
using BrilaNor.Core.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Sync
{
    public interface IAssetImagesSyncManager : IProgressCounterDelegate
    {
        Task DownloadAssetImages(List<AssetImageInfo> assetImageInfos,
                                 List<SyncErrorObject> syncErrors,
                                 int stepOffset,
                                 string companyId);

        Action<XString, bool>? UpdateTextAction { get; set; }
        Task RemoveUnusedAssetImages();
        Task HandleImageInfos(IEnumerable<AssetImageInfo> imageInfos, CancellationToken cancellationToken);
    }
}
