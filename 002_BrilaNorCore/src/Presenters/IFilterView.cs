/*
 * Shows filter items under a company name and marks an item at an index selected or not.
 */
namespace BrilaNor.Core.Presenters;
using System.Collections.Generic;
using BrilaNor.Core.Models;

public interface IFilterView
{
    void OnUpdateFilterItems(List<FilterItem> items, string companyName);
    void OnSelectItem(int index, bool selected);
}
