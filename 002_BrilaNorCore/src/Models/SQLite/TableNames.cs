/*
 * Table names used by the Table attributes on the row classes. sqlite-net uses these strings as
 * the actual table names, so changing one points that row type at a different table.
 */
namespace BrilaNor.Core.Models.SQLite
{
    public class TableNames
    {
        /// <summary>
        /// Constants are required here because attribute arguments must be compile-time values.
        /// </summary>
        public const string Measurement = "measurements";
        public const string Metadata = "metadata";
        public const string SensorSettings = "sensor_settings";
        public const string InspectionChoice = "inspection_choice";
        public const string InspectionPointAnswer = "inspection_point_answer";
        public const string FFTData = "quickcollect_fftdata";
        public const string MultiChoiceMeasurement = "multi_choice_measurement";
        public const string Route = "routes";
        public const string RouteTemplate = "route_templates";
        public const string RoutePoint = "route_points";
        public const string RouteTemplatePoint = "route_template_point";
        public const string Object = "data_objects";
        public const string Setting = "settings";
        public const string HierarchyNodes = "hierarchy_nodes";
        public const string User = "user";
        public const string SignatureMeasurement = "signature_measurement";
    }
}
