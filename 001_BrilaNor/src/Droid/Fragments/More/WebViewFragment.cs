/*
 * Shows web content for the More section in a WebView that is built in code rather than inflated
 * from a layout. Callers set WebPageType, and for Custom pages also HtmlString and IsUrl, before
 * the view is created. OnCreateView sets the title and loads any direct content. OnResume then
 * asks the presenter to populate every non-Custom type, and OnHtmlReceived loads markup handed
 * back through the IMoreWebView callback.
 */
using Android.OS;
using Android.Views;
using Android.Webkit;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments;

namespace BrilaNor.Droid.Fragments.More
{
    public class WebViewFragment : BaseFragment, IMoreWebView
    {
        private readonly MoreWebViewPresenter presenter;

        private WebView webView;

        public string HtmlString { get; set; }

        public bool IsUrl { get; set; }

        public WebPageTypes WebPageType { get; set; }

        /// <summary>
        /// The presenter is given this fragment as its view, so its callbacks reach this instance.
        /// </summary>
        public WebViewFragment() : base() => this.presenter = new MoreWebViewPresenter(this);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            this.webView = new WebView(this.Context);

            // EULA and Acknowledgements load nothing here, and their content can only arrive later
            // through OnHtmlReceived. Every other type, Custom included, loads HtmlString at once:
            // as a URL when IsUrl is true, otherwise as inline UTF-8 HTML with no base URL.
            switch (this.WebPageType)
            {
                case WebPageTypes.EULA:
                    this.Title = TK.More.UserLicenseAgreementTitle.Translate();
                    break;
                case WebPageTypes.Acknowledgements:
                    this.Title = TK.More.Acknowledgments.Translate();
                    webView.Settings.JavaScriptEnabled = true;
                    break;
                default:
                    if (IsUrl)
                        webView.LoadUrl(HtmlString);
                    else
                        webView.LoadDataWithBaseURL(null, HtmlString, "text/html", "utf-8", null);
                    break;
            }

            return this.webView;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Custom pages were already loaded in OnCreateView, so the presenter is skipped for
            // them.
            if (this.WebPageType != WebPageTypes.Custom)
            {
                this.presenter.Populate(this.WebPageType);
            }
        }

        /// <summary>
        /// Uses webView from OnCreateView, so it works only after the view has been created.
        /// </summary>
        public void OnHtmlReceived(string data)
        {
            this.webView.LoadDataWithBaseURL(null, data, "text/html", "utf-8", null);
        }
    }

    public static class WebViewFragmentExtensions
    {
        /// <summary>
        /// Returns the same fragment, so the call can be chained where the fragment is built.
        /// </summary>
        public static WebViewFragment AssignHtmlString(this WebViewFragment webView, string htmlString, bool isUrl)
        {
            webView.HtmlString = htmlString;
            webView.IsUrl = isUrl;

            return webView;
        }
    }
}
