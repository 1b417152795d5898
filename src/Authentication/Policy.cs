/*
 * Authorization policy names, each set to its own member name.
 */
namespace Jalridex.Mddso.Api.Authentication;

internal static class Policy
{
    public const string HasAdministrativePrivileges = nameof(HasAdministrativePrivileges);
    public const string HasActiveLicense = nameof(HasActiveLicense);
}
