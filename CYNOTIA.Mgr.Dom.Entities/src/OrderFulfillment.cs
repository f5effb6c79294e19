/*
 * Describes one fulfillment of a FulfillableOrder. Each fulfillment must belong to one
 * FulfillableConsolidation and can link to shipment details, shipping packages, documents and
 * tags. Its own keys are Guids, while older references such as users use int ids. The constructor
 * gives the number string an empty value and each list an empty collection, and it leaves the two
 * required navigations as null! placeholders.
 */
#pragma warning disable CS0618 // Type or member is obsolete

using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class OrderFulfillment : UniqueKeyedBaseEntity
{
    public OrderFulfillment()
    {
        OrderFulfillmentNumber = string.Empty;
        Order = null!;
        FulfillableConsolidation = null!;
        // Each collection expression [] creates a new empty List, so every instance gets its own
        // lists.
        ShippingPackages = [];
        Documents = [];
        Tags = [];
    }

    /// <summary>
    /// FulfillmentNumber is an int and OrderFulfillmentNumber is a string. Both are stored, and
    /// nothing in this class derives one from the other.
    /// </summary>
    public int FulfillmentNumber { get; set; }

    public string OrderFulfillmentNumber { get; set; }

    public OrderFulfillmentStatus Status { get; set; }

    public int Sequence { get; set; }

    public string? Notes { get; set; }

    public string? ExternalId { get; set; }

    public string? ExternalSystem { get; set; }

    public string? CustomField1 { get; set; }

    public string? CustomField2 { get; set; }

    public string? CustomField3 { get; set; }

    public string? CustomField4 { get; set; }

    public DateTime? CustomField5 { get; set; }

    /// <summary>
    /// The UTC timestamps are nullable, and null means the moment was not recorded.
    /// </summary>
    public DateTime? InProgressUtc { get; set; }

    public DateTime? CompletedUtc { get; set; }

    public Guid OrderId { get; set; }

    public FulfillableOrder Order { get; set; }

    public Guid? ShipmentDetailsId { get; set; }

    public ShipmentDetails? ShipmentDetails { get; set; }

    /// <summary>
    /// The consolidation id is a non-nullable Guid, so every fulfillment needs one. The shipment
    /// details id is nullable and may stay unset.
    /// </summary>
    public Guid FulfillableConsolidationId { get; set; }

    public FulfillableConsolidation FulfillableConsolidation { get; set; }

    public List<ShippingPackage> ShippingPackages { get; set; }

    public List<Document> Documents { get; set; }

    public List<Tag> Tags { get; set; }

    #region Obsolete

    /// <summary>
    /// The cart compartment link is obsolete but still mapped through a nullable int id.
    /// </summary>
    [Obsolete]
    public int? CartCompartmentId { get; set; }

    [Obsolete]
    public CartCompartment? CartCompartment { get; set; }

    #endregion
}
#pragma warning restore CS0618
