/*
 * Writes any sequence of records as invariant-culture CSV into a new in-memory stream and returns
 * it rewound, so the caller reads from the start and must dispose it.
 */
using System.Globalization;
using System.Text;
using CsvHelper;
using Microsoft.Extensions.Logging;


namespace Jalridex.Mddso.Api.Mediator.Export.Csv;


public sealed class CsvExportHelper: ICsvExportHelper
{
    private readonly ILogger<CsvExportHelper> _logger;
    public CsvExportHelper(ILogger<CsvExportHelper> logger)
    {
        _logger = logger;
    }

    public async Task<MemoryStream> WriteRecordsAsync<T>(IEnumerable<T> records, CancellationToken cancellationToken)
    {
        var stream = new MemoryStream();
        // leaveOpen keeps the returned MemoryStream usable after this writer is disposed on
        // return.
        using var streamWriter = new StreamWriter(stream, Encoding.UTF8, bufferSize: -1, leaveOpen: true);
        using var csv = new CsvWriter(streamWriter, CultureInfo.InvariantCulture, leaveOpen: false);

        await csv.WriteRecordsAsync(records, cancellationToken);
        // Pushes buffered text into the stream before rewinding.
        await csv.FlushAsync();

        stream.Position = 0;

        _logger.LogDebug("Wrote {RecordType} CSV export to stream", typeof(T).Name);
        return stream;
    }
}
