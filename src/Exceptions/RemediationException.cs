/*
 * Message-only exception whose constructor passes the text to Exception.
 */
namespace Jalridex.Mddso.Api.Exceptions;

public class RemediationException : Exception
{
    public RemediationException(string message)
        : base(message)
    {
    }
}
