/*
 * RecyclerView adapter for a fixed three-row asset editor: a section header, an asset-name text
 * row and a QR-code link/unlink button row. The LinkAction and AssetName setters change the shared
 * row objects in place and then notify that row's position so it is bound again. GetItemViewType
 * passes each row's CellType to OnCreateViewHolder, which picks the cell class, and
 * OnBindViewHolder copies the row's title, value, colour and click action into that cell.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Foundation;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Utils;
using BrilaNor.XNative.Droid.Extensions;
using Color = System.Drawing.Color;

namespace BrilaNor.XNative.Droid.Activities.Routes
{
    public class EditAssetAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Kept as fields so the setters can update these exact instances and find their positions
        /// with IndexOf.
        /// </summary>
        private readonly EditAssetItem assetNameRow;
        private readonly LinkButtonitem linkButtonRow;
        private readonly List<EditAssetItem> items;

        /// <summary>
        /// The current OnLinkButtonTapped or OnUnlinkButtonTapped delegate is copied into the row
        /// when this is set. Set those callbacks first, because later changes to them do not reach
        /// the row. Values other than Link and Unlink change nothing.
        /// </summary>
        public LinkAction LinkAction
        {
            set
            {
                if (value == LinkAction.Link)
                {
					linkButtonRow.Color = Colors.CALNORABlue;
                    linkButtonRow.OnClick = OnLinkButtonTapped;
					linkButtonRow.Value = TK.AssetPage.LinkAssetQRCode.Translate();
					NotifyItemChanged(items.IndexOf(linkButtonRow));
					return;
				}
				if (value == LinkAction.Unlink)
				{
					linkButtonRow.Color = Colors.Danger600;
					linkButtonRow.OnClick = OnUnlinkButtonTapped;
					linkButtonRow.Value = TK.AssetPage.UnlinkAssetQRCode.Translate();
					NotifyItemChanged(items.IndexOf(linkButtonRow));
				}
			}
        }

        public string AssetName
        {
            set
            {
                assetNameRow.Value = value;
				NotifyItemChanged(items.IndexOf(assetNameRow));
			}
        }

        public Action OnLinkButtonTapped { get; set; }
        public Action OnUnlinkButtonTapped { get; set; }

        public EditAssetAdapter()
        {
            assetNameRow = new EditAssetItem { Title = TK.AssetPage.AssetName };
			linkButtonRow = new LinkButtonitem { Title = TK.AssetPage.QRCode };
            items = new List<EditAssetItem>
			{
				new EditAssetHeader{ Title = TK.AssetPage.AssetInformationSectionHeader },
                assetNameRow,
				linkButtonRow
			};
        }

		public override int ItemCount
		{
			// The list is filled in the constructor, so this is 3 unless the list is null, in
			// which case it is 0.
			get { return this.items?.Count ?? 0; }
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var item = items[position];
			switch (holder)
			{
				case HeaderCell headerCell:
					headerCell.Label.Text = item.Title?.Translate();
					break;
				case TextCell textCell:
					textCell.TitleLabel.Text = item.Title?.Translate();
					textCell.ValueLabel.Text = item.Value;
					textCell.ValueLabel.SetTextColor(Colors.Gray700.ToNativeColor());
					break;
				// A ButtonCell is only filled when the row is a LinkButtonitem. Any other row
				// leaves the cell as it was.
				case ButtonCell buttonCell:
					if (item is LinkButtonitem linkButton)
					{
						buttonCell.TitleLabel.Text = linkButton.Title.Translate();
						buttonCell.Button.SetTextColor(linkButton.Color.ToNativeColor());
						buttonCell.Button.Text = item.Value;
						buttonCell.OnClick = linkButton.OnClick;
					}
					break;
			}
		}

		public override int GetItemViewType(int position) => items[position].CellType;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			switch ((CellTypes)viewType)
			{
				case CellTypes.Header:
					return new HeaderCell(parent);
				case CellTypes.ButtonCell:
					return new ButtonCell(parent);
				// Any view type not matched above, including the plain row's CellType, gets a
				// TextCell.
				default:
					return new TextCell(parent);
			}
		}
	}

	internal class TextCell : Cell
	{
		public readonly global::Android.Widget.TextView ValueLabel;

		public TextCell(ViewGroup parent) : base(parent, Resource.Layout.cell_editAsset_textFieldCell)
		{
			ValueLabel = ItemView.FindViewById<global::Android.Widget.TextView>(Resource.Id.valueLabel);
		}
	}

    internal class ButtonCell : Cell
    {
		public readonly global::Android.Widget.Button Button;

        public Action OnClick { get; set; }
		public ButtonCell(ViewGroup parent) : base(parent, Resource.Layout.cell_editAsset_buttonCell)
		{
			Button = ItemView.FindViewById<global::Android.Widget.Button>(Resource.Id.editAssetButton);
			// The handler is attached once and reads OnClick when clicked, so rebinding a recycled
			// cell swaps the action without adding handlers.
			Button.Click += (s, a) =>
			{
				OnClick?.Invoke();
			};
		}
	}

    internal class HeaderCell : RecyclerView.ViewHolder
    {
        public readonly global::Android.Widget.TextView Label;
        public HeaderCell(ViewGroup parent) : base(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.cell_headerTextCell, parent, false))
        {
            Label = ItemView.FindViewById<global::Android.Widget.TextView>(Resource.Id.textLabel);
        }
    }

    /// <summary>
    /// Base for cells that have a title label. The layout is inflated without attaching it to the
    /// parent, as RecyclerView requires.
    /// </summary>
    internal abstract class Cell : RecyclerView.ViewHolder
    {
		public readonly global::Android.Widget.TextView TitleLabel;

		public Cell(ViewGroup parent, int layout) : base(LayoutInflater.FromContext(parent.Context).Inflate(layout, parent, false))
		{
			TitleLabel = ItemView.FindViewById<global::Android.Widget.TextView>(Resource.Id.titleLabel);
		}
	}
}
