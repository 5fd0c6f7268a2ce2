/*
 * Shows a list of companies, one row per item, with its name and a check mark on the selected one.
 * All rows share the click listener passed to the constructor. A null Items list shows no rows.
 */
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models;
using BrilaNor.XNative.Droid.Extensions;
using Object = Java.Lang.Object;

namespace BrilaNor.Droid.Fragments.More;

public class SelectCompanyRow : RecyclerView.ViewHolder
{
    public TextView CompanyName { get; private set; }

    public ImageView Selected { get; private set; }

    public SelectCompanyRow(View itemView) : base(itemView)
    {
        CompanyName = itemView.FindViewById<TextView>(Resource.Id.textview_source_name);
        Selected = itemView.FindViewById<ImageView>(Resource.Id.imageview_source_selected);
    }
}

public class SelectCompanyAdapter : RecyclerView.Adapter
{
    private readonly Android.Views.View.IOnClickListener clickListener;

    public List<SelectCompanyItem> Items { get; set; }

    public SelectCompanyAdapter(Android.Views.View.IOnClickListener onClickListener)
    {
        clickListener = onClickListener;
    }

    public override int ItemCount => Items?.Count ?? 0;

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        if (holder is SelectCompanyRow row)
        {
            var item = Items[position];
            row.CompanyName.Text = item.Name;
            row.CompanyName.ContentDescription = item.Name;
            // Invisible rather than Gone keeps the check mark's space in the row whether the
            // company is selected or not.
            row.Selected.Visibility = item.Selected ? ViewStates.Visible : ViewStates.Invisible;
            row.ItemView.SetOnClickListener(clickListener);
            // The row description changes with selection, which tells the selected company apart
            // from the others.
            row.ItemView.ContentDescription = item.Selected ? "selectCompany.row_company_selected" : "selectCompany.row_company";
        }
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var view = LayoutInflater.FromContext(parent.Context)!
            .Inflate(Resource.Layout.list_row_source, parent, false);
        return new SelectCompanyRow(view);
    }
}
