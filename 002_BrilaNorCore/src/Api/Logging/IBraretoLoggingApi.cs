/*
 * Contract for posting one log message request to the server.
 */
using System.Threading.Tasks;

namespace BrilaNor.Core.Api.Logging
{
    public interface IBraretoLoggingApi
    {
        Task PostLog(LogMessageRequest req);
    }
}
