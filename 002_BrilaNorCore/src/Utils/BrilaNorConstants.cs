/*
 * Holds settings keys: the preferred-unit key with its metric and imperial values, and the
 * update-check key.
 */
namespace BrilaNor.Core.Utils
{
    public static class BrilaNorConstants
    {
        public const string UNIT_KEY = "USER_PREFERRED_UNIT";
        public const string METRIC_KEY = "METRIC";
        public const string IMPERIAL_KEY = "IMPERIAL";
        public const string CHECK_FOR_UPDATES_KEY = "CHECK_FOR_UPDATES";
    }
}
