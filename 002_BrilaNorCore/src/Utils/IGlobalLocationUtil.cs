/*
 * Declares a synchronous check of whether global location is enabled.
 */
namespace BrilaNor.Core.Utils
{
   public interface IGlobalLocationUtil
    {
        bool CheckGlobalLocationEnabled();
    }
}
