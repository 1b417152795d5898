/*
 * Reports the build version string, plus the newest supported import config version read from
 * global settings.
 */
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Dtos.Version;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed class BuildVersionDto : RestResponse
{
    public required string Version { get; set; }
    /// <summary>
    /// Has no setter, so the value is recomputed through ToString on every read.
    /// </summary>
    public string LastSupportedConfigVersion => GlobalSettings.LatestSupportedImportConfigVersion.ToString();
}
