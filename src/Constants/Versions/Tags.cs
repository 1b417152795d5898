namespace Jalridex.Mddso.Api.Constants.Versions;

/// <summary>
/// OpenAPI tags of the version endpoints.
/// </summary>
internal static class Tags
{
    public const string ManageVersions = "Manage Versions";
}
