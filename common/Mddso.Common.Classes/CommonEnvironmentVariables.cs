namespace Mddso.Common.Classes;

/// <summary>
/// Settings shared by the product's services, read from the environment with defaults.
/// </summary>
public static class CommonEnvironmentVariables
{
    public const string GrpcHttpPortName = "GRPC_HTTP_PORT";
    public const string InternalFileTransferConcurrencyLimitName = "INTERNAL_FILE_TRANSFER_CONCURRENCY_LIMIT";
    public const string SpdxV3ContextUrlName = "SPDX_V3_CONTEXT_URL";
    public const string StagingRootName = "STAGING_ROOT";

    public const int DefaultGrpcHttpPort = 5001;
    public const int DefaultInternalFileTransferConcurrencyLimit = 4;
    public const string DefaultSpdxV3ContextUrl = "https://spdx.org/rdf/3.0.1/spdx-context.jsonld";

    /// <summary>
    /// Port of the HTTP/2 (gRPC) endpoint the services listen on.
    /// </summary>
    public static int GrpcHttpPort => ReadPositiveInt(GrpcHttpPortName, DefaultGrpcHttpPort);

    /// <summary>
    /// How many cross-domain file streams one service forwards at the same time.
    /// </summary>
    public static int InternalFileTransferConcurrencyLimit =>
        ReadPositiveInt(InternalFileTransferConcurrencyLimitName, DefaultInternalFileTransferConcurrencyLimit);

    /// <summary>
    /// JSON-LD context written as "@context" in SPDX 3 exports.
    /// </summary>
    public static string SpdxV3ContextUrl =>
        Environment.GetEnvironmentVariable(SpdxV3ContextUrlName) is { Length: > 0 } url ? url : DefaultSpdxV3ContextUrl;

    /// <summary>
    /// Root of the staging volume that holds uploaded files until scan workers read them
    /// (STAGING_ROOT, default a "mddso-staging" folder under the temp directory). Created if missing.
    /// </summary>
    public static string GetStagingRoot()
    {
        var root = Environment.GetEnvironmentVariable(StagingRootName) is { Length: > 0 } configured
            ? configured
            : Path.Combine(Path.GetTempPath(), "mddso-staging");
        Directory.CreateDirectory(root);
        return root;
    }

    private static int ReadPositiveInt(string name, int fallback)
        => int.TryParse(Environment.GetEnvironmentVariable(name), out var value) && value > 0 ? value : fallback;
}
