namespace Mddso.Common.Models;

/// <summary>
/// How a workflow decides that a file is blocked: Mode is a <see cref="BlockedFileMode"/> name;
/// Configuration is set only for Configurable.
/// </summary>
public sealed class BlockedFileDefinition
{
    public string Mode { get; set; } = nameof(BlockedFileMode.Strict);

    public ConfigurableBlockedFileSettings? Configuration { get; set; }

    /// <summary>
    /// Any finding blocks the file. A new instance on each read.
    /// </summary>
    public static BlockedFileDefinition Strict => new() { Mode = nameof(BlockedFileMode.Strict) };

    public static BlockedFileDefinition CreateConfigurable(ConfigurableBlockedFileSettings configuration) =>
        new()
        {
            Mode = nameof(BlockedFileMode.Configurable),
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration))
        };
}
