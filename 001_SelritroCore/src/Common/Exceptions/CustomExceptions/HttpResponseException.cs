/*
 * Exception for a failed HTTP call that carries the status code and an ApiError alongside the
 * message, so handlers can inspect both.
 */
using System;
using System.Net;
using Selritro.Core.Models;


namespace Selritro.Core.Common.Exceptions.CustomExceptions
{
    public class HttpResponseException : Exception
    {
        public HttpStatusCode StatusCode { get; set; }
        public ApiError Error { get; set; }

        public HttpResponseException(HttpStatusCode statusCode, string message, ApiError error) : base(message)
        {
            StatusCode = statusCode;
            Error = error;
        }
    }
}
