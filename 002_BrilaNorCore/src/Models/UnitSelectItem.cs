/*
 * One selectable unit option: a title, a selected flag and a unit type.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Models;

public class UnitSelectItem
{
    public XString Title { get; set; }
    public bool Selected { get; set; }
    public UnitTypes UnitType { get; set; }
}
