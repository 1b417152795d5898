/*
 * Declares an asynchronous check that reports true or false for a scan configuration id.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Jalridex.Mddso.Api.Validators;

public interface IScanConfigurationValidator
{
    Task<bool> Validate(string scanConfigurationId, CancellationToken cancellationToken);
}
