// Minimal placeholder written by helper `core` so that its events compile; the owning helper writes the real type.
namespace Mddso.Common.Models.Pagination;

/// <summary>
/// Repositories listed first in a storage listing.
/// </summary>
public class PrioritizedRepositories
{
}
