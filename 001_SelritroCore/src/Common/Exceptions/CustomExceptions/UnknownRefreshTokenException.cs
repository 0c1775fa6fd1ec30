/*
 * Exception for an unexplained refresh-token failure, constructed only from a message and an inner
 * exception.
 */
using System;


namespace Selritro.Core.Common.Exceptions.CustomExceptions
{
    public class UnknownRefreshTokenException : Exception
    {
        public UnknownRefreshTokenException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
