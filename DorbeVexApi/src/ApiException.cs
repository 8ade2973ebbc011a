/*
 * Exception type for API failures, built from a message and optionally from the exception that
 * caused it.
 */
using System;

namespace DorbeVex.Api
{
    public class ApiException : Exception
    {
        public ApiException(string message) : base(message) { }


        public ApiException(string message, Exception innerException) : base(message, innerException) { }
    }
}
