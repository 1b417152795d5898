/*
 * Cross-domain gRPC client that streams a file, sends a lowside configuration notification to a
 * base address with an API key, and checks whether a highside address is reachable.
 */
namespace Jalridex.Mddso.Api.Helpers;
using global::Mddso.Common.Grpc.Client;
using global::Mddso.Grpc.MDCS;

public interface ICrossDomainClient
{
    public Task StreamFile(StreamFileRequest sendBlockRequest, CancellationToken cancellationToken = default);
    public Task SendLowsideConfigurationNotification(string baseAddress, string apiKey, LowsideConfigurationNotification configurationNotification, CancellationToken cancellationToken = default);
    public Task<bool> IsHighsideReachableAsync(string address, CancellationToken cancellationToken = default);
}
