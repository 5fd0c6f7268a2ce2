/*
 * View that shows a given banner message or hides it.
 */
namespace BrilaNor.Core.Interfaces
{
    public interface IBannerView
    {
        void ShowBanner(BannerMessage message);
        void HideBanner();
    }
}
