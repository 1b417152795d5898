/*
 * On NotFound only the message is set, and Scans and ScanInformation stay null.
 */
using Jalridex.Mddso.Api.Dtos.RTP;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Mediator.RTP.GetRealTimeScansForStorage
{
    public class GetRealTimeScansForStorageResponse : HandlerResponse
    {
        public IEnumerable<RealTimeScanDto> Scans { get; init; }
        /// <summary>
        /// Settable rather than init-only because the handler assigns it after the response object
        /// is built.
        /// </summary>
        public RealTimeScanInformationDto ScanInformation { get; set; }
    }
}
