namespace Mddso.Common.Data.Repositories.Generics;

/// <summary>
/// Sort direction of a paged query.
/// </summary>
public enum SortOrder
{
    Ascending = 0,
    Descending = 1
}
