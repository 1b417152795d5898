/*
 * Property validation attribute that fails when a non-generic ICollection holds more items than
 * the configured maximum. Null values and values that are not collections pass.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalridex.Mddso.Api.ValidationAttributes;

[AttributeUsage(AttributeTargets.Property)]
internal sealed class CollectionMaxCountAttribute : ValidationAttribute
{
    private readonly int _maxCount;

    public CollectionMaxCountAttribute(int maxCount)
    {
        _maxCount = maxCount;
    }

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        // A count equal to the maximum passes. For example, a maximum of 5 allows 5 items and
        // rejects 6, and an empty collection passes.
        if (value is not System.Collections.ICollection collection || collection.Count <= _maxCount)
        {
            return ValidationResult.Success;
        }

        return new ValidationResult($"Collection count must be greater than 0 and smaller than {_maxCount}!");
    }
}
