/*
 * MediatR request wrapping a required PatchSmtpDto; sending it yields a
 * PatchSmtpServerCommandResponse.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Settings;

namespace Jalridex.Mddso.Api.Mediator.Smtp.PatchSmtpServer;

public record PatchSmtpServerCommandRequest : IRequest<PatchSmtpServerCommandResponse>
{
    public required PatchSmtpDto SmtpDto { get; init; }
}
