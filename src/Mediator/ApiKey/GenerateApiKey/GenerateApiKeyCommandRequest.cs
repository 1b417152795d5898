/*
 * MediatR request with no parameters that triggers generation of a new API key.
 */
using MediatR;
using Jalridex.Mddso.Api;

namespace Jalridex.Mddso.Api.Mediator.ApiKey.GenerateApiKey;

public class GenerateApiKeyCommandRequest : IRequest<GenerateApiKeyCommandResponse>;
