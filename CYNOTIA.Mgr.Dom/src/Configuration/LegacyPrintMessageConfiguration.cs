/*
 * Sets lengths for two PrintMessage text columns and adds two non-clustered lookup indexes.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

[Obsolete]
internal class LegacyPrintMessageConfiguration : IEntityTypeConfiguration<PrintMessage>
{
    public void Configure(EntityTypeBuilder<PrintMessage> builder)
    {
        builder.Property(x => x.ReferenceNumber).HasMaxLength(500);
        builder.Property(x => x.Queue).HasMaxLength(500);

        builder.HasIndex(x => new { x.ReferenceNumber }).HasDatabaseName("ReferenceNumber").IsClustered(false);
        // Column order matters here. The index serves filters on Queue, or on Queue with
        // PrintStatus, but not on PrintStatus alone.
        builder.HasIndex(x => new { x.Queue, x.PrintStatus }).HasDatabaseName("Queue_PrintStatus").IsClustered(false);
    }
}
