namespace Mddso.Common.Models;

/// <summary>
/// Content of a StorageDbQueryMessage of type GetStorageById.
/// </summary>
public sealed record GetStorageByIdRequest(string Id);
