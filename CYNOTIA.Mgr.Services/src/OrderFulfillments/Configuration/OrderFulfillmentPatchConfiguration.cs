using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.OrderFulfillments.Update.Models;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Configuration;

/// <summary>
/// Allow-list of the OrderFulfillment fields PatchAsync may change. Tags are not mapped here:
/// OrderFulfillmentUpdateService hands them to the tag service.
/// </summary>
internal class OrderFulfillmentPatchConfiguration : IPatchConfiguration<PatchFulfillment, OrderFulfillment>
{
    public void Configure(PatchConfigurationBuilder<PatchFulfillment, OrderFulfillment> builder)
    {
        builder
            .AllowPatch(s => s.Sequence,     e => e.Sequence)
            .AllowPatch(s => s.Notes,        e => e.Notes)
            .AllowPatch(s => s.CustomField1, e => e.CustomField1)
            .AllowPatch(s => s.CustomField2, e => e.CustomField2)
            .AllowPatch(s => s.CustomField3, e => e.CustomField3)
            .AllowPatch(s => s.CustomField4, e => e.CustomField4)
            .AllowPatch(s => s.CustomField5, e => e.CustomField5);
    }
}
