/*
 * Holds localization keys for REST API messages; each key joins a shared prefix with an upper-case
 * suffix, and that join is folded into one constant string at compile time.
 */
namespace Jalridex.Mddso.Api.Localization;

internal static class UiLocalizationKey
{
    /// <summary>
    /// Private, so callers see only the composed keys; changing it changes every key below, e.g.
    /// Success becomes "REST_API_MSG_SUCCESS".
    /// </summary>
    private const string RestApiMsg = "REST_API_MSG_";
    
    public const string Success = RestApiMsg + "SUCCESS";
    public const string AnErrorOccurred = RestApiMsg + "AN_ERROR_OCCURRED";
    public const string Unauthorized = RestApiMsg + "UNAUTHORIZED";
    public const string InvalidConnectionCredentials = RestApiMsg + "INVALID_CONNECTION_CREDENTIALS";
    public const string UnableToRetrieveBuildVersion = RestApiMsg + "UNABLE_TO_RETRIEVE_BUILD_VERSION";
    public const string UnableToRetrieveLicense = RestApiMsg + "UNABLE_TO_RETRIEVE_LICENSE";
    public const string InstanceNotFound = RestApiMsg + "INSTANCE_NOT_FOUND";
    public const string InvalidConfig = RestApiMsg + "INVALID_CONFIG";
    public const string EnrolledToAnotherAccount = RestApiMsg + "ENROLLED_TO_ANOTHER_ACCOUNT";
    /// <summary>
    /// The member name and suffix differ: Forbidden resolves to the prefix plus "OCM_FORBIDDEN", so
    /// look this key up by its suffix, not its name.
    /// </summary>
    public const string Forbidden = RestApiMsg + "OCM_FORBIDDEN";
    public const string FailedToGenerateApiKey = RestApiMsg + "FAILED_TO_GENERATE_API_KEY";
    public const string FailedUserNotFound = RestApiMsg + "FAILED_USER_NOT_FOUND";
    /// <summary>
    /// The suffix drops "ALREADY": the value ends in "FAILED_API_KEY_EXISTS".
    /// </summary>
    public const string FailedApiKeyAlreadyExists = RestApiMsg + "FAILED_API_KEY_EXISTS";
    public const string FailedToAddApiKey = RestApiMsg + "FAILED_TO_ADD_API_KEY";
    public const string FailedApiKeyNotFound = RestApiMsg + "FAILED_API_KEY_NOT_FOUND";
    public const string FailedToUpdateApiKey = RestApiMsg + "FAILED_TO_UPDATE_API_KEY";
    public const string FailedToDeleteApiKey = RestApiMsg + "FAILED_TO_DELETE_API_KEY";
    public const string FailedToGetApiKey = RestApiMsg + "FAILED_TO_GET_API_KEY";
    public const string FailedToGetApiKeyId = RestApiMsg + "FAILED_TO_GET_API_KEY_ID";
    public const string FailedToDeleteScanConfiguration = RestApiMsg + "FAILED_TO_DELETE_SCAN_CONFIGURATION";
    public const string FailedResetTokenInvalid = RestApiMsg + "FAILED_RESET_TOKEN_INVALID";
    /// <summary>
    /// Resolves to the prefix plus "FAILED_PASSWORD_IS_INVALID", not a name-based suffix.
    /// </summary>
    public const string FailedValidateNewPassword = RestApiMsg + "FAILED_PASSWORD_IS_INVALID";
    public const string FailedSmtpNotEnabled = RestApiMsg + "FAILED_SMTP_NOT_ENABLED";
    public const string FailedUserWithEmailNotFound = RestApiMsg + "FAILED_USER_WITH_EMAIL_NOT_FOUND";
    /// <summary>
    /// From here on, success keys start their suffix with "SUCCESS_" and failures with "FAILED_",
    /// e.g. "REST_API_MSG_SUCCESS_EULA_AGREEMENT".
    /// </summary>
    public const string EulaAgreementSuccess = RestApiMsg + "SUCCESS_EULA_AGREEMENT";
    public const string FailedToAgreeEula = RestApiMsg + "FAILED_EULA_AGREEMENT";
    public const string OnboardingCompletionSuccess = RestApiMsg + "SUCCESS_ONBOARDING_COMPLETION";
    public const string OnboardingCompletionFailed = RestApiMsg + "FAILED_ONBOARDING_COMPLETION";
    public const string GetOnboardingConfigSuccess = RestApiMsg + "SUCCESS_GET_ONBOARDING_CONFIG";
    public const string FailedToGetOnboardingConfig = RestApiMsg + "FAILED_TO_GET_ONBOARDING_CONFIG";
    /// <summary>
    /// This pair follows the same pattern: "REST_API_MSG_SUCCESS_ONBOARDING_ADDED" and
    /// "REST_API_MSG_FAILED_ONBOARDING_ADDED".
    /// </summary>
    public const string OnboardingAddedSuccessfully = RestApiMsg + "SUCCESS_ONBOARDING_ADDED";
    public const string OnboardingAddedFailed = RestApiMsg + "FAILED_ONBOARDING_ADDED"; 
}
