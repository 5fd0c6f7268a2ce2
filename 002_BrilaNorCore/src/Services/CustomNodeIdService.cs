/*
 * Keeps custom node ids (QR codes) linked to nodes in a local repository and reconciles them with
 * the remote QR code API. A local set writes through ReplaceIfNewer with the current time, then,
 * when online, pushes that record and stores whatever the server reports as current. Timestamps
 * travel as Unix milliseconds both ways.
 */
using System.Net;
using System.Runtime.CompilerServices;
using BrilaNor.Core.Api.QRCode;
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.Services;

public interface ICustomNodeIdService
{
    Task<SyncToRemoteResult> SyncToRemote(CustomNodeIdRecord record);
    Task<SetCustomNodeIdResult> SetCustomNodeId(string nodeId, string customNodeId);
    Task<bool> IsLinked(string nodeId);
}

public class CustomNodeIdService(ISQLiteCustomNodeIdRepository customNodeIdRepository, INetwork network, IQRCodeApi qrCodeApi) : ICustomNodeIdService
{
    public async Task<SyncToRemoteResult> SyncToRemote(CustomNodeIdRecord record)
    {
        try
        {
            // The record's own timestamp is sent with the value, and whatever the server returns
            // as current is written back with Remote origin, even when DidUpdate is false.
            var apiResponse = await qrCodeApi.SetQRCode(record.NodeId, record.CustomNodeId, DateTimeOffset.FromUnixTimeMilliseconds(record.TimestampMs));
            await customNodeIdRepository.ReplaceIfNewer(
                apiResponse.Current.NodeId,
                apiResponse.Current.QRCode,
                apiResponse.Current.UpdatedAt.ToUnixTimeMilliseconds(),
                CustomIdOrigin.Remote);

            return apiResponse.DidUpdate ? SyncToRemoteResult.Updated : SyncToRemoteResult.NotUpdated;
        }
        catch (ApiResponseException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            await customNodeIdRepository.Delete(record.NodeId);
            return SyncToRemoteResult.Deleted;
        }
    }

    public async Task<SetCustomNodeIdResult> SetCustomNodeId(string nodeId, string customNodeId)
    {
        var current = await customNodeIdRepository.ReplaceIfNewer(nodeId, customNodeId, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), CustomIdOrigin.Local);
        // A null from ReplaceIfNewer is reported as Outdated, and nothing is synced.
        if (current == null)
        {
            return SetCustomNodeIdResult.Outdated;
        }

        if (!network.IsConnected)
        {
            // Offline, the value is kept only in the local store.
            return SetCustomNodeIdResult.Local;
        }

        var result = await SyncToRemote(current);
        // NotUpdated becomes Outdated; SyncToRemote has already stored the server's current value
        // locally.
        return result switch
        {
            SyncToRemoteResult.Updated => SetCustomNodeIdResult.Remote,
            SyncToRemoteResult.NotUpdated => SetCustomNodeIdResult.Outdated,
            SyncToRemoteResult.Deleted => SetCustomNodeIdResult.Deleted,
            _ => throw new SwitchExpressionException(result),
        };
    }

    public Task<bool> IsLinked(string nodeId)
    {
        return customNodeIdRepository.IsLinked(nodeId);
    }
}
