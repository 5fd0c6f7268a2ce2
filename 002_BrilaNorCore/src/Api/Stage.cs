namespace BrilaNor.Core.Api
{
    /// <summary>
    /// Backend environment the app talks to.
    /// </summary>
    public enum Stage
    {
        Sandbox,
        Test,
        Staging,
        Prod,
        /// <summary>
        /// No stage chosen.
        /// </summary>
        None,
    }
}
