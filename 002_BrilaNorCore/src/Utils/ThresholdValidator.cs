/*
 * Clamps a nullable double into optional bounds and returns null for null or out-of-range input.
 */
using System;
using System.Linq;


namespace BrilaNor.Core.Utils
{
    public class ThresholdValidator
    {
        public double? MinValue { get; set; } = null;
        public double? MaxValue { get; set; } = null;


        public double? Validate(double? t)
        {
            // Null, NaN, infinities and the exact double extremes fail this test; with MinValue 0
            // and MaxValue 10, 12 becomes 10.
            if (t is double && t > double.MinValue && t < double.MaxValue)
            {

                if (MinValue != null)
                    t = Math.Max(t.Value, MinValue.Value);

                if (MaxValue != null)
                    t = Math.Min(t.Value, MaxValue.Value);

                return t;
            }

            return null;
        }      

    }
}
