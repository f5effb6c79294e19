/*
 * Defines the data shapes the pack-one workflow passes in and out. Requests name a batch and a
 * scanned value, pack and complete-packout inputs are keyed by consolidation and consolidation
 * line, and results report packed against expected quantities. Several types pin their JSON names
 * with JsonPropertyName, while the others leave naming to the serializer's settings. Where a
 * constructor is present, it sets chosen strings to empty and lists to empty collections, so those
 * members start out non-null. The types hold no logic and share no state.
 */
using ErrorOr;

using System.Text.Json.Serialization;

using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.PackOne.Models;

/// <summary>
/// A default instance of this readonly record struct has a null PickTicketIds, because struct
/// defaults leave reference fields null. A null BatchSize is a separate state from zero.
/// </summary>
public readonly record struct PackOneBatchPickTickets(
    int CartTypeId,
    IEnumerable<Guid> PickTicketIds,
    int? BatchSize);

public class PackOneCompletePackout
{
    /// <summary>
    /// Details starts as an empty list, so detail lines can be added without a null check.
    /// </summary>
    public PackOneCompletePackout() => Details = [];

    public Guid ConsolidationId { get; set; }

    public decimal? ShippingPackageLength { get; set; }

    public decimal? ShippingPackageWidth { get; set; }

    public decimal? ShippingPackageHeight { get; set; }

    public decimal? ShippingPackageWeight { get; set; }

    public List<PackOneCompletePackoutDetail> Details { get; set; }
}

public class PackOneCompletePackoutDetail
{
    public PackOneCompletePackoutDetail()
    {
        // Lot and serial default to empty strings, so a detail built without them still holds
        // non-null values.
        LotNumber = string.Empty;
        SerialNumber = string.Empty;
    }

    public Guid ConsolidationLineId { get; set; }

    public int ItemId { get; set; }

    public string LotNumber { get; set; }

    public string SerialNumber { get; set; }

    public int Qty { get; set; }
}

public class PackOneOrderLine
{
    public PackOneOrderLine()
    {
        OrderNumber = string.Empty;
        ItemNumber = string.Empty;
        ItemAliases = new List<FlatItemAlias>();
    }

    /// <summary>
    /// Each JsonPropertyName fixes the camelCase wire name. Renaming a C# property therefore leaves
    /// the JSON unchanged unless the attribute changes too.
    /// </summary>
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("consolidationLineId")]
    public Guid ConsolidationLineId { get; set; }

    [JsonPropertyName("consolidationId")]
    public Guid ConsolidationId { get; set; }

    [JsonPropertyName("orderNumber")]
    public string OrderNumber { get; set; }

    [JsonPropertyName("lineNumber")]
    public int LineNumber { get; set; }

    [JsonPropertyName("status")]
    public int Status { get; set; }

    [JsonPropertyName("quantity")]
    public int Quantity { get; set; }

    [JsonPropertyName("packedQuantity")]
    public int PackedQuantity { get; set; }

    [JsonPropertyName("orderLineNotes")]
    public string OrderLineNotes { get; set; }

    [JsonPropertyName("itemId")]
    public int ItemId { get; set; }

    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }

    [JsonPropertyName("itemDescription")]
    public string ItemDescription { get; set; }

    [JsonPropertyName("itemImageUrl")]
    public string ItemImageUrl { get; set; }

    [JsonPropertyName("itemRequiresLot")]
    public bool ItemRequiresLot { get; set; }

    [JsonPropertyName("itemRequiresSerial")]
    public bool ItemRequiresSerial { get; set; }

    [JsonPropertyName("shipmentDetailsId")]
    public Guid? ShipmentDetailsId { get; set; }

    [JsonPropertyName("printJobCount")]
    public int PrintJobCount { get; set; }

    [JsonPropertyName("shippingPackageCount")]
    public int ShippingPackageCount { get; set; }

    /// <summary>
    /// Declared as IEnumerable, so consumers can only enumerate it; the constructor seeds it with
    /// an empty List.
    /// </summary>
    [JsonPropertyName("itemAliases")]
    public IEnumerable<FlatItemAlias> ItemAliases { get; set; }
}

public class PackOneOrderLinesRequest
{
    /// <summary>
    /// Carries a batch id and a scanned value, the same two inputs the pack-out scan query filters
    /// on.
    /// </summary>
    public PackOneOrderLinesRequest() => ScanData = string.Empty;

