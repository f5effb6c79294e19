using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.WorkOrders.Core.Models;

/// <summary>
/// A kit line of a work order that still has quantity not placed on any production run:
/// OpenQuantity = Quantity - QuantityOnProductionRuns.
/// </summary>
public sealed record AvailableWorkOrderLine(
    Guid OrderId,
    string OrderNumber,
    Guid OrderLineId,
    int LineNumber,
    int ItemMasterId,
    string ItemNumber,
    FulfillmentType FulfillmentType,
    Guid? SourceItemBomVersionId,
    int Quantity,
    int QuantityOnProductionRuns,
    int OpenQuantity);
