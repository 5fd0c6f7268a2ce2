/*
 * Gives the next developer message and marks one not to show again.
 */
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Repository
{
    public interface IDeveloperMessageRepository
    {
        Task<DeveloperMessage> GetNextMessage();
        Task DoNotShowAgain(DeveloperMessage dm);
    }
}
