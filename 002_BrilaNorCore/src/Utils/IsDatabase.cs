/*
 * A process-wide static flag that any code can set or read; it starts as false.
 */
namespace BrilaNor.Core.Utils
{
    public static class IsDatabase
    {
        public static bool New { get; set; }
    }
}
