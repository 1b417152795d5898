/*
 * Declares a single asynchronous startup hook whose cancellation token defaults to none.
 */
namespace Jalridex.Mddso.Api.Services.Interfaces;

public interface ICrossDomainService
{
	Task OnStarted(CancellationToken cancellationToken = default);
}
