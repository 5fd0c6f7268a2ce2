/*
 * Gives the view embedded HTML for the license agreement or the acknowledgements page, chosen by
 * WebPageTypes; any other type leaves the view without content.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.More;

public class MoreWebViewPresenter
{
    private readonly IMoreWebView view;

    public MoreWebViewPresenter(IMoreWebView view)
    {
        this.view = view;
    }

    public void Populate(WebPageTypes type)
    {
        switch (type)
        {
            case WebPageTypes.EULA:
                this.view.OnHtmlReceived(EmbeddedResources.EULA);
                break;
            case WebPageTypes.Acknowledgements:
                this.view.OnHtmlReceived(EmbeddedResources.Acknowledgements);
                break;
        }
    }
}
