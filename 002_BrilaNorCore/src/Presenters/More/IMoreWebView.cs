namespace BrilaNor.Core.Presenters.More;

/// <summary>
/// Screen contract for web pages that show HTML fetched from the server.
/// </summary>
public interface IMoreWebView
{
	/// <summary>
	/// Html has been fetched from server
	/// </summary>
	void OnHtmlReceived(string data);
}
