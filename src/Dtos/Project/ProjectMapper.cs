/*
 * Flattens a Project entity's workflow and storage join rows into id lists on ProjectDto.
 */
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Dtos.Project
{
    internal static class ProjectMapper
    {
        /// <summary>
        /// Both join collections must be non-null, because Select throws on a null source.
        /// </summary>
        public static ProjectDto ToDto(this global::Mddso.Common.Data.Entities.Project p) => new()
        {
            Id = p.Id,
            Name = p.Name,
            WorkflowIds = [.. p.ProjectWorkflows.Select(w => w.WorkflowId)],
            StorageIds = [.. p.ProjectStorages.Select(s => s.StorageId)],
        };
    }
}
