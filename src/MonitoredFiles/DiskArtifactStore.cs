/*
 * Stores uploaded artifact streams as files under a root directory named by an environment
 * variable, with one subdirectory per monitored-file id. Put writes the stream and returns a
 * relative reference that uses forward slashes. Get, Delete and Exists take that reference and
 * resolve it against the root through ResolvePath, which rejects any path that would land outside
 * the root. Every operation reads the variable again through GetRoot, which throws when the
 * variable is blank and otherwise creates the root directory.
 */
namespace Jalridex.Mddso.Api.MonitoredFiles;

public class DiskArtifactStore : IArtifactStore
{
    private const string RootEnvironmentVariable = "MDSSC_MONITORED_FILES_ROOT";

    public static bool IsConfigured =>
        !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(RootEnvironmentVariable));

    public async Task<string> Put(Stream content, string monitoredFileId, string originalFileName, CancellationToken cancellationToken = default)
    {
        // GetFileName drops any directory part of the caller's name, so "a/b/report.txt" is stored
        // as "report.txt". An empty or blank result falls back to a fixed name.
        string fileName = Path.GetFileName(originalFileName);
        if (string.IsNullOrWhiteSpace(fileName))
        {
            fileName = "artifact";
        }

        string relativeRef = Path.Combine(monitoredFileId, fileName);
        string absolutePath = Path.Combine(GetRoot(), relativeRef);

        Directory.CreateDirectory(Path.GetDirectoryName(absolutePath)!);

        // File.Create overwrites an existing file, so putting the same name twice under one id
        // keeps only the latest content.
        await using (var fileStream = File.Create(absolutePath))
        {
            await content.CopyToAsync(fileStream, cancellationToken);
        }

        // The reference always uses forward slashes, whatever the host separator, so on a host
        // that uses backslashes "42\report.txt" is returned as "42/report.txt".
        return relativeRef.Replace('\\', '/'); // storageRef string
    }

    public Task<Stream> Get(string storageRef, CancellationToken cancellationToken = default)
    {
        Stream stream = File.OpenRead(ResolvePath(storageRef));
        return Task.FromResult(stream);
    }

    public Task Delete(string storageRef, CancellationToken cancellationToken = default)
    {
        string absolutePath = ResolvePath(storageRef);
        if (File.Exists(absolutePath))
        {
            File.Delete(absolutePath);
        }

        string? directory = Path.GetDirectoryName(absolutePath);

        // Each monitored file has its own directory, so remove it once it is empty
        if (directory is not null && Directory.Exists(directory) && !Directory.EnumerateFileSystemEntries(directory).Any())
        {
            Directory.Delete(directory);
        }

        return Task.CompletedTask;
    }

    public bool Exists(string storageRef) => File.Exists(ResolvePath(storageRef));

    private static string GetRoot()
    {
        string? root = Environment.GetEnvironmentVariable(RootEnvironmentVariable);
        if (string.IsNullOrWhiteSpace(root))
        {
            throw new InvalidOperationException($"{RootEnvironmentVariable} is not configured.");
        }

        Directory.CreateDirectory(root);
        return root;
    }

    // Defense in depth: storageRef is an opaque string returned by Put, but Get/Delete take it as a parameter,
    // so reject anything that would resolve outside the configured root (e.g. a path-traversal attempt).
    private static string ResolvePath(string storageRef)
    {
        string root = Path.GetFullPath(GetRoot());
        string fullPath = Path.GetFullPath(Path.Combine(root, storageRef));
        // Appending the separator stops a sibling directory such as "/data/root2" from passing the
        // prefix check against "/data/root".
        string rootPrefix = Path.EndsInDirectorySeparator(root) ? root : root + Path.DirectorySeparatorChar;
        if (fullPath != root && !fullPath.StartsWith(rootPrefix, StringComparison.Ordinal))
        {
            throw new InvalidOperationException($"Artifact reference '{storageRef}' resolves outside the monitored-files root.");
        }

        return fullPath;
    }
}
