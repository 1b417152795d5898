/*
 * Holds numeric limits for the scan configuration validation attributes: field lengths, name
 * lengths and rule count.
 */
namespace Jalridex.Mddso.Api.ValidationAttributes.ScanConfigurationConstants;

internal static class ScanConfigurationsValidationAttributeConstants
{
	public const int MaxScanConfigurationFieldLength = 255;
	/// <summary>
	/// A name's minimum and maximum lengths are 3 and 50.
	/// </summary>
	public const int MinScanConfigurationNameFieldLength = 3;
	public const int MaxScanConfigurationNameFieldLength = 50;
	public const int MaxScanConfigurationRulesCount = 50;
}
