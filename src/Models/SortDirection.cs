namespace Jalridex.Mddso.Api.Models
{
    /// <summary>
    /// Represents the sort direction for query results.
    /// </summary>
    public enum SortDirection
    {
        /// <summary>
        /// Sort in ascending order.
        /// </summary>
        Asc = 0,

        /// <summary>
        /// Sort in descending order.
        /// </summary>
        Desc = 1
    }
}
