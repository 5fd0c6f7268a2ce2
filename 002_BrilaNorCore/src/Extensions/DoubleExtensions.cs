/*
 * Flags non-zero doubles that are NaN, infinite or subnormal.
 */
namespace BrilaNor.Core.Extensions
{
    public static class DoubleExtensions
    {
        public static bool IsAbnormal(this double v)
        {
            return v != 0 && !double.IsNormal(v);
        }
    }
}
