namespace Jalridex.Mddso.Api.Mediator.Onboarding.CompleteOnboarding;

/// <summary>
/// Represents the response for the <see cref="CompleteOnboardingCommandRequest"/> request.
/// </summary>
public class CompleteOnboardingCommandResponse : HandlerResponse
{
}
