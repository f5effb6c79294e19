/*
 * Import shape for one order, marked obsolete. It carries status, pick method, sequencing,
 * customer and shipping address details, shipment references, batch and pick placement, custom
 * fields and its lines.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.NewerModels;

[Obsolete]
public class LegacyImportOrder
{
    public string OrderNumber { get; set; }

    public LegacyOrderStatus OrderStatus { get; set; }

    public OrderPickMethod OrderPickMethod { get; set; }

    public int Sequence { get; set; }

    public string CustomerName { get; set; }

    public string CustomerNumber { get; set; }

    public string Notes { get; set; }

    public string VendorName { get; set; }

    public bool DoAllocateNow { get; set; }

    public bool UseLIFO { get; set; }

    public bool IsVerified { get; set; }

    public bool IsPacked { get; set; }

    public string Addressee { get; set; }

    public string Company { get; set; }

    public string PhoneNumber { get; set; }

    public string Email { get; set; }

    public string ShipMethod { get; set; }

    public string ShippingCarrier { get; set; }

    public string ShippingNotes { get; set; }

    public string CustomerAddress { get; set; }

    public string CustomerAddress2 { get; set; }

    public string CustomerAddress3 { get; set; }

    public string CustomerCity { get; set; }

    public string CustomerState { get; set; }

    public string CustomerZip { get; set; }

    public string CustomerCountry { get; set; }

    public string StopNumber { get; set; }

    public string BOLNumber { get; set; }

    public string ProNumber { get; set; }

    /// <summary>
    /// TotalValue and TotalTax are nullable, so a missing value stays distinct from zero.
    /// </summary>
    public decimal? TotalValue { get; set; }

    public decimal? TotalTax { get; set; }

    public string CartTypeName { get; set; }

    public string BatchName { get; set; }

    /// <summary>
    /// BatchSequence has no initialiser and starts at 0, unlike Sequence, which the constructor
    /// sets to 10.
    /// </summary>
    public int BatchSequence { get; set; }

    public string CompartmentName { get; set; }

    public string PickZoneName { get; set; }

    public string PickAreaName { get; set; }

    public string Client { get; set; }

    /// <summary>
    /// Both timestamps are nullable and have no default, so an import without them leaves them
    /// null.
    /// </summary>
    public DateTime? CreateDateTime { get; set; }

    public DateTime? ShipDateTime { get; set; }

    public string CustomField1 { get; set; }

    public string CustomField2 { get; set; }

    public string CustomField3 { get; set; }

    public string CustomField4 { get; set; }

    public DateTime? CustomField5 { get; set; }

    public string ExternalId { get; set; }

    public List<LegacyImportOrderLine> OrderLines { get; set; }

    /// <summary>
    /// The constructor sets only OrderNumber to empty, status to Available, Sequence to 10 and
    /// OrderLines to an empty list. Every other string, including the address and custom fields,
    /// starts null.
    /// </summary>
    public LegacyImportOrder()
    {
        OrderNumber = string.Empty;
        OrderStatus = LegacyOrderStatus.Available;
        Sequence = 10;
        OrderLines = new List<LegacyImportOrderLine>();
    }
}
