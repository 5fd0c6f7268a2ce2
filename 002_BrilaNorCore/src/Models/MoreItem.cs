/*
 * A list row; IsSection marks header rows that carry a Section, and other rows carry a command,
 * title, value, translated value and flags for accessory, switch and click blocking.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Models;

public class MoreItem
{
    public bool IsSection { get; set; }
    public MoreSection Section { get; set; }

    public MoreCommand Command { get; set; }
    public XString Title { get; set; }
    public string Value { get; set; }
    public bool HasAccessory { get; set; }
    public bool HasSwitch { get; set; }
    public XString TranslatedValue { get; set; }
    public bool PreventClicks { get; set; }
}
