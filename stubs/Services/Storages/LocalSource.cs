// Stand-in for the outside systems a connection reaches (source-code hosts, file stores): a source a person
// sets up on this machine. A connection's address is a local folder (each sub-folder is a repository) or a
// local git repository (one repository; its branches and tags are the references). Enumerated for real, with
// the file system and the git command line. Not the real storage services.
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace Jalridex.StandIn.Services.Storages;

/// <summary>
/// The repositories, references and files of a local source.
/// </summary>
public static class LocalSource
{
    /// <summary>
    /// A repository of a source: its id (the folder name), its folder, and what git says of it.
    /// </summary>
    public sealed record Repository(string Id, string Name, string Path, bool IsGit, string? DefaultReference, bool Empty,
        DateTime CreatedAt, DateTime LastActivityAt);

    /// <summary>
    /// The address a connection's Source names: the "Url" member of its JSON (a local path), or null.
    /// </summary>
    public static string? AddressOf(string? source)
    {
        if (string.IsNullOrWhiteSpace(source))
        {
            return null;
        }

        try
        {
            return JsonNode.Parse(source) is JsonObject json
                ? json.FirstOrDefault(p => p.Key.Equals("Url", StringComparison.OrdinalIgnoreCase)).Value?.GetValue<string>()
                : null;
        }
        catch (Exception e) when (e is System.Text.Json.JsonException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// True when the address is an existing folder.
    /// </summary>
    public static bool Exists(string? address) => !string.IsNullOrWhiteSpace(address) && Directory.Exists(address);

    /// <summary>
    /// True when the folder is a git repository (a work tree or a bare repository).
    /// </summary>
    public static bool IsGitRepository(string path) =>
        Directory.Exists(Path.Combine(path, ".git")) || File.Exists(Path.Combine(path, ".git"))
        || (File.Exists(Path.Combine(path, "HEAD")) && Directory.Exists(Path.Combine(path, "objects")));

    /// <summary>
    /// The repositories at an address: the git repository itself, or every sub-folder of a plain folder
    /// (hidden ones left out), by name.
    /// </summary>
    public static IReadOnlyList<Repository> Repositories(string address)
    {
        var root = new DirectoryInfo(address);
        if (!root.Exists)
        {
            throw new DirectoryNotFoundException($"The address '{address}' does not exist.");
        }

        if (IsGitRepository(root.FullName))
        {
            return [ToRepository(root)];
        }

        return root.EnumerateDirectories()
            .Where(d => !d.Name.StartsWith('.'))
            .OrderBy(d => d.Name, StringComparer.Ordinal)
            .Select(ToRepository)
            .ToList();
    }

    /// <summary>
    /// The repository with this id at the address, or null.
    /// </summary>
    public static Repository? FindRepository(string address, string repositoryId) =>
        Repositories(address).FirstOrDefault(r => r.Id == repositoryId);

    /// <summary>
    /// The branches and tags of a repository (git), with its default branch; a plain folder has none.
    /// </summary>
    public static (IReadOnlyList<string> Branches, IReadOnlyList<string> Tags, string? Default) References(Repository repository)
    {
        if (!repository.IsGit)
        {
            return ([], [], null);
        }

        return (Lines(Git(repository.Path, "for-each-ref", "--format=%(refname:short)", "refs/heads")),
            Lines(Git(repository.Path, "for-each-ref", "--format=%(refname:short)", "refs/tags")),
            repository.DefaultReference);
    }

    /// <summary>
    /// The files of a repository (paths relative to it, '/' separated): for git, the tree at the reference
    /// (default branch when null); for a plain folder, its files.
    /// </summary>
    public static IReadOnlyList<string> Files(Repository repository, string? reference = null)
    {
        if (repository.IsGit)
        {
            return Lines(Git(repository.Path, "ls-tree", "-r", "--name-only", "--full-tree", Revision(repository, reference)));
        }

        return Directory.EnumerateFiles(repository.Path, "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(repository.Path, f).Replace(Path.DirectorySeparatorChar, '/'))
            .Order(StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// The content of one file of a repository at a reference (see <see cref="Files"/>).
    /// </summary>
    public static byte[] ReadFile(Repository repository, string? reference, string relativePath)
    {
        if (repository.IsGit)
        {
            return GitBytes(repository.Path, "show", $"{Revision(repository, reference)}:{relativePath}");
        }

        var full = Path.GetFullPath(Path.Combine(repository.Path, relativePath));
        if (!full.StartsWith(Path.GetFullPath(repository.Path) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
        {
            throw new ArgumentException($"'{relativePath}' is outside the repository.", nameof(relativePath));
        }

        return File.ReadAllBytes(full);
    }

    private static string Revision(Repository repository, string? reference) =>
        string.IsNullOrEmpty(reference) ? "HEAD" : reference;

    private static Repository ToRepository(DirectoryInfo folder)
    {
        var isGit = IsGitRepository(folder.FullName);
        if (!isGit)
        {
            var empty = !folder.EnumerateFileSystemInfos().Any();
            return new Repository(folder.Name, folder.Name, folder.FullName, false, null, empty,
                folder.CreationTimeUtc, folder.LastWriteTimeUtc);
        }

        var defaultBranch = Git(folder.FullName, "symbolic-ref", "--short", "HEAD").Trim();
        var lastCommit = Git(folder.FullName, "log", "-1", "--format=%cI", "--all").Trim();
        var activity = DateTime.TryParse(lastCommit, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var at)
            ? at
            : folder.LastWriteTimeUtc;
        return new Repository(folder.Name, folder.Name, folder.FullName, true, defaultBranch.Length > 0 ? defaultBranch : null,
            lastCommit.Length == 0, folder.CreationTimeUtc, activity);
    }

    private static IReadOnlyList<string> Lines(string output) =>
        output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    private static string Git(string repositoryPath, params string[] arguments) =>
        System.Text.Encoding.UTF8.GetString(GitBytes(repositoryPath, arguments, failOnError: false));

    private static byte[] GitBytes(string repositoryPath, params string[] arguments) =>
        GitBytes(repositoryPath, arguments, failOnError: true);

    /// <summary>
    /// Runs git in the repository and returns its output; a failure gives an empty output, or throws when
    /// <paramref name="failOnError"/> (e.g. an unknown reference or path).
    /// </summary>
    private static byte[] GitBytes(string repositoryPath, string[] arguments, bool failOnError)
    {
        var start = new ProcessStartInfo("git") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add("-C");
        start.ArgumentList.Add(repositoryPath);
        foreach (var argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }

        using var process = Process.Start(start) ?? throw new InvalidOperationException("git could not be started.");
        using var output = new MemoryStream();
        var error = process.StandardError.ReadToEndAsync();
        process.StandardOutput.BaseStream.CopyTo(output);
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            return failOnError
                ? throw new InvalidOperationException($"git {string.Join(' ', arguments)}: {error.Result.Trim()}")
                : [];
        }

        return output.ToArray();
    }
}
