using System.Threading.Tasks;

namespace BrilaNor.Core.Api
{
    public enum HttpType
    {
        Get,
        Post,
        Put
    }

    /// <summary>
    /// Contract for sending a prepared request and reading back a typed response.
    /// </summary>
    public interface IClient
    {
        /// <summary>
        /// Make a request to a raw endpoint
        /// </summary>
        /// <typeparam name="T">Response type</typeparam>
        /// <param name="req">The request</param>
        /// <returns>The response object</returns>
        Task<T> Request<T>(HttpRequest req);
    }
}
