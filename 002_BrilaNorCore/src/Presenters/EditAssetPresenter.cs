/*
 * Lets the user link a QR code to one asset of a route, or unlink it, by storing or clearing the
 * asset's custom node id. The asset and route ids are read once from the EditAssetPayload in the
 * container, so that payload must be populated before this presenter is built. Link checks the
 * camera and the permission, registers FinishedScanningQR with the scan session and then starts
 * scanning. The scan result is validated and saved, and after each successful save or clear the
 * link button is recomputed from the service.
 */
using Foundation;
using BrilaNor.Core.Services;
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters
{
    public class EditAssetPresenter
    {
        private readonly IEditAssetView view;
        private readonly ICustomNodeIdService customNodeIdService;
        private readonly Foundation.ILogger? logger;
        private readonly IScanQRPayload scanQRPayload;
        private readonly ISQLiteHierarchyRepository hierarchyRepository;
        private readonly string routeId;
        private readonly string assetId;

        public EditAssetPresenter(IEditAssetView view)
        {
            this.view = view;

            customNodeIdService = CoreIocContainer.Resolve<ICustomNodeIdService>();
            scanQRPayload = CoreIocContainer.Resolve<IScanQRPayload>();
            logger = CoreIocContainer.Resolve<Foundation.ILogger>();
            hierarchyRepository = CoreIocContainer.Resolve<ISQLiteHierarchyRepository>();

            EditAssetPayload editAssetPayload = CoreIocContainer.Resolve<EditAssetPayload>();
            routeId = editAssetPayload.RouteId;
            assetId = editAssetPayload.AssetId;
        }

        public async Task InitView()
        {
            view.SetAssetName(await GetAssetName());
            UpdateLinkButtonState();
        }

        public async void Link()
        {
            // Returns without scanning when no camera is available or the permission is refused.
            // The session callback is registered before the view starts scanning.
            if (!CameraUtils.CheckCameraAvailable(view) || !await PermissionUtils.CheckAndRequestPermission(new CameraPermission(view)))
            {
                return;
            }
            scanQRPayload.StartNewSession(FinishedScanningQR);
            view.BeginScanningQR();
        }

        public async void Unlink()
        {
            // Passing null clears the link. The button is refreshed only when the call did not
            // throw.
            if (await SetCustomAssetId(assetId, null))
            {
                UpdateLinkButtonState();
                return;
            }
        }

        private async Task<string?> GetAssetName()
        {
            // Returns null when no node with that id exists in the route.
            INode? customAssetIdNode = await hierarchyRepository.GetNodeById(assetId, routeId);
            return customAssetIdNode?.Name;
        }

        /// <summary>
        /// Returns false only on exception; an Outdated result still counts as success after the
        /// info message.
        /// </summary>
        private async Task<bool> SetCustomAssetId(string assetNodeId, string? customAssetId)
        {
            try
            {
                if (SetCustomNodeIdResult.Outdated == await customNodeIdService.SetCustomNodeId(assetNodeId, customAssetId))
                {
                    view.ShowMessage(TK.Info, TK.FunctionalLocations.QRCodeAlreadyUpdated);
                }
            }
            catch (System.Exception exception)
            {
                // Any exception is logged with the asset id and shown as a generic error. The
                // resulting false makes callers skip the button refresh.
                logger?.WithParam("assetId", assetNodeId).Error(exception, "Failed to PUT custom node ID");
                view.ShowMessage(TK.ErrorOccurred, TK.Empty);
                return false;
            }

            return true;
        }

        private async void FinishedScanningQR(string? result)
        {
            // A null or empty result ends the flow without any message.
            if (string.IsNullOrEmpty(result))
            {
                return;
            }

            if (!IsValidQRCode(result))
            {
                logger?.WithParam("assetId", assetId).Info("Attempted to link unsupported QR code");
                view.ShowMessage(TK.Info, TK.FunctionalLocations.QRCodeNotSupported);
                return;
            }

            if (await SetCustomAssetId(assetId, result))
            {
                UpdateLinkButtonState();
            }
        }

        private static bool IsValidQRCode(string text)
        {
            // Rejects any text that contains a comma or an equals sign. For example, "PUMP-12"
            // passes, while "id=5" and "a,b" both fail.
            return !text.Contains(',') && !text.Contains('=');
        }

        /// <summary>
        /// Shows Unlink when linked, Link otherwise.
        /// </summary>
        private async void UpdateLinkButtonState()
        {
            bool isLinked = await customNodeIdService.IsLinked(assetId);
            view.SetLinkAction(isLinked ? LinkAction.Unlink : LinkAction.Link);
        }
    }
}
