// Minimal placeholder written by helper `core` so that its events compile; the owning helper writes the real type.
namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// A file with its scan result.
/// </summary>
public class FileWithScanResult
{
}
