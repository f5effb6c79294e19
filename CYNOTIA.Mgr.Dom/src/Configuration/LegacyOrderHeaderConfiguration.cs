/*
 * Sets length limits on OrderHeader text columns and makes OrderNumber unique.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

[Obsolete]
internal class LegacyOrderHeaderConfiguration : IEntityTypeConfiguration<OrderHeader>
{
    public void Configure(EntityTypeBuilder<OrderHeader> builder)
    {
        builder.Property(x => x.OrderNumber).HasMaxLength(450);
        // The database rejects a second header with the same OrderNumber. The 450 length keeps
        // this key within SQL Server's 900-byte limit.
        builder.HasIndex(x => new { x.OrderNumber }).IsUnique().IsClustered(false);
        builder.Property(x => x.InternalNotes).HasMaxLength(280);
        builder.Property(x => x.SalesChannel).HasMaxLength(160);
        builder.Property(x => x.HostSystem).HasMaxLength(160);
    }
}
