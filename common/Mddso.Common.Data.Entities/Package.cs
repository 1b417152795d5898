// Minimal placeholder written by helper `core` so that its events compile; the owning helper writes the real type.
namespace Mddso.Common.Data.Entities;

/// <summary>
/// A software package found by scans.
/// </summary>
public class Package
{
}
