/*
 * View contract for a numeric point: choose a circular or level gauge, warn about invalid values,
 * and allow navigation.
 */
namespace BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;

public interface INumericPointView : INodeView
{
    void OnShowCircularGauge();
    void OnShowLevelGauge();
    void OnShowInvalidValueAlert(XString message);
    void SetAutomationId(string textFieldValueId, string alarmImageId);
    void AllowNavigation(bool allowNavigation);
}
