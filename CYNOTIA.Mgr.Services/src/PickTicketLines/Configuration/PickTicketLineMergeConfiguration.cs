using CYNOTIA.Cmn.Services.Merging.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.PickTicketLines.Configuration;

/// <summary>
/// Whitelist of fields a pick ticket line merge may copy from source to destination; quantities
/// and items are never overridden here (MergePickTicketLinesAsync adds the quantities up).
/// </summary>
internal class PickTicketLineMergeConfiguration : IMergeConfiguration<PickTicketLine>
{
    public void Configure(MergeConfigurationBuilder<PickTicketLine> builder)
    {
        builder
            .AllowOverride(l => l.Notes)
            .AllowOverride(l => l.PickLocation, l => l.PickLocationId);
    }
}
