/*
 * Names the connection to delete and the user recorded in the audit log when deletion succeeds.
 */
using Mddso.Common.Logging.Models;

namespace Jalridex.Mddso.Api.Mediator.Teams.DeleteTeamsConnection;

public sealed class DeleteTeamsConnectionCommandRequest : IRequest<DeleteTeamsConnectionCommandResponse>
{
    public required string TeamsId { get; init; }

    public required AuditUser AuditUser { get; init; }
}
