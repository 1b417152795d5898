using System.Reflection;

namespace Jalridex.Mddso.Api.Helpers.Generation;

/// <summary>Reads resources embedded in the gateway assembly (report images and fonts).</summary>
public static class AssemblyHelper
{
    /// <summary>
    /// Opens the embedded resource with the given manifest name; throws <see cref="FileNotFoundException"/>
    /// when the assembly does not hold it.
    /// </summary>
    public static Stream LoadEmbeddedResourceStream(string resourceName)
    {
        Assembly assembly = typeof(AssemblyHelper).Assembly;
        return assembly.GetManifestResourceStream(resourceName)
            ?? throw new FileNotFoundException($"Embedded resource '{resourceName}' not found in {assembly.GetName().Name}.", resourceName);
    }
}
