/*
 * Loads help-center articles and sections from the support API and flattens them into one list of
 * section headers, each followed by its articles, for the view. Nothing is fetched while offline,
 * and an HTTP failure is reported through the view instead of being thrown.
 */
using System.Net.Http;
using BrilaNor.Core.Api.Support;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.More;

public class KnowledgeBasePresenter
{
    private readonly IKnowledgeBaseView view;
    private readonly ISupportApi supportApi;
    private readonly INetwork network;

    public KnowledgeBasePresenter(IKnowledgeBaseView view)
    {
        this.view = view;
        this.supportApi = CoreIocContainer.Resolve<ISupportApi>();
        this.network = CoreIocContainer.Resolve<INetwork>();
    }

    public async Task PopulateArticles()
    {
        // Offline, the method returns silently: the view is not notified and keeps whatever it
        // already shows.
        if (!this.network.IsConnected)
            return;

        await this.FetchArticles();
    }

    private async Task FetchArticles()
    {
        // Only HttpRequestException is caught, so any other exception from the two API calls
        // reaches the caller of PopulateArticles.
        try
        {
            var articles = await this.supportApi.GetHelpCenterArticles();
            var sections = await this.supportApi.GetHelpCenterSections();

            var articlesGrouped = this.GetArticlesGroupedBySection(articles, sections).ToList();

            this.view.OnRefreshView(articlesGrouped);
        }
        catch (HttpRequestException)
        {
            this.view.OnFailedToGetArticles(TK.ErrorOccurred, TK.Support.CouldNotFetchArticles);
        }
    }

    private IEnumerable<KnowledgeBaseArticle> GetArticlesGroupedBySection(List<KnowledgeArticle> articles, List<Section> sections)
    {
        // Sections are sorted by name, and each yields a header even when it has no articles; an
        // article whose SectionId matches no section never appears. Example: section B (id 2) and
        // section A (id 1), with article x in 1 and y in 2, give A, x, B, y.
        foreach (var section in sections.OrderBy(section => section.Name))
        {
            yield return new KnowledgeBaseArticle { ArticleType = KnowledgeBaseArticleType.Header, Title = section.Name };
            var articlesBySection = articles.Where(article => article.SectionId == section.Id);
            foreach (var article in articlesBySection)
            {
                yield return new KnowledgeBaseArticle
                {
                    ArticleType = KnowledgeBaseArticleType.Article,
                    Title = article.Title,
                    Url = article.HtmlUrl,
                    AutomationId = $"KnowledgeBase.article_{article.Title}"
                };
            }
        }
    }
}
