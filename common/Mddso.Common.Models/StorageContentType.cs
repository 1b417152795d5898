namespace Mddso.Common.Models;

/// <summary>
/// Kind of content a storage holds.
/// </summary>
public enum StorageContentType
{
    None,
    File,
    Registry,
    Host,
}
