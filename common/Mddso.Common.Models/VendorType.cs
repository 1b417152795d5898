namespace Mddso.Common.Models;

/// <summary>
/// Vendor behind a connection.
/// </summary>
public enum VendorType
{
    DefaultStorage,
    GitHub,
    GitLab,
    Bitbucket,
    AzureDevOps,
    Jfrog,
    Nexus,
    Docker,
    Aws,
    Azure,
    Google,
    Minio,
    Generic,
}
