using jalridex.mdss.database.common;

namespace Jalridex.Mddso.Api.Mediator.Ocm.GetOcm;

/// <summary>
/// Query response to retrieve ocm server configuration information
/// </summary>
[Serializable]
public sealed class GetOcmQueryResponse : HandlerResponse
{
    /// <summary>
    /// OCM server configuration information
    /// </summary>
    public OcmInformation? OcmInformation { get; internal init; }
}
