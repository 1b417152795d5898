/*
 * Holds the title, summary and a Markdown description for the cross-domain transfer SignalR hub;
 * the class name differs from OpenApiDocumentationForRealTime only by letter case, which C# treats
 * as a distinct type.
 */
namespace Jalridex.Mddso.Api.OpenApi;

internal static class OpenApiDocumentationForRealtime
{
    public const string RealtimeTitle = "Real-time";
    
    public const string CrossDomainTransferHubSummary = "Connect to the cross-domain transfer logs hub";
    
    /// <summary>
    /// A constant built with + from literals holding \n\n paragraph breaks, bold and backticks, so
    /// it reads correctly only where Markdown is rendered; the hub and event names it lists must
    /// match the hub for the docs to stay true.
    /// </summary>
    public const string CrossDomainTransferHubDescription =
        "Establishes a SignalR WebSocket connection for real-time cross-domain transfer log updates.\n\n" +
        "**Authentication:** Pass a Bearer token via the `access_token` query parameter.\n\n" +
        "**Client → Server:**\n" +
        "- `SubscribeToLogsBroadcast()` — Subscribe to live log page updates\n" +
        "- `NextPage()` / `PreviousPage()` — Navigate between log pages\n\n" +
        "**Server → Client:**\n" +
        "- `LogsPageUpdated` — Paged log entries pushed on subscription and every heartbeat interval";
}
