namespace Jalridex.Mddso.Api.Mediator.ApiKey.GetApiKeyId
{
    /// <summary>
    /// Represents the response of the <see cref="GetApiKeyIdCommandRequest"/> request
    /// and provides the Api Key id
    /// </summary>
	public class GetApiKeyIdCommandResponse : HandlerResponse
    {
        /// <summary>
        /// Gets the Api Key id
        /// </summary>
        public string? ApiKeyId { get; init; }

        /// <summary>
        /// Success is the first member, so a default ResultType would read as Success; Result is
        /// required for that reason.
        /// </summary>
        public enum ResultType
        {
            /// <summary>
            /// Successfully retrieved ApiKey
            /// </summary>
            Success,

            /// <summary>
            /// The request containt an invalid user id. Status code should be set based on this result.
            /// </summary>
            InvalidUserId,

            /// <summary>
            /// The request could not load an api key. Status code should be set based on this result.
            /// </summary>
            ApiKeyIdNotFound,
        }

        /// <summary>
        /// Gets the result
        /// </summary>
        public required ResultType Result { get; init; }
    }
}
