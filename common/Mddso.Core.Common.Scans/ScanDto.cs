// Minimal placeholder written by helper `core` so that its events compile; the owning helper writes the real type.
namespace Mddso.Core.Common.Scans;

/// <summary>
/// A scan as the workflow manager returns it.
/// </summary>
public class ScanDto
{
}
