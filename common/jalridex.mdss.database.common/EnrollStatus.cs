// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
namespace jalridex.mdss.database.common;

/// <summary>
/// Enrollment state with the OCM console.
/// </summary>
public enum EnrollStatus
{
    None = 0,
    Success = 1,
    Failed = 2
}
