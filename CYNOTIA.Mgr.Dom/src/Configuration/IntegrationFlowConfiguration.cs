/*
 * Maps integration flows with a required unique Key of up to 300 characters, a required display
 * name and trigger type, and a link to the definition that owns them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class IntegrationFlowConfiguration : IEntityTypeConfiguration<IntegrationFlow>
{
  public void Configure(EntityTypeBuilder<IntegrationFlow> builder)
  {
    builder.Property(x => x.Key).HasMaxLength(300).IsRequired();
    builder.Property(x => x.DisplayName).HasMaxLength(200).IsRequired();
    builder.Property(x => x.TriggerType).HasMaxLength(50).IsRequired();
    builder.HasIndex(x => x.Key).IsClustered(false).IsUnique();

    // Deleting a definition deletes all of its flows through the cascade.
    builder.HasOne(x => x.IntegrationDefinition)
      .WithMany(d => d.Flows)
      .HasForeignKey(x => x.IntegrationDefinitionId)
      .OnDelete(DeleteBehavior.Cascade);
  }
}
