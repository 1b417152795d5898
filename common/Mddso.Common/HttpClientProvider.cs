namespace Mddso.Common;

/// <summary>
/// IHttpClientProvider over IHttpClientFactory (default named client). Register with
/// services.AddHttpClient() and services.AddSingleton&lt;IHttpClientProvider, HttpClientProvider&gt;().
/// </summary>
public sealed class HttpClientProvider(IHttpClientFactory httpClientFactory) : IHttpClientProvider
{
    public HttpClient GetHttpClient() => httpClientFactory.CreateClient();
}
