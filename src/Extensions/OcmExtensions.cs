/*
 * Produces a new OcmInformation that carries over only the identity, connection, enrollment and
 * sync-time values of an existing one.
 */
using jalridex.mdss.database.common;

namespace Jalridex.Mddso.Api.Extensions;

static internal class OcmExtensions
{
    /// <summary>
    /// Properties not listed keep their defaults in the returned object, and the source is not
    /// modified.
    /// </summary>
    public static OcmInformation GetDefault(this OcmInformation ocmInformation) => new()
    {
        Id = ocmInformation.Id,
        ConnectionStatus = ocmInformation.ConnectionStatus,
        EnrollStatus = ocmInformation.EnrollStatus,
        LastConfigurationSync = ocmInformation.LastConfigurationSync,
        LastServerConnection = ocmInformation.LastServerConnection
    };
}
