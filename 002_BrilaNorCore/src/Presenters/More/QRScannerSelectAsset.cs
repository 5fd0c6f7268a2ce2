/*
 * Handles a scanned QR code while searching for an asset on a route. The scanned text is matched
 * against custom node ids, and only matching nodes that exist on the session's route and are
 * assets are kept. With zero or one match, the scanner closes and the match (or null) goes to the
 * session as its result. With several matches, they are grouped by parent node and handed to the
 * session so the user can choose.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;


namespace BrilaNor.Core.Presenters.More;

public class QRScannerSelectAsset : IQRResultHandler
{
    private readonly ISQLiteCustomNodeIdRepository customNodeIdRepository;
    private readonly ISQLiteHierarchyRepository hierarchyRepository;
    private readonly FindAssetSession scanSession;
    private readonly IQRScannerView view;

    public QRScannerSelectAsset(IQRScannerView view, FindAssetSession session) 
    {
        this.customNodeIdRepository = CoreIocContainer.Resolve<ISQLiteCustomNodeIdRepository>();
        this.hierarchyRepository = CoreIocContainer.Resolve<ISQLiteHierarchyRepository>();
        this.scanSession = session;
        this.view = view;
    }

    public void OnScanQR(string result)
    {
        // The lookup and the view updates are posted to the MAUI main thread through
        // BeginInvokeOnMainThread.
        async void Callback()
        {
            var assets = await GetAssetsByQRCodeInRoute(result, scanSession.RouteId);
            if (assets == null)
            {
                return;
            }

            // Two or more matches need a choice. With none, FirstOrDefault gives null as the
            // result.
            if (assets.Count() > 1)
            {
                scanSession.SelectableAssets =  await GetAssetGroups(assets);
                view.OnShowSelectableAssets();
            }
            else
            {
                view.Close();
                scanSession.SetResult(assets.FirstOrDefault());
            }
        }

        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(Callback);
    }

    private async Task<List<AssetGroup>> GetAssetGroups(IEnumerable<INode> assets)
    {
        // Assets that share a ParentId form one group. Each group's parent is loaded concurrently
        // through Task.WhenAll and gives the group its name, or a null name when the parent is not
        // found.
        return (await Task.WhenAll(assets.GroupBy(n => n.ParentId).Select(
            async group =>
            {
                var parent = await hierarchyRepository.GetNodeById(group.Key, scanSession.RouteId);
                return new AssetGroup
                {
                    Assets = group.ToList(),
                    ParentFlocName = parent?.Name
                };
            })))
            .ToList();
    }

    private async Task<IEnumerable<INode>> GetAssetsByQRCodeInRoute(string qrText, string routeId)
    {

        var assets = new List<INode>();
        // One custom id can map to several node ids, which are checked one by one.
        var assetIds = await customNodeIdRepository.FindNodeIds(qrText);

        foreach (var assetId in assetIds)
        {
            var asset = await hierarchyRepository.GetNodeById(assetId, routeId);
            // there might be a non-asset which has been given a custom ID
            if (asset != null && asset.Type == NodeType.Asset) 
            {
                assets.Add(asset);
            }
        }

        return assets;
    }
}
