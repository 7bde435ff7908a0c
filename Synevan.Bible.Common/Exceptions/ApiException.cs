/*
 * Exception type whose two constructors pass a message and optional inner exception to the base.
 */
using System;

namespace Synevan.Bible.Common.Exceptions;

public class ApiException : Exception
{
    public ApiException(string message) : base(message) { }

    public ApiException(string message, Exception innerException) : base(message, innerException) { }
}
