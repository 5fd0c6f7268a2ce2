/*
 * Lists knowledge-base entries in a RecyclerView that mixes header rows with clickable article
 * rows. Each entry's ArticleType, cast to int, serves as its view type. OnCreateViewHolder maps
 * that type back to a header or an article holder. Taps on article rows pass the tapped entry to
 * OnArticleSelected.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models;
using System;
using System.Collections.Generic;

namespace BrilaNor.Droid.Fragments.More.Zendesk
{
    public class KnowledgeBaseAdapter : RecyclerView.Adapter
	{
        public List<KnowledgeBaseArticle> Articles { get; set; }

        public Action<KnowledgeBaseArticle> OnArticleSelected;

		private class KnowledgeBaseItemHolder : RecyclerView.ViewHolder
		{
			public KnowledgeBaseItemHolder(View v) : base(v) { }

			/// <summary>
			/// Looks up the TextView on every access; the header and article layouts share this id.
			/// </summary>
			public TextView Title => this.ItemView.FindViewById<TextView>(Resource.Id.knowledge_base_article_name);
		}

		private class KnowledgeBaseHeaderHolder : RecyclerView.ViewHolder
		{
			public KnowledgeBaseHeaderHolder(View v) : base(v) { }

			public TextView Title => this.ItemView.FindViewById<TextView>(Resource.Id.knowledge_base_article_name);
		}

		/// <summary>
		/// A null Articles list shows as an empty list rather than throwing.
		/// </summary>
		public override int ItemCount => this.Articles?.Count ?? 0;

        public override int GetItemViewType(int position) => (int)this.Articles[position].ArticleType;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            switch (holder)
            {
                case KnowledgeBaseItemHolder h:
					h.Title.Text = this.Articles[position].Title;
					// Only article rows get an automation id; header rows show just their title.
					h.Title.ContentDescription = this.Articles[position].AutomationId;
					break;
                case KnowledgeBaseHeaderHolder h:
                    h.Title.Text = this.Articles[position].Title;
                    break;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			RecyclerView.ViewHolder holder = null;

			// A view type that is neither Header nor Article leaves holder null.
			switch ((KnowledgeBaseArticleType)viewType)
			{
                case KnowledgeBaseArticleType.Header:
                    // Header rows are made non-clickable and get no tap handler.
                    holder = new KnowledgeBaseHeaderHolder(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.view_support_knowledge_base_article_header, parent, false)) { ItemView = { Clickable = false} };
                    break;
                case KnowledgeBaseArticleType.Article:
                    var articleItem = new KnowledgeBaseItemHolder(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.view_support_knowledge_base_article, parent, false));
                    // BindingAdapterPosition is read at tap time, not at creation, so a recycled
                    // holder reports the entry it currently shows.
                    articleItem.ItemView.Click += (sender, args) => this.OnArticleSelected?.Invoke(this.Articles[articleItem.BindingAdapterPosition]);
                    holder = articleItem;
                    break;
            }

			return holder;
		}
	}
}
