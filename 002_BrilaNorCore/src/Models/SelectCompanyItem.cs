/*
 * One company choice in a selection list, with a selected flag.
 */
namespace BrilaNor.Core.Models;

public class SelectCompanyItem
{
    public string Name { get; set; }
    public string Id { get; set; }
    public bool Selected { get; set; }
}
