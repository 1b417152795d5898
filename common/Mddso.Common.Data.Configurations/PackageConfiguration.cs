/*
 * Stores packages in two JSON styles. Repositories, vulnerabilities and labels are EF Core complex
 * collections mapped with ToJson. Licences, hashes, dependencies and the latest version go through
 * the AsJsonb converter.
 */
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Maps packages to table "packages"; repositories, vulnerabilities, labels, licences, hashes, dependencies and the latest version are JSON columns.
/// </summary>
public sealed class PackageConfiguration : IEntityTypeConfiguration<Package>
{
    public void Configure(EntityTypeBuilder<Package> builder)
    {
        builder.ToTable("packages");
        builder.HasKey(p => p.Id);
        builder.HasIndex(p => p.Uid);
        // Column order matters: ecosystem, then name, then version, so the index also serves
        // lookups by ecosystem alone or by ecosystem and name.
        builder.HasIndex(p => new { p.Ecosystem, p.Name, p.Version });
        builder.ComplexCollection(p => p.Repositories, b => b.ToJson("Repositories"));
        builder.ComplexCollection(p => p.Vulnerabilities, b => b.ToJson("Vulnerabilities"));
        builder.ComplexCollection(p => p.Labels, b => b.ToJson("Labels"));
        // Excluded from the model, so it is never read from or written to the table.
        builder.Ignore(p => p.MergeWithStored);
        // AsJsonb detects changes by comparing serialized text, so edits inside these objects are
        // saved even without reassigning the property.
        builder.Property(p => p.Licenses).AsJsonb();
        builder.Property(p => p.Hashes).AsJsonb();
        builder.Property(p => p.Dependencies).AsJsonb();
        builder.Property(p => p.Latest).AsJsonb();
    }
}
