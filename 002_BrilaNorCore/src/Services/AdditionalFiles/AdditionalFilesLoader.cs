/*
 * Builds the list of additional-file view models for a set of node IDs. When the device is offline
 * or the ping fails, it reads the file infos already stored for the nodes; otherwise it first has
 * the sync manager download the nodes' files and then reads the infos. The callback's started
 * notice is passed to the sync manager, and its completed notice fires only on the online path,
 * after the view models are built. CreateAdditionalFileViewModels turns each info into a title, a
 * PDF flag and, when the file is on the device, a local path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Foundation;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Api.Ping;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services.AssetImage;

namespace BrilaNor.Core.Services.AdditionalFiles
{
    public class AdditionalFilesLoader : IAdditionalFilesLoader
    {
        private readonly IFileService fileService;
        private readonly IFileRepository fileRepository;
        private readonly IAdditionalFilesSyncManager syncManager;
        private readonly ILogger logger;
        private readonly INetwork network;
        private readonly IPingApi pingApi;

        public AdditionalFilesLoader(IFileService fileService, IAdditionalFilesSyncManager syncManager, ILogger logger, IFileRepository fileRepository, INetwork network, IPingApi pingApi)
        {
            this.fileService = fileService;
            this.syncManager = syncManager;
            this.logger = logger;
            this.fileRepository = fileRepository;
            this.network = network;
            this.pingApi = pingApi;
        }

        private List<AdditionalFileVM> CreateAdditionalFileViewModels(IEnumerable<IFileInfo> files)
        {
            var vms = new List<AdditionalFileVM>();
            foreach (var file in files)
            {
                // Null entries are logged and skipped. A null extension is only logged, and the
                // file is still listed with IsPDF false.
                if (file == null)
                {
                    logger.Warn($"{nameof(AdditionalFilesLoader)}.{nameof(CreateAdditionalFileViewModels)}(): fileInfo is null");
                    continue;
                }
                else if(file.FilenameExtension == null)
                {
                    logger.Warn($"{nameof(AdditionalFilesLoader)}.{nameof(CreateAdditionalFileViewModels)}(): fileInfo.FilenameExtension is null, filename: {file.FileName}");
                }
                // The PDF test is a case-sensitive suffix check, so "pdf" or ".pdf" gives true and
                // "PDF" gives false.
                var vm = new AdditionalFileVM()
                {
                    Title = file.FileName,
                    IsPDF = file.FilenameExtension?.EndsWith("pdf") ?? false,
                };

                // Path is the full path when the file exists locally and null when it does not; it
                // stays unset when TryGetLocalFilename fails.
                if (file.TryGetLocalFilename(out var localFilename))
                {
                    vm.Path = fileService.ExistsLocally(file) ? this.fileRepository.GetFullPath(localFilename) : null;
                }

                vms.Add(vm);
            }

            return vms;
        }

        public async Task<List<AdditionalFileVM>> LoadAdditionalFiles(IEnumerable<string> nodeIds, IAdditionalFilesLoaderDownload callback)
        {
            // check for internet
            if (!network.IsConnected || !await pingApi.Ping())
            {
                // no internet
                var foundFileInfos = (await Task.WhenAll(nodeIds.Select(nodeId =>
                    {
                        // Offline, the lookups for all nodes run at the same time through
                        // Task.WhenAll. The ping runs only when the network reports a connection,
                        // because the check above short-circuits.
                        return fileService.GetFileInfos(nodeId);
                    })))
                    .Where(xs => xs != null)
                    .SelectMany(xs => xs);
                // SelectMany never returns null, so this always builds the list; a null result
                // from GetFileInfos for any node is skipped before SelectMany.
                return foundFileInfos != null ? this.CreateAdditionalFileViewModels(foundFileInfos) : null;
            }

            // internet connected, load from server
            await syncManager.DownloadAdditionalFilesForPoint(
                nodeIds,
                downloadStarted: () => { callback.OnAdditionalFileDownloadingStarted(); });

            // After the download, infos are read one node at a time and nodes with no result are
            // skipped. nodeIds is enumerated again here, so it must yield the same IDs both times.
            var infos = new List<IFileInfo>();
            foreach (var nodeId in nodeIds)
            {
                var foundFileInfos = await fileService.GetFileInfos(nodeId);
                if (foundFileInfos != null)
                {
                    infos.AddRange(foundFileInfos);
                }
            }

            var vms = infos != null ? this.CreateAdditionalFileViewModels(infos) : null;
            // The completed notice comes only after the view models are built, so the caller is
            // told of completion once the list is ready to return.
            callback.OnAdditionalFileDownloadingCompleted();

            return vms;
        }
    }
}
