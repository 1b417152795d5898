// Minimal placeholder written by helper `core` so that its events compile; the owning helper writes the real type.
namespace Mddso.Common.Models.Pagination;

/// <summary>
/// Paging state of a listing.
/// </summary>
public class Pagination
{
}
