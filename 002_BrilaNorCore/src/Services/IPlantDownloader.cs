/*
 * Fetches plants for the given company id asynchronously.
 */
namespace BrilaNor.Core.Services
{
    public interface IPlantDownloader
    {
        Task FetchPlants(string companyId);
    }
}
