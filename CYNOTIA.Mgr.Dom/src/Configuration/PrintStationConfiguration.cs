/*
 * Limits print station names to 100 characters and links each station to its assigned printers via
 * PrintStationId, with delete behaviour left to EF conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PrintStationConfiguration : IEntityTypeConfiguration<PrintStationNew>
{
    public void Configure(EntityTypeBuilder<PrintStationNew> builder)
    {
        builder.Property(x => x.Name).HasMaxLength(100);

        builder.HasMany(x => x.AssignedPrinters)
            .WithOne(x => x.PrintStation)
            .HasForeignKey(x => x.PrintStationId);
    }
}
