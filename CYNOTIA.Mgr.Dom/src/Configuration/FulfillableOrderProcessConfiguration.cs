/*
 * Ties each order process to a packing process, which lists it in AssociatedOrderProcesses;
 * Restrict stops the packing process from being deleted while any order process still references
 * it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class FulfillableOrderProcessConfiguration : IEntityTypeConfiguration<FulfillableOrderProcess>
{
  public void Configure(EntityTypeBuilder<FulfillableOrderProcess> builder)
  {
    builder.HasOne(x => x.PackingProcess)
      .WithMany(x => x.AssociatedOrderProcesses)
      .HasForeignKey(x => x.PackingProcessId)
      .OnDelete(DeleteBehavior.Restrict);
  }
}
