namespace Mddso.Common.Models;

/// <summary>
/// What the engine found out about the file itself ("file_info"): name, size, type and hashes.
/// </summary>
public class CoreFileInfo
{
    public string? DisplayName { get; set; }

    public long? FileSize { get; set; }

    public string? FileTypeCategory { get; set; }

    public string? FileTypeDescription { get; set; }

    public string? FileTypeExtension { get; set; }

    public string? Md5 { get; set; }

    public string? Sha1 { get; set; }

    public string? Sha256 { get; set; }
}
