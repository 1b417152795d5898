namespace Jalridex.Mddso.Api.Validators;

/// <summary>
/// Outcome of validating a workflow: whether it is valid and a message saying why (or confirming
/// it). Declared in this namespace, so the workflow validator and its interface bind to it rather
/// than to FluentValidation's result type they also import.
/// </summary>
public sealed record ValidationResult(bool IsValid, string ErrorMessage);
