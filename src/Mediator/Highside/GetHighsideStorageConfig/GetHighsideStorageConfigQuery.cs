/*
 * Parameterless mediator request whose handler returns the highside storage configurations.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Settings.Highside;

namespace Jalridex.Mddso.Api.Mediator.Highside.GetHighsideStorageConfig;

public class GetHighsideStorageConfigQuery : IRequest<GetHighsideStorageConfigQueryResponse>;
