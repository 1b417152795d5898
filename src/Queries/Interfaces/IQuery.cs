namespace Jalridex.Mddso.Api.Queries.Interfaces
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface for executing a Query.
    /// </summary>
    /// <typeparam name="T">Object to get from the database.</typeparam>
    public interface IQuery<T>
    {
        /// <summary>
        /// Creates and executes the query including the query text.
        /// </summary>
        /// <returns>T</returns>
        Task<T> Execute(CancellationToken cancellationToken = default);
    }
}
