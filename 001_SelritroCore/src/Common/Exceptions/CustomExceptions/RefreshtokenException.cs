/*
 * Exception for refresh-token failures, built from a message alone or together with the exception
 * that caused it.
 */
using System;


namespace Selritro.Core.Common.Exceptions.CustomExceptions
{
    public class RefreshtokenException : Exception
    {
        public RefreshtokenException(string message) : base(message)
        {
        }

        public RefreshtokenException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
