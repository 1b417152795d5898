/*
 * Parameterless mediator request whose handler returns an EnumerateExternalLoggersQueryResponse.
 */
namespace Jalridex.Mddso.Api.Mediator.ExternalLoggers.Enumerate;

public class EnumerateExternalLoggersQuery: IRequest<EnumerateExternalLoggersQueryResponse>
{
}
