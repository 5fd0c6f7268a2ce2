using System;
using System.Globalization;

namespace BrilaNor.Core.Utils
{
    public static class DateTimeUtils
    {
        /// <summary>
        /// The Date Format established by design
        /// </summary>
        private const string DateFormat = "d MMM yyyy";
        
        
        /// <summary>
        /// The DateTime Format established by design
        /// </summary>
        private const string DateTimeFormat = "d MMM yyyy, HH:mm";
        
        /// <summary>
        /// Convert a DateTime to an string in BrilaNor format
        ///
        /// E.g. "24 Jul 2020"
        /// </summary>
        /// <param name="dateTime">The date-time to format</param>
        /// <returns>The same date-time as input, but formatted</returns>
        public static string ToBrilaNorDateFormat(this DateTime dateTime)
        {
            // Month abbreviations follow CurrentCulture, so "Jul" appears only for English
            // cultures.
            return dateTime
                .ToLocalTime()
                .ToString(DateFormat, CultureInfo.CurrentCulture);
        }
        
        /// <summary>
        /// Convert a DateTimeOffset to an string in BrilaNor format
        ///
        /// E.g. "24 Jul 2020"
        /// </summary>
        /// <param name="dateTime">The date-time to format</param>
        /// <returns>The same date-time as input, but formatted</returns>
        public static string ToBrilaNorDateFormat(this DateTimeOffset dateTime)
        {
            return dateTime
                .ToLocalTime()
                .ToString(DateFormat, CultureInfo.CurrentCulture);
        }
        
        /// <summary>
        /// Convert a DateTime to an string in BrilaNor format
        ///
        /// E.g. "24 Jul 2020, 12:30"
        /// </summary>
        /// <param name="dateTime">The date-time to format</param>
        /// <returns>The same date-time as input, but formatted</returns>
        public static string ToBrilaNorDateTimeFormat(this DateTime dateTime)
        {
            return dateTime
                .ToLocalTime()
                .ToString(DateTimeFormat, CultureInfo.CurrentCulture);
        }
    }
}
