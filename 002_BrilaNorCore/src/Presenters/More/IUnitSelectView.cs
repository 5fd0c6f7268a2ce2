/*
 * Lets a presenter refresh the unit selection list with items.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Presenters.More;

public interface IUnitSelectView
{
	void OnUpdateView(List<UnitSelectItem> items);
}
