namespace Jalridex.Mddso.Api.Repositories
{
    using System.Threading;
    using System.Threading.Tasks;

    using Microsoft.Extensions.Caching.Distributed;

    /// <summary>
    /// Interface for cache repository.
    /// </summary>
    public interface ICacheRepository
    {
        /// <summary>
        /// Set key, value and expiration options entry in cache.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="key">Cache key.</param>
        /// <param name="value">Cache value.</param>
        /// <param name="expirationOptions"><see cref="DistributedCacheEntryOptions"/>.</param>
        /// <param name="cancellationToken">Request cancellation token.</param>
        /// <returns>A <see cref="Task"/> representing the result of the asynchronous operation.</returns>
        Task SetValue<T>(string key, T value, DistributedCacheEntryOptions expirationOptions, CancellationToken cancellationToken);

        /// <summary>
        /// Get value.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="key">Cache key.</param>
        /// <param name="cancellationToken">Request cancellation token.</param>
        /// <returns>A <see cref="Task"/> representing the result of the asynchronous operation.</returns>
        Task<T> GetValue<T>(string key, CancellationToken cancellationToken);

        /// <summary>
        /// Remove entry from cache.
        /// </summary>
        /// <param name="key">Cache entry key.</param>
        /// <param name="cancellationToken">Request cancellation token.</param>
        /// <returns>A <see cref="Task"/> representing the result of the asynchronous operation.</returns>
        Task RemoveEntry(string key, CancellationToken cancellationToken);

        /// <summary>
        /// Reads the expiry options stored for a user's cache entries, so new keys can share the
        /// same lifetime.
        /// </summary>
        Task<DistributedCacheEntryOptions> GetCacheExpirationOptions(string userId, CancellationToken cancellationToken);

        /// <summary>
        /// Registers another cache key under a user, so the user's entries can later be updated or
        /// deleted together.
        /// </summary>
        Task SetCacheKey(string userId, string newKey, DistributedCacheEntryOptions expirationOptions, CancellationToken cancellationToken);

        /// <summary>
        /// Moves the expiry of every cache entry tied to the user to the new time.
        /// </summary>
        Task UpdateCacheEntriesExpirationOptions(string userId, DateTime newExpirationTime, CancellationToken cancellationToken);

        /// <summary>
        /// Removes every cache entry tied to the user.
        /// </summary>
        Task DeleteCacheEntries(string userId, CancellationToken cancellationToken);
    }
}
