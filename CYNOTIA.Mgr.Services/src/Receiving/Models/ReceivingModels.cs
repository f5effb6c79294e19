/*
 * Defines the JSON shapes for receiving: lots, the result of verifying a lot number,
 * purchase-order headers with quantity totals, and purchase-order lines with item, putaway and
 * quantity details. The JsonPropertyName attributes fix the camelCase wire names, so renaming a C#
 * property does not change the JSON contract. Constructors set several non-nullable strings to
 * empty, so a new object, or one deserialized from JSON that omits them, starts with empty text in
 * those properties rather than null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Receiving.Models;

/// <summary>
/// Dates are carried as text rather than DateTime, so their format is whatever the producer writes,
/// and an unset date is an empty string.
/// </summary>
public class ReceivingLot
{
    public ReceivingLot()
    {
        LotNumber = string.Empty;
        LotCreatedDateTime = string.Empty;
        LotExpirationDateTime = string.Empty;
    }

    [JsonPropertyName("id")]
    public int Id { get; set; }
    [JsonPropertyName("itemQty")]
    public int ItemQty { get; set; }
    [JsonPropertyName("lotNumber")]
    public string LotNumber { get; set; }
    [JsonPropertyName("lotCreatedDateTime")]
    public string LotCreatedDateTime { get; set; }
    [JsonPropertyName("lotExpirationDateTime")]
    public string LotExpirationDateTime { get; set; }
}

/// <summary>
/// Lot is nullable, so callers must handle a response that carries no lot. NewlyTrackedLot and
/// LotNumberIsValid are separate flags, and both default to false.
/// </summary>
public class ReceivingLotVerifyResponse
{
    [JsonPropertyName("newlyTrackedLot")]
    public bool NewlyTrackedLot { get; set; }
    [JsonPropertyName("lot")]
    public ReceivingLot? Lot { get; set; }
    [JsonPropertyName("lotNumberIsValid")]
    public bool LotNumberIsValid { get; set; }
}

/// <summary>
/// The counts and totals are plain values set by whoever builds the header. None of them is
/// computed here, and each defaults to zero.
/// </summary>
public class ReceivingPoHeader
{
    public ReceivingPoHeader()
    {
        PoNumber = string.Empty;
        BolNumber = string.Empty;
        Vendor = string.Empty;
    }

    [JsonPropertyName("id")]
    public int Id { get; set; }
    [JsonPropertyName("poNumber")]
    public string PoNumber { get; set; }
    [JsonPropertyName("bolNumber")]
    public string BolNumber { get; set; }
    [JsonPropertyName("vendor")]
    public string Vendor { get; set; }
    [JsonPropertyName("lineCount")]
    public int LineCount { get; set; }
    [JsonPropertyName("totalExpectedQty")]
    public int TotalExpectedQty { get; set; }
    [JsonPropertyName("totalReceivedQty")]
    public int TotalReceivedQty { get; set; }
    [JsonPropertyName("totalBackorderQty")]
    public int TotalBackorderQty { get; set; }
}

public class ReceivingPoLine
{
    public ReceivingPoLine()
    {
        ItemNumber = string.Empty;
        ItemDescription = string.Empty;
        ItemImageUrl = string.Empty;
        PutawayZone = string.Empty;
        PreferredLocation = string.Empty;
    }

    [JsonPropertyName("id")]
    public int Id { get; set; }
    [JsonPropertyName("poNumber")]
    public string PoNumber { get; set; }
    [JsonPropertyName("lineNumber")]
    public int LineNumber { get; set; }
    [JsonPropertyName("poCreatedDateTime")]
    public string? PoCreatedDateTime { get; set; }
    [JsonPropertyName("bolNumber")]
    public string? BolNumber { get; set; }
    [JsonPropertyName("isReceived")]
    public bool IsReceived { get; set; }
    [JsonPropertyName("itemId")]
    public int ItemId { get; set; }
    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }
    [JsonPropertyName("itemDescription")]
    public string ItemDescription { get; set; }
    [JsonPropertyName("itemImageUrl")]
    public string ItemImageUrl { get; set; }
    [JsonPropertyName("requireLotNumber")]
    public bool RequireLotNumber { get; set; }
    [JsonPropertyName("putawayZone")]
    public string PutawayZone { get; set; }
    [JsonPropertyName("preferredLocation")]
    public string PreferredLocation { get; set; }
    [JsonPropertyName("department")]
    public string? Department { get; set; }
    /// <summary>
    /// The four quantity fields are independent ints with no checks linking them, so any relation
    /// between the expected, received, pending and backorder values is left to the code that fills
    /// them.
    /// </summary>
    [JsonPropertyName("expectedQty")]
    public int ExpectedQty { get; set; }
    [JsonPropertyName("receivedQty")]
    public int ReceivedQty { get; set; }
    [JsonPropertyName("pendingQty")]
    public int PendingQty { get; set; }
    [JsonPropertyName("backorderQty")]
    public int BackorderQty { get; set; }
    [JsonPropertyName("itemAliases")]
    public IEnumerable<FlatItemAlias> ItemAliases { get; set; }
}
