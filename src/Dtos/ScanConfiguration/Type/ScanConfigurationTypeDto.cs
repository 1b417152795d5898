/*
 * Scan configuration kinds; Default is 0, so it is the enum's default value.
 */
namespace Jalridex.Mddso.Api.Dtos.ScanConfiguration.Type;

[Serializable]
public enum ScanConfigurationTypeDto
{
    Default,
    Basic,
}
