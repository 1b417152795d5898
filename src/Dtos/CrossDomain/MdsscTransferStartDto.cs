/*
 * Input that starts a transfer, naming the service, the repository, the submission reference and
 * the organization.
 */
namespace Jalridex.Mddso.Api.Dtos.CrossDomain
{
    public class MdsscTransferStartDto
    {
        public required string ServiceId {  get; init; }

        public required string RepositoryId { get; init; }

        /// <summary>
        /// This is the only member without the required modifier, so it may be omitted and then
        /// stays null.
        /// </summary>
        public string RepositoryName { get; init; }

        public required string Reference { get; init; }
        
        public required string Organization { get; init; }
    }
}
