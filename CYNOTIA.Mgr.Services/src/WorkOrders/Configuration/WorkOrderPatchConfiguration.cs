/*
 * Lists which PatchWorkOrder properties a partial update may copy onto a WorkOrder, pairing each
 * source property with the entity property it writes; any property not listed here has no mapping
 * in this configuration.
 */
using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.WorkOrders.Update.Models;

namespace CYNOTIA.Mgr.Services.WorkOrders.Configuration;

/// <summary>
/// Allow-list of the WorkOrder fields a partial update may change, as SalesOrderPatchConfiguration
/// does for sales orders.
/// </summary>
internal class WorkOrderPatchConfiguration : IPatchConfiguration<PatchWorkOrder, WorkOrder>
{
    public void Configure(PatchConfigurationBuilder<PatchWorkOrder, WorkOrder> builder)
    {
        // Each pair writes to the entity property of the same name, except PlacedDateTime, which
        // is written to PlacedUtc.
        builder
            .AllowPatch(s => s.Sequence,                e => e.Sequence)
            .AllowPatch(s => s.Notes,                   e => e.Notes)
            .AllowPatch(s => s.ExternalId,              e => e.ExternalId)
            .AllowPatch(s => s.ExternalSystem,          e => e.ExternalSystem)
            .AllowPatch(s => s.Barcode,                 e => e.Barcode)
            .AllowPatch(s => s.PlacedDateTime,          e => e.PlacedUtc)
            .AllowPatch(s => s.CustomField1,            e => e.CustomField1)
            .AllowPatch(s => s.CustomField2,            e => e.CustomField2)
            .AllowPatch(s => s.CustomField3,            e => e.CustomField3)
            .AllowPatch(s => s.CustomField4,            e => e.CustomField4)
            .AllowPatch(s => s.CustomField5,            e => e.CustomField5);
    }
}
