/*
 * The accessory a hierarchy item can show: none, download or cancel button, or info.
 */
namespace BrilaNor.Core.Presenters.Hierarchy;

public enum AccessoryType
{
    None,
    DownloadButton,
    CancelButton,
    ShowInfo,
}
