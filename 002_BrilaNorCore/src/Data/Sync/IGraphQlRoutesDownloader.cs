/*
 * Downloads route data for a company's plants over GraphQL, with flags for asset images and
 * additional files. Failures are appended to a shared error list, and progress is counted from the
 * given step. Afterwards it exposes lists typed exactly as the inputs of the asset image and
 * additional-file sync managers, so the later steps can consume them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Sync
{
    using global::BrilaNor.Core.Api.AdditionalFiles;
    using global::BrilaNor.Core.Api.AssetImage;
    using global::BrilaNor.Core.Models;
    using System;
    using System.Threading;

    public interface IGraphQlRoutesDownloader
    {
        /// <summary>
        /// Takes the accessible plants as hierarchy entries, not bare ids, despite the parameter
        /// name.
        /// </summary>
        Task<GraphQlRoutesDownloader.DownloadResult> DownloadRoutes(string companyId,
                                                                    List<IHierarchyAccess> plantIds,
                                                                    CancellationToken cancellationToken,
                                                                    List<SyncErrorObject> syncErrors,
                                                                    int currentStep,
                                                                    bool assetImages,
                                                                    bool additionalFiles);
        public List<AssetImageInfo> AssetImageInfos { get; }
        public List<AdditionalFile> AdditionalFiles { get; }
        /// <summary>
        /// Same shape as the IProgressCounterDelegate member: a step number and an amount.
        /// </summary>
        public Action<int, double>? IncrementProgressAction { get; set; }
    }
}
