/*
 * Converts blocked-file policy between a wire shape and the Mddso.Common.Models types.
 * ToBlockedFileDefinition parses the mode string and checks that settings come with Configurable
 * and are absent for Strict. It hands the settings to ToConfigurableSettings, and
 * BlockedFileDefinitionMapper rebuilds the DTO from a model.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Remediation;

[Serializable]
public sealed class BlockedFileDefinitionDto
{
    public required string Mode { get; init; }

    public ConfigurableBlockedFileSettingsDto? Configuration { get; init; }

    public BlockedFileDefinition ToBlockedFileDefinition()
    {
        // TryParse ignores case, so "strict" maps to Strict, and it also accepts numeric strings
        // such as "7". IsDefined then rejects any number that has no named member, so only named
        // modes get past this check.
        if (!Enum.TryParse<BlockedFileMode>(Mode, ignoreCase: true, out var mode)
            || !Enum.IsDefined(mode))
        {
            throw new InvalidOperationException($"Unknown {nameof(BlockedFileMode)}: '{Mode}'.");
        }

        // Mode and Configuration must agree: Strict with settings, or Configurable without them,
        // is rejected rather than dropping or inventing settings. The discard arm catches any
        // other named member of the enum.
        return mode switch
        {
            BlockedFileMode.Strict =>
                Configuration is null
                    ? BlockedFileDefinition.Strict
                    : throw new InvalidOperationException("Configuration must be null when Mode is Strict."),
            BlockedFileMode.Configurable =>
                Configuration is null
                    ? throw new InvalidOperationException("Configuration is required when Mode is Configurable.")
                    : BlockedFileDefinition.CreateConfigurable(Configuration.ToConfigurableSettings()),
            _ => throw new InvalidOperationException($"Unknown {nameof(BlockedFileMode)}: {mode}")
        };
    }
}

[Serializable]
public sealed class ConfigurableBlockedFileSettingsDto
{
    public required bool BlockMaliciousContent { get; init; }

    public required bool BlockSensitiveData { get; init; }

    public required bool BlockVulnerabilities { get; init; }

    /// <summary>
    /// Defaults to empty, so a payload that omits the list still maps to settings with no
    /// severities.
    /// </summary>
    public IReadOnlyList<string> VulnerabilitySeverities { get; init; } = Array.Empty<string>();

    public ConfigurableBlockedFileSettings ToConfigurableSettings() =>
        new()
        {
            BlockMaliciousContent = BlockMaliciousContent,
            BlockSensitiveData = BlockSensitiveData,
            BlockVulnerabilities = BlockVulnerabilities,
            VulnerabilitySeverities = [.. VulnerabilitySeverities]
        };
}

public static class BlockedFileDefinitionMapper
{
    public static BlockedFileDefinitionDto ToBlockedFileDefinitionDto(this BlockedFileDefinition definition) =>
        new()
        {
            Mode = definition.Mode,
            Configuration = definition.Configuration is null
                ? null
                : new ConfigurableBlockedFileSettingsDto
                {
                    BlockMaliciousContent = definition.Configuration.BlockMaliciousContent,
                    BlockSensitiveData = definition.Configuration.BlockSensitiveData,
                    BlockVulnerabilities = definition.Configuration.BlockVulnerabilities,
                    VulnerabilitySeverities = definition.Configuration.VulnerabilitySeverities.ToArray()
                }
        };
}
