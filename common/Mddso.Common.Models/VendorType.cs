namespace Mddso.Common.Models;

/// <summary>
/// Vendor of the product behind a storage (connection). Values travel as ints, so existing numbers must not change.
/// </summary>
public enum VendorType
{
    Unknown = 0,
    DefaultStorage = 1,
    GitHub = 2,
    GitLab = 3,
    Bitbucket = 4,
    AzureDevOps = 5,
    Jfrog = 6,
    Sonatype = 7,
    Aws = 8,
    Azure = 9,
    Google = 10,
    Docker = 11,
    Podman = 12,
    Quay = 13,
    Minio = 14,
    Apache = 15,
    Generic = 16,
    Mdss = 17
}
