using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Stores a property as a jsonb column through System.Text.Json (polymorphic models keep their
/// "$type" discriminator); changes are detected by comparing the serialized text.
/// </summary>
internal static class JsonColumn
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.General);

    public static PropertyBuilder<T> AsJsonb<T>(this PropertyBuilder<T> property)
    {
        property.HasColumnType("jsonb")
            .HasConversion(
                v => Serialize(v),
                v => Deserialize<T>(v),
                new ValueComparer<T>(
                    (a, b) => Serialize(a) == Serialize(b),
                    v => Serialize(v).GetHashCode(),
                    v => Deserialize<T>(Serialize(v))));
        return property;
    }

    private static string Serialize<T>(T value) => JsonSerializer.Serialize(value, Options);

    private static T Deserialize<T>(string value) => JsonSerializer.Deserialize<T>(value, Options)!;
}
