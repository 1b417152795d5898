namespace Mddso.Common.Models;

/// <summary>
/// Protocol a storage (connection) is reached with. Values travel as ints, so existing numbers must not change.
/// </summary>
public enum ProtocolType
{
    UnknownProtocol = 0,
    NoProtocol = 1,
    AWS_S3or_File = 2,
    AWS_DefaultCredentials = 3,
    AWS_ECR = 4,
    Azure_Blob_Storage = 5,
    Azure_Container_Registry = 6,
    Direct = 7,
    Direct_File = 8,
    DirectFile = 9,
    Docker_Daemon_TCP = 10,
    Docker_Hub = 11,
    Registry_HTTP = 12,
    Podman_TCP = 13,
    Quay_Registry = 14,
    GitLab_Registry = 15,
    Nexus_Container_Registry = 16,
    M2_Artifactory = 17,
    GoogleArtifactRegistry = 18,
    ApacheArtifactory = 19,
    Generic_Artifact_Registry = 20,
    OciRegistry = 21,
    Minio = 22,
    S3 = 23,
    Http = 24,
    InternalGateway = 25,
    ExternalGateway = 26,
    /// <summary>A git repository (source code: branches and tags are its references).</summary>
    Git = 27
}
