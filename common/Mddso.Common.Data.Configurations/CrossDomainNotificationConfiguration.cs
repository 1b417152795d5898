using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Models.HighSide;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>cross_domain_notifications</c>; at most one notification per lowside storage name.
/// </summary>
public sealed class CrossDomainNotificationConfiguration : IEntityTypeConfiguration<CrossDomainNotification>
{
    public void Configure(EntityTypeBuilder<CrossDomainNotification> builder)
    {
        builder.ToTable("cross_domain_notifications");
        builder.HasKey(e => e.Id);
        builder.HasIndex(e => e.StorageName).IsUnique();
    }
}
