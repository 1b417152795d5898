// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
namespace jalridex.mdss.database.common;

/// <summary>
/// Enrollment of this deployment with an OCM console (table <c>ocm_information</c>, one row).
/// Times are Unix seconds.
/// </summary>
public class OcmInformation
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public ConnectionStatus ConnectionStatus { get; set; }

    public EnrollStatus EnrollStatus { get; set; }

    public long LastServerConnection { get; set; }

    public long LastConfigurationSync { get; set; }

    public string? RegistrationCode { get; set; }

    public string? ServerApi { get; set; }

    public string? ApiKey { get; set; }

    public string? CmVersion { get; set; }

    public string? DeploymentId { get; set; }
}
