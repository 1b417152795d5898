// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
namespace jalridex.mdss.database.common;

/// <summary>
/// Compares a <see cref="DeploymentType"/> with its stored text.
/// </summary>
public static class DeploymentTypeExtensions
{
    /// <summary>
    /// True when the text is the value's name (case-insensitive) or its number; false for null.
    /// </summary>
    public static bool EqualsString(this DeploymentType deploymentType, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        return Enum.TryParse<DeploymentType>(value.Trim(), ignoreCase: true, out var parsed) && parsed == deploymentType;
    }
}
