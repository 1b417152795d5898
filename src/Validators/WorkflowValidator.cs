/*
 * Validates a workflow by running checks in a fixed order: unique name, valid scan configuration,
 * blocked-file definition, then each enabled remediation. It returns the first failing result and
 * skips the checks after it. Every failure is logged at error level before it is returned. The
 * name check reads every stored workflow through the repository, and the scan configuration check
 * is delegated to the injected validator.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Mediator.Users.Helpers;

namespace Jalridex.Mddso.Api.Validators;

internal sealed class WorkflowValidator : IWorkflowValidator
{
    private readonly ILogger<WorkflowValidator> _logger;
    private readonly IScanConfigurationValidator _scanConfigurationValidator;
    private readonly IWorkflowRepository _repository;

    /// <summary>
    /// A constant message template, so each error text is logged as a structured parameter rather
    /// than as a format string.
    /// </summary>
    private const string MsgFormat = "{Msg}";

    public WorkflowValidator(ILogger<WorkflowValidator> logger, IScanConfigurationValidator scanConfigurationValidator, IWorkflowRepository workflowRepository)
    {
        _logger = logger;
        _scanConfigurationValidator = scanConfigurationValidator;
        _repository = workflowRepository;
    }


    public async Task<ValidationResult> ValidateWorkflow(Workflow workflow, CancellationToken cancellationToken)
    {
        // Throws before any repository call if cancellation has already been requested.
        cancellationToken.ThrowIfCancellationRequested();

        string error = "";
        // A name clash ignores case and counts only against a workflow with a different Id, so a
        // workflow being saved again under its own name passes. Existing "Scan A" with Id 1 blocks
        // a new "scan a" with Id 2.
        if (!(await _repository.GetAll(false, cancellationToken)).All(currentWorkflow => !currentWorkflow.Name.Equals(workflow.Name, StringComparison.OrdinalIgnoreCase) || currentWorkflow.Id == workflow.Id))
        {
            error = "Workflow name already exists";
            _logger.LogError(MsgFormat, error);
            return new ValidationResult(false, error);
        }

        if (!await _scanConfigurationValidator.Validate(workflow.ScanConfigurationId, cancellationToken))
        {
            error = "Scan configuration " + workflow.ScanConfigurationId + " is invalid";
            _logger.LogError(MsgFormat, error);
            return new ValidationResult(false, error);
        }

        // The blocked-file definition is checked before remediations, so a bad definition is
        // reported even when the remediations are also invalid.
        var definitionValidation = ValidateBlockedFileDefinition(workflow.BlockedFileDefinition);
        if (!definitionValidation.IsValid)
        {
            return definitionValidation;
        }

        // A null remediation list passes, and disabled remediations are never validated.
        if (workflow.Remediations != null)
        {
            foreach (var remediation in workflow.Remediations.Where(r => r.IsEnabled))
            {
                var validationResult = IsRemediationValid(remediation);

                if (!validationResult.IsValid)
                {
                    return validationResult;
                }
            }
        }

        // The success result carries an empty message, because error is still "" at this point.
        return new ValidationResult(true, error);
    }

    /// <summary>
    /// Picks a rule by the remediation's runtime type. Email recipients must pass the user email
    /// check. Copy remediations must not repeat a connection group, and the other listed types
    /// always pass.
    /// </summary>
    private ValidationResult IsRemediationValid(Remediation remediation)
    {
        switch (remediation)
        {
            case EmailRemediation emailRemediation:
            {
                var emailsCheckResult = ValidateUserHelper.ValidateEmailRecipients(emailRemediation.EmailRecipients);
                if (!emailsCheckResult)
                {
                    return Fail($"Email recipients are invalid. Emails: {string.Join(';', emailRemediation.EmailRecipients)}");
                }

                return Ok();
            }
            // This guarded case must stay above the plain CopyRemediation case, or duplicates
            // would never be caught. Two connections that share source repository, destination
            // repository, source service and destination service form a group of 2 and fail.
            case CopyRemediation copyRemediation when copyRemediation.ServiceConnections
                .GroupBy(repos => new
                {
                    repos.SourceRepositoryId,
                    repos.DestinationRepositoryId,
                    repos.DestinationServiceId,
                    repos.SourceServiceId
                }).Any(group => group.Count() > 1):
                    return Fail("Invalid configuration, copy remediation cannot be done between identical service connection groups!");
            case CopyRemediation:
            case TeamsRemediation:
            case JiraRemediation:
            case SoftDeleteRemediation:
            case PackageDeleteRemediation:
            case CrossDomainTransferRemediation:
                return Ok();
            // A remediation type not listed above fails, so each new type needs its own case here.
            default:
                return Fail($"Unknown remediation type found during validation: {remediation.GetType().Name}");
        }
    }

    /// <summary>
    /// Unlike Fail, this does not log.
    /// </summary>
    private static ValidationResult Ok()
    {
        return new ValidationResult(true, "Workflow remediation is valid.");
    }

    /// <summary>
    /// Validates the blocked-file policy carried by the workflow. Mode must be a valid
    /// <see cref="BlockedFileMode"/>, and a "Configurable" variant is only allowed when
    /// at least one category is selected.
    /// </summary>
    private ValidationResult ValidateBlockedFileDefinition(BlockedFileDefinition? definition)
    {
        if (definition is null)
        {
            return Fail("Workflow must specify a BlockedFileDefinition.");
        }

        // Enum.TryParse also accepts numeric strings, so IsDefined rejects a number such as "99"
        // that parses but names no member.
        if (!Enum.TryParse<BlockedFileMode>(definition.Mode, ignoreCase: true, out var mode) ||
            !Enum.IsDefined(mode))
        {
            return Fail($"BlockedFileDefinition.Mode has an invalid value '{definition.Mode}'.");
        }

        if (mode is BlockedFileMode.None or BlockedFileMode.Strict)
        {
            // Explicit "no filtering", or Strict (any finding blocks): neither carries settings.
            return new ValidationResult(true, "");
        }

        // Configurable reaches here and needs Configuration.
        var config = definition.Configuration;
        if (config is null)
        {
            return Fail("Configurable settings are required when BlockedFileDefinition.Mode is Configurable.");
        }

        // A Configurable definition with all three block flags off fails.
        if (!config.BlockMaliciousContent && !config.BlockSensitiveData && !config.BlockVulnerabilities)
        {
            return Fail("Configurable BlockedFileDefinition must select at least one category (malicious content, sensitive data, or vulnerabilities).");
        }

        // An empty severity list fails only when vulnerabilities are blocked.
        if (config.BlockVulnerabilities && config.VulnerabilitySeverities.Count == 0)
        {
            return Fail("Configurable BlockedFileDefinition must select at least one vulnerability severity when BlockVulnerabilities is enabled.");
        }

        // Severities are checked even when BlockVulnerabilities is off. Each must name a defined
        // VulnerabilityType other than None, and the match ignores case.
        foreach (var severity in config.VulnerabilitySeverities)
        {
            if (!Enum.TryParse<VulnerabilityType>(severity, ignoreCase: true, out var parsed) ||
                !Enum.IsDefined(parsed) || parsed == VulnerabilityType.None)
            {
                return Fail($"Configurable BlockedFileDefinition.VulnerabilitySeverities contains an invalid value '{severity}'.");
            }
        }

        return new ValidationResult(true, "");
    }

    /// <summary>
    /// Logs the message through the shared template and wraps it in a failed result, so every
    /// failure path logs exactly once.
    /// </summary>
    private ValidationResult Fail(string errorMessage)
    {
        _logger.LogError(MsgFormat, errorMessage);
        return new ValidationResult(false, errorMessage);
    }
}
