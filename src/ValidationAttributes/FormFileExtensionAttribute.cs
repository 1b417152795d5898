/*
 * Property validation attribute that checks an uploaded form file's name against one allowed
 * extension, given without the dot. Values that are not IFormFile pass unchecked.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;

namespace Jalridex.Mddso.Api.ValidationAttributes;

[AttributeUsage(AttributeTargets.Property)]
internal sealed class FormFileExtensionAttribute : ValidationAttribute
{
    private readonly string _allowedExtension;

    public FormFileExtensionAttribute(string allowedExtension)
    {
        _allowedExtension = allowedExtension;
    }

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        if (value is IFormFile formFile)
        {
            // For "report.PDF", GetExtension gives ".PDF" and the dot is trimmed to "PDF". The
            // comparison ignores case, so an allowed extension of "pdf" matches.
            var extension = Path.GetExtension(formFile.FileName)?.TrimStart('.');
            if (!string.Equals(extension, _allowedExtension, StringComparison.OrdinalIgnoreCase))
            {
                return new ValidationResult($"File extension must be '.{_allowedExtension}'!");
            }
        }

        return ValidationResult.Success;
    }
}
