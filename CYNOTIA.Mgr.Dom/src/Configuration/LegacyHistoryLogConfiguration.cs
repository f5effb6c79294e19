/*
 * Gives Entity Framework Core the column lengths and single-column non-clustered indexes for the
 * HistoryLog table. They mirror the archive table's set and differ only in the HistoryLog_ prefix
 * of the index names. A length changed here without the same change there leaves the two tables
 * with different column sizes.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

[Obsolete]
internal class LegacyHistoryLogConfiguration : IEntityTypeConfiguration<HistoryLog>
{
    public void Configure(EntityTypeBuilder<HistoryLog> builder)
    {
        // OrderNumber, Batch, Qty1, Qty2 and PoNumber get 450, and the other text columns get 100.
        // A longer value is rejected by the database on insert or update, not checked by this
        // configuration.
        builder.Property(x => x.OrderNumber).HasMaxLength(450);
        builder.Property(x => x.Batch).HasMaxLength(450);
        builder.Property(x => x.ItemNumber).HasMaxLength(100);
        builder.Property(x => x.Location1).HasMaxLength(100);
        builder.Property(x => x.Location2).HasMaxLength(100);
        builder.Property(x => x.Qty1).HasMaxLength(450);
        builder.Property(x => x.Qty2).HasMaxLength(450);
        builder.Property(x => x.User).HasMaxLength(100);
        builder.Property(x => x.Device).HasMaxLength(100);
        builder.Property(x => x.PoNumber).HasMaxLength(450);
        builder.Property(x => x.CartLabel).HasMaxLength(100);
        builder.Property(x => x.UOM).HasMaxLength(100);
        builder.Property(x => x.Area1).HasMaxLength(100);
        builder.Property(x => x.Area2).HasMaxLength(100);
        builder.Property(x => x.Zone1).HasMaxLength(100);
        builder.Property(x => x.Zone2).HasMaxLength(100);
        builder.Property(x => x.ReasonCode).HasMaxLength(100);

        // These are nine separate indexes, not composite ones, so a filter on OrderNumber together
        // with RecordDateTime has no single index that covers both columns.
        builder.HasIndex(x => new { x.OrderNumber }).HasDatabaseName("HistoryLog_OrderNumber").IsClustered(false);
        builder.HasIndex(x => new { x.ItemNumber }).HasDatabaseName("HistoryLog_ItemNumber").IsClustered(false);
        builder.HasIndex(x => new { x.Location1 }).HasDatabaseName("HistoryLog_Location1").IsClustered(false);
        builder.HasIndex(x => new { x.Location2 }).HasDatabaseName("HistoryLog_Location2").IsClustered(false);
        builder.HasIndex(x => new { x.Qty1 }).HasDatabaseName("HistoryLog_Qty1").IsClustered(false);
        builder.HasIndex(x => new { x.Qty2 }).HasDatabaseName("HistoryLog_Qty2").IsClustered(false);
        builder.HasIndex(x => new { x.CartLabel }).HasDatabaseName("HistoryLog_CartLabel").IsClustered(false);
        // RecordDateTime has its own index, so range filters on the record time can seek instead
        // of scanning the table.
        builder.HasIndex(x => new { x.RecordDateTime }).HasDatabaseName("HistoryLog_RecordDate").IsClustered(false);
        builder.HasIndex(x => new { x.Type }).HasDatabaseName("HistoryLog_RecordType").IsClustered(false);
    }
}
