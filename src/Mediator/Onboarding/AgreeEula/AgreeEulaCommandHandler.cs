/*
 * Records EULA agreement by setting IsEulaAgreed on the onboarding record, and creates that record
 * first when the repository has none. Repeated calls take the update path and set the same flag
 * again. A repository failure reported as false becomes an Error response. No exceptions are
 * caught here, so repository exceptions and cancellation reach the caller.
 */
using MediatR;
using jalridex.mdss.database.common;

namespace Jalridex.Mddso.Api.Mediator.Onboarding.AgreeEula
{
    internal sealed class AgreeEulaCommandHandler : IRequestHandler<AgreeEulaCommandRequest, AgreeEulaCommandResponse>
    {
        private IOnboardingRepository onboardingRepository;
        private ILogger<AgreeEulaCommandHandler> logger;

        public AgreeEulaCommandHandler(IOnboardingRepository onboardingRepository, ILogger<AgreeEulaCommandHandler> logger)
        {
            this.onboardingRepository = onboardingRepository;
            this.logger = logger;
        }

        /// <summary>
        /// Handles the command to agree EULA.
        /// </summary>
        /// <param name="request">The request to agree EULA.</param>
        /// <returns>Response from agree EULA.</returns>
        public async Task<AgreeEulaCommandResponse> Handle(AgreeEulaCommandRequest request, CancellationToken cancellationToken)
        {
            // This check runs before any logging or repository access, so a cancelled request
            // changes nothing in the store.
            cancellationToken.ThrowIfCancellationRequested();
            // Logs the request type name as a structured RequestName property.
            logger.LogInformation("Handling {RequestName}", nameof(AgreeEulaCommandRequest));
            
            // Only the first record is read, so the handler acts on that one record.
            var onboardingConfig = await onboardingRepository.GetFirst(cancellationToken);

            if (onboardingConfig == null)
            {
                logger.LogInformation("No existing onboarding configuration found. Creating new onboarding configuration with EULA agreed");
                
                // A new record gets a fresh GUID string as its Id and starts with onboarding not
                // done.
                onboardingConfig = new jalridex.mdss.database.common.Onboarding
                {
                    Id = Guid.NewGuid().ToString(),
                    IsEulaAgreed = true,
                    IsOnboardingDone = false
                };

                // Add reports its outcome as a bool; false leads to the Error response below
                // instead of an exception.
                var isAddedRecord = await onboardingRepository.Add(onboardingConfig, cancellationToken);

                if (isAddedRecord)
                {
                    logger.LogInformation("Onboarding configuration created successfully with EULA agreed. Id: {OnboardingId}", onboardingConfig.Id);
                    // This path reports the same EULA agreement keys as the update path, since
                    // IsOnboardingDone stays false.
                    return new AgreeEulaCommandResponse
                    {
                        Result = HandlerResponse.ResultType.Success,
                        ResponseKey = "REST_API_MSG_SUCCESS_EULA_AGREEMENT",
                        ResponseMessage = "EULA agreement accepted successfully."
                    };
                }

                logger.LogError("Failed to create onboarding configuration with EULA agreement");
                return new AgreeEulaCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_FAILED_EULA_AGREEMENT",
                    ResponseMessage = "Failed to agree to EULA."
                };
            }

            logger.LogInformation("Updating existing onboarding configuration to agree EULA. Id: {OnboardingId}", onboardingConfig.Id);
            // Only the EULA flag changes, so fields such as IsOnboardingDone keep their stored
            // values when the object is written back.
            onboardingConfig.IsEulaAgreed = true;
            var isUpdateRecord = await onboardingRepository.Update(onboardingConfig, cancellationToken);

            if (isUpdateRecord)
            {
                logger.LogInformation("EULA agreed successfully. Id: {OnboardingId}", onboardingConfig.Id);
                return new AgreeEulaCommandResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS_EULA_AGREEMENT",
                    ResponseMessage = "EULA agreement accepted successfully."
                };
            }

            // Both failure paths return Error with the same FAILED_EULA_AGREEMENT key, so only the
            // logs tell a create failure from an update failure.
            logger.LogError("Failed to agree EULA. Id: {OnboardingId}", onboardingConfig.Id);
            return new AgreeEulaCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_FAILED_EULA_AGREEMENT",
                ResponseMessage = "Failed to agree to EULA."
            };
        }
    }
}
