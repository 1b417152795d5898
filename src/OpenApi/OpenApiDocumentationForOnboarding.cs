/*
 * Holds constant title and summary texts for onboarding endpoints: reading it, completing it and
 * agreeing to its EULA.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForOnboarding
    {
        public const string OnboardingControllerTitle = "Manage Onboarding";

        public const string GetOnboardingConfigSummary = "Get onboarding";

        public const string CompleteOnboardingConfigSummary = "Complete onboarding";

        public const string AgreeEulaOnboardingSummary = "Agree to onboarding EULA";
    }
}
