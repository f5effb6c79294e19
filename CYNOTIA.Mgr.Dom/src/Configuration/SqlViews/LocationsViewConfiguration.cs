/*
 * Maps LocationsView as a keyless query type that EF reads but never tracks or saves.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class LocationsViewConfiguration : IEntityTypeConfiguration<LocationsView>
{
    public void Configure(EntityTypeBuilder<LocationsView> builder)
    {
        builder.HasNoKey();
        builder.ToView("LocationsView");
        // Precision 18 and scale 6 give six decimals and up to twelve integer digits.
        builder.Property(x => x.TotalInventoryValue)
            .HasPrecision(18, 6);
    }
}
