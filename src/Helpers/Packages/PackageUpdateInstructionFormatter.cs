/*
 * Turns a package ecosystem name and a package name into a shell command that updates that
 * package. A static dictionary maps each ecosystem to a lambda that fills the package name into
 * its command. The result holds either that command or an error message.
 */
namespace Jalridex.Mddso.Api.Helpers.Packages;

/// <summary>
///     Provides an update command line instruction for a given library package,
///     based on the package's ecosystem.
/// </summary>
public static class PackageUpdateInstructionFormatter
{
    /// <summary>
    /// Keys compare with OrdinalIgnoreCase, so "NPM" and "npm" find the same entry. Alias pairs
    /// such as go/gomod and cargo/crates.io share one template.
    /// </summary>
    private static readonly Dictionary<string, Func<string, string>> EcosystemCommands =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["npm"]       = name => $"npm install {name}@latest",
            ["pypi"]      = name => $"pip install --upgrade {name}",
            ["nuget"]     = name => $"dotnet add package {name}",
            ["maven"]     = name => $"mvn versions:use-latest-versions -Dincludes={name}",
            ["go"]        = name => $"go get -u {name}",
            ["gomod"]     = name => $"go get -u {name}",
            ["cargo"]     = name => $"cargo update -p {name}",
            ["crates.io"] = name => $"cargo update -p {name}",
            ["rubygems"]  = name => $"bundle update {name}",
            ["gem"]       = name => $"bundle update {name}",
            ["composer"]  = name => $"composer update {name}",
            ["packagist"] = name => $"composer update {name}",
            ["hex"]       = name => $"mix deps.update {name}",
            ["pub"]       = name => $"dart pub upgrade {name}",
            ["swift"]     = name => $"swift package update {name}",
            ["conan"]     = name => $"conan install --update {name}",
        };

    public static UpdateInstructionResult Format(string ecosystem, string packageName)
    {
        // A null ecosystem makes TryGetValue throw ArgumentNullException. On a match, ("PyPI",
        // "requests") yields "pip install --upgrade requests" with a null message.
        if (EcosystemCommands.TryGetValue(ecosystem, out var commandFactory))
            return new UpdateInstructionResult(commandFactory(packageName), null);

        // An unknown ecosystem returns a null command and a message, not an exception.
        return new UpdateInstructionResult(null,
            $"No update instructions available for ecosystem '{ecosystem}'");
    }
}
