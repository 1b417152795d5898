/*
 * Holds the API version string "1.0" under the name V1.
 */
namespace Jalridex.Mddso.Api.Configuration;

public static class ApiVersionName
{
    public const string V1 = "1.0";
}
