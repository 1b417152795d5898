/*
 * Declares an asynchronous OnStarted hook that takes an optional cancellation token.
 */
namespace Jalridex.Mddso.Api.Services.Interfaces;

public interface IScanService
{
	Task OnStarted(CancellationToken cancellationToken = default);
}
