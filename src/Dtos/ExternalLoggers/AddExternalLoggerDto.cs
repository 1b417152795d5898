/*
 * Request body for adding an external logger, holding only the syslog-over-UDP connection
 * settings, and excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.ExternalLoggers;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class AddExternalLoggerDto
{
    public required SyslogUdpConnectionSettingsDto ConnectionSettings { get; init; }
}
