/*
 * Converts between metric and imperial units. A null input propagates as null through the lifted
 * arithmetic.
 */
using System;

namespace BrilaNor.Core.Utils
{
    public static class MetricImperialConverter
    {
        /// <summary>
        /// Combines millimetres to inches with RMS to peak: multiplies by 0.03937 and by √2.
        /// </summary>
        public static double? MetricRmsToImperialPeak(double? metricValue) =>
            metricValue * (0.03937 * Math.Sqrt(2));

        /// <summary>
        /// Approximately the reciprocal of the factor above, so a round trip returns close to the
        /// original value.
        /// </summary>
        public static double? ImperialPeakToMetricRms(double? imperialValue)
            => imperialValue * 17.960548;

        public static double? CelciusToFahrenheit(double? celciusValue) =>
            celciusValue * 1.8 + 32;

        public static double? FahrenheitToCelcius(double? fahrenheitValue) =>
            (fahrenheitValue - 32) / 1.8;

        public static double? MillimeterToInch(double? mm)
            => mm / 25.4;
        
        public static double? InchToMillimeter(double? inch)
            => inch * 25.4;
    }
}
