// Stand-in for the scanning engine's (Core) file analysis: what its REST API computes for a submitted file
// (hashes, size, file type, an EICAR test-virus verdict, and the packages a manifest names: package.json,
// requirements.txt, a .csproj). Results are kept in memory by data id, answered on POST file / GET file/{dataId}.
// Not the real engine.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Mddso.Common.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Jalridex.StandIn.Services.Scanning;

/// <summary>
/// Computes and keeps the engine's result for each submitted file.
/// </summary>
public static partial class CoreFileResults
{
    private const string Eicar = "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

    private static readonly ConcurrentDictionary<string, CoreScanResultRest> Computed = new();

    /// <summary>
    /// Maps the engine's file routes: POST file (body: the bytes, header filename) answers {"data_id"};
    /// GET file/{dataId} answers the result computed for that file, 404 for an unknown id.
    /// </summary>
    public static void Map(WebApplication listener)
    {
        // This stub's file routes read no apikey header, so a submit or a fetch is accepted with
        // any key or none, though the engine can be set to require one.
        listener.MapPost("/file", async (HttpRequest request) =>
        {
            using var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            var name = request.Headers["filename"].FirstOrDefault() is { Length: > 0 } given ? given : "file";
            var result = Analyze(name, buffer.ToArray());
            Computed[result.DataId!] = result;
            return Results.Json(new JsonObject { ["data_id"] = result.DataId });
        });
        // The stub has the whole result once the POST returns, so this always answers progress
        // 100. The engine scans in the background, and until it finishes its GET can answer with
        // progress below 100, a state this stub never reports.
        listener.MapGet("/file/{dataId}", (string dataId) => Computed.TryGetValue(dataId, out var result)
            ? Results.Text(JsonSerializer.Serialize(result), "application/json")
            : Results.NotFound(new JsonObject { ["err"] = $"Requested data id {dataId} was not found" }));
    }

    /// <summary>
    /// The engine's result for one file, under a new data id.
    /// </summary>
    public static CoreScanResultRest Analyze(string name, byte[] content)
    {
        // Detection here only checks for the EICAR test string in a file under 1024 bytes, and it
        // is reported as one engine (TotalAvs 1). The engine instead runs each of its configured
        // engines and reports how many ran.
        var infected = content.Length < 1024 && Encoding.ASCII.GetString(content).Contains(Eicar, StringComparison.Ordinal);
        var (category, description, extension) = FileType(name, content);
        var packages = ManifestPackages(Path.GetFileName(name), content);
        return new CoreScanResultRest
        {
            DataId = Guid.NewGuid().ToString("N"),
            FileId = Convert.ToHexString(SHA256.HashData(content)).ToLowerInvariant(),
            FileInfo = new CoreFileInfo
            {
                DisplayName = name,
                FileSize = content.Length,
                FileTypeCategory = category,
                FileTypeDescription = description,
                FileTypeExtension = extension,
                Md5 = Convert.ToHexString(MD5.HashData(content)).ToLowerInvariant(),
                Sha1 = Convert.ToHexString(SHA1.HashData(content)).ToLowerInvariant(),
                Sha256 = Convert.ToHexString(SHA256.HashData(content)).ToLowerInvariant()
            },
            ScanResults = new CoreScanResults
            {
                ScanAllResultI = infected ? 1 : 0,
                ScanAllResultA = infected ? "Infected" : "No Threat Detected",
                TotalAvs = 1,
                TotalDetectedAvs = infected ? 1 : 0,
                ProgressPercentage = 100
            },
            ProcessInfo = new CoreProcessInfo
            {
                Result = infected ? "Blocked" : "Allowed",
                BlockedReason = infected ? "Infected" : null,
                ProgressPercentage = 100,
                Verdicts = [infected ? "Infected" : "No Threat Detected"]
            },
            SbomInfo = packages.Count == 0 ? null : new SbomInfo
            {
                OverviewReport = new OverviewReport { Timestamp = DateTime.UtcNow.ToString("O"), Packages = packages },
                FinalVerdict = new SbomFinalVerdict { Blocked = false, VulnerabilityCounts = KnownCves.Count(packages) }
            }
        };
    }

