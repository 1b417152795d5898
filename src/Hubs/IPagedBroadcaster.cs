using Microsoft.AspNetCore.SignalR;

namespace Jalridex.Mddso.Api.Hubs;

/// <summary>
/// Broadcasts paged logs to all clients, and allows clients to navigate through log pages.
/// </summary>
public interface IPagedBroadcaster<THub> where THub : Hub
{
    /// <summary>
    /// Add a client to the detailed logs.
    /// </summary>
    public Task AddClient(string connectionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Remove a client from the detailed logs and stop the client connection.
    /// </summary>
    public void RemoveClient(string connectionId);

    /// <summary>
    /// Change the current page for a client.
    /// </summary>
    public Task NavigatePage(string connectionId, int delta, CancellationToken cancellationToken = default);
}
