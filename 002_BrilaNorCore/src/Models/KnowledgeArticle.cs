/*
 * Knowledge article record read with System.Text.Json; SectionId and HtmlUrl map snake_case JSON
 * names, and the other properties use their own names.
 */
using System.Text.Json.Serialization;

namespace BrilaNor.Core.Models;

public class KnowledgeArticle
{
    [JsonPropertyName("section_id")]
    public long SectionId { get; set; }

    public long Id { get; set; }
    public bool Draft { get; set; }
    public string Title { get; set; }
    public string Name { get; set; }

    [JsonPropertyName("html_url")]
    public string HtmlUrl { get; set; }

    public string SectionName { get; set; }
}
