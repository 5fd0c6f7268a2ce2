/*
 * Response wrapper holding a count and a list of knowledge articles.
 */
using System.Collections.Generic;

namespace BrilaNor.Core.Models;

public class KnowledgeArticlesResponse
{
	public int Count { get; set; }
	public List<KnowledgeArticle> Articles { get; set; }
}
