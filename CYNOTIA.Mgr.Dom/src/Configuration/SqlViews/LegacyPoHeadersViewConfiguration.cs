/*
 * Maps the legacy PO header model to the PoHeadersView database view as a keyless entity, queried
 * but never tracked or saved through EF.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

[Obsolete]
internal class LegacyPoHeadersViewConfiguration : IEntityTypeConfiguration<LegacyPoHeaderView>
{
    public void Configure(EntityTypeBuilder<LegacyPoHeaderView> builder)
    {
        builder.HasNoKey();
        
        builder.ToView("PoHeadersView");
    }
}
