/*
 * Supplies hex color strings for five bands ordered from outer high to outer low, in two mirrored
 * presets: InWindow makes the outer bands green and the middle red, and OutOfWindow does the
 * reverse.
 */
namespace BrilaNor.Core.Utils
{
    public class RangeColors
    {

        private const string GREEN = "#048942", YELLOW = "#ffca15", RED = "#cc0000";


        public string OuterHigh { get; private set; }
        public string InnerHigh { get; private set; }
        public string Middle { get; private set; }
        public string InnerLow { get; private set; }
        public string OuterLow { get; private set; }

        /// <summary>
        /// Each read builds a new instance, so callers never share one.
        /// </summary>
        public static RangeColors InWindow => new RangeColors()
        {
            OuterHigh = GREEN,
            InnerHigh = YELLOW,
            Middle = RED,
            InnerLow = YELLOW,
            OuterLow = GREEN
        };

        public static RangeColors OutOfWindow => new RangeColors()
        {
            OuterHigh = RED,
            InnerHigh = YELLOW,
            Middle = GREEN,
            InnerLow = YELLOW,
            OuterLow = RED
        };
    }
}
