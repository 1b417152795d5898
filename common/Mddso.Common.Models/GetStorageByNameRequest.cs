namespace Mddso.Common.Models;

/// <summary>
/// Content of a StorageDbQueryMessage of type GetStorageByName.
/// </summary>
public sealed class GetStorageByNameRequest
{
    public required string Name { get; init; }
}
