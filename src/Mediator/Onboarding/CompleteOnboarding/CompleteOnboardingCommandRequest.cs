using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Onboarding.CompleteOnboarding;

/// <summary>
/// Represents a request to complete the onboarding process.
/// </summary>
public class CompleteOnboardingCommandRequest : IRequest<CompleteOnboardingCommandResponse>
{
}
