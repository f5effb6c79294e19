/*
 * Reads FulfillableConsolidationView rows from the view of the same name; with no key set, results
 * are untracked and the type cannot be inserted or updated.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class FulfillableConsolidationViewConfiguration : IEntityTypeConfiguration<FulfillableConsolidationView>
{
    public void Configure(EntityTypeBuilder<FulfillableConsolidationView> builder)
    {
        builder.HasNoKey();
        builder.ToView("FulfillableConsolidationView");
    }
}
