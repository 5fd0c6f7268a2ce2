/*
 * Tells whether a knowledge base entry is a header or an article.
 */
namespace BrilaNor.Core.Models;

public enum KnowledgeBaseArticleType
{
    Header,
    Article,
}
