namespace Mddso.Common.Models;

/// <summary>
/// Protocol a connection (storage) is reached with. Sent as int on the bus.
/// </summary>
public enum ProtocolType
{
    NoProtocol,
    Direct,
    DirectFile,
    Http,
    GitLab,
    AWS,
    Azure,
    Minio,
    Docker,
    Registry,
    Quay,
    Podman,
    OciRegistry,
    GoogleArtifactRegistry,
    Nexus,
    M2,
    ApacheArtifactory,
    Generic,
    InternalGateway,
    ExternalGateway,
}
