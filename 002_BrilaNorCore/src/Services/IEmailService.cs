/*
 * Composes an email from a title, a body and a dictionary of file paths.
 */
namespace BrilaNor.Core.Services
{
    public interface IEmailService
    {
        Task ComposeEmail(string title, string body, Dictionary<string, string> filePaths);
    }
}
