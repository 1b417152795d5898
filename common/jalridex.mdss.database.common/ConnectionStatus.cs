// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
namespace jalridex.mdss.database.common;

/// <summary>
/// State of the last connection to the OCM console.
/// </summary>
public enum ConnectionStatus
{
    None = 0,
    Successful = 1,
    Failed = 2
}
