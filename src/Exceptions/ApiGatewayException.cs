/*
 * Base exception that carries its own message text and an optional message key.
 */
namespace Jalridex.Mddso.Api.Exceptions;

[Serializable]
public class ApiGatewayException : Exception
{
    public string Message { get; protected init; }
    public string? MessageKey { get; init; }
}
