namespace Mddso.Common.Models;

/// <summary>
/// Criteria a discovered file must meet to be queued for scanning. Empty lists and null sizes mean
/// no restriction. Extensions are compared without the leading dot, ignoring case; paths are glob
/// patterns relative to the scanned root.
/// </summary>
public sealed class FileDiscoveryFilterConfiguration
{
    public List<string> IncludedExtensions { get; set; } = [];

    public List<string> ExcludedExtensions { get; set; } = [];

    public List<string> ExcludedPaths { get; set; } = [];

    public long? MinFileSizeBytes { get; set; }

    public long? MaxFileSizeBytes { get; set; }
}
