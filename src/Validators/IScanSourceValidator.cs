using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Validators;

public interface IScanSourceValidator
{
    /// <summary>
    /// Validates a collection of scan sources.
    /// </summary>
    /// <param name="scanSources">A collection of scan sources to validate.</param>
    /// <returns>True if the scan sources are valid, false otherwise.</returns>
    Task<bool> ValidateScanSources(IEnumerable<ScanSource> scanSources, CancellationToken cancellationToken);
}