    public Guid BatchId { get; set; }

    public string ScanData { get; set; }
}

public class PackOneOrdersRefreshRequest
{
    /// <summary>
    /// Unlike PackOneOrderLinesRequest, this request pins its JSON name rather than relying on the
    /// serializer's naming policy.
    /// </summary>
    [JsonPropertyName("batchId")]
    public Guid BatchId { get; set; }
}

public class PackOnePackData
{
    public PackOnePackData()
    {
        LotNumber = string.Empty;
        SerialNumber = string.Empty;
    }

    public Guid ConsolidationId { get; set; }

    /// <summary>
    /// ShippingPackageId is nullable on this input but non-nullable on PackOnePackResult.
    /// </summary>
    public Guid? ShippingPackageId { get; set; }

    public Guid ConsolidationLineId { get; set; }

    public int ItemId { get; set; }

    public string LotNumber { get; set; }

    public string SerialNumber { get; set; }

    public int Qty { get; set; }

    public decimal? ShippingPackageLength { get; set; }

    public decimal? ShippingPackageWidth { get; set; }

    public decimal? ShippingPackageHeight { get; set; }

    public decimal? ShippingPackageWeight { get; set; }
}

public class PackOnePackResult
{
    [JsonPropertyName("isPackedComplete")]
    public bool IsPackedComplete { get; set; }

    [JsonPropertyName("shippingPackageId")]
    public Guid ShippingPackageId { get; set; }

    [JsonPropertyName("fulfillmentId")]
    public Guid? FulfillmentId { get; set; }

    [JsonPropertyName("consolidationLineId")]
    public Guid ConsolidationLineId { get; set; }

    /// <summary>
    /// Line figures cover one consolidation line and consolidation figures cover the whole
    /// consolidation, each given as packed against expected.
    /// </summary>
    [JsonPropertyName("linePackedQuantity")]
    public int LinePackedQuantity { get; set; }

    [JsonPropertyName("lineExpectedQuantity")]
    public int LineExpectedQuantity { get; set; }

    [JsonPropertyName("consolidationPackedQuantity")]
    public int ConsolidationPackedQuantity { get; set; }

    [JsonPropertyName("consolidationExpectedQuantity")]
    public int ConsolidationExpectedQuantity { get; set; }
}

public class PackOneProblemPickOutcome
{
    /// <summary>
    /// EntryId and ConsolidationLineId mirror the same fields on RecordPackOneProblemPickEntry.
    /// Errors starts empty and holds ErrorOr errors.
    /// </summary>
    public PackOneProblemPickOutcome() => Errors = [];

    public Guid EntryId { get; set; }

    public Guid ConsolidationLineId { get; set; }

    public bool Success { get; set; }

    public List<Error> Errors { get; set; }
}

public class PackOneProblemPickResult
{
    [JsonPropertyName("consolidationLineId")]
    public Guid ConsolidationLineId { get; set; }

    [JsonPropertyName("isPackedComplete")]
    public bool IsPackedComplete { get; set; }
}

public class PackOneProblemPicksBatchResult
{
    /// <summary>
    /// Outcomes starts empty, and IsPackedComplete is a single flag kept beside the per-entry
    /// outcomes.
    /// </summary>
    public PackOneProblemPicksBatchResult() => Outcomes = [];

    public bool IsPackedComplete { get; set; }

    public List<PackOneProblemPickOutcome> Outcomes { get; set; }
}

public class RecordPackOneProblemPickEntry
{
    public Guid EntryId { get; set; }

    public Guid ConsolidationLineId { get; set; }

    /// <summary>
    /// Each entry holds both the expected and the recorded quantity for one consolidation line.
    /// </summary>
    public int ExpectedQuantity { get; set; }

    public int Quantity { get; set; }
}

public class RecordPackOneProblemPicksData
{
    public RecordPackOneProblemPicksData()
    {
        // Notes and Entries start empty rather than null, so both members are non-null even when
        // left unset.
        Notes = string.Empty;
        Entries = [];
    }

    public Guid ConsolidationId { get; set; }

    public int ReasonCodeId { get; set; }

    public string Notes { get; set; }

    public List<RecordPackOneProblemPickEntry> Entries { get; set; }
}
