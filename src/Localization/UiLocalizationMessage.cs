/*
 * Gathers the fixed English message texts for request outcomes, credentials, SMTP, sessions,
 * users, API keys, scan configuration cleanup, password reset, EULA and onboarding. Every member
 * is a const string, so the compiler copies each value into the code that reads it, and the class
 * is internal to its assembly.
 */
namespace Jalridex.Mddso.Api.Localization
{
    /// <summary>
    /// Messages returned to the user interface.
    /// </summary>
    internal static class UiLocalizationMessage
    {
        public const string SuccessfulRequest = "Successful request";

        public const string AnErrorOccurred = "An error occurred";

        public const string Unauthorized = "Request is unauthorized";

        public const string InvalidConnectionCredentials =
            "Unable to perform update because your credentials are expired or invalid.";

        public const string UnableToRetrieveBuildVersion =
            "Unable to retrieve the version due to an unknown issue. Please contact JALRIDEX support center.";

        public const string InstanceNotFound = "Instance not found.";

        public const string InvalidConfig = "Invalid configuration.";

        public const string EnrolledToAnotherAccount = "Enrolled to another account.";

        public const string Forbidden = "Request is forbidden, please check URL.";

        /// <summary>
        /// The text names SMTP although the constant's name does not, so using it for any other
        /// kind of connection failure would show a misleading message.
        /// </summary>
        public const string UnableToEstablishConnection = "Unable to establish SMTP connection.";

        /// <summary>
        /// Also SMTP-specific in its text despite the general name.
        /// </summary>
        public const string UnableToUpdate = "Unable to update SMTP configuration.";

        public const string SessionExpired =
            "Unable to perform this action because your login session has expired. Please try to login again";

        /// <summary>
        /// UserNotFound and FailedUserNotFound word a missing user differently, so which one a
        /// caller picks changes what the user sees.
        /// </summary>
        public const string UserNotFound = "User not found";

        public const string UserSettingsNotFound = "User settings not found";

        public const string SuccessToGenerateApiKey = "API Key was generated succesfully.";

        public const string SuccessToUpdateApiKey = "API Key was updated succesfully.";

        public const string SuccessToDeleteApiKey = "API Key was deleted succesfully.";

        public const string SuccessToAddApiKey = "API Key was saved succesfully.";

        public const string FailedToGenerateApiKey = "Failed to generate API Key. Please try again";

        public const string FailedUserNotFound = "The user could not be found.";

        public const string FailedApiKeyAlreadyExists = "The API Key already exists.";

        public const string FailedToAddApiKey = "We were unable to add the requested API Key.";

        public const string FailedApiKeyNotFound = "The API Key could not be found.";

        public const string FailedToUpdateApiKey = "We were unable to update the requested API Key.";

        public const string FailedToDeleteApiKey = "We were unable to delete the requested API Key.";

        public const string FailedToGetApiKey = "We were unable to retrieve the Api Key for the given id.";

        public const string FailedToGetApiKeyId = "We were unable to retrieve an Api Key with the given id.";

        public const string InvalidApiKeyIdProvided = "The provided ApiKey was invalid.";

        public const string SuccessToDeleteLeftoverScanConfigurations =
            "All leftover scan configurations deleted successfully.";

        /// <summary>
        /// Composite format string with one placeholder:
        /// string.Format(FailedToDeleteScanConfiguration, "abc") yields "Failed to delete scan
        /// configuration with id: abc."; used without formatting, the literal {0} is shown.
        /// </summary>
        public const string FailedToDeleteScanConfiguration = "Failed to delete scan configuration with id: {0}.";

        public const string FailedResetTokenInvalid = "We were unable to reset your password.";

        public const string FailedPasswordDoesNotMatch = "Passwords do not match.";

        /// <summary>
        /// Tells the user that password reset depends on a configured SMTP server, which pairs it
        /// with the SMTP texts above.
        /// </summary>
        public const string FailedSmtpNotEnabled =
            "We are unable to reset your password because you do not have an SMTP server configured.";

        public const string FailedUserWithEmailNotFound =
            "We were unable to find the user with the requested email address.";

        public const string NewPasswordCannotBeSameAsCurrent = "New password must be different from the current one.";

        public const string EulaAgreementSuccess = "EULA agreement accepted successfully.";

        public const string EulaAgreementFailed = "Failed to agree to EULA.";

        public const string OnboardingCompletionSuccess = "Onboarding has been completed.";

        public const string OnboardingCompletionFailed = "Failed to complete onboarding.";

        public const string GetOnboardingConfigSuccess = "Onboarding configuration retrieved successfully.";

        public const string FailedToGetOnboardingConfig = "Failed to retrieve onboarding configuration.";

        public const string OnboardingAddedSuccessfully = "Onboarding configuration saved successfully.";

        public const string OnboardingAddedFailed = "Unable to save onboarding configuration.";
    }
}
