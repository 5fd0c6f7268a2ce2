/*
 * Holds the composite format string for the CSV email's HTML body, with sixteen numbered slots.
 */
namespace BrilaNor.Core.Utils.EmailBuilder
{
    public static class ARMCSVEmailBodyHtml
    {
        /// <summary>
        /// The slot order must match the argument order in ARMCSVEmailBuilder.Body; slots 2 to 5
        /// print two decimals, so 3.14159 shows as 3.14.
        /// </summary>
        public static string Default = 
            "<h3>{0}</h3>" +
            "Machine ID: {1}<br><br>\n" +
            "ISO (Vel): {2:F2}<br>\n" +
            "Bearing (gE): {3:F2}<br><br>\n" +
            "Bearing bore size (mm): {4:F2}<br>\n" +
            "Rotational speed (rpm): {5:F2}<br>\n" +
            "Machine size: {6}<br>\n" +
            "Machine type: {7}<br><br>\n" +
            "Temperature: {8:F2}<br><br>\n" +
            "Measurement time: {9}<br>\n" +
            "Sensor used: {10}<br>\n" +
            "Unit: {11}<br>\n" +
            "Serial number: {12}<br>\n" +
            "Bgm113 Revision: {13}<br>\n" +
            "mk24 Revision: {14}<br>\n" +
            "Bearing designation: {15}";
    }
}
