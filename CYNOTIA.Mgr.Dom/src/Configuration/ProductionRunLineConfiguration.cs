/*
 * Configures how ProductionRunLine relates to other entities in Entity Framework Core. Its order
 * line, item master and source BOM version cannot be deleted while a line still points to them.
 * Deleting a workstation only clears the link. The Productions and Consumptions children are tied
 * back to the line, and deleting a line changes nothing on those rows in the database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Configuration
{
    internal class ProductionRunLineConfiguration : IEntityTypeConfiguration<ProductionRunLine>
    {
        public void Configure(EntityTypeBuilder<ProductionRunLine> builder)
        {
            // Restrict rejects deleting an order line that still has production run lines, so
            // those lines must be removed or repointed first.
            builder
                .HasOne(x => x.OrderLine)
                .WithMany()
                .HasForeignKey(x => x.OrderLineId)
                .OnDelete(DeleteBehavior.Restrict);

            builder
                .HasOne(x => x.ItemMaster)
                .WithMany()
                .HasForeignKey(x => x.ItemMasterId)
                .OnDelete(DeleteBehavior.Restrict);

            builder
                .HasOne(x => x.SourceItemBomVersion)
                .WithMany()
                .HasForeignKey(x => x.SourceItemBomVersionId)
                .OnDelete(DeleteBehavior.Restrict);

            // Deleting a workstation sets WorkStationId to null on its lines instead of deleting
            // them.
            builder.HasOne(x => x.WorkStation)
                .WithMany()
                .HasForeignKey(x => x.WorkStationId)
                .OnDelete(DeleteBehavior.SetNull);

            // With NoAction the database changes no child rows, so productions and consumptions
            // must be dealt with before their line is deleted.
            builder.HasMany(x => x.Productions)
                .WithOne(x => x.ProductionRunLine)
                .HasForeignKey(x => x.ProductionRunLineId)
                .OnDelete(DeleteBehavior.NoAction);

            builder.HasMany(x => x.Consumptions)
                .WithOne(x => x.ProductionRunLine)
                .HasForeignKey(x => x.ProductionRunLineId)
                .OnDelete(DeleteBehavior.NoAction);
        }
    }
}
