/*
 * Cross-domain route segments, and v1 paths built from them by constant interpolation.
 */
namespace Jalridex.Mddso.Api.Constants;

public static class CrossDomainRoutes
{
    public const string FileStream = "file-stream";
    public const string LowsideConfigurationNotifications = "lowside-configuration-notifications";

    public static class V1
    {
        /// <summary>
        /// Resolves to "api/v1/cross-domain/file-stream", with no leading slash.
        /// </summary>
        public const string FileStreamPath = $"api/v1/cross-domain/{FileStream}";
        public const string LowsideConfigurationNotificationsPath = $"api/v1/cross-domain/{LowsideConfigurationNotifications}";
    }
}
