using Mddso.Common.Models;

namespace Mddso.Common.Extensions;

/// <summary>
/// Protocol helpers.
/// </summary>
public static class ProtocolTypeExtensions
{
    /// <summary>
    /// The connection category a protocol belongs to.
    /// </summary>
    public static CategoryType GetCategory(this ProtocolType protocolType) => protocolType switch
    {
        ProtocolType.GitLab => CategoryType.SourceCode,
        ProtocolType.AWS or ProtocolType.Azure or ProtocolType.Minio or ProtocolType.Http => CategoryType.Storage,
        ProtocolType.Docker or ProtocolType.Registry or ProtocolType.Quay or ProtocolType.Podman
            or ProtocolType.OciRegistry or ProtocolType.GoogleArtifactRegistry => CategoryType.Container,
        ProtocolType.Nexus or ProtocolType.M2 or ProtocolType.ApacheArtifactory or ProtocolType.Generic => CategoryType.Binary,
        ProtocolType.Direct or ProtocolType.DirectFile => CategoryType.Direct,
        ProtocolType.InternalGateway or ProtocolType.ExternalGateway => CategoryType.CrossDomain,
        _ => CategoryType.Other
    };
}
