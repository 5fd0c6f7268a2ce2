/*
 * Defines an exception type that carries only a message.
 */
using System;
namespace BrilaNor.Core.Utils.ErrorHandling.Exceptions
{
    public class BraretoRoleException : Exception
    {
        public BraretoRoleException(string message) : base(message)
        {
        }
    }
}
