/*
 * Sealed, message-only exception whose constructor passes the text to Exception.
 */
namespace Jalridex.Mddso.Api.Exceptions;

public sealed class ServiceContentLoaderException : Exception
{
    public ServiceContentLoaderException(string message)
        : base(message)
    {
    }
}