    private static (string Category, string Description, string Extension) FileType(string name, byte[] content)
    {
        var extension = Path.GetExtension(name).TrimStart('.').ToLowerInvariant();
        if (content.Length >= 4 && content[0] == 'P' && content[1] == 'K' && content[2] == 3 && content[3] == 4)
        {
            return ("A", "ZIP archive", "zip");
        }

        if (content.Length >= 2 && content[0] == 'M' && content[1] == 'Z')
        {
            return ("E", "Windows executable", extension.Length > 0 ? extension : "exe");
        }

        if (content.Length >= 4 && content[0] == 0x7F && content[1] == 'E' && content[2] == 'L' && content[3] == 'F')
        {
            return ("E", "ELF executable", extension);
        }

        if (content.Length >= 4 && content[0] == '%' && content[1] == 'P' && content[2] == 'D' && content[3] == 'F')
        {
            return ("D", "PDF document", "pdf");
        }

        return content.Take(8000).Contains((byte)0)
            ? ("O", "binary data", extension)
            : ("T", extension is "json" or "xml" or "csproj" ? $"{extension.ToUpperInvariant()} text" : "ASCII text", extension);
    }

    /// <summary>
    /// The packages a manifest names: npm (package.json dependencies and devDependencies), PyPI
    /// (requirements.txt pins "name==version") and NuGet (a .csproj's PackageReference).
    /// </summary>
    internal static List<SourceCodePackage> ManifestPackages(string fileName, byte[] content)
    {
        var text = Encoding.UTF8.GetString(content);
        var found = new List<(string Ecosystem, string Name, string Version)>();
        try
        {
            if (fileName.Equals("package.json", StringComparison.OrdinalIgnoreCase)
                && JsonNode.Parse(text) is JsonObject manifest)
            {
                foreach (var section in new[] { "dependencies", "devDependencies" })
                {
                    if (manifest[section] is JsonObject dependencies)
                    {
                        found.AddRange(dependencies.Select(d => ("npm", d.Key,
                            d.Value?.GetValue<string>().TrimStart('^', '~', '=', 'v', ' ') ?? string.Empty)));
                    }
                }
            }
            else if (fileName.Equals("requirements.txt", StringComparison.OrdinalIgnoreCase))
            {
                found.AddRange(text.Split('\n')
                    .Select(line => RequirementPin().Match(line.Split('#')[0].Trim()))
                    .Where(m => m.Success)
                    .Select(m => ("pypi", m.Groups[1].Value, m.Groups[2].Value)));
            }
            else if (fileName.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase))
            {
                found.AddRange(XDocument.Parse(text).Descendants()
                    .Where(e => e.Name.LocalName == "PackageReference")
                    .Select(e => ("nuget", (string?)e.Attribute("Include") ?? string.Empty,
                        (string?)e.Attribute("Version") ?? e.Elements().FirstOrDefault(v => v.Name.LocalName == "Version")?.Value
                        ?? string.Empty)));
            }
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException or System.Xml.XmlException)
        {
            // An unreadable manifest names no packages, as the engine reports.
            return [];
        }

        return found.Where(p => p.Name.Length > 0 && p.Version.Length > 0)
            .DistinctBy(p => (p.Name.ToLowerInvariant(), p.Version))
            .Select(p => new SourceCodePackage
            {
                Uid = $"pkg:{p.Ecosystem}/{p.Name}@{p.Version}",
                Ecosystem = p.Ecosystem,
                PackageName = p.Name,
                PackageVersion = p.Version,
                Target = fileName,
                PackageType = "library",
                Vulnerabilities = [.. KnownCves.For(p.Ecosystem, p.Name, p.Version), .. AdvisoryFeed.For(p.Ecosystem, p.Name, p.Version)]
            }).ToList();
    }

    [GeneratedRegex(@"^([A-Za-z0-9_.\-\[\]]+)\s*==\s*([A-Za-z0-9_.\-+!]+)$")]
    private static partial Regex RequirementPin();
}
