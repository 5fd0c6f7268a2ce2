/*
 * Record describing a dismissible or sticky banner, with a replaceable action and a UTC creation
 * stamp.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Interfaces;

public record BannerMessage(string Id, XString Title,
    BannerType Type = BannerType.Info,
    BannerAction? Action = null,
    bool NoDismiss = false)
{
    /// <summary>
    /// Redeclared with a setter so the action can be swapped after construction; other properties
    /// stay init-only.
    /// </summary>
    public BannerAction? Action { get; set; } = Action;

    /// <summary>
    /// Part of record equality, so otherwise identical banners differ; copies made with `with` keep
    /// the original stamp.
    /// </summary>
    public readonly DateTime CreatedAt = DateTime.UtcNow;
}
