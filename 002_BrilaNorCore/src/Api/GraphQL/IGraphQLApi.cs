/*
 * GraphQL query contract: access nodes by query name, a node's subtree and a plant's routes in the
 * V2 shapes, and feature flags, all cancellable. The subtree and route calls take flags named for
 * asset images and additional files, the two settings in DownloadSettingTypes.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Api.GraphQL
{
    public interface IGraphQLApi
    {
        Task<List<HierarchyAccessNode>> GetAccessNodes(string queryName, CancellationToken token);
        Task<List<GraphQLNodeV2>> GetSubtreeV2(string nodeId, bool assetImages, bool additionalFiles,
            CancellationToken cancellationToken);

        Task<RoutesResponseV2> GetRoutesV2(string plantId, bool assetImages, bool additionalFiles,
            CancellationToken cancellationToken);

        Task<GraphQLFeatureFlags> GetFeatureFlags(CancellationToken token);
    }
}
