/*
 * Reports the running build's version as major.minor.build, together with a fixed success key and
 * message. Development hosts get a shared constant version. Other hosts parse the BUILD_VERSION
 * environment variable, and an unset or malformed value raises an exception.
 */
using Microsoft.Extensions.Hosting;
using Jalridex.Mddso.Api.Dtos.Version;
using Jalridex.Mddso.Api.Exceptions;
using Jalridex.Mddso.Api.Queries.Interfaces;
using jalridex.mdcs.common;

namespace Jalridex.Mddso.Api.Queries.Classes;

internal sealed class GetBuildVersionDtoQuery : IGetBuildVersionDtoQuery
{
    private IHostEnvironment webHostEnvironment;

    public GetBuildVersionDtoQuery(IHostEnvironment webHostEnvironment)
    {
        this.webHostEnvironment = webHostEnvironment;
    }

    public Task<BuildVersionDto> Execute(CancellationToken cancellationToken = default)
    {
        if (webHostEnvironment.IsDevelopment())
        {
            return Task.FromResult(CreateBuildVersionDto(CommonVersions.DevelopmentVersion));
        }

        string? buildId = Environment.GetEnvironmentVariable("BUILD_VERSION");

        if (Version.TryParse(buildId, out Version? version))
        {
            return Task.FromResult(CreateBuildVersionDto(version));
        }

        throw new UnableToRetrieveBuildVersionException($"Unable to parse: {buildId}");
    }

    private static BuildVersionDto CreateBuildVersionDto(Version version)
    {
        return new BuildVersionDto
        {
            Version = $"{version.Major}.{version.Minor}.{version.Build}",
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
        };
    }
}
