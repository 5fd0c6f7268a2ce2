/*
 * Stores filter items per company and reports selected plant ids and whether any item is selected.
 * It can refresh the filter and has an assignable OnFilterRefreshed callback that receives the
 * items.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services
{
	public interface IFilterStorageService
	{
		Task<bool> IsAnyItemSelected();
		Task<List<FilterItem>> GetAllFilterItems();
		Task UpdateFilterItems(string companyId, List<FilterItem> items);
		Task<List<string>> GetSelectedPlantIds();
		Task RefreshFilter();
		Action<List<FilterItem>> OnFilterRefreshed { get; set; }
	}
}
