/*
 * Holds the current scan session and replaces it whenever a new one starts. ReadQRCodeSession
 * hands a scanned string to its callback. FindAssetSession carries a route id and a list of
 * selectable assets, and hands the chosen node to its callback.
 */
using System;
using System.Collections.Generic;
using BrilaNor.Core.Presenters;

namespace BrilaNor.Core.Models;

public abstract class ScanSession
{
    protected ScanSession() { }
}

public class ScanQRPayload : IScanQRPayload
{
    /// <summary>
    /// Only the two Start methods assign this, each time replacing any previous session.
    /// </summary>
    public ScanSession CurrentSession { get; private set; }
    public void StartFindingAsset(Action<INode> onAssetSelected, string routeId)
    {
        CurrentSession = new FindAssetSession(routeId, onAssetSelected);
    }

    public void StartNewSession(Action<string> onResult)
    {
        CurrentSession = new ReadQRCodeSession(onResult);

    }
}

public class ReadQRCodeSession : ScanSession, IScanSession<string>
{
    private readonly Action<string> onResult;

    public ReadQRCodeSession(Action<string> onResult)
    {
        this.onResult = onResult;
    }

    /// <summary>
    /// Invokes the stored callback every time it is called; there is no guard against repeated
    /// results.
    /// </summary>
    public void SetResult(string result)
    {
        onResult(result);
    }
}

public class FindAssetSession : ScanSession, IScanSession<INode>
{
    private readonly Action<INode> onResult;

    public string RouteId { get; private set; }

    /// <summary>
    /// The constructor does not set this, so it stays null until assigned.
    /// </summary>
    public List<AssetGroup> SelectableAssets { get; set; }

    public FindAssetSession(string routeId, Action<INode> onResult)
    {
        this.RouteId = routeId;
        this.onResult = onResult;
    }
    /// <summary>
    /// Forwards the chosen node straight to the callback given at construction.
    /// </summary>
    public void SetResult(INode node)
    {
        onResult(node);
    }
}
