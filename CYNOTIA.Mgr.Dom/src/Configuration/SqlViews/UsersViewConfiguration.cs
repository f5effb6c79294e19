/*
 * Maps UsersView as a keyless entity, queried without tracking and never saved through EF.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class UsersViewConfiguration : IEntityTypeConfiguration<UsersView>
{
    public void Configure(EntityTypeBuilder<UsersView> builder)
    {
        builder.HasNoKey();
        builder.ToView("UsersView");
    }
}
