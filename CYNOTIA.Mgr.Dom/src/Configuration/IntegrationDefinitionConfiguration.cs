/*
 * Configures integration definitions: the provisioning status enum is stored as its member name in
 * a column of up to 40 characters, the error text is capped at 2000, and Key must be unique.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
namespace CYNOTIA.Mgr.Dom.Configuration;

internal class IntegrationDefinitionConfiguration : IEntityTypeConfiguration<IntegrationDefinition>
{
  public void Configure(EntityTypeBuilder<IntegrationDefinition> builder)
  {
    builder.Property(x => x.ProvisioningStatus).HasConversion<string>().HasMaxLength(40);
    builder.Property(x => x.ProvisioningError).HasMaxLength(2000);
    builder.HasIndex(x => x.Key).IsClustered(false).IsUnique();
  }
}
