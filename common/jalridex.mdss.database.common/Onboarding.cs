// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
namespace jalridex.mdss.database.common;

/// <summary>
/// Onboarding progress of the deployment (table <c>onboarding</c>; the first row counts).
/// </summary>
public class Onboarding
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public bool IsEulaAgreed { get; set; }

    public bool IsOnboardingDone { get; set; }
}
