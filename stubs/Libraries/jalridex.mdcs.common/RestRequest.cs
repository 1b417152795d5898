// Stand-in for the maker's shared common library (jalridex.mdcs.common): REST, JSON and MediatR response helpers.
namespace jalridex.mdcs.common;

/// <summary>
/// An HTTP request message with a helper to add headers without validating their values.
/// </summary>
public class RestRequest : HttpRequestMessage
{
    public RestRequest(HttpMethod method, string requestUri)
        : base(method, requestUri)
    {
    }

    public RestRequest(HttpMethod method, Uri requestUri)
        : base(method, requestUri)
    {
    }

    /// <summary>
    /// Adds a request header; a null value is sent as an empty header. Returns the request for chaining.
    /// </summary>
    public RestRequest AddHeader(string name, string? value)
    {
        Headers.TryAddWithoutValidation(name, value ?? string.Empty);
        return this;
    }
}
