/*
 * Maps the four allocation process variants into one AllocationProcesses table, told apart by the
 * Type column, and sets how deleting a process treats the order processes, pick tickets and zone
 * preferences that reference it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class AllocationProcessConfiguration : IEntityTypeConfiguration<AllocationProcess>
{
    public void Configure(EntityTypeBuilder<AllocationProcess> builder)
    {
        // Every subclass needs a discriminator value here, and a row whose Type matches none of
        // them cannot be materialized.
        builder.ToTable("AllocationProcesses")
            .HasDiscriminator(x => x.Type)
            .HasValue<AllocationInventoryAutoProcess>(AllocationProcessType.InventoryAuto)
            .HasValue<AllocationInventoryManualProcess>(AllocationProcessType.InventoryManual)
            .HasValue<AllocationHomeProcess>(AllocationProcessType.Home)
            .HasValue<AllocationPassthroughProcess>(AllocationProcessType.Passthrough);

        builder.Property(x => x.Name)
            .HasMaxLength(100);

        // Restrict blocks removing a process while any order process or pick ticket still points
        // at it, so those must be reassigned or deleted first.
        builder.HasMany(x => x.AssociatedOrderProcesses)
            .WithOne(x => x.AllocationProcess)
            .HasForeignKey(x => x.AllocationProcessId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasMany(x => x.AssociatedPickTickets)
            .WithOne(x => x.AllocationProcess)
            .HasForeignKey(x => x.AllocationProcessId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasMany(x => x.ZonePreferences)
            .WithOne(x => x.AllocationProcess)
            .HasForeignKey(x => x.AllocationProcessId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
