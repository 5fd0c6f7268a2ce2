/*
 * Carries the plant and company ids that HierarchyPlantDetailsPresenter reads from the container.
 */
namespace BrilaNor.Core.Presenters.Hierarchy;

public class PlantDetailsPayload
{
    public string PlantId { get; set; }
    public string CompanyId { get; set; }
}
