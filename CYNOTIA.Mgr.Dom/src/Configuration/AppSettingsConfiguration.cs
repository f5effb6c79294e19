/*
 * Makes Uid a second unique key of AppSettings, so relationships can target it, and leaves the
 * ClientDeliminator member out of the database model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class AppSettingsConfiguration : IEntityTypeConfiguration<AppSettings>
{
    public void Configure(EntityTypeBuilder<AppSettings> builder)
    {
        builder.HasAlternateKey(x => x.Uid);

        builder.Ignore("ClientDeliminator");
    }
}
