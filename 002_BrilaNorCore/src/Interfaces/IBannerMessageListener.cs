/*
 * Receives banner show and hide notifications.
 */
namespace BrilaNor.Core.Interfaces
{
    public interface IBannerMessageListener
    {
        void OnShowBanner(BannerMessage message);
        void OnHideBanner();
    }
}
