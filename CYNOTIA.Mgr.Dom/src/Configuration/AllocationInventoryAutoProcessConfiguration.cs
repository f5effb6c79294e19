/*
 * Maps each of the seven owned settings objects of the automatic inventory allocation process to
 * its own JSON column on the process row, so each is loaded and saved together with the process.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class AllocationInventoryAutoProcessConfiguration : IEntityTypeConfiguration<AllocationInventoryAutoProcess>
{
    public void Configure(EntityTypeBuilder<AllocationInventoryAutoProcess> builder)
    {
        // Each OwnsOne needs its own ToJson call; without it, that owned type would be split into
        // separate columns of the same table.
        builder.OwnsOne(x => x.OrderAge, b =>
        {
            b.ToJson();
        });

        builder.OwnsOne(x => x.OrderShipByDeadline, s =>
        {
            s.ToJson();
        });

        builder.OwnsOne(x => x.ItemValue, t =>
        {
            t.ToJson();
        });

        builder.OwnsOne(x => x.OrderCompletion, @as =>
        {
            @as.ToJson();
        });

        builder.OwnsOne(x => x.InventoryAge, by =>
        {
            by.ToJson();
        });

        builder.OwnsOne(x => x.LotExpiration, @do =>
        {
            @do.ToJson();
        });

        builder.OwnsOne(x => x.QuantityUsage, @if =>
        {
            @if.ToJson();
        });
    }
}
