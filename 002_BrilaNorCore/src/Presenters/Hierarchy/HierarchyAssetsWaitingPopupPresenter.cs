/*
 * Sets the waiting-for-upload popup text, choosing the online or offline wording from
 * INetwork.IsConnected. The check runs once in InitView, and no listeners are connected, so the
 * text stays the same if the connection changes later.
 */
using BrilaNor.Core.Services;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Hierarchy
{
    public class HierarchyAssetsWaitingPopupPresenter : IPresenterLifecycle
    {
        private readonly IHierarchyAssetsWaitingView view;
        private readonly INetwork network;

        public HierarchyAssetsWaitingPopupPresenter(IHierarchyAssetsWaitingView view)
        {
            this.view = view;
            this.network = CoreIocContainer.Resolve<INetwork>();

        }

        public void InitView()
        {
            var title = network.IsConnected ? TK.Assets.WaitingForUploadDescription : TK.Assets.WaitingForUploadDescriptionOffline;
            view.SetDescriptionText(title);
        }

        public void ConnectListeners()
        {
        }
        public void DisconnectListeners()
        {
        }

    }

}
