namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Identifies a package version by ecosystem, name and version.
/// </summary>
public sealed record PackageKey(string Ecosystem, string Name, string Version);
