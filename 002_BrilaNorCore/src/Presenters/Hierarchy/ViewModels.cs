using System.Collections.Generic;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Hierarchy
{
    /// <summary>
    /// A titled group of rows in the asset details view.
    /// </summary>
    public class AssetDetailsSectionViewModel
    {
        /// <summary>
        /// Section title
        /// </summary>
        /// <value>The title.</value>
        public XString Title { get; set; }

        /// <summary>
        /// Rows in the section
        /// </summary>
        /// <value>The row view models.</value>
        public List<AssetDetailsRowViewModel> RowViewModels { get; set; }
    }

    /// <summary>
    /// A single title/value row in the asset details view; IsClickable marks rows that open further
    /// detail.
    /// </summary>
    public class AssetDetailsRowViewModel
    {
        /// <summary>
        /// Row title
        /// </summary>
        /// <value>The title.</value>
        public XString Title { get; set; }

        /// <summary>
        /// Row value
        /// </summary>
        /// <value>The value.</value>
        public XString Value { get; set; }

        /// <summary>
        /// If true, the row is clickable, presenting information about the selected row type.
        /// </summary>
        /// <value>The can present additional information.</value>
        public bool IsClickable { get; set; }

        /// <summary>
        /// Defines the accessibility id for the row.
        /// </summary>
        /// <value>The accessibility identifier.</value>
        public string AccessibilityId { get; set; }
    }
}
