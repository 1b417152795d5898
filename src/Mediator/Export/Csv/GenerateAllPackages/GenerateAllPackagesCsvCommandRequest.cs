/*
 * Carries no data: sending it requests the CSV of all latest-scan packages.
 */
using MediatR;
using Jalridex.Mddso.Api.Models.Export.Csv;

namespace Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateAllPackages;

public class GenerateAllPackagesCsvCommandRequest : IRequest<GenerateAllPackagesCsvCommandResponse>
{
}
