namespace Jalridex.Mddso.Api.Mediator.Export.Csv
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Helper interface for exporting records to CSV format.
    /// </summary>
    public interface ICsvExportHelper
    {
        /// <summary>
        /// Writes records asynchronously to a CSV output stream.
        /// </summary>
        /// <typeparam name="T">The type of records being exported.</typeparam>
        /// <param name="records">The collection of records to export.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>A task that represents the asynchronous write operation. The task result contains the memory stream with the CSV data.</returns>
        Task<MemoryStream> WriteRecordsAsync<T>(IEnumerable<T> records, CancellationToken cancellationToken);
    }
}
