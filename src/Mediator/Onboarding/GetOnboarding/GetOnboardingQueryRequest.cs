using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Onboarding.GetOnboarding;

/// <summary>
/// Represents a request to get the onboarding configuration from the database.
/// </summary>
public class GetOnboardingQueryRequest : IRequest<GetOnboardingQueryResponse>
{
}
