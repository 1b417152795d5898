/*
 * Forwards each caller's connection id and ConnectionAborted token to one shared paged
 * broadcaster. Subscribing adds the connection as a client, NextPage and PreviousPage move it by
 * +1 and -1 pages, and disconnecting removes it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;

namespace Jalridex.Mddso.Api.Hubs;

/// <summary>
/// SignalR hub that lets connected clients subscribe to a paginated logs broadcast
/// and navigate between its pages.
/// </summary>
[Authorize]
public class CrossDomainTransferHub : Hub
{
    private readonly IPagedBroadcaster<CrossDomainTransferHub> _logsBroadcaster;
    private readonly ILogger<CrossDomainTransferHub> _logger;

    /// <summary>
    /// nameof makes the value the string "LogsPageUpdated".
    /// </summary>
    public const string LogsPageUpdated = nameof(LogsPageUpdated);

    public CrossDomainTransferHub(IPagedBroadcaster<CrossDomainTransferHub> logsBroadcaster,
                                  ILogger<CrossDomainTransferHub> logger)
    {
        _logsBroadcaster = logsBroadcaster;
        _logger = logger;
    }

    public Task SubscribeToLogsBroadcast()
    {
        _logger.LogDebug("Connection {ConnectionId} subscribed to logs broadcast", Context.ConnectionId);
        // Passing ConnectionAborted lets the add be cancelled if the client disconnects while it
        // runs.
        return _logsBroadcaster.AddClient(Context.ConnectionId, Context.ConnectionAborted);
    }

    public Task NextPage() =>
        _logsBroadcaster.NavigatePage(Context.ConnectionId, 1, Context.ConnectionAborted);

    public Task PreviousPage() =>
        _logsBroadcaster.NavigatePage(Context.ConnectionId, -1, Context.ConnectionAborted);

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        // The client is removed before the base disconnect logic runs. RemoveClient is called
        // without await.
        _logsBroadcaster.RemoveClient(Context.ConnectionId);
        await base.OnDisconnectedAsync(exception);
    }
}
