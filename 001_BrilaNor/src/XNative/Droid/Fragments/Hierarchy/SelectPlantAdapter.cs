/*
 * Shows plant sections as one flat RecyclerView list. DataSetChanged flattens the sections into
 * indexPaths, adding one header entry per section followed by one entry per plant, so a position
 * maps to a section and a row. GetItemViewType turns a header entry into its section type value
 * and a plant entry into PlantViewType. OnCreateViewHolder picks the holder class from that value,
 * and OnBindViewHolder fills the holder from the section type and the plant's state.
 * DataSetChanged must run before the RecyclerView queries the adapter, because indexPaths is unset
 * until then. ItemChanged finds a plant's position by Id to redraw a single row.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.Core.Text;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using BrilaNor.XNative.Droid.Viewholders;

namespace BrilaNor.XNative.Droid.Fragments.Hierarchy
{
    public class SelectPlantAdapter : RecyclerView.Adapter
    {
        private List<PlantsSectionViewModel> sections;
        /// <summary>
        /// Rebuilt together with sections in DataSetChanged; entry i describes adapter position i.
        /// </summary>
        private List<IndexPath> indexPaths;

        /// <summary>
        /// Shares the view-type space with the PlantsSectionType values cast to int, so it must
        /// differ from all of them for OnCreateViewHolder to tell rows from headers.
        /// </summary>
        private const int PlantViewType = 1234;

        // Closure invoked when user clicks on the cell of a plant
        public Action<PlantViewModel> OnPlantClicked { get; set; }

        // Closure invoked when user clicks on the button associated with the specified plant
        public Action<PlantViewModel> OnPlantButtonClicked { get; set; }
        
        // Closure invoked when the user clicks on the information button associated with the specified plant
        public Action<PlantViewModel> OnPlantInfoButtonClicked { get; set; }

        public override int ItemCount => indexPaths.Count;

        /// <summary>
        /// Header entries return their section's type, which lets each kind of header get its own
        /// holder class.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var indexPath = indexPaths[position];

            if (indexPath.IsSectionHeader)
            {
                return (int)sections[indexPath.Section].Type;
            }

            return PlantViewType;
        }

        /// <summary>
        /// Walks the sections in the same order DataSetChanged builds indexPaths, counting one for
        /// each header and one for each plant. For example, with section A holding two plants and
        /// section B holding one, B's plant is found at count 4, after header A at 0, plants at 1
        /// and 2, and header B at 3. It returns the first plant with a matching Id, or -1 when
        /// there is none.
        /// </summary>
        private int PositionForPlant(PlantViewModel plant)
        {
            var count = 0;
            for (var s = 0; s < sections.Count; s++)
            {
                var section = sections[s];
                count++;

                if (section.Plants != null)
                {
                    for (var i = 0; i < section.Plants.Count; i++)
                    {
                        if (plant.Id == section.Plants[i].Id)
                        {
                            return count;
                        }
                        count++;
                    }
                }
            }

            return -1;
        }

        public void ItemChanged(PlantViewModel plant)
        {
            var position = PositionForPlant(plant);
            // An unknown plant is ignored instead of raising an error.
            if (position == -1) return;
            NotifyItemChanged(position);
        }

        public void DataSetChanged(List<PlantsSectionViewModel> sections)
        {
            // Stores the caller's list itself; if the caller changes that list later, it has to
            // call this method again to keep indexPaths in step.
            this.sections = sections;

            indexPaths = new List<IndexPath>();

            for (var s = 0; s < sections.Count; s++)
            {
                indexPaths.Add(new IndexPath(s));

                var section = sections[s];

                // A section with null Plants contributes only its header entry.
                if (section.Plants != null)
                {
                    for (var r = 0; r < section.Plants.Count; r++)
                    {
                        indexPaths.Add(new IndexPath(s, r));
                    }
                }
            }

            NotifyDataSetChanged();
        }
        
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var indexPath = indexPaths[position];
            // The section is looked up for every holder kind because the header branches below
            // also depend on its type.
            var section = sections[indexPath.Section];

            if (holder is PlantRow plantCell)
            {
                var plant = section.Plants[indexPath.Row];

                plantCell.TitleLabel.Text = plant.Name;
                plantCell.Plant = plant;
                // Holders are recycled, so the info button and detail label are reset to hidden
                // before the branches below decide what to show.
                plantCell.InfoButton.Visibility = ViewStates.Gone;
                plantCell.DetailLabel.Visibility = ViewStates.Gone;

                // Available sections never show a status icon, whatever the download state.
                if (section.Type == PlantsSectionType.AvailableFirst || section.Type == PlantsSectionType.AvailableRest)
                {
                    plantCell.ImageView.Visibility = ViewStates.Gone;
                }
                else if (plant.DownloadState == PlantDownloadState.Downloading)
                {
                    plantCell.ImageView.SetImageResource(Resource.Drawable.ic_warning_blue_small);
                    // Invisible keeps the icon's space when the plant is not selected, so the text
                    // lines up with selected rows.
                    plantCell.ImageView.Visibility = plant.Selected ? ViewStates.Visible : ViewStates.Invisible;
                    plantCell.DetailLabel.Visibility = ViewStates.Visible;
                    plantCell.DetailLabel.Text = plant.Site;
                }
                else if (plant.DownloadState == PlantDownloadState.Downloaded)
                {
                    // Downloaded plants show an icon chosen from their download progress. Any
                    // other state hides the icon.
                    plantCell.ImageView.SetImageResource(GetImageForPlant(plant));
                    plantCell.ImageView.Visibility = ViewStates.Visible;
                }
                else
                {
                    plantCell.ImageView.Visibility = ViewStates.Gone;
                }

                //this button inside the row is used as a download button or cancel button depending on the state of the asset for each plant.
                if (plant.AccessoryType == AccessoryType.DownloadButton)
                {
                    plantCell.Button.Visibility = ViewStates.Visible;
                    plantCell.Button.Text = TK.Assets.Download.Translate();
                    // The automation id is built from the plant name, for example "Mill" gives
                    // "HierarchySelectPlant.row_plant_Mill.button_download".
                    plantCell.Button.ContentDescription = "HierarchySelectPlant.row_plant_" + plant.Name + ".button_download";
                }
                else if (plant.AccessoryType == AccessoryType.CancelButton)
                {
                    plantCell.Button.Visibility = ViewStates.Visible;
                    plantCell.Button.Text = TK.CancelButtonTitle.Translate();
                }
                else if (plant.AccessoryType == AccessoryType.ShowInfo)
                {
                    // ShowInfo replaces the action button with the info button.
                    plantCell.InfoButton.Visibility = ViewStates.Visible;
                    plantCell.Button.Visibility = ViewStates.Gone;                    
                }
                else
                {
                    plantCell.Button.Visibility = ViewStates.Gone;
                }
            }
            else if (holder is MultilineInstructionCell instructionCell)
            {
                instructionCell.Instruction.Text = TK.Assets.AssetsSelectPlantInstruction.Translate();
            }
            else if (section.Type == PlantsSectionType.DownloadedEmpty && holder is SectionHeaderCell headerCell)
            {
                headerCell.Title.Text = TK.Assets.Downloaded.Translate();
                headerCell.Subtitle.Text = TK.Assets.NoPlantsDownloaded.Translate();
                headerCell.ShouldShowTitle = true;
                headerCell.ShouldShowSubtitle = true;
            }
            else if (section.Type == PlantsSectionType.Downloaded && holder is SectionHeaderCell headerCellTitleOnly)
            {
                headerCellTitleOnly.Title.Text = TK.Assets.Downloaded.Translate();
                headerCellTitleOnly.ShouldShowTitle = true;
                headerCellTitleOnly.ShouldShowSubtitle = false;
            }
            else if (section.Type == PlantsSectionType.AvailableFirst && holder is SectionHeaderCell headerCellWithSubtitle)
            {
                headerCellWithSubtitle.Title.Text = TK.Assets.Available.Translate();
                headerCellWithSubtitle.Subtitle.Text = section.Title.Translate();
                headerCellWithSubtitle.ShouldShowTitle = true;
                headerCellWithSubtitle.ShouldShowSubtitle = true;
            }
            else if (section.Type == PlantsSectionType.AvailableRest && holder is SectionHeaderCell messageSectionCell)
            {
                messageSectionCell.Subtitle.Text = section.Title.Translate();
                messageSectionCell.ShouldShowTitle = false;
                messageSectionCell.ShouldShowSubtitle = true;
            }
            else if (holder is AllAvailableDownloadedRow sectionRow)
            {
                sectionRow.SiteLabel.Text = section.Title.Translate();
            }
        }

        private int GetImageForPlant(PlantViewModel plant)
        {
            return AssetDownloadProgressIconUtils.IconForProgress(plant.DownloadProgress);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case PlantViewType:  
                    // The callbacks are copied into the row when it is created, so later changes
                    // to these properties reach only rows created afterwards.
                    return new PlantRow(parent, OnPlantClicked, OnPlantButtonClicked){ OnPlantInfoButtonClicked = OnPlantInfoButtonClicked };
                case (int)PlantsSectionType.Instruction:
                    return MultilineInstructionCell.Create(parent);
                case (int)PlantsSectionType.DownloadedEmpty:
                    return SectionHeaderCell.Create(parent);
                case (int)PlantsSectionType.Downloaded:
                    return SectionHeaderCell.Create(parent);
                case (int)PlantsSectionType.AvailableFirst:
                    return SectionHeaderCell.Create(parent);
                case (int)PlantsSectionType.AvailableRest:
                    return SectionHeaderCell.Create(parent);
                // Both AllPlantsDownloaded types use the same row class; the type passed in
                // decides whether the extra spacing is applied.
                case (int)PlantsSectionType.AllPlantsDownloaded:
                    return new AllAvailableDownloadedRow(parent, PlantsSectionType.AllPlantsDownloaded);
                case (int)PlantsSectionType.AllPlantsDownloadedSite:
                    return new AllAvailableDownloadedRow(parent, PlantsSectionType.AllPlantsDownloadedSite);
                case (int)PlantsSectionType.AllPlantsDownloadedTitle:
                    return new AllAvailableDownloadedHeader(parent);
                default:
                    return null;
            }
        }
    }
}
