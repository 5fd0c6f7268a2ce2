namespace BrilaNor.Core.Api
{
    /// <summary>
    /// Names used to pick a configured HttpClient from the factory.
    /// </summary>
    public enum NamedHttpClient
    {
        /// <summary>
        /// Normal HttpClient
        /// </summary>
        Default,

        /// <summary>
        /// HTTP client used to GET files from S3
        /// </summary>
        S3,

        /// <summary>
        /// HttpClient with 7 second timeout
        /// </summary>
        SevenSecondsTimeout
    }
}
