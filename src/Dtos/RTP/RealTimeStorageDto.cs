/*
 * Copies a storage's id, name, type and status into the shape that real-time scan responses list.
 */
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.RTP
{
    public class RealTimeStorageDto
    {
        public required string Id { get; init; }
        public required string Name { get; init; }
        public required NewStorageType StorageType { get; init; }
        public required NewStorageStatus StorageStatus { get; init; }

        /// <summary>
        /// A null storage gives null rather than an exception, so the result must be checked before
        /// use.
        /// </summary>
        public static RealTimeStorageDto? Map(NewStorage? storage)
        {
            return storage is null ? null : new RealTimeStorageDto
            {
                Id = storage.Id,
                Name = storage.Name,
                StorageStatus = storage.StorageStatus,
                StorageType = storage.StorageType
            };
        }
    }
}
