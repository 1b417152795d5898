namespace Mddso.Common.Data.Repositories.Generics;

/// <summary>
/// Direction of a sorted query.
/// </summary>
public enum SortOrder
{
    Ascending,
    Descending
}
