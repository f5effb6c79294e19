/*
 * Keeps an allocation zone preference's Score object in a single JSON column on the preference row
 * rather than in separate columns or a table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class AllocationZonePreferenceConfiguration : IEntityTypeConfiguration<AllocationZonePreference>
{
    public void Configure(EntityTypeBuilder<AllocationZonePreference> builder)
    {
        builder.OwnsOne(x => x.Score, x =>
        {
            x.ToJson();
        });
    }
}
