/*
 * Condenses a set of sync failures into a numeric code and flags, and checks whether a failure of
 * a given kind occurred. GetSyncErrorCode works on bare error types, while HasErrorType scans
 * SyncErrorObject records and also matches some connection and timeout failures by their message
 * text.
 */
namespace BrilaNor.Core.Data.Sync
{
    public struct SyncErrorObject
    {
        public SyncErrorType ErrorType { get; set; }

        public string Message { get; set; }
    }

    public static class SyncErrorUtils
    {
        /// <summary>
        /// Per-type weights for the error code; types missing here contribute 0.
        /// </summary>
        private static readonly Dictionary<SyncErrorType, int> SyncErrorValues = new()
        {
            { SyncErrorType.RouteInstances, 0b0001 },
            { SyncErrorType.AssetImage, 0b0100 },
            { SyncErrorType.AdditionalFile, 0b1000 },
            { SyncErrorType.GQL, 0b10000 }
        };

        /// <summary>
        /// Types treated as soft; any other type makes the result not soft-only.
        /// </summary>
        private static readonly IEnumerable<SyncErrorType> SoftSyncErrorTypes = new List<SyncErrorType>
        {
            SyncErrorType.AssetImage, SyncErrorType.AdditionalFile, SyncErrorType.UnstableInternetConnection, SyncErrorType.RequestTimedOut
        };

        public static int GetSyncErrorCode(IEnumerable<SyncErrorType> errorTypes, out bool onlySoftErrors, out bool filesFailed, out bool assetImagesFailed, out bool unstableInternetConnection, out bool requestTimedOut)
        {
            // An empty input has nothing outside the soft set, so it yields true.
            onlySoftErrors = !errorTypes.Except(SoftSyncErrorTypes).Any();
            filesFailed = errorTypes.Contains(SyncErrorType.AdditionalFile);
            assetImagesFailed = errorTypes.Contains(SyncErrorType.AssetImage);
            unstableInternetConnection = errorTypes.Contains(SyncErrorType.UnstableInternetConnection);
            requestTimedOut = errorTypes.Contains(SyncErrorType.RequestTimedOut);

            // Weights are summed, so RouteInstances plus GQL gives 1 + 16 = 17, and a repeated
            // type is added again.
            return errorTypes.Sum(errorType => SyncErrorValues.TryGetValue(errorType, out var value) ? value : 0);
        }

        public static bool HasErrorType(SyncErrorType errorType, List<SyncErrorObject> syncErrors)
        {
            // Returns on the first match; an empty list returns false.
            foreach (var syncError in syncErrors)
            {
                if (syncError.ErrorType == errorType)
                {
                    return true;
                }

                // Matches by message as well as by type, so errors recorded under another type
                // still count.
                if (errorType == SyncErrorType.UnstableInternetConnection && syncError.Message.Contains("No such host is known"))
                {
                    return true;
                }

                if (errorType == SyncErrorType.RequestTimedOut
                    && (syncError.Message.Contains("The request timed out") || syncError.Message.Contains("The operation has timed out")
                    || syncError.Message.Contains("A task was canceled") || syncError.Message.Contains("The operation was canceled")
                    || syncError.Message.Contains("Gateway Timeout")))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
