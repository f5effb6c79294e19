/*
 * Maps the UserGroup entity for EF Core: a unique Uid alternate key, a fixed-precision
 * InactiveTimeframe, per-workflow settings objects stored as JSON inside the group's own row, and
 * a one-to-many link to order processes. EF Core calls Configure when this configuration is
 * applied while the model is built, and every mapping here only shapes tables and columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class UserGroupConfiguration : IEntityTypeConfiguration<UserGroup>
{
    public void Configure(EntityTypeBuilder<UserGroup> builder)
    {
        // Uid gets a unique constraint and can serve as the target of relationships, as an
        // alternative to the primary key.
        builder.HasAlternateKey(x => x.Uid);

        // Precision 18 with scale 6 fixes the stored column size, so values keep up to six digits
        // after the point.
        builder.Property(x => x.InactiveTimeframe).HasPrecision(18, 6);

        // Each OwnsOne with ToJson from here on serializes its settings object into a single JSON
        // column on the group's row instead of a separate table. The object has no key of its own
        // and loads and saves together with its group.
        builder.OwnsOne(x => x.HomeSettings, b =>
        {
            b.ToJson();
        });

        builder.OwnsOne(x => x.ReceivingSettings, s =>
        {
            s.ToJson();
        });

        builder.OwnsOne(x => x.ReceivingBlindSettings, t =>
        {
            t.ToJson();
        });

        builder.OwnsOne(x => x.ReceivingPutawaySettings, s =>
        {
            s.ToJson();
        });

        builder.OwnsOne(x => x.PickingSettings, by =>
        {
            by.ToJson();
        });

        builder.OwnsOne(x => x.PackingSettings, @do =>
        {
            @do.ToJson();
        });

        builder.OwnsOne(x => x.PackOneSettings, @if =>
        {
            @if.ToJson();
        });

        builder.OwnsOne(x => x.AssemblySettings, @in =>
        {
            @in.ToJson();
        });

        builder.OwnsOne(x => x.ReplenPickSettings, @is =>
        {
            @is.ToJson();
        });

        builder.OwnsOne(x => x.ReplenPutSettings, on =>
        {
            on.ToJson();
        });

        builder.OwnsOne(x => x.CycleCountSettings, @or =>
        {
            @or.ToJson();
        });

        builder.OwnsOne(x => x.InventoryPullSettings, @add =>
        {
            @add.ToJson();
        });

        builder.OwnsOne(x => x.InventoryPutSettings, @and =>
        {
            @and.ToJson();
        });

        builder.OwnsOne(x => x.InventoryMoveSettings, @for =>
        {
            @for.ToJson();
        });

        builder.OwnsOne(x => x.InventoryBulkMoveSettings, @get =>
        {
            @get.ToJson();
        });

        // Each order process points back to its group through UserGroupId, so a process belongs to
        // at most one group.
        builder.HasMany(x => x.OrderProcesses).WithOne(x => x.UserGroup).HasForeignKey(x => x.UserGroupId);
    }
}
