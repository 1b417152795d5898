using MediatR;

namespace Jalridex.Mddso.Api.Mediator.ApiKey.UpdateApiKey
{
    /// <summary>
    /// Represents the request used to update an Api Key
    /// </summary>
	public class UpdateApiKeyCommandRequest : IRequest<UpdateApiKeyCommandResponse>
    {
        /// <summary>
        /// Id of the API Key to update
        /// </summary>
        public string Id { get; init; }

        /// <summary>
        /// Gets the Api Key
        /// </summary>
        public string ApiKey { get; init; }
    }
}
