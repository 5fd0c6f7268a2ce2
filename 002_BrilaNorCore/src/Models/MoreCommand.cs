/*
 * Commands of the More menu, from user info and logout through settings, support and legal pages
 * to debug actions. None stands for no command.
 */
namespace BrilaNor.Core.Models;

public enum MoreCommand
{
    None,
    UserInfo,
    Logout,
    SelectCompany,
    UnitSettings,
    DownloadSettings,
    CheckForAppUpdatesSettings,
    Support,
    UserLicenseAgreement,
    PrivacyPolicy,
    Acknowledgements,
    Version,
    ForceGC,
    AllowQcFirmwareUpdates,
    DisableQcInactivityTimer,
    ResetSensor,
    DebugSupport,
}
