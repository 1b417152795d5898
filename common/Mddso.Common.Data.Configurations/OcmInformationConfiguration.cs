/*
 * Maps OCM information to ocm_information with Id as key; other columns follow EF Core
 * conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>ocm_information</c>.
/// </summary>
public sealed class OcmInformationConfiguration : IEntityTypeConfiguration<OcmInformation>
{
    public void Configure(EntityTypeBuilder<OcmInformation> builder)
    {
        builder.ToTable("ocm_information");
        builder.HasKey(e => e.Id);
    }
}
