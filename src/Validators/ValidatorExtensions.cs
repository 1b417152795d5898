/*
 * Turns a failed FluentValidation result into an error handler response of the caller's chosen
 * type.
 */
using FluentValidation.Results;
using Jalridex.Mddso.Api.Mediator;

namespace Jalridex.Mddso.Api.Validators;

public static class ValidatorExtensions
{
    public static T? ToHandleError<T>(this FluentValidation.Results.ValidationResult validationResult) where T : HandlerResponse, new()
    {
        // Returns null for a valid result, so callers treat null as "continue" and non-null as the
        // response to return.
        if (validationResult.IsValid)
            return default;

        var result = new T
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseMessage = GetErrorMessage(validationResult.Errors)
        };

        return result;
    }

    private static string GetErrorMessage(List<ValidationFailure> failures)
    {
        // Joins every failure message, so failures "A" and "B" give "Failed due to : A, B".
        return "Failed due to : " + string.Join(", ", failures.Select(f => f.ErrorMessage));
    }
}
