/*
 * Collects validation error messages; the result is valid exactly when the list is empty.
 */
namespace Jalridex.Mddso.Api.Models;

public sealed class ValidationResult
{
    private List<string>? _errors;

    public bool IsValid => Errors.Count == 0;

    public List<string> Errors
    {
        // Reading never yields null, since a missing or nulled list becomes empty.
        get => _errors ??= [];
        set => _errors = value;
    }

    public string ErrorMessage => string.Join(", ", Errors);
}
