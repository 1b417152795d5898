// Stand-in for the maker's jalridex.mdss.core.infrastructure.AuthTokenType (minimal version written by data1;
// the owner of this namespace may replace it).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Kind of a stored authentication token.
/// </summary>
public enum AuthTokenType
{
    RefreshToken = 0,
    ResetToken = 1
}
