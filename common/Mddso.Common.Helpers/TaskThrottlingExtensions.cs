namespace Mddso.Common.Helpers;

/// <summary>
/// Runs an asynchronous action over a sequence with a bound on how many run at once.
/// </summary>
public static class TaskThrottlingExtensions
{
    /// <summary>
    /// Starts <paramref name="action"/> for each item, at most <paramref name="maxConcurrency"/> in
    /// flight, and completes when all have finished. A failed action does not stop the others; the
    /// call throws once all started items have finished. The token stops items not yet started.
    /// </summary>
    public static async Task WhenAllThrottled<T>(
        this IEnumerable<T> items,
        Func<T, Task> action,
        int maxConcurrency,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(action);
        ArgumentOutOfRangeException.ThrowIfLessThan(maxConcurrency, 1);

        using var gate = new SemaphoreSlim(maxConcurrency, maxConcurrency);
        var tasks = new List<Task>();
        try
        {
            foreach (var item in items)
            {
                await gate.WaitAsync(cancellationToken);
                tasks.Add(RunAsync(item));
            }
        }
        finally
        {
            // Wait for the started items before the semaphore is disposed.
            await Task.WhenAll(tasks).ContinueWith(_ => { }, TaskScheduler.Default);
        }

        await Task.WhenAll(tasks);

        async Task RunAsync(T item)
        {
            try
            {
                await action(item);
            }
            finally
            {
                gate.Release();
            }
        }
    }
}
