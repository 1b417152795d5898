/*
 * Property validation attribute that bounds an uploaded form file's length in bytes. Values that
 * are not IFormFile pass unchecked.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;

namespace Jalridex.Mddso.Api.ValidationAttributes;

[AttributeUsage(AttributeTargets.Property)]
internal sealed class FormFileMaxSizeAttribute : ValidationAttribute
{
    private readonly long _maxSize;

    public FormFileMaxSizeAttribute(long bytes)
    {
        _maxSize = bytes;
    }

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        if (value is IFormFile formFile)
        {
            // Zero-length files fail, and a length equal to the limit passes. With a limit of
            // 1024, lengths 1 through 1024 pass, while 0 and 1025 fail.
            if (formFile.Length > _maxSize || formFile.Length == 0)
            {
                return new ValidationResult($"Field size must be greater than 0 and smaller than {_maxSize} bytes!");
            }
        }
        return ValidationResult.Success;
    }
}
