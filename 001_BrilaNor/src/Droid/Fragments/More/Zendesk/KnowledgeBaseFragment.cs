/*
 * Shows the knowledge-base FAQ list and opens a tapped article's URL in a WebViewFragment. The
 * adapter is created and subscribed once in the constructor, so recreating the view adds no second
 * handler. OnCreateView attaches the adapter to a fresh RecyclerView. OnViewCreated asks the
 * presenter for articles, and the list arrives through OnRefreshView.
 */
using Android.OS;
using Android.Views;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using BrilaNor.XNative.Droid.Fragments;
using System.Collections.Generic;

namespace BrilaNor.Droid.Fragments.More.Zendesk
{
    using AndroidX.RecyclerView.Widget;
    using Core.Models;

    public class KnowledgeBaseFragment : BaseFragment, IKnowledgeBaseView
    {
        private readonly KnowledgeBasePresenter presenter;

        private readonly KnowledgeBaseAdapter adapter;

        private RecyclerView articlesList;

        public KnowledgeBaseFragment() : base()
        {
            this.adapter = new KnowledgeBaseAdapter();
            this.adapter.OnArticleSelected += OnArticleSelected;
            this.presenter = new KnowledgeBasePresenter(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_support_knowledge_base, container, false);
            this.Title = TK.Support.ZendeskFaq.Translate();

            articlesList = view.FindViewById<RecyclerView>(Resource.Id.support_knowledge_base_articles);
            articlesList.SetLayoutManager(new LinearLayoutManager(view.Context));
            articlesList.SetAdapter(this.adapter);

            return view;
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            await this.presenter.PopulateArticles();
        }

        public void OnRefreshView(List<KnowledgeBaseArticle> items)
        {
            // The presenter's list is used as is, not copied, and the whole list is redrawn.
            this.adapter.Articles = items;
            this.adapter.NotifyDataSetChanged();
        }

        public void OnFailedToGetArticles(XString title, XString message)
        {
            var context = this.Context;
            // Returns quietly when the fragment has no Context to show the alert in.
            if (context == null)
            {
                return;
            }

            this.Context.ShowAlert(title, message);
        }

        private void OnArticleSelected(KnowledgeBaseArticle article)
        {
            // Custom makes WebViewFragment load the URL itself in OnCreateView and skip the
            // presenter in OnResume; true marks HtmlString as a URL rather than markup.
            var webView = new WebViewFragment { WebPageType = Core.Presenters.More.WebPageTypes.Custom };
            webView.AssignHtmlString(article.Url, true);
            NavigateTo(webView);
        }
    }
}
