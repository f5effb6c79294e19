/*
 * Request shapes for creating a sales order. One form names the client, order process and items by
 * id, and the other names them by name or item number. Both add an order number to the shared
 * header fields of AddOrUpdateSalesOrderBase. The create service turns either form's lines into
 * the same line request. CreateSalesOrderConfig holds the switches for line numbering and for
 * generating a pick ticket when the order is created.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.SalesOrders.Core.Models;

namespace CYNOTIA.Mgr.Services.SalesOrders.Create.Models;

public class CreateSalesOrderBase : AddOrUpdateSalesOrderBase
{
    public CreateSalesOrderBase()
    {
        // Starts empty instead of null; the create service passes this value unchanged to
        // FinalizeOrderNumberAsync.
        OrderNumber = string.Empty;
    }

    public string OrderNumber { get; set; }
}

public class CreateSalesOrderWithIds : CreateSalesOrderBase
{
    public CreateSalesOrderWithIds()
    {
        // Starts as an empty list, so an order built without lines maps to no line requests.
        OrderLines = [];
    }

    public Guid? OrderProcessId { get; set; }
    public int? ClientId { get; set; }

    public IReadOnlyList<CreateSalesOrderLineWithIds> OrderLines { get; set; }
}

public class CreateSalesOrderWithNames : CreateSalesOrderBase
{
    public CreateSalesOrderWithNames()
    {
        OrderLines = [];
    }

    public string? OrderProcess { get; set; }
    public string? Client { get; set; }

    public IReadOnlyList<CreateSalesOrderLineWithNames> OrderLines { get; set; }
}

/// <summary>
/// An item line points to its item by id; a Custom line carries a description and an amount instead.
/// </summary>
public class CreateSalesOrderLineWithIds : AddOrUpdateSalesOrderLineBase
{
    public OrderLineKind Kind { get; set; }
    public int ItemId { get; set; }
    public string? Description { get; set; }
    public decimal? Amount { get; set; }
    public string? Currency { get; set; }
}

public class CreateSalesOrderLineWithNames : AddOrUpdateSalesOrderLineBase
{
    public CreateSalesOrderLineWithNames()
    {
        ItemNumber = string.Empty;
    }

    /// <summary>
    /// The create service always turns a named line into an Item line, so a Custom line can't be
    /// sent in this form.
    /// </summary>
    public string ItemNumber { get; set; }
}

public class CreateSalesOrderConfig
{
    [JsonPropertyName("autoGeneratePickTicketOnCreate")]
    public bool AutoGeneratePickTicketOnCreate { get; init; }

    [JsonPropertyName("holdPickTicketsOnCreate")]
    public bool HoldPickTicketsOnCreate { get; init; }

    /// <summary>
    /// Required, so every caller must decide this; the create service forwards it to
    /// BuildLinesAsync.
    /// </summary>
    public required bool AutoGenerateLineNumbersOnNull { get; init; }
}
