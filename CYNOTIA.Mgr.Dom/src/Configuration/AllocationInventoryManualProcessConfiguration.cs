/*
 * Stores the three sort-rule collections of the manual inventory allocation process as JSON
 * arrays, one column each on the process row, so their entries need no keys or tables of their
 * own.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class AllocationInventoryManualProcessConfiguration : IEntityTypeConfiguration<AllocationInventoryManualProcess>
{
    public void Configure(EntityTypeBuilder<AllocationInventoryManualProcess> builder)
    {
        builder.OwnsMany(p => p.OrderPrioritySorts, s =>
        {
            s.ToJson();
        });

        builder.OwnsMany(p => p.OrderLinePrioritySorts, s =>
        {
            s.ToJson();
        });

        builder.OwnsMany(p => p.InventoryDepletionSorts, s =>
        {
            s.ToJson();
        });
    }
}
