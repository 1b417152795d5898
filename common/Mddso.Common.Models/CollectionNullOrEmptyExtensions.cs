namespace Mddso.Common.Models;

/// <summary>Null-or-empty test on sequences (lists, arrays, strings as characters).</summary>
public static class CollectionNullOrEmptyExtensions
{
    /// <summary>True when <paramref name="source"/> is null or holds no item.</summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? source) => source switch
    {
        null => true,
        ICollection<T> collection => collection.Count == 0,
        IReadOnlyCollection<T> readOnly => readOnly.Count == 0,
        _ => !source.Any(),
    };
}
