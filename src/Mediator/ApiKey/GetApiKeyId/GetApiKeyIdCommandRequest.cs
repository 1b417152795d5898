using MediatR;

namespace Jalridex.Mddso.Api.Mediator.ApiKey.GetApiKeyId
{
    /// <summary>
    /// Represents the request used to retrieve Api Key id
    /// </summary>
	public class GetApiKeyIdCommandRequest : IRequest<GetApiKeyIdCommandResponse>
    {
        /// <summary>
        /// Gets the user id
        /// </summary>
        public required string UserId { get; init; }
    }
}
