using CYNOTIA.Cmn.Services.Merging.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PickTicketLines.Configuration;

namespace CYNOTIA.Mgr.Services.PickTickets.Configuration;

/// <summary>
/// Whitelist of fields a pick ticket merge may copy from source to destination; any field not
/// listed keeps the destination's value. MergePickTicketsAsync reads the line list under
/// "PickTicketLines".
/// </summary>
internal class PickTicketMergeConfiguration : IMergeConfiguration<PickTicket>
{
    public void Configure(MergeConfigurationBuilder<PickTicket> builder)
    {
        builder
            .AllowOverride(x => x.Notes)
            .AllowOverride(x => x.CustomField1)
            .AllowOverride(x => x.CustomField2)
            .AllowOverride(x => x.CustomField3)
            .AllowOverride(x => x.CustomField4)
            .AllowOverride(x => x.CustomField5)
            .AllowNestedOverride(x => x.PickTicketLines, new PickTicketLineMergeConfiguration().Configure);
    }
}
