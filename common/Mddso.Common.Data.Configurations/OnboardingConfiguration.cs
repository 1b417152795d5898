/*
 * Maps onboarding data to the onboarding table with Id as key; other columns follow conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>onboarding</c>.
/// </summary>
public sealed class OnboardingConfiguration : IEntityTypeConfiguration<Onboarding>
{
    public void Configure(EntityTypeBuilder<Onboarding> builder)
    {
        builder.ToTable("onboarding");
        builder.HasKey(e => e.Id);
    }
}
