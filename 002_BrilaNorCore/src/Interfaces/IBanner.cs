/*
 * Declares a banner that can be shown or hidden and can carry a titled tap action.
 */
using BrilaNor.Core.Utils;
namespace BrilaNor.Core.Interfaces;

public interface IBanner {
    void Show();
    void Hide();
    BannerAction? Action { get; set; }
}

public record BannerAction {
    public XString Title { get; set; } = default!;
    /// <summary>
    /// OnTap starts as null through default!, so it must be assigned before the banner invokes it.
    /// </summary>
    public Action OnTap { get; set; } = default!;
}
