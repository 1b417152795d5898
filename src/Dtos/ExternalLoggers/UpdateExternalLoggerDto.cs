/*
 * Request body for updating an external logger; it has the same single syslog-over-UDP settings
 * member as the add request.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.ExternalLoggers;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class UpdateExternalLoggerDto
{
    public required SyslogUdpConnectionSettingsDto ConnectionSettings { get; init; }
}
