/*
 * Limits the lengths of a print agent's text columns. It links each agent to the printers and
 * print stations it owns through their PrintAgentId columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PrintAgentConfiguration : IEntityTypeConfiguration<PrintAgent>
{
    public void Configure(EntityTypeBuilder<PrintAgent> builder)
    {
        builder.Property(x => x.Name).HasMaxLength(100);
        builder.Property(x => x.MachineId).HasMaxLength(250);
        builder.Property(x => x.OperatingSystem).HasMaxLength(75);

        // No delete behaviour is set for either relationship, so EF conventions choose it based on
        // whether PrintAgentId is nullable.
        builder.HasMany(x => x.Printers)
            .WithOne(x => x.PrintAgent)
            .HasForeignKey(x => x.PrintAgentId);

        builder.HasMany(x => x.PrintStations)
            .WithOne(x => x.PrintAgent)
            .HasForeignKey(x => x.PrintAgentId);
    }
}
