/*
 * Declares one asynchronous sweep, and callers must pass its cancellation token explicitly.
 */
namespace Jalridex.Mddso.Api.Services.Interfaces;

public interface IStuckFileRecoveryService
{
	Task Sweep(CancellationToken cancellationToken);
}
