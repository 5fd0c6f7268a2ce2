/*
 * Severity of a banner: info, warning or error.
 */
namespace BrilaNor.Core.Interfaces
{
    public enum BannerType {
        Info,
        Warning,
        Error,
    };
}
