/*
 * Registers which PatchPo request properties may be copied onto which PoHeader properties. It does
 * this by passing source and destination selector pairs to the patch configuration builder.
 */
using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PurchaseOrders.Update.Models;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Configuration;

/// <summary>
/// Patch configuration that defines which properties can be updated in a PO
/// </summary>
internal class PoPatchConfiguration : IPatchConfiguration<PatchPo, PoHeader>
{
    /// <summary>
    /// Each pair is listed once, and properties that are not listed here are never registered with
    /// the builder.
    /// </summary>
    public void Configure(PatchConfigurationBuilder<PatchPo, PoHeader> builder)
    {
        // The two names in a pair need not match. For example, ExternalId on the request is paired
        // with HostId on the header.
        builder
            .AllowPatch(p => p.Status, d => d.Status)
            .AllowPatch(p => p.PoType, d => d.PoType)

            .AllowPatch(p => p.BlindPo, d => d.BlindPo)
            .AllowPatch(p => p.BolNumber, d => d.BolNumber)
            .AllowPatch(p => p.VendorName, d => d.VendorName)

            .AllowPatch(p => p.ClientPoNumber, d => d.ClientPoNumber)
            .AllowPatch(p => p.ExternalId, d => d.HostId)
            .AllowPatch(p => p.ExpectedDateTime, d => d.ExpectedDateTime)

            .AllowPatch(p => p.FacilityId, d => d.FacilityId)

            .AllowPatch(p => p.CustomField1, d => d.CustomField1)
            .AllowPatch(p => p.CustomField2, d => d.CustomField2)
            .AllowPatch(p => p.CustomField3, d => d.CustomField3)
            .AllowPatch(p => p.CustomField4, d => d.CustomField4)
            .AllowPatch(p => p.CustomField5, d => d.CustomField5);
    }
}
