// Minimal placeholder written by helper `core` so that its events compile; the owning helper writes the real type.
namespace Mddso.Common.Data.Composites.ScanCompositeBase;

/// <summary>
/// A scan with its related data.
/// </summary>
public class ScanComposite
{
}
