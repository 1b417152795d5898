/*
 * Sends data to a "highside" endpoint over HTTP: file streams described by custom headers, JSON
 * configuration notifications, and a reachability probe. Each public send builds an absolute URI
 * with BuildUri, adds headers including the API key, then passes the request to SendAsync.
 * SendAsync accepts a normal 2xx or a diode-style 200 and otherwise throws
 * InvalidOperationException. One HttpClient, obtained in the constructor, is shared by every call.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Mddso.Common;

namespace Jalridex.Mddso.Api.Helpers;

public sealed class CrossDomainClient : ICrossDomainClient
{
    private readonly HttpClient httpClient;
    
    /// <summary>
    /// Header names whose presence on a 200 response marks it as a diode reply; IsDiodeSuccess
    /// looks for any of them.
    /// </summary>
    private static readonly string[] DiodeHeaders = ["NetWall-Version"];
    /// <summary>
    /// Camel case sends a property such as StorageName as "storageName" in notification bodies.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    public CrossDomainClient(IHttpClientProvider httpClientProvider)
    {
        // The client is fetched once and reused for all requests; this class never disposes it.
        httpClient = httpClientProvider.GetHttpClient();
    }

    public Task StreamFile(StreamFileRequest sendBlockRequest, CancellationToken cancellationToken = default)
    {
        Uri requestUri = BuildUri(sendBlockRequest.BaseAddress, "api/v1/cross-domain/file-stream");

        // The caller's HttpContent is sent as is; AddFileHeaders then overwrites its Content-Type.
        var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
        {
            Content = sendBlockRequest.FileContent
        };
        AddFileHeaders(sendBlockRequest, request);

        var serviceName = sendBlockRequest.AdditionalInfo.ServiceName;
        
        // X-Service-Name is set only inside this branch, so other AdditionalInfo kinds send no
        // service name or repository headers.
        if (sendBlockRequest.AdditionalInfo is SourcecodeBundleAdditionalInfo sourcecodeBundleAdditionalInfo)
        {
            request.Headers.Add("X-Service-Name", serviceName);
            request.Headers.Add("X-Repository-Name", sourcecodeBundleAdditionalInfo.RepositoryName);
            request.Headers.Add("X-Reference", sourcecodeBundleAdditionalInfo.Reference);
            // Organization is optional, so the header is left out when it is null or empty rather
            // than sent blank.
            if (!string.IsNullOrEmpty(sourcecodeBundleAdditionalInfo.Organization))
            {
                request.Headers.Add("X-Organization", sourcecodeBundleAdditionalInfo.Organization);
            }
        }

        AddApiKeyHeader(request, sendBlockRequest.ApiKey);

        return SendAsync(request, cancellationToken);
    }

    private static void AddFileHeaders(StreamFileRequest sendBlockRequest, HttpRequestMessage request)
    {
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        request.Headers.Add("X-Transmission-Id", sendBlockRequest.TransmissionId);
        request.Headers.Add("X-File-Name", sendBlockRequest.FileName);
        request.Headers.Add("X-File-Size-Bytes", sendBlockRequest.FileSizeBytes.ToString());
        request.Headers.Add("X-Total-Chunks", sendBlockRequest.TotalChunks.ToString());
        request.Headers.Add("X-Chunk-Size-Bytes", sendBlockRequest.ChunkSizeBytes.ToString());
    }

    public async Task<bool> IsHighsideReachableAsync(string address, CancellationToken cancellationToken = default)
    {
        // Any failure, whether a malformed address or a connection error, yields false; once the
        // token is cancelled the filter lets the exception propagate instead.
        try
        {
            var uriBuilder = new UriBuilder(address);
            using HttpResponseMessage response = await httpClient
                .GetAsync(uriBuilder.Uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            // For example, 204 counts as reachable through the normal check, and a 502 from the
            // diode counts as unreachable.
            return IsNormalSuccess(response) || IsDiodeSuccess(response);
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            return false;
        }
    }

    private async Task SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        try
        {
            using HttpResponseMessage response = await httpClient
                .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            // A 500 or 502 reported by the diode ends here and is raised with its numeric code,
            // e.g. "unexpected response: 502".
            if (!IsNormalSuccess(response) && !IsDiodeSuccess(response))
            {
                throw new InvalidOperationException($"Highside returned an unexpected response: {(int)response.StatusCode}");
            }
        }
        catch (HttpRequestException exception)
        {
            // Transport failures are rewrapped so callers see InvalidOperationException for both
            // connection and status problems; cancellation exceptions are not caught here and pass
            // through unchanged.
            throw new InvalidOperationException("Couldn't connect to highside", exception);
        }
    }

    private static bool IsNormalSuccess(HttpResponseMessage response)
    {
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Networking with NetWall Diode involves proprietary solutions, that do not comply with ASP.NET conventions.
    /// On the HIGH_SIDE, after a successful request, we always receive a 200 response. On the low side, we may receive the following states:
    /// 200 OK, if the data is transmitted successfully,
    /// 500 Internal Server Error if the data transmission fails,
    /// 502 Bad Gateway, if the transmission ports are not open or a server is not online.
    /// Additionally, we always receive an “NetWall-Version” header (with value “4.2”). I.e. to check if we succeeded, we need to check the 200 OK status.
    /// </summary>
    /// <param name="response">Data-Diode response message</param>
    /// <returns>If status code is 200 and contains diode version header</returns>
    private static bool IsDiodeSuccess(HttpResponseMessage response)
    {
        // Intersect uses the default string comparer, so the header name must match exactly,
        // including case.
        return response.StatusCode == HttpStatusCode.OK &&
               response.Headers
                   .Select(h => h.Key)
                   .Intersect(DiodeHeaders)
                   .Any();
    }

    private static void AddApiKeyHeader(HttpRequestMessage request, string apiKey)
    {
        request.Headers.Add("ApiKey", apiKey);
    }

    private static Uri BuildUri(string baseAddress, string relativePath)
    {
        var uriBuilder = new UriBuilder(baseAddress);
        uriBuilder.Path = uriBuilder.Path.TrimEnd(Path.AltDirectorySeparatorChar) + Path.AltDirectorySeparatorChar;
        return new Uri(uriBuilder.Uri, relativePath);
    }

    public Task SendLowsideConfigurationNotification(string baseAddress, string apiKey, LowsideConfigurationNotification configurationNotification,
        CancellationToken cancellationToken = default)
    {
        Uri requestUri = BuildUri(baseAddress, "api/v1/cross-domain/lowside-configuration-notifications");
        // The notification is serialized to a UTF-8 JSON body using the camel-case options.
        var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
        {
            Content = new StringContent(JsonSerializer.Serialize(configurationNotification, SerializerOptions), Encoding.UTF8, "application/json")
        };

        AddApiKeyHeader(request, apiKey);

        return SendAsync(request, cancellationToken);
    }
}
