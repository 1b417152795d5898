// Minimal placeholder written by helper `core` so that its events compile; the owning helper writes the real type.
namespace Mddso.Common.Models.Packages;

/// <summary>
/// A CVE of a package.
/// </summary>
public class Cve
{
}
