// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
// Kept in common/ (not stubs/Libraries) because it uses product types from Mddso.Common.Models
// (ProtocolType, VendorType), which would be a reference cycle from the library project.
using Mddso.Common.Models;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Classification of storage protocols.
/// </summary>
public static class ProtocolTypeExtensions
{
    /// <summary>
    /// The category of content the protocol serves: files, container hosts, artifact registries or gateways.
    /// </summary>
    public static CategoryType GetCategory(this ProtocolType protocolType) => protocolType switch
    {
        ProtocolType.AWS_S3or_File or
            ProtocolType.AWS_DefaultCredentials or
            ProtocolType.Azure_Blob_Storage or
            ProtocolType.Direct or
            ProtocolType.Direct_File or
            ProtocolType.DirectFile or
            ProtocolType.Minio or
            ProtocolType.S3 => CategoryType.File,
        ProtocolType.Registry_HTTP or
            ProtocolType.Docker_Daemon_TCP or
            ProtocolType.Docker_Hub or
            ProtocolType.AWS_ECR or
            ProtocolType.Podman_TCP or
            ProtocolType.Azure_Container_Registry or
            ProtocolType.Quay_Registry or
            ProtocolType.OciRegistry => CategoryType.Host,
        ProtocolType.M2_Artifactory or
            ProtocolType.Nexus_Container_Registry or
            ProtocolType.GitLab_Registry or
            ProtocolType.GoogleArtifactRegistry or
            ProtocolType.ApacheArtifactory or
            ProtocolType.Generic_Artifact_Registry => CategoryType.Registry,
        ProtocolType.Http or
            ProtocolType.InternalGateway or
            ProtocolType.ExternalGateway => CategoryType.Gateway,
        _ => CategoryType.None
    };

    /// <summary>
    /// True for storages that hold plain files (objects), which have no branches or tags.
    /// </summary>
    public static bool IsBinary(this ProtocolType protocolType) =>
        protocolType.GetCategory() is CategoryType.File or CategoryType.Gateway;

    /// <summary>
    /// True for container hosts and registries (Docker, Podman, ECR, ACR, Quay, OCI), whose
    /// references are image tags.
    /// </summary>
    public static bool IsContainer(this ProtocolType protocolType) =>
        protocolType.GetCategory() is CategoryType.Host;
}
