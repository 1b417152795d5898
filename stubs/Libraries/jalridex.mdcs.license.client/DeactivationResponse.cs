// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
namespace jalridex.mdcs.license.client;

/// <summary>
/// Outcome of a deactivation (protobuf-style nested <c>Types</c>).
/// </summary>
public sealed class DeactivationResponse
{
    public Types.DeactivationResult DeactivationResult { get; set; }

    public string ResponseMessage { get; set; } = string.Empty;

    public static class Types
    {
        public enum DeactivationResult
        {
            Ok = 0,
            BadRequest = 1,
        }
    }
}
