/*
 * Contract for fetching additional-file records for node ids, with an optional callback that
 * receives counts of finished ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrilaNor.Core.Api.AdditionalFiles
{
    public interface IAdditionalFilesApi
    {
        Task<IEnumerable<AdditionalFile>> GetAdditionalFiles(IEnumerable<string> nodeIds, Action<int>? progress = null);
    }
}
