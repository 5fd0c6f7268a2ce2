/*
 * Contract for choosing a plant from grouped sections, refreshing a single plant entry in place,
 * and showing alerts or a spinner; the enum below tags each section's role.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Hierarchy;

public interface ISelectPlantView
{
	void SetPlants(List<PlantsSectionViewModel> sections);
	void UpdatePlant(PlantViewModel plant);
	void SetEmptyStateVisibility(bool visible);
	void ShowPlantInfo();
	void ShowAlert(XString title, XString message);
	void SetLoadingSpinnerVisible(bool visible);
}

public enum PlantsSectionType
{
	Instruction = 0,
	Downloaded,
	DownloadedEmpty,
	AvailableFirst,
	AvailableRest,
	AllPlantsDownloaded,
	AllPlantsDownloadedSite,
	AllPlantsDownloadedTitle
}
