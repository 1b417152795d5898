/*
 * Converts external logger data between the RPC event messages and the core infrastructure DTOs,
 * and maps RPC result codes onto mediator handler result types. ConvertToDto and
 * ConvertToRpcMessage are the entry points; each accepts only the Syslog UDP logger type, throws
 * NotSupportedException otherwise, and then delegates to a private converter for the UDP settings.
 * The DTO-to-RPC direction also converts facility and output format through their own mappers, so
 * there an unmapped facility, a format other than RFC 3164 or a null server address raises an
 * exception.
 */
using System;
using Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;
using Jalridex.Mddso.Api.Mediator;
using CoreInfrastructure = jalridex.mdss.core.infrastructure;
using ResultType = Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers.ModifyExternalLoggerRpcResponse.ResultType;

namespace Jalridex.Mddso.Api.Helpers
{
    /// <summary>
    ///     Should be used within this solution, but we need to mark it as public so otherwise it's breaking for tests.
    /// </summary>
    public static class ExternalLoggerHelper
    {
        /// <summary>
        /// Collapses the RPC result codes into the coarser handler types: FailedNotFound becomes
        /// NotFound, every other listed failure becomes Error, and any value not listed falls
        /// through to InternalError.
        /// </summary>
        internal static Mediator.HandlerResponse.ResultType ConvertToResultType(ResultType resultType)
        {
            return resultType switch
            {
                ResultType.Success => Mediator.HandlerResponse.ResultType.Success,
                ResultType.Failed => Mediator.HandlerResponse.ResultType.Error,
                ResultType.FailedToTestConfiguration => Mediator.HandlerResponse.ResultType.Error,
                ResultType.FailedSameConfiguration => Mediator.HandlerResponse.ResultType.Error,
                ResultType.FailedAlreadyEnabledDisabled => Mediator.HandlerResponse.ResultType.Error,
                ResultType.FailedNotFound => Mediator.HandlerResponse.ResultType.NotFound,
                ResultType.FailedNumberOfIntegrationsExceeded => Mediator.HandlerResponse.ResultType.Error,
                _ => Mediator.HandlerResponse.ResultType.InternalError,
            };
        }

        /// <summary>
        /// Entry point for RPC-to-DTO conversion; the logger type picks the converter, and the
        /// runtime type of the settings object is checked only afterwards, in ConvertToUdpDto.
        /// </summary>
        internal static CoreInfrastructure.ExternalLoggerConnectionSettingsDto ConvertToDto(
            CoreInfrastructure.ExternalLoggerType externalLoggerType,
            ExternalLoggerConnectionSettingsRpcMessage externalLoggerConnectionSettings)
        {
            if (externalLoggerType is CoreInfrastructure.ExternalLoggerType.SyslogUdp)
            {
                return ConvertToUdpDto(externalLoggerConnectionSettings);
            }

            // Any other logger type is rejected here instead of producing a settings DTO of the
            // wrong shape.
            throw new NotSupportedException($"We only support {CoreInfrastructure.ExternalLoggerTypeDto.SyslogUdp} for now!");
        }

        /// <summary>
        /// Takes a nullable type, so a null type is handled like an unsupported one and also ends
        /// in the NotSupportedException below.
        /// </summary>
        internal static ExternalLoggerConnectionSettingsRpcMessage ConvertToRpcMessage(
            CoreInfrastructure.ExternalLoggerTypeDto? externalLoggerType,
            CoreInfrastructure.ExternalLoggerConnectionSettingsDto
                externalLoggerConnectionSettings)
        {
            // HasValue is tested first, so reading Value on a null type cannot throw
            // InvalidOperationException.
            if (externalLoggerType.HasValue && externalLoggerType.Value is CoreInfrastructure.ExternalLoggerTypeDto.SyslogUdp)
            {
                return ConvertToUdpRpcMessage(externalLoggerConnectionSettings);
            }

            throw new NotSupportedException($"We only support {CoreInfrastructure.ExternalLoggerTypeDto.SyslogUdp} for now!");
        }

