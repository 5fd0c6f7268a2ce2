using BrilaNor.Core.Models;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.More;

/// <summary>
/// Screen contract for the list of knowledge base articles.
/// </summary>
public interface IKnowledgeBaseView
{
	/// <summary>
	/// Refresh the list with knowledge base articles
	/// </summary>
	/// <param name="items">List of articles to display</param>
	void OnRefreshView(List<KnowledgeBaseArticle> items);

	/// <summary>
	/// Failed to download all articles
	/// </summary>
	/// <param name="title">Title to display in popup dialog</param>
	/// <param name="message">Description/Content to display in popup dialog</param>
	void OnFailedToGetArticles(XString title, XString message);
}
