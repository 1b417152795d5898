// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
namespace jalridex.mdss.database.common;

/// <summary>
/// Kind of deployment, stored by name in the settings row <c>DeploymentType</c>.
/// </summary>
public enum DeploymentType
{
    OnPremise = 0,
    Cloud = 1
}
