namespace BrilaNor.Core.Presenters;
/// <summary>
/// Reset clears a compliance status set by the other two actions.
/// </summary>
public enum ComplianceAction
{
    Reset,
    SetNotMonitored,
    SetOutOfService,
}
