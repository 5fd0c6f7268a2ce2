/*
 * Lets a presenter show measurement summaries, confirm saving, and close.
 */
namespace BrilaNor.Core.Presenters.Hierarchy;

public interface IHierarchySummaryView
{
	void SetSummary(List<SummaryMeasurement> summary);
	void ShowMeasurementsSavedPopup();
	void Close();
}
