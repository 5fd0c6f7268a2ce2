using BrilaNor.Core.Models;

namespace BrilaNor.Core.Presenters.More;

/// <summary>
/// Interface for views that can be configured to use certain connection flags
/// </summary>
public interface IDownloadSettingsView
{
	/// <summary>
	/// Update the view
	/// </summary>
	/// <param name="items">Items for view to use</param>
	void OnUpdateView(List<DownloadSettingsItem> items);
}
