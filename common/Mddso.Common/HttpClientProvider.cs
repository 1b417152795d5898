namespace Mddso.Common;

/// <summary>
/// IHttpClientProvider over IHttpClientFactory (default named client).
/// </summary>
public sealed class HttpClientProvider(IHttpClientFactory httpClientFactory) : IHttpClientProvider
{
    public HttpClient GetHttpClient() => httpClientFactory.CreateClient();
}
