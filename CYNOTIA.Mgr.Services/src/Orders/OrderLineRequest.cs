using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Orders;

/// <summary>
/// A requested order line in the shape shared by the sales and work order create models: an item
/// line names its item by ItemId or ItemNumber, a Custom line carries Description and Amount.
/// </summary>
internal sealed record OrderLineRequest(
    int? LineNumber,
    int Quantity,
    OrderLineKind Kind,
    int? ItemId,
    string? ItemNumber,
    string? Description,
    decimal? Amount,
    string? Currency,
    string? Notes,
    string? ExternalId,
    string? BgColor,
    string? FgColor,
    Guid? KitConfigurationId);
