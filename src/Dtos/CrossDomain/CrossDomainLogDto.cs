/*
 * Carries one cross-domain log entry: the identifiers, step, status and timestamp must be set when
 * it is created. Storage details, repository names, reference and error text are optional and stay
 * null when not given. Every property is init-only, so an instance cannot change once built.
 */
using System;
using Mddso.Common.Data;
using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Dtos.Service;

namespace Jalridex.Mddso.Api.Dtos.CrossDomain
{
    public class CrossDomainLogDto
    {
        public required string Id { get; init; }

        public required string TransmissionId { get; init; }

        public required string StorageId { get; init; }

        public required CrossDomainLogStep Step { get; init; }

        public required CrossDomainLogStatus Status { get; init; }

        public required DateTime Timestamp { get; init; }

        public string StorageName {  get; init; } = null;

        /// <summary>
        /// Storage and StorageName are separate properties, and either can be set without the
        /// other.
        /// </summary>
        public GetServiceDto Storage { get; init; } = null;

        /// <summary>
        /// Gets the LowsideRepository Name
        /// </summary>
        public string LowsideRepositoryName { get; init; } = null;

        /// <summary>
        /// Gets the HighsideRepository Name
        /// </summary>
        public string HighsideRepositoryName { get; init; } = null;

        /// <summary>
        /// Gets the file submission reference.
        /// </summary>
        public string Reference { get; init; } = null;

        /// <summary>
        /// This stays null unless error text is supplied, whatever the Status value is.
        /// </summary>
        public string ErrorMessage { get; init; } = null;
    }
}
