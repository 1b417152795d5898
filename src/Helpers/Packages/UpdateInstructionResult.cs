namespace Jalridex.Mddso.Api.Helpers.Packages;

/// <summary>
/// The update instruction for a package: the command line to run, or, when none is known for its
/// ecosystem, a message saying so. Exactly one of the two is set.
/// </summary>
/// <param name="Command">Command that updates the package, e.g. "npm install lodash@latest".</param>
/// <param name="Message">Why there is no command.</param>
public sealed record UpdateInstructionResult(string? Command, string? Message);
