/*
 * A knowledge base article entry: its type, title, URL and automation id.
 */
namespace BrilaNor.Core.Models;

public class KnowledgeBaseArticle
{
    public KnowledgeBaseArticleType ArticleType { get; set; }
    public string Title { get; set; }
    public string Url { get; set; }
    public string AutomationId { get; set; }
}
