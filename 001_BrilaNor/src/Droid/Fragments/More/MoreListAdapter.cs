/*
 * Adapts the More menu items to four kinds of row: section headers, plain tappable rows, a user
 * info row and a switch row for app update checks. GetItemViewType chooses the kind from each
 * item's Command and IsSection. OnCreateViewHolder inflates the matching layout, and
 * OnBindViewHolder fills it according to the holder's type. Plain rows share the click listener
 * given to the constructor, while the switch row reports its new state through
 * OnCheckForAppUpdatesChanged. Items is set from outside, and the owner calls NotifyDataSetChanged
 * after replacing it.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using Object = Java.Lang.Object;

namespace BrilaNor.Droid.Fragments.More;

public class MoreListAdapter : RecyclerView.Adapter
{
    /// <summary>
    /// The numeric values of these members are the view type ints passed from GetItemViewType to
    /// OnCreateViewHolder.
    /// </summary>
    enum MoreRowTypes
    {
        Section,
        Row,
        UserInfo,
        CheckForAppUpdates,
    }

    readonly Android.Views.View.IOnClickListener clickListener;

    /// <summary>
    /// Invoked with the switch's new checked state; while it is null, taps on the switch report
    /// nothing.
    /// </summary>
    public Action<bool> OnCheckForAppUpdatesChanged;

    public List<MoreItem> Items { get; set; }

    /// <summary>
    /// A null Items list shows as an empty menu.
    /// </summary>
    public override int ItemCount => Items?.Count ?? 0;

    public MoreListAdapter(Android.Views.View.IOnClickListener onClickListener)
    {
        clickListener = onClickListener;
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        var item = Items[position];
        if (holder is MoreListRow row)
        {
            row.Label.Text = item.Title.Translate();
            // Content descriptions are built from the translated text, so they change with the
            // language. For example, a label of "Help" gives "More.row_title_Help".
            row.Label.ContentDescription = "More.row_title_" + row.Label.Text;
            // Prefers the translatable value; the raw Value is shown only when TranslatedValue is
            // null.
            row.Hint.Text = item.TranslatedValue != null
                ? item.TranslatedValue.Translate()
                : item.Value;
            // Only plain rows get the shared click listener here; sections, the user row and the
            // switch row are not made clickable in this method.
            row.ItemView.SetOnClickListener(clickListener);
            row.Hint.ContentDescription = "More.row_value_" + row.Hint.Text;

            if (item.Command == MoreCommand.Logout)
            {
                // Gives the logout row a constant description on top of the text-based ones on its
                // label and hint.
                row.ItemView.ContentDescription = "More.row_log_out";
            }
        }
        else if (holder is MoreListSection section)
        {
            section.Label.Text = item.Title.Translate();

            // This hides the section label if it isn't used
            section.Label.Visibility = section.Label.Text.IsNullOrEmpty() ? ViewStates.Gone : ViewStates.Visible;
        }
        else if (holder is MoreListUser user)
        {
            user.Username.Text = item.Title.Translate();
            user.Email.Text = item.Value;

            user.Container.SetBackgroundColor(Color.White);
        }
        else if (holder is MoreCheckForAppUpdates toggle)
        {
            toggle.Title.Text = item.Title.Translate();
            // Only the exact string "true" checks the switch; "True", null or any other value
            // leaves it unchecked.
            toggle.Switch.Checked = item.Value == "true";
        }
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        switch ((MoreRowTypes)viewType)
        {
            case MoreRowTypes.Section:
            {
                var view = LayoutInflater.FromContext(parent.Context)!
                    .Inflate(Resource.Layout.more_list_section, parent, false);
                return new MoreListSection(view);
            }
            case MoreRowTypes.UserInfo:
            {
                var view = LayoutInflater.FromContext(parent.Context)!
                    .Inflate(Resource.Layout.more_list_user, parent, false);
                return new MoreListUser(view);
            }
            case MoreRowTypes.CheckForAppUpdates:
            {
                var view = LayoutInflater.FromContext(parent.Context)!
                    .Inflate(Resource.Layout.more_list_check_for_app_updates, parent, false);

                var liveToggle = new MoreCheckForAppUpdates(view);
                // Attached once when the holder is created rather than on each bind, so a recycled
                // holder does not collect extra handlers. It reads the state from the sender, so
                // it needs no position.
                liveToggle.Switch.Click += (sender, _) =>
                {
                    OnCheckForAppUpdatesChanged?.Invoke((sender as Switch)!.Checked);
                };

                return liveToggle;
            }
            // Row, and any view type not listed above, falls through to the plain row layout.
            default:
            {
                var view = LayoutInflater.FromContext(parent.Context)!
                    .Inflate(Resource.Layout.more_list_row, parent, false);
                return new MoreListRow(view);
            }
        }
    }

    /// <summary>
    /// The Command checks win over IsSection. A UserInfo item is always the user row, and a
    /// CheckForAppUpdatesSettings item is always the switch row.
    /// </summary>
    public override int GetItemViewType(int position)
    {
        var item = Items[position];

        if (item.Command == MoreCommand.UserInfo)
        {
            return (int)MoreRowTypes.UserInfo;
        }

        if (item.Command == MoreCommand.CheckForAppUpdatesSettings)
        {
            return (int)MoreRowTypes.CheckForAppUpdates;
        }

        // Reached only for items with neither command; IsSection then picks the header layout or
        // the plain row layout.
        return Items[position].IsSection ? (int)MoreRowTypes.Section : (int)MoreRowTypes.Row;
    }
}

/// <summary>
/// RecyclerView RowHolder to represent a single row
/// </summary>
class MoreListRow : RecyclerView.ViewHolder
{
    public TextView Label { get; private set; }

    public TextView Hint { get; private set; }

    public MoreListRow(View itemView) : base(itemView)
    {
        Label = itemView.FindViewById<TextView>(Resource.Id.textview_more_list_row_label);
        Hint = itemView.FindViewById<TextView>(Resource.Id.textview_more_list_row_hint);
    }
}

/// <summary>
/// RecyclerView RowHolder to represent a section label
/// </summary>
class MoreListSection : RecyclerView.ViewHolder
{
    public TextView Label { get; private set; }

    public MoreListSection(View itemView) : base(itemView)
    {
        Label = itemView.FindViewById<TextView>(Resource.Id.textview_more_list_row_section);
    }
}

/// <summary>
/// RecyclerView RowHolder to represent user info
/// </summary>
class MoreListUser : RecyclerView.ViewHolder
{
    public TextView Username { get; private set; }

    public TextView Email { get; private set; }

    public LinearLayout Container { get; private set; }

    public MoreListUser(View itemView) : base(itemView)
    {
        Username = itemView.FindViewById<TextView>(Resource.Id.more_user_text_username);
        Email = itemView.FindViewById<TextView>(Resource.Id.more_user_text_email);
        Container = itemView.FindViewById<LinearLayout>(Resource.Id.more_user_container);
    }
}

class MoreCheckForAppUpdates : RecyclerView.ViewHolder
{
    public TextView Title { get; private set; }

    public Switch Switch { get; private set; }

    public LinearLayout Container { get; private set; }

    public MoreCheckForAppUpdates(View itemView) : base(itemView)
    {
        Title = itemView.FindViewById<TextView>(Resource.Id.more_live_measurement_title);
        Switch = itemView.FindViewById<Switch>(Resource.Id.more_live_measurement_switch);
        Container = itemView.FindViewById<LinearLayout>(Resource.Id.more_live_measurement_container);
    }
}
