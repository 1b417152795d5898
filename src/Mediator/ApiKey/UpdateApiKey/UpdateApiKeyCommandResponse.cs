namespace Jalridex.Mddso.Api.Mediator.ApiKey.UpdateApiKey
{
    /// <summary>
    /// Represents the response of the <see cref="UpdateApiKeyCommandRequest"/> request
    /// and provides the result of the update
    /// </summary>
	public class UpdateApiKeyCommandResponse : HandlerResponse
    {

        /// <summary>
        /// Result and this enum are internal, so they stay out of the public surface, while
        /// ResponseKey and ResponseMessage carry the outcome.
        /// </summary>
        internal enum ResultType
        {
            /// <summary>
            /// Successfully updated the Api Key.
            /// </summary>
            Success,

            /// <summary>
            /// The request containt an invalid Api key id. Status code should be set based on this result.
            /// </summary>
            FailedApiKeyNotFound,

            /// <summary>
            /// The request contains an api key that already exists. Status code should be set based on this result.
            /// </summary>
            FailedApiKeyAlreadyExists,

            /// <summary>
            /// The api key update failed.
            /// </summary>
            FailedToUpdateApiKey,
        }

        /// <summary>
        /// Gets the result
        /// </summary>
        internal ResultType Result { get; init; }
    }
}
