/*
 * Pairs properties of the sales-order patch model with the sales-order entity properties they
 * target, one pairing per chained call.
 */
using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.SalesOrders.Update.Models;

namespace CYNOTIA.Mgr.Services.SalesOrders.Configuration;

/// <summary>
/// Internal, so only code in this assembly can reference the type directly.
/// </summary>
internal class SalesOrderPatchConfiguration : IPatchConfiguration<PatchSalesOrder, SalesOrder>
{
    /// <summary>
    /// Registers all fifteen pairings on the supplied builder in one fluent chain and configures
    /// nothing else.
    /// </summary>
    public void Configure(PatchConfigurationBuilder<PatchSalesOrder, SalesOrder> builder)
    {
        // Two pairs differ by name (PlacedDateTime targets PlacedUtc, ShipByDateTime targets
        // ShipByUtc), so renaming either side means editing the matching lambda.
        builder
            .AllowPatch(s => s.Sequence,                e => e.Sequence)
            .AllowPatch(s => s.Notes,                   e => e.Notes)
            .AllowPatch(s => s.ExternalId,              e => e.ExternalId)
            .AllowPatch(s => s.ExternalSystem,          e => e.ExternalSystem)
            .AllowPatch(s => s.SalesChannel,            e => e.SalesChannel)
            .AllowPatch(s => s.Brand,                   e => e.Brand)
            .AllowPatch(s => s.GiftMessage,             e => e.GiftMessage)
            .AllowPatch(s => s.Barcode,                 e => e.Barcode)
            .AllowPatch(s => s.PlacedDateTime,          e => e.PlacedUtc)
            .AllowPatch(s => s.ShipByDateTime,          e => e.ShipByUtc)
            .AllowPatch(s => s.CustomField1,            e => e.CustomField1)
            .AllowPatch(s => s.CustomField2,            e => e.CustomField2)
            .AllowPatch(s => s.CustomField3,            e => e.CustomField3)
            .AllowPatch(s => s.CustomField4,            e => e.CustomField4)
            .AllowPatch(s => s.CustomField5,            e => e.CustomField5);
    }
}
