/*
 * Holds a section row whose SiteLabel the adapter fills with the section title at bind time.
 */
using Android.Runtime;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.Hierarchy
{
    /// <summary>
    /// Row showing a section title. When the type is AllPlantsDownloadedSite, it adds extra top spacing.
    /// </summary>
    class AllAvailableDownloadedRow
        : RecyclerView.ViewHolder
    {
        public readonly TextView SiteLabel;
        public AllAvailableDownloadedRow(Android.Views.ViewGroup parent, PlantsSectionType type) : base(Android.Views.LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.row_plant_availabledownloaded, parent, false))
        {
            SiteLabel = ItemView.FindViewById<TextView>(Resource.Id.siteLabel);

            if (type == PlantsSectionType.AllPlantsDownloadedSite)
            {
                // SetPadding replaces all four sides, so left and right become 0 whatever the
                // layout declared; the top gets 32dp and the bottom 8dp, each converted to pixels
                // for this context.
                SiteLabel.SetPadding(0, (int)AssetsUploadIcon.ConvertDpToPixel(32, parent.Context), 0, (int)AssetsUploadIcon.ConvertDpToPixel(8, parent.Context));
            }
        }
    }
}
