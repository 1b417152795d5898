using Mddso.Common.Logging.Models;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Teams.UpdateTeamsConnection;

/// <summary>
/// Represents a MediatR request to update a Teams connection.
/// </summary>
public class UpdateTeamsConnectionCommandRequest : IRequest<UpdateTeamsConnectionCommandResponse>
{
    /// <summary>
    /// Gets the unique identifier of the Teams connection.
    /// </summary>
    public required string TeamsId { get; init; }

    /// <summary>
    /// Gets the user responsible for the update.
    /// </summary>
    public required AuditUser AuditUser { get; init; }

    /// <summary>
    /// Gets the name of the Teams connection.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets the API key for Teams.
    /// </summary>
    public string? ApiKey { get; init; }

    /// <summary>
    /// Gets the webhook URL for Teams.
    /// </summary>
    public string? WebhookUrl { get; init; }

    /// <summary>
    /// Gets the product address for Teams.
    /// </summary>
    public string? ProductAddress { get; init; }
}
