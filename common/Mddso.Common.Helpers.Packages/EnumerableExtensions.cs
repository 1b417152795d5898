namespace Mddso.Common.Helpers.Packages;

/// <summary>
/// Sequence helpers for package lists held as <see cref="IEnumerable{T}"/> (licences, CWEs).
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>
    /// Runs <paramref name="action"/> on each item, in order.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(action);
        foreach (var item in source)
        {
            action(item);
        }
    }
}
