/*
 * Message-only exception whose constructor passes the text to Exception.
 */
namespace Jalridex.Mddso.Api.Exceptions;

public class ScanControllerException : Exception
{
    public ScanControllerException(string message)
        : base(message)
    {
    }
}
