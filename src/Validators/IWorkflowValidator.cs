using Mddso.Common.Data.Entities;
using FluentValidation.Results;

namespace Jalridex.Mddso.Api.Validators;

public interface IWorkflowValidator
{
	/// <summary>
	/// Validates a workflow.
	/// </summary>
	/// <param name="workflow">The workflow to validate.</param>
	/// <returns>The result of the validation.</returns>
	Task<ValidationResult> ValidateWorkflow(Workflow workflow, CancellationToken cancellationToken);
}
