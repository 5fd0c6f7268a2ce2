using BrilaNor.Core.Presenters;

namespace BrilaNor.XNative.Droid.ViewModels.Routes
{
    /// <summary>
    /// The route list's last item, holding the rewalk button.
    /// </summary>
    public class FooterViewModel : RouteViewModel
    {
    }
}
