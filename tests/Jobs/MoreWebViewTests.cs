using BrilaNor.Core.Presenters.More;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J41: the licence agreement and the acknowledgements open from HTML built into the core.
public class MoreWebViewTests
{
    [Fact]
    public async Task LegalPagesShowTheirBuiltInHtml()
    {
        await TestApp.StartAsync();
        var (view, screen) = FakeView.Create<IMoreWebView>();
        var presenter = new MoreWebViewPresenter(view);

        presenter.Populate(WebPageTypes.EULA);
        presenter.Populate(WebPageTypes.Acknowledgements);

        var pages = screen.Of(nameof(IMoreWebView.OnHtmlReceived)).Select(a => (string)a[0]).ToList();
        Assert.Equal(2, pages.Count);
        Assert.All(pages, html => Assert.Contains("<html", html, StringComparison.OrdinalIgnoreCase));
        Assert.NotEqual(pages[0], pages[1]);
    }
}
