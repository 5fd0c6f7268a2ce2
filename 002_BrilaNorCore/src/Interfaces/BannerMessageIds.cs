/*
 * String ids for banner messages, used to show or remove a specific banner.
 */
namespace BrilaNor.Core.Interfaces
{
    public static class BannerMessageIds
    {
        public const string LoginExpired = "LoginExpired";
        public const string LoggingIn = "LoggingIn";
        /// <summary>
        /// The value's casing differs from the constant name, so any stored or compared id must use
        /// "CouldNotLogin".
        /// </summary>
        public const string CouldNotLogIn = "CouldNotLogin";
        public const string ForceUpdateAppRequired = "ForceUpdateAppRequired";
        public const string AppUpdate = "AppUpdate";
        public const string PerfWatch = "PerfWatch";

        public const string HierarchyV2Update = "HierarchyV2Update";
    }
}
