/*
 * Shows the status of the ad hoc routes recorded against one asset. The asset id comes from a
 * payload resolved from the container at construction. Populate loads the route statuses, toggles
 * the empty state, then passes the asset label and the statuses to the view. The listener and
 * view-setup hooks are empty, so Populate is the only method that touches the view.
 */
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Hierarchy
{
    public class HierarchyStatusPresenter : IPresenterLifecycleAsync
    {
        private readonly string assetId;
        private readonly IHierarchyStatusView view;
        private readonly ISQLiteRoutesRepository routesRepository;
        private readonly ISQLiteAdHocRouteHierarchyRepository hierarchyRepository;

        public HierarchyStatusPresenter(IHierarchyStatusView view)
        {
            this.view = view;
            var payload = CoreIocContainer.Resolve<IHierarchyAssetPayload>();
            assetId = payload.AssetId;
            routesRepository = CoreIocContainer.Resolve<ISQLiteRoutesRepository>();
            hierarchyRepository = CoreIocContainer.Resolve<ISQLiteAdHocRouteHierarchyRepository>();
        }

        public async Task<bool> Populate()
        {
            var routeStatuses = await routesRepository.GetAdHocRouteStatuses(assetId);
            UpdateEmptyState(routeStatuses);
            var asset = await hierarchyRepository.GetAsset(assetId);
            // A missing asset gives a null label instead of an exception, because of the
            // null-conditional access.
            view.SetAssetName(asset?.Label);
            view.SetRouteStatuses(routeStatuses);
            return true;
        }

        private void UpdateEmptyState(List<Models.SQLite.AdHocRouteStatus> routeStatuses)
        {
            XString title = TK.Assets.NoCollectedDataTitle;
            XString message = TK.Assets.NoCollectedDataText;
            // A single route status is enough to hide the placeholder. Only an empty list shows
            // it, with the no-collected-data title and text.
            if (routeStatuses.Count > 0)
            {
                view.HideEmptyState();
            }
            else
            {
                view.ShowEmptyState(title, message);
            }
        }

        public void ConnectListeners()
        {

        }

        public void DisconnectListeners()
        {

        }

        public void InitView()
        {

        }
    }
}
