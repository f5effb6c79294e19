/*
 * Maps SalesOrdersView as a keyless query type whose rows are read untracked and never saved.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class SalesOrdersViewConfiguration : IEntityTypeConfiguration<SalesOrdersView>
{
    public void Configure(EntityTypeBuilder<SalesOrdersView> builder)
    {
        builder.HasNoKey();
        builder.ToView("SalesOrdersView");
    }
}
