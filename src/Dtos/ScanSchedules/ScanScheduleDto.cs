using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.ScanSchedules;

/// <summary>
/// Scan Schedule DTO
/// <example>
///	{
///		"id": "u2s8a34fe49f4233dq774cc9",
///		"name": "Daily 04:46 Schedule",
///		"storageId": "jl925f343f924f29j9498b8c",
///		"ownerId": "nrdd25a125e2acba2ace2fdc",
///		"createdAt": "2024-10-10T04:44:08.0860442Z",
///		"nextScanTime": "2024-10-12T04:46:00Z",
///		"lastScanTime": null,
///		"workflowId": "quvqce98c48f489b878393",
///		"workflowName": "Centos Scanning",
///		"storageName": "Scanner01 - Centos Scanning",
///		"repositoryId": "h23mwf7751c7a225b1b275",
///		"repositoryName": "repository1",
///		"repositoryType": "orchestration",
///		"vendorType": "KUBERNETES",
///		"protocolType": "HTTPS",
///		"organization": "drive.google.com",
///		"repositoryUrl": "https://drive.google.com/abc",
///		"repositoryReference": "",
///		"repositoryBranch": "",
///		"repositoryRevision": "",
///		"scanTargetPath": "",
///		"connection": "",
///		"packageType": "terraform",
///		"triggeredBy": "u2s8a34fe49f4233dq774cc8"
///	}
/// </example>
/// </summary>
/// <param name="Id">The ID of the schedule</param>
/// <param name="Name">The name of the schedule</param>
/// <param name="StorageId">The ID of the storage</param>
/// <param name="OwnerId">The ID of the owner</param>
/// <param name="CreatedAt">The date the schedule was created</param>
/// <param name="NextScanTime">The time of the next scan</param>
/// <param name="LastScanTime">The time of the last scan</param>
/// <param name="WorkflowId">The ID of the workflow</param>
/// <param name="WorkflowName">The name of the workflow</param>
/// <param name="StorageName">The name of the storage</param>
/// <param name="RepositoryId">The ID of the repository</param>
/// <param name="RepositoryName">The name of the repository</param>
/// <param name="RepositoryType">The type of the repository</param>
/// <param name="VendorType">The vendor type of the repository</param>
/// <param name="ProtocolType">The protocol type of the repository</param>
/// <param name="Organization">The organization of the repository</param>
/// <param name="RepositoryUrl">The URL of the repository</param>
/// <param name="RepositoryReference">The reference of the repository</param>
/// <param name="RepositoryBranch">The branch of the repository</param>
/// <param name="RepositoryRevision">The revision of the repository</param>
/// <param name="ScanTargetPath">The target path of the scan</param>
/// <param name="Connection">The connection of the repository</param>
/// <param name="PackageType">The package type of the repository</param>
/// <param name="TriggeredBy">The ID of the user who triggered the scan</param>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record ScanScheduleDto
{
    /// <summary>
    /// ID of the schedule
    /// </summary>
    public required string Id { get; set; }

    /// <summary>
    /// Name of the schedule
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// ID of the storage
    /// </summary>
    public required string StorageId { get; set; }

    /// <summary>
    /// ID of the owner
    /// </summary>
    public required string OwnerId { get; set; }

    /// <summary>
    /// Date the schedule was created
    /// </summary>
    public required DateTime CreatedAt { get; set; }

    /// <summary>
    /// Time of the next scan
    /// </summary>
    public required DateTime NextScanTime { get; set; }

    /// <summary>
    /// Time of the last scan
    /// </summary>
    public DateTime? LastScanTime { get; set; }

    /// <summary>
    /// ID of the workflow
    /// </summary>
    public string? WorkflowId { get; set; }

    /// <summary>
    /// Name of the workflow
    /// </summary>
    public string? WorkflowName { get; set; }

    /// <summary>
    /// Name of the storage
    /// </summary>
    public string? StorageName { get; set; }

    /// <summary>
    /// ID of the repository
    /// </summary>
    public string? RepositoryId { get; set; }

    /// <summary>
    /// Name of the repository
    /// </summary>
    public string? RepositoryName { get; set; }

    /// <summary>
    /// Type of the repository
    /// </summary>
    public string? RepositoryType { get; set; }

    /// <summary>
    /// Vendor type of the repository
    /// </summary>
    public string? VendorType { get; set; }

    /// <summary>
    /// Protocol type of the repository
    /// </summary>
    public string? ProtocolType { get; set; }

    /// <summary>
    /// Organization of the repository
    /// </summary>
    public string? Organization { get; set; }

    /// <summary>
    /// URL of the repository
    /// </summary>
    public string? RepositoryUrl { get; set; }

    /// <summary>
    /// Reference of the repository
    /// </summary>
    public string? RepositoryReference { get; set; }

    /// <summary>
    /// Branch of the repository
    /// </summary>
    public string? RepositoryBranch { get; set; }

    /// <summary>
    /// Revision of the repository
    /// </summary>
    public string? RepositoryRevision { get; set; }

    /// <summary>
    /// Target path of the scan
    /// </summary>
    public string? ScanTargetPath { get; set; }

    /// <summary>
    /// Connection of the repository
    /// </summary>
    public string? Connection { get; set; }

    /// <summary>
    /// Package type of the repository
    /// </summary>
    public string? PackageType { get; set; }

    /// <summary>
    /// ID of the user who triggered the scan
    /// </summary>
    public string? TriggeredBy { get; set; }
}
