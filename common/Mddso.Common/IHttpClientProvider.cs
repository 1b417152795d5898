namespace Mddso.Common;

/// <summary>
/// Hands out HttpClient instances for outgoing REST calls.
/// </summary>
public interface IHttpClientProvider
{
    HttpClient GetHttpClient();
}
