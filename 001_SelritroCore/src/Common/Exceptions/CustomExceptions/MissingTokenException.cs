/*
 * Exception signalling a missing token, carrying only a message.
 */
using System;


namespace Selritro.Core.Common.Exceptions.CustomExceptions
{
    public class MissingTokenException : Exception
    {
        public MissingTokenException(string message) : base(message)
        {
        }
    }
}
