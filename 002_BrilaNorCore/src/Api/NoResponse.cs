/*
 * Declares an empty class with no members or behaviour of its own.
 */
namespace BrilaNor.Core.Api
{
    public class NoResponse
    {
    }
}
