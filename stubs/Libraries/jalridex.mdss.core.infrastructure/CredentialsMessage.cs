// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Base of the protocol-specific credential messages.
/// </summary>
[Serializable]
public class CredentialsMessage
{
}
