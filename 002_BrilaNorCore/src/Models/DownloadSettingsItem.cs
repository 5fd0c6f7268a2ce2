/*
 * One selectable download setting entry: a title, its setting type and whether it is selected.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Models;

public class DownloadSettingsItem
{
 public XString Title { get; set; }
 public DownloadSettingTypes SettingType { get; set; }
 public bool Selected { get; set; }
}
