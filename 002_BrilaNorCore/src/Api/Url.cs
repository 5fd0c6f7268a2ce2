namespace BrilaNor.Core.Api
{
    /// <summary>
    /// Base addresses of the backend, built from the environment variable BRILANOR_BACKEND_URL
    /// (e.g. "http://127.0.0.1:5123"), read on each use.
    /// </summary>
    public static class Url
    {
        public const string BackendUrlVariable = "BRILANOR_BACKEND_URL";

        private static string BackendUrl => Environment.GetEnvironmentVariable(BackendUrlVariable)?.TrimEnd('/')
            ?? throw new InvalidOperationException(BackendUrlVariable + " is not set");

        public static string InspectApiBaseUrl => BackendUrl + "/api";

        public static string AuthBaseUrl => BackendUrl + "/auth";
    }
}
