/*
 * Row models for the edit-asset list. CellType selects the cell: 0 for a plain text row, 1 for a
 * header and 2 for the link button, which also carries a colour and a click action.
 */
using System;
using Color = System.Drawing.Color;
using BrilaNor.Core.Utils;

namespace BrilaNor.XNative.Droid.Activities.Routes
{
    public class EditAssetHeader : EditAssetItem
    {
        public override int CellType => 1;
	}

	public class LinkButtonitem : EditAssetItem
	{
		public override int CellType => 2;
		public Color Color { get; set; }
		public Action OnClick { get; set; }
	}

	public class EditAssetItem
    {
		public virtual int CellType => 0;
		public XString Title { get; set; }
		public string Value { get; set; }
	}
}
