/*
 * Parameterless command; agreeing needs no input beyond the request itself.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Onboarding.AgreeEula
{
    public class AgreeEulaCommandRequest : IRequest<AgreeEulaCommandResponse>
    {
    }
}
