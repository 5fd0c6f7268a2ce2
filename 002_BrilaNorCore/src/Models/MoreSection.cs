/*
 * Groups the More menu into user, settings, support, legal, debug and test sections.
 */
namespace BrilaNor.Core.Models;

public enum MoreSection
{
    None,
    User,
    Settings,
    Support,
    Legal,
    Debug,
    Test,
}
