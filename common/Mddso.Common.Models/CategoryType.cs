namespace Mddso.Common.Models;

/// <summary>
/// Category of a connection, derived from its protocol.
/// </summary>
public enum CategoryType
{
    Other,
    SourceCode,
    Storage,
    Container,
    Binary,
    Direct,
    CrossDomain,
}
