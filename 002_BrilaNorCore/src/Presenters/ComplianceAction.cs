/*
 * Lists the compliance actions a user can take and turns them into localized labels.
 */
namespace BrilaNor.Core.Presenters;

using BrilaNor.Core.Utils;

public enum ComplianceAction
{
    Reset,
    SetNotMonitored,
    SetOutOfService,
}

public static class ComplianceActionUtils
{
    /// <summary>
    /// Maps lazily through Select. SetNotMonitored and SetOutOfService get their own labels, while
    /// Reset and any other value fall through to the can-collect-data label, so [Reset,
    /// SetOutOfService] yields CanCollectData, then ComplianceOutOfService.
    /// </summary>
    public static IEnumerable<XString> ToLocalized(IEnumerable<ComplianceAction> actions)
        => actions.Select(action => action switch
        {
            ComplianceAction.SetNotMonitored => TK.Compliance.ComplianceNotMonitored,
            ComplianceAction.SetOutOfService => TK.Compliance.ComplianceOutOfService,
            _ => TK.Compliance.CanCollectData,
        });
}
