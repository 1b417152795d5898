// Minimal placeholder written by helper `core` so that its events compile; the owning helper writes the real type.
namespace Mddso.Common.Models;

/// <summary>
/// Scan result of one file as the scanning engine returns it.
/// </summary>
public class CoreScanResultRest
{
}
