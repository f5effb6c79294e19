namespace CYNOTIA.Mgr.Services.Orders.Lookup.Models;

/// <summary>
/// None is zero, the default for a result with no match, and the other values follow the tier order
/// in the lookup.
/// </summary>
public enum OrderLookupTier
{
    None = 0,
    Exact = 1,
    Prefix = 2,
    Fuzzy = 3,
}

public enum OrderLookupMatchField
{
    OrderNumber = 0,
    ClientOrderNumber = 1,
    TrackingNumber = 2,
    Barcode = 3,
    ExternalId = 4,
    ShipToName = 5,
}

/// <summary>
/// The orders found by the first tier that matched; Tier None and no matches when nothing matched.
/// </summary>
public sealed class OrderLookupResult
{
    public OrderLookupTier Tier { get; init; }

    public IReadOnlyList<OrderLookupMatch> Matches { get; init; } = [];
}

public sealed record OrderLookupMatch(
    Guid OrderId,
    string OrderNumber,
    CYNOTIA.Mgr.Dom.Entities.Enums.OrderType OrderType,
    OrderLookupMatchField MatchField,
    string MatchedValue);
