/*
 * Property validation attribute that fails when any string in an ICollection<string> is longer
 * than the configured length. Null values and other types pass.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalridex.Mddso.Api.ValidationAttributes;

[AttributeUsage(AttributeTargets.Property)]
internal sealed class CollectionValuesMaxLengthAttribute : ValidationAttribute
{
    private readonly int _maxLength;

    public CollectionValuesMaxLengthAttribute(int maxLength)
    {
        _maxLength = maxLength;
    }

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        // One over-long entry fails the whole property. With a maximum of 3, "abc" passes and
        // "abcd" fails.
        if (value is not ICollection<string> collection || !collection.Any(o => o.Length > _maxLength))
        {
            return ValidationResult.Success;
        }

        return new ValidationResult($"Collection entry length must be greater than 0 and smaller than {_maxLength}!");
    }
}
