/*
 * Sets the column lengths and single-column non-clustered indexes that Entity Framework Core
 * applies to the HistoryLogArchive table. The lengths and indexed columns match those for
 * HistoryLog, and only the index name prefix differs. A length or index changed in one
 * configuration but not the other makes the two tables' schemas differ.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

[Obsolete]
internal class LegacyHistoryLogArchiveConfiguration : IEntityTypeConfiguration<HistoryLogArchive>
{
    public void Configure(EntityTypeBuilder<HistoryLogArchive> builder)
    {
        // On SQL Server, a string length of 450 maps to nvarchar(450), which is 900 bytes and fits
        // the index key size limit. OrderNumber is indexed below.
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

        // Each index has one column and is non-clustered. The explicit name fixes the index name
        // in the database, so editing a name string changes the schema in the next migration.
        builder.HasIndex(x => new { x.OrderNumber }).HasDatabaseName("HistoryLogArchive_OrderNumber").IsClustered(false);
        builder.HasIndex(x => new { x.ItemNumber }).HasDatabaseName("HistoryLogArchive_ItemNumber").IsClustered(false);
        builder.HasIndex(x => new { x.Location1 }).HasDatabaseName("HistoryLogArchive_Location1").IsClustered(false);
        builder.HasIndex(x => new { x.Location2 }).HasDatabaseName("HistoryLogArchive_Location2").IsClustered(false);
        builder.HasIndex(x => new { x.Qty1 }).HasDatabaseName("HistoryLogArchive_Qty1").IsClustered(false);
        builder.HasIndex(x => new { x.Qty2 }).HasDatabaseName("HistoryLogArchive_Qty2").IsClustered(false);
        builder.HasIndex(x => new { x.CartLabel }).HasDatabaseName("HistoryLogArchive_CartLabel").IsClustered(false);
        // The index name says RecordDate while the property is RecordDateTime. The name string,
        // not the property, decides the database name.
        builder.HasIndex(x => new { x.RecordDateTime }).HasDatabaseName("HistoryLogArchive_RecordDate").IsClustered(false);
        // Type gets no length here, so its column type comes from its property type and
        // conventions.
        builder.HasIndex(x => new { x.Type }).HasDatabaseName("HistoryLogArchive_RecordType").IsClustered(false);
    }
}