        /// <summary>
        /// Maps each facility DTO value to the core facility of the same name, one for one; a value
        /// outside the listed cases, such as an integer cast to the enum, throws
        /// ArgumentOutOfRangeException instead of being passed through.
        /// </summary>
        private static CoreInfrastructure.SyslogFacility ConvertToSyslogFacility(
            CoreInfrastructure.SyslogFacilityDto syslogFacilityDto) => syslogFacilityDto
            switch
            {
                CoreInfrastructure.SyslogFacilityDto.Kernel =>
                    CoreInfrastructure.SyslogFacility.Kernel,
                CoreInfrastructure.SyslogFacilityDto.User =>
                    CoreInfrastructure.SyslogFacility.User,
                CoreInfrastructure.SyslogFacilityDto.Mail =>
                    CoreInfrastructure.SyslogFacility.Mail,
                CoreInfrastructure.SyslogFacilityDto.Daemons =>
                    CoreInfrastructure.SyslogFacility.Daemons,
                CoreInfrastructure.SyslogFacilityDto.Auth =>
                    CoreInfrastructure.SyslogFacility.Auth,
                CoreInfrastructure.SyslogFacilityDto.SyslogLibraryInternal =>
                    CoreInfrastructure.SyslogFacility.SyslogLibraryInternal,
                CoreInfrastructure.SyslogFacilityDto.LinePrinter =>
                    CoreInfrastructure.SyslogFacility.LinePrinter,
                CoreInfrastructure.SyslogFacilityDto.News =>
                    CoreInfrastructure.SyslogFacility.News,
                CoreInfrastructure.SyslogFacilityDto.Uucp =>
                    CoreInfrastructure.SyslogFacility.Uucp,
                CoreInfrastructure.SyslogFacilityDto.Clock =>
                    CoreInfrastructure.SyslogFacility.Clock,
                CoreInfrastructure.SyslogFacilityDto.Security2 =>
                    CoreInfrastructure.SyslogFacility.Security2,
                CoreInfrastructure.SyslogFacilityDto.FtpDaemon =>
                    CoreInfrastructure.SyslogFacility.FtpDaemon,
                CoreInfrastructure.SyslogFacilityDto.Ntp =>
                    CoreInfrastructure.SyslogFacility.Ntp,
                CoreInfrastructure.SyslogFacilityDto.LogAudit =>
                    CoreInfrastructure.SyslogFacility.LogAudit,
                CoreInfrastructure.SyslogFacilityDto.LogAlert =>
                    CoreInfrastructure.SyslogFacility.LogAlert,
                CoreInfrastructure.SyslogFacilityDto.ClockDaemon =>
                    CoreInfrastructure.SyslogFacility.ClockDaemon,
                CoreInfrastructure.SyslogFacilityDto.Local0 =>
                    CoreInfrastructure.SyslogFacility.Local0,
                CoreInfrastructure.SyslogFacilityDto.Local1 =>
                    CoreInfrastructure.SyslogFacility.Local1,
                CoreInfrastructure.SyslogFacilityDto.Local2 =>
                    CoreInfrastructure.SyslogFacility.Local2,
                CoreInfrastructure.SyslogFacilityDto.Local3 =>
                    CoreInfrastructure.SyslogFacility.Local3,
                CoreInfrastructure.SyslogFacilityDto.Local4 =>
                    CoreInfrastructure.SyslogFacility.Local4,
                CoreInfrastructure.SyslogFacilityDto.Local5 =>
                    CoreInfrastructure.SyslogFacility.Local5,
                CoreInfrastructure.SyslogFacilityDto.Local6 =>
                    CoreInfrastructure.SyslogFacility.Local6,
                CoreInfrastructure.SyslogFacilityDto.Local7 =>
                    CoreInfrastructure.SyslogFacility.Local7,
                _ => throw new ArgumentOutOfRangeException(nameof(syslogFacilityDto), syslogFacilityDto, null),
            };

        /// <summary>
        /// Only RFC 3164 output is accepted; any other format value throws NotSupportedException,
        /// which aborts the whole ConvertToUdpRpcMessage call.
        /// </summary>
        private static CoreInfrastructure.SyslogOutputFormat ConvertToSyslogOutputFormat(
            CoreInfrastructure.SyslogOutputFormatDto syslogOutputFormatDto)
        {
            if (syslogOutputFormatDto is CoreInfrastructure.SyslogOutputFormatDto.Rfc3164)
            {
                return CoreInfrastructure.SyslogOutputFormat.Rfc3164;
            }

            throw new NotSupportedException(
                $"We only support {CoreInfrastructure.SyslogOutputFormat.Rfc3164} for now!");
        }

        /// <summary>
        /// RPC-to-DTO direction: copies address, port, facility and format as they are, with no
        /// validation and no enum mapping.
        /// </summary>
        private static CoreInfrastructure.SyslogUdpConnectionSettingsDto
            ConvertToUdpDto(
                ExternalLoggerConnectionSettingsRpcMessage externalLoggerConnectionSettings)
        {
            // A null settings object fails the type pattern as well, so both null and a settings
            // message of another type produce an empty default DTO instead of an exception.
            if (externalLoggerConnectionSettings is not SyslogUdpConnectionSettingsRpcMessage udpConnectionSettings ||
                udpConnectionSettings is null)
            {
                return new CoreInfrastructure.SyslogUdpConnectionSettingsDto();
            }

            return new CoreInfrastructure.SyslogUdpConnectionSettingsDto
            {
                ServerAddress = udpConnectionSettings.ServerAddress,
                Port = udpConnectionSettings.Port,
                Facility = udpConnectionSettings.Facility,
                Format = udpConnectionSettings.Format,
            };
        }

        /// <summary>
        /// DTO-to-RPC direction; unlike ConvertToUdpDto it checks the address and converts facility
        /// and format, so it can throw even after the logger type was accepted.
        /// </summary>
        private static SyslogUdpConnectionSettingsRpcMessage
            ConvertToUdpRpcMessage(CoreInfrastructure.ExternalLoggerConnectionSettingsDto
                externalLoggerConnectionSettings)
        {
            // As in ConvertToUdpDto, a null or non-UDP settings DTO yields an empty default
            // message rather than an error.
            if (externalLoggerConnectionSettings is not
                CoreInfrastructure.SyslogUdpConnectionSettingsDto
                    syslogUdpConnectionSettingsDto || syslogUdpConnectionSettingsDto is null)
            {
                return new SyslogUdpConnectionSettingsRpcMessage();
            }

            // Initializers run in order, so a null ServerAddress throws InvalidOperationException
            // before facility and format are converted.
            return new SyslogUdpConnectionSettingsRpcMessage
            {
                ServerAddress = syslogUdpConnectionSettingsDto.ServerAddress ??
                                throw new InvalidOperationException(
                                    "ServerAddress from sysLog configuration cannot be null or empty!"),
                Port = syslogUdpConnectionSettingsDto.Port,
                Facility = ConvertToSyslogFacility(syslogUdpConnectionSettingsDto.Facility),
                Format = ConvertToSyslogOutputFormat(syslogUdpConnectionSettingsDto.Format),
            };
        }
    }
}
