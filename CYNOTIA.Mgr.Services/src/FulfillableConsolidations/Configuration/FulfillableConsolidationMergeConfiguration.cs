/*
 * Lists which fulfillable consolidation fields a merge may override: sequence, notes, facility and
 * packing process on the consolidation, and device and notes on each line. Facility, packing
 * process and device are each paired with their foreign key id.
 */
using CYNOTIA.Cmn.Services.Merging.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Configuration;

internal class FulfillableConsolidationMergeConfiguration : IMergeConfiguration<FulfillableConsolidation>
{
    public void Configure(MergeConfigurationBuilder<FulfillableConsolidation> builder)
    {
        builder
            .AllowOverride(x => x.Sequence)
            .AllowOverride(x => x.Notes)
            .AllowOverride(x => x.Facility, x => x.FacilityId)
            .AllowOverride(x => x.PackingProcess, x => x.PackingProcessId)
            .AllowNestedOverride(x => x.Lines, lineBuilder =>
            {
                lineBuilder
                    .AllowOverride(l => l.Device, l => l.DeviceId)
                    .AllowOverride(l => l.Notes);
            });
    }
}
