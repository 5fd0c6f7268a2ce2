/*
 * Describes one section of a plant list, where the section type chooses the header and title text
 * and the plants are kept sorted.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Hierarchy;

public class PlantsSectionViewModel
{
    public PlantsSectionType Type { get; set; }
    public List<PlantViewModel>? Plants { get; set; }
    private readonly XString? title;

    public PlantsSectionViewModel(PlantsSectionType type, List<PlantViewModel>? plants, XString? title = default)
    {
        Type = type;
        // Sorted by Name, then by Id, so plants with equal names get a deterministic order; a null
        // list stays null.
        Plants = plants?
            .OrderBy(p => p.Name)
            .ThenBy(p => p.Id)
            .ToList();
        this.title = title;
    }

    /// <summary>
    /// AllPlantsDownloaded and AllPlantsDownloadedSite have no case here, so the default arm gives
    /// them no header.
    /// </summary>
    public XString? Header => Type switch
    {
        PlantsSectionType.Instruction => null,
        PlantsSectionType.Downloaded => TK.Assets.Downloaded,
        PlantsSectionType.DownloadedEmpty => TK.Assets.Downloaded,
        PlantsSectionType.AvailableFirst => TK.Assets.Available,
        PlantsSectionType.AvailableRest => null,
        PlantsSectionType.AllPlantsDownloadedTitle => TK.Assets.Available,
        _ => null
    };

    public XString? Title
    {
        get
        {
            // Available sections are titled by the site of their first plant after sorting, and a
            // null site or an empty list gives TK.Empty. Only the two AllPlantsDownloaded types
            // use the title passed to the constructor.
            var firstPlantSite = Plants?.FirstOrDefault()?.Site;
            var sectionPlantSite = firstPlantSite != null ? XString.Literal(firstPlantSite) : TK.Empty;
            return Type switch
            {
                PlantsSectionType.Instruction => TK.Assets.AssetsSelectPlantInstruction,
                PlantsSectionType.Downloaded => null,
                PlantsSectionType.DownloadedEmpty => TK.Assets.NoPlantsDownloaded,
                PlantsSectionType.AllPlantsDownloaded => title,
                PlantsSectionType.AllPlantsDownloadedSite => title,
                PlantsSectionType.AvailableFirst => sectionPlantSite,
                PlantsSectionType.AvailableRest => sectionPlantSite,
                _ => null
            };
        }
    }
}
