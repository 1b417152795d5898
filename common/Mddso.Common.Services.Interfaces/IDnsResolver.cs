namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Resolves the address under which this service instance is reachable by its siblings.
/// </summary>
public interface IDnsResolver
{
    string ServiceAddress { get; }
}
