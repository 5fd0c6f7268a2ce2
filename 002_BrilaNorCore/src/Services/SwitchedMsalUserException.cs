/*
 * Exception type carrying no message or data of its own.
 */
namespace BrilaNor.Core.Services
{
    public class SwitchedMsalUserException : Exception
    {
        public SwitchedMsalUserException() : base()
        {
        }
    }
}
