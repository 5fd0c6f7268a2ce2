/*
 * Binds support tickets to list rows that show subject, creation date, id and status. A tapped
 * row's ticket is reported through OnTicketSelected. Each holder receives a tap callback that
 * looks the ticket up by position when it is tapped.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Zendesk;
using System;
using System.Collections.Generic;

namespace BrilaNor.Droid.Fragments.More.Zendesk
{
	public class MyRequestsAdapter : RecyclerView.Adapter
	{
		private class MyRequestsItemHolder : RecyclerView.ViewHolder
		{
			public MyRequestsItemHolder(View view, Action<int> tapAction) : base(view)
			{
				// LayoutPosition is read at tap time, so a recycled holder reports the row it now
				// shows.
				view.Click += (Object sender, EventArgs e) => tapAction(this.LayoutPosition);
			}

            public TextView SubjectTextView => this.ItemView.FindViewById<TextView>(Resource.Id.support_my_requests_subject_text_view);

            public TextView DateTimeTextView => this.ItemView.FindViewById<TextView>(Resource.Id.support_my_requests_date_text_view);

            public TextView TicketIdTextView => this.ItemView.FindViewById<TextView>(Resource.Id.support_my_requests_ticket_id_text_view);

            public TextView StatusTextView => this.ItemView.FindViewById<TextView>(Resource.Id.support_my_requests_status_text_view);
		}

        public Action<ZendeskTicket> OnTicketSelected { get; set; }

		public List<ZendeskTicket> Tickets { get; set; }

		/// <summary>
		/// A null Tickets list shows as an empty list rather than throwing.
		/// </summary>
		public override int ItemCount => this.Tickets?.Count ?? 0;

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			if (holder is MyRequestsItemHolder h)
			{
				h.SubjectTextView.Text = this.Tickets[position].Subject;
				h.DateTimeTextView.Text = this.Tickets[position].CreatedDate.ToBrilaNorDateFormat();
				h.TicketIdTextView.Text = this.Tickets[position].Id.ToString();
                // For example, ticket id 42 gives the ContentDescription MyRequests.row_id_42, a
                // per-row id for UI tests.
                h.TicketIdTextView.ContentDescription = "MyRequests.row_id_" + h.TicketIdTextView.Text;
				h.StatusTextView.Text = this.Tickets[position].Status;
			}
		}

		/// <summary>
		/// Every row uses the same layout, so viewType is ignored.
		/// </summary>
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) =>
			new MyRequestsItemHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.view_support_my_requests_list_item, parent, false), (i) => this.OnTicketSelected?.Invoke(this.Tickets[i]));
	}
}
