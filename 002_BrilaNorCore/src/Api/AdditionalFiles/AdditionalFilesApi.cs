/*
 * Fetches additional-file records for many node ids through batched GET requests, a few at a time,
 * and merges the per-node results into one flat list. Each response maps a node id to its files.
 * Entries with a null list are skipped. Every other file is stamped with its node id and a fixed
 * tag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrilaNor.Core.Api.AdditionalFiles
{
    using Foundation;
    using global::BrilaNor.Core.Api.Utils;
    using global::BrilaNor.Core.Extensions;
    using global::BrilaNor.Core.Models;
    using System;

    public class AdditionalFilesApi : ApiBase, IAdditionalFilesApi
    {
        public AdditionalFilesApi(
            IHttpClientFactory httpClientFactory,
            IAuthTokenProvider authTokenProvider,
            ILogger logger)
            : base(httpClientFactory, authTokenProvider, logger, false)
        { }

        public async Task<IEnumerable<AdditionalFile>> GetAdditionalFiles(IEnumerable<string> nodeIds, Action<int>? progress = null)
        {
            var fileDictList = new List<Dictionary<string, List<AdditionalFile>>>();
            // Two-level batching, with Batch making chunks of the given size: 600 ids become 12
            // requests of 50, sent in rounds of 5, 5 and 2, and each round is awaited before the
            // next starts.
            var nestedList = nodeIds.Batch(50).Batch(5);

            foreach (var nestedBatch in nestedList)
            {
                var result = await Task.WhenAll(nestedBatch.Select(batch => GetBatch(batch, progress)));
                fileDictList.AddRange(result);
            }

            // Deferred: files are stamped only when the caller enumerates the result, and again on
            // each re-enumeration.
            return fileDictList.SelectMany(Flatten);
        }

        IEnumerable<AdditionalFile> Flatten(Dictionary<string, List<AdditionalFile>> response)
        {
             return response.Where(item => item.Value != null)
                        .SelectMany(item => item.Value.Select(SetNodeId(item.Key)));
        }

        Func<AdditionalFile, AdditionalFile> SetNodeId(string nodeId)
        {
            return file =>
            {
                file.NodeId = nodeId;
                file.Tags = AdditionalFileTypes.BrilaNorInfo;
                return file;
            };
        }

        async Task<Dictionary<string, List<AdditionalFile>>> GetBatch(IEnumerable<string> ids, Action<int>? progress = null)
        {
            var result = await Request<Dictionary<string, List<AdditionalFile>>>(
                HttpType.Get, $"{BaseUrl}/additional-files?point_ids={string.Join(",", ids)}");


            // Only reached if the request did not throw, so it reports the id count of batches
            // that completed.
            progress?.Invoke(ids.Count());

            return result;
        }
    }
}
