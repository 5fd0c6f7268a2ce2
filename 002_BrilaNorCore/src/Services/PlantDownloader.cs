/*
 * Refreshes the local list of plants for a company from the hierarchy-access data. When the device
 * is online, the server must answer a ping before access rights are refreshed; if it does not,
 * nothing is written. When offline, the existing local access data is used as is. Plant nodes are
 * then turned into records carrying their site's name and stored.
 */
using BrilaNor.Core.Api.Ping;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.Services;

public class PlantDownloader : IPlantDownloader
{
    private readonly ISQLiteAdHocRouteHierarchyRepository assetsHierarchyRepository;
    private readonly ISQLiteHierarchyAccessRepository hierarchyAccessRepository;
    private readonly IAuthService authService;
    private readonly INetwork network;
    private readonly IPingApi pingApi;

    public PlantDownloader(
        ISQLiteAdHocRouteHierarchyRepository assetsHierarchyRepository,
        ISQLiteHierarchyAccessRepository hierarchyAccessRepository,
        IAuthService authService,
        INetwork network,
        IPingApi pingApi)
    {
        this.assetsHierarchyRepository = assetsHierarchyRepository;
        this.hierarchyAccessRepository = hierarchyAccessRepository;
        this.authService = authService;
        this.network = network;
        this.pingApi = pingApi;
    }

    public async Task FetchPlants(string companyId)
    {
        if (network.IsConnected)
        {
            var isAvailable = await pingApi.Ping();

            // When the device is connected but the server is unreachable, the method returns early
            // and the local plant table is left as it was.
            if (!isAvailable)
            {
                return;
            }

            await authService.RefreshHierarchyAccess("hierarchyGetAccessList");
        }

        var assets = await hierarchyAccessRepository.GetSitesAndPlants(companyId);

        var plants = new List<AdHocRoutePlant>();

        foreach (var node in assets)
        {
            if (node.NodeType == NodeType.Plant)
            {
                // SiteName comes from a linear search of the same list for the parent node and is
                // null when the parent site is not in it.
                var plant = new AdHocRoutePlant
                {
                    Id = node.NodeId,
                    Name = node.Name,
                    SiteId = node.ParentNodeId,
                    SiteName = assets.Find(s => s.NodeId == node.ParentNodeId)?.Name
                };

                plants.Add(plant);
            }
        }

        await assetsHierarchyRepository.InsertOrReplace(plants, companyId);
    }
}
