/*
 * Defines an exception type that carries only a message.
 */
using System;
namespace BrilaNor.Core.Utils.ErrorHandling.Exceptions
{
    public class NoSuchHostException : Exception
    {
        public NoSuchHostException(string message) : base(message)
        {
        }
    }
}
