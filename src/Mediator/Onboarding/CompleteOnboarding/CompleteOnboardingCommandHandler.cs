/*
 * Marks onboarding as finished in the one stored onboarding record, creating that record if none
 * exists yet. Handle reads the first record from IOnboardingRepository. If there is none, it adds
 * a new record with both the EULA and completion flags true; otherwise it sets only the completion
 * flag and updates the record. Either path turns the repository's boolean result into a Success or
 * Error response with fixed keys and messages.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using jalridex.mdss.database.common;

namespace Jalridex.Mddso.Api.Mediator.Onboarding.CompleteOnboarding;

/// <summary>
/// Represents the handler for the <see cref="CompleteOnboardingCommandRequest"/> request.
/// </summary>
public class CompleteOnboardingCommandHandler(IOnboardingRepository onboardingRepository, ILogger<CompleteOnboardingCommandHandler> logger) :
    IRequestHandler<CompleteOnboardingCommandRequest, CompleteOnboardingCommandResponse>
{
    private readonly IOnboardingRepository _onboardingRepository = onboardingRepository;
    private readonly ILogger<CompleteOnboardingCommandHandler> _logger = logger;

    /// <summary>
    /// Handles the request to complete the onboarding process.
    /// </summary>
    /// <param name="request">The <see cref="CompleteOnboardingCommandRequest"/> request.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the request.</param>
    /// <returns>A <see cref="CompleteOnboardingCommandResponse"/> with the success or failure information.</returns>
    public async Task<CompleteOnboardingCommandResponse> Handle(CompleteOnboardingCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked only here; after this the token is just passed on to the
        // repository calls.
        cancellationToken.ThrowIfCancellationRequested();
        _logger.LogInformation("Handling {RequestName}", nameof(CompleteOnboardingCommandRequest));

        // Only the first record is read, so onboarding is handled as a single record for the whole
        // system; if several exist, the others are left unchanged.
        var onboardingConfig = await _onboardingRepository.GetFirst(cancellationToken);
        if (onboardingConfig is null)
        {
            _logger.LogInformation("No existing onboarding configuration found. Creating new onboarding configuration");
            // The new record gets IsEulaAgreed true together with IsOnboardingDone, and
            // Guid.CreateVersion7 gives it a time-ordered identifier stored as a string.
            onboardingConfig = new jalridex.mdss.database.common.Onboarding
            {
                Id = Guid.CreateVersion7().ToString(),
                IsEulaAgreed = true,
                IsOnboardingDone = true
            };
            // Add reports failure by returning false, and that value picks one of the two
            // responses below; an exception from Add is not caught and leaves Handle.
            bool result = await _onboardingRepository.Add(onboardingConfig, cancellationToken);
            
            if (result)
            {
                _logger.LogInformation("Onboarding configuration created successfully. Id: {OnboardingId}", onboardingConfig.Id);
                return new CompleteOnboardingCommandResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS_ONBOARDING_COMPLETION",
                    ResponseMessage = "Onboarding has been completed."
                };
            }

            _logger.LogError("Failed to create onboarding configuration");
            return new CompleteOnboardingCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_FAILED_ONBOARDING_COMPLETION",
                ResponseMessage = "Failed to complete onboarding."
            };
        }

        _logger.LogInformation("Updating existing onboarding configuration. Id: {OnboardingId}", onboardingConfig.Id);
        // Only the completion flag changes here, and IsEulaAgreed keeps its stored value, so a
        // record that the onboarding query created with false stays false.
        onboardingConfig.IsOnboardingDone = true;
        bool updateResult = await _onboardingRepository.Update(onboardingConfig, cancellationToken);
        
        if (updateResult)
        {
            _logger.LogInformation("Onboarding completed successfully. Id: {OnboardingId}", onboardingConfig.Id);
            return new CompleteOnboardingCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS_ONBOARDING_COMPLETION",
                ResponseMessage = "Onboarding has been completed."
            };
        }

        _logger.LogError("Failed to complete onboarding. Id: {OnboardingId}", onboardingConfig.Id);
        // Both failure paths use the same key and message, so the response alone does not show
        // whether the insert or the update failed.
        return new CompleteOnboardingCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_FAILED_ONBOARDING_COMPLETION",
            ResponseMessage = "Failed to complete onboarding."
        };
    }
}
