/*
 * Reads deployment settings from environment variables once, when the class is first used, and
 * exposes them as static properties, so later changes to the environment are not seen. Numeric
 * settings fall back to defaults when a variable is missing or not an integer, and the size
 * settings are converted to bytes. Cache settings stay null when unset.
 */
namespace Jalridex.Mddso.Api.Helpers;

internal static class EnvironmentVariable
{
    private const string CacheUrlEnvName = "CACHE_SERVICE_URL";
    private const string CachePortEnvName = "CACHE_SERVICE_PORT";
    private const string CacheUriEnvName = "CACHE_SERVICE_URI";
    private const string HttpPortEnvName = "WEB_PORT";
    /// <summary>
    /// Holds the variable's name, not its value.
    /// </summary>
    public const string BuildVersion = "BUILD_VERSION";
    private const string DirectFileUploadSizeEnvName = "DIRECT_FILE_UPLOAD_SIZE_MB";
    private const string DirectFileBufferSizeEnvName = "DIRECT_FILE_BUFFER_SIZE_KB";
    /// <summary>
    /// Both defaults are already in bytes: 128 MiB and 128 KiB.
    /// </summary>
    private const int DefaultDirectFileUploadSize = 134_217_728;
    private const int DefaultDirectFileBufferSize = 131_072;
    private const int DefaultHttpPort = 80;
    public const int AccessTokenExpiryTimeInHours = 1;
    public const int RefreshTokenExpiryTimeInHours = 1;
    internal static string? CacheUri { get; } = GetCacheUriString();
    internal static string? CacheUrl { get; } = GetCacheUrlString();
    internal static string? CachePort { get; } = GetCachePortString();
    /// <summary>
    /// For example, DIRECT_FILE_UPLOAD_SIZE_MB=64 gives 67,108,864 bytes.
    /// </summary>
    internal static int DirectFileUploadSize { get; } =
        int.TryParse(Environment.GetEnvironmentVariable(DirectFileUploadSizeEnvName), out var sizeInMb)
            ? sizeInMb * 1048576
            : DefaultDirectFileUploadSize;
    /// <summary>
    /// For example, DIRECT_FILE_BUFFER_SIZE_KB=256 gives 262,144 bytes.
    /// </summary>
    internal static int DirectFileBufferSize { get; } =
        int.TryParse(Environment.GetEnvironmentVariable(DirectFileBufferSizeEnvName), out var sizeInKb)
            ? sizeInKb * 1024
            : DefaultDirectFileBufferSize;
    /// <summary>
    /// A value such as "80a" fails to parse and falls back to port 80.
    /// </summary>
    internal static int HttpPort { get; } = int.TryParse(Environment.GetEnvironmentVariable(HttpPortEnvName), out var httpPort) ? httpPort : DefaultHttpPort;

    private static string? GetCacheUriString()
    {
        return Environment.GetEnvironmentVariable(CacheUriEnvName);
    }

    private static string? GetCacheUrlString() => Environment.GetEnvironmentVariable(CacheUrlEnvName);

    private static string? GetCachePortString() => Environment.GetEnvironmentVariable(CachePortEnvName);
}
