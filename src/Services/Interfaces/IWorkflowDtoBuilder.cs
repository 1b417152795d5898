/*
 * Declares asynchronous conversion of workflow entities into workflow DTOs, one at a time or as a
 * sequence.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Dtos.Workflow;

namespace Jalridex.Mddso.Api.Services.Interfaces;

public interface IWorkflowDtoBuilder
{
    Task<WorkflowDto> Build(Workflow workflow, CancellationToken cancellationToken = default);
    /// <summary>
    /// This overload takes many workflows and yields their DTOs as an enumerable.
    /// </summary>
    Task<IEnumerable<WorkflowDto>> Build(IEnumerable<Workflow> workflows, CancellationToken cancellationToken = default);
}
