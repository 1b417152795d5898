/*
 * Holds a highside configuration: the storage it maps to, the lowside storage name and protocol,
 * and a validity flag.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Settings.Highside;

public class HighsideConfigurationDto
{
    public required string Id { get; init; }
    public required string StorageId { get; init; }
    public required string StorageName { get; init; }
    public required string LowsideStorageName{ get; init; }
    public required ProtocolType LowsideProtocolType { get; init; }
    public required bool Valid { get; init; }
}
