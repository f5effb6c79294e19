/*
 * Maps PickTicketBatchBuildView as a keyless, untracked query type with explicit store types for
 * its numeric columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class PickTicketBatchBuildViewConfiguration : IEntityTypeConfiguration<PickTicketBatchBuildView>
{
    public void Configure(EntityTypeBuilder<PickTicketBatchBuildView> builder)
    {
        builder.HasNoKey();
        builder.ToView("PickTicketBatchBuildView");
        // RowNumber is read from a bigint column.
        builder.Property(x => x.RowNumber)
            .HasColumnType("bigint");
        // The cube and weight totals both keep six decimal places.
        builder.Property(x => x.TotalCube)
            .HasPrecision(18, 6);
        builder.Property(x => x.TotalWeight).HasPrecision(18, 6);
    }
}
