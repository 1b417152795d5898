/*
 * Base for kind-specific stream details; every kind carries a service name.
 */
namespace Jalridex.Mddso.Api.Models.CrossDomain;

public abstract record StreamFileAdditionalInfo
{
    public required string ServiceName { get; init; }
}
