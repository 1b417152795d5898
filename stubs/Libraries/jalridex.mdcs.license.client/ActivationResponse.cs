// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
namespace jalridex.mdcs.license.client;

/// <summary>
/// Outcome of an online or offline activation (protobuf-style nested <c>Types</c>).
/// </summary>
public sealed class ActivationResponse
{
    public Types.ActivationResult ActivationResult { get; set; }

    public string ResponseMessage { get; set; } = string.Empty;

    public static class Types
    {
        public enum ActivationResult
        {
            Ok = 0,
            BadRequest = 1,
        }
    }
}
