/*
 * MediatR request wrapping a required SmtpDto; sending it yields an AddSmtpServerCommandResponse.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Settings;

namespace Jalridex.Mddso.Api.Mediator.Smtp.AddSmtpServer;

public record AddSmtpServerCommandRequest : IRequest<AddSmtpServerCommandResponse>
{
    public required SmtpDto SmtpDto { get; init; }
}
