/*
 * Maps DeviceViewItem onto the database view DeviceView with no key, so EF Core only queries it
 * and never tracks or saves its rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class DeviceViewConfiguration : IEntityTypeConfiguration<DeviceViewItem>
{
    public void Configure(EntityTypeBuilder<DeviceViewItem> builder)
    {
        builder.HasNoKey();
        builder.ToView("DeviceView");
    }
}
