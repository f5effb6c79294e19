/*
 * Declares HostTriggerPayloadAttribute and the payload classes it tags, binding each tagged class
 * to one HostTriggerType value. The payloads are mutable property bags grouped by domain: sales
 * and work orders, pick tickets, batches, fulfillments, shipping packages, inventory and purchase
 * orders. Events below the order level repeat the parent order's id, number and type, so a
 * receiver can correlate without a lookup. Non-nullable strings start as empty strings, so a
 * payload left unfilled serializes "" rather than null.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers
{
    /// <summary>
    /// The attribute is allowed only on classes. Under AttributeUsage defaults a class can carry
    /// just one such attribute and subclasses inherit it, so each payload class maps to a single
    /// trigger type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HostTriggerPayloadAttribute(HostTriggerType triggerType) : Attribute
    {
        /// <summary>
        /// Set once from the primary constructor argument and read-only afterwards, so a class's
        /// trigger mapping cannot change at run time.
        /// </summary>
        public HostTriggerType TriggerType { get; } = triggerType;
    }

    #region Sales Order

    /// <summary>
    /// Sales order payloads hold only the order id and number. Unlike pick ticket and fulfillment
    /// payloads, they carry no OrderType.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.SalesOrderCreated)]
    public class SalesOrderCreated
    {
        public Guid OrderId { get; set; }

        public string OrderNumber { get; set; } = string.Empty;
    }

    [HostTriggerPayload(HostTriggerType.SalesOrderPackedComplete)]
    public class SalesOrderPackedComplete
    {
        public Guid OrderId { get; set; }

        public string OrderNumber { get; set; } = string.Empty;
    }

    [HostTriggerPayload(HostTriggerType.SalesOrderPickedComplete)]
    public class SalesOrderPickedComplete
    {
        public Guid OrderId { get; set; }

        public string OrderNumber { get; set; } = string.Empty;
    }

    #endregion

    #region Work Order

    /// <summary>
    /// Work order payloads have the same two-field shape as sales order payloads, so only the
    /// HostTriggerType on the attribute tells them apart.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.WorkOrderCreated)]
    public class WorkOrderCreated
    {
        public Guid OrderId { get; set; }

        public string OrderNumber { get; set; } = string.Empty;
    }

    [HostTriggerPayload(HostTriggerType.WorkOrderPickedComplete)]
    public class WorkOrderPickedComplete
    {
        public Guid OrderId { get; set; }
        public string OrderNumber { get; set; } = string.Empty;
    }

    [HostTriggerPayload(HostTriggerType.WorkOrderAssemblyComplete)]
    public class WorkOrderAssemblyComplete
    {
        public Guid OrderId { get; set; }

        public string OrderNumber { get; set; } = string.Empty;
    }

    #endregion

    #region Pick Ticket

    /// <summary>
    /// Pick ticket payloads identify the ticket and its parent order, with OrderType giving the
    /// kind of that order.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.PickTicketCreated)]
    public class PickTicketCreated
    {
        public Guid PickTicketId { get; set; }

        public string PickTicketNumber { get; set; } = string.Empty;

        public Guid OrderId { get; set; }

        public string OrderNumber { get; set; } = string.Empty;

        /// <summary>
        /// Every OrderType property in this file uses JsonStringEnumConverter, so the JSON holds
        /// the member name instead of its integer, and renaming a member changes what receivers
        /// read.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OrderType OrderType { get; set; }
    }
    
    [HostTriggerPayload(HostTriggerType.PickTicketPickedComplete)]
    public class PickTicketPickedComplete
    {
        public Guid PickTicketId { get; set; }

        public string PickTicketNumber { get; set; } = string.Empty;

        public Guid OrderId { get; set; }

        public string OrderNumber { get; set; } = string.Empty;

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OrderType OrderType { get; set; }
    }
    #endregion

    #region Pick Ticket Batch

    /// <summary>
    /// Batch payloads refer to the batch only by id and name, with no order fields attached.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.PickTicketBatchCreated)]
    public class PickTicketBatchCreated
    {
        public Guid PickTicketBatchId { get; set; }

        public string PickTicketBatchName { get; set; } = string.Empty;
    }

    [HostTriggerPayload(HostTriggerType.PickTicketBatchPickedComplete)]
    public class PickTicketBatchPickedComplete
    {
        public Guid PickTicketBatchId { get; set; }

        public string PickTicketBatchName { get; set; } = string.Empty;
    }

    #endregion

    #region Order Fulfillment

    /// <summary>
    /// Fulfillment payloads carry both the fulfillment's own id and number and those of its order,
    /// so OrderId links them to the order-level events.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.OrderFulfillmentCreated)]
    public class OrderFulfillmentCreated
    {
        public Guid OrderFulfillmentId { get; set; }

        public string OrderFulfillmentNumber { get; set; } = string.Empty;

        public Guid OrderId { get; set; }

        public string OrderNumber { get; set; } = string.Empty;

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OrderType OrderType { get; set; }
    }
    
    [HostTriggerPayload(HostTriggerType.OrderFulfillmentPackedComplete)]
    public class OrderFulfillmentPackedComplete
    {
        public Guid OrderFulfillmentId { get; set; }

        public string OrderFulfillmentNumber { get; set; } = string.Empty;

        public Guid OrderId { get; set; }

        public string OrderNumber { get; set; } = string.Empty;

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OrderType OrderType { get; set; }
    }
    #endregion

    #region Shipping Package

    /// <summary>
    /// Shipping package payloads chain package, fulfillment and order, repeating each level's
    /// identifiers.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.ShippingPackageCreated)]
    public class ShippingPackageCreated
    {
        public Guid ShippingPackageId { get; set; }

        /// <summary>
        /// The label is nullable and has no initializer, so it stays null unless set, while every
        /// other string here defaults to empty.
        /// </summary>
        public string? ShippingPackageLabel { get; set; }

        public Guid OrderFulfillmentId { get; set; }

        public string OrderFulfillmentNumber { get; set; } = string.Empty;

        public Guid OrderId { get; set; }

        public string OrderNumber { get; set; } = string.Empty;

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OrderType OrderType { get; set; }
    }

    /// <summary>
    /// Same fields as ShippingPackageCreated; only the trigger type on the attribute differs.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.ShippingPackageClosed)]
    public class ShippingPackageClosed
    {
        public Guid ShippingPackageId { get; set; }

        public string? ShippingPackageLabel { get; set; }

        public Guid OrderFulfillmentId { get; set; }

        public string OrderFulfillmentNumber { get; set; } = string.Empty;

        public Guid OrderId { get; set; }

        public string OrderNumber { get; set; } = string.Empty;

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OrderType OrderType { get; set; }
    }

    #endregion

    #region Inventory Events

    /// <summary>
    /// Names and ids of a location, zone and facility, all nullable. It has no HostTriggerPayload
    /// attribute, so it is not a payload itself but a building block of InventoryMoveComplete.
    /// </summary>
    public class InventoryPosition
    {
        public string? LocationName { get; set; }
        public Guid? LocationId { get; set; }
        public string? ZoneName { get; set; }
        public Guid? ZoneId { get; set; }
        public string? FacilityName { get; set; }
        public Guid? FacilityId { get; set; }
    }

    /// <summary>
    /// Move events nest both ends as InventoryPosition objects, whereas the put, pull, count and
    /// replenishment events flatten the same six location fields directly onto the payload.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.InventoryMoveComplete)]
    public class InventoryMoveComplete
    {
        public Guid ItemId { get; set; }
        public string ItemNumber { get; set; } = string.Empty;
        /// <summary>
        /// The type puts no range on Quantity, so any bounds depend on whoever fills the payload.
        /// </summary>
        public int Quantity { get; set; }
        /// <summary>
        /// Lot and serial numbers are nullable and default to null, so either may be absent.
        /// </summary>
        public string? LotNumber { get; set; }
        public string? SerialNumber { get; set; }

        /// <summary>
        /// Both ends start as new empty InventoryPosition instances, so Source and Destination are
        /// non-null unless a caller assigns null, though each field inside may still be null.
        /// </summary>
        public InventoryPosition Source { get; set; } = new InventoryPosition();
        public InventoryPosition Destination { get; set; } = new InventoryPosition();
        /// <summary>
        /// Optional; null when no reason is supplied.
        /// </summary>
        public string? ReasonCode { get; set; }
    }

    /// <summary>
    /// Put and pull payloads share one field list: item, quantity, lot or serial, a single
    /// flattened location, and an optional reason code.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.InventoryPutComplete)]
    public class InventoryPutComplete
    {
        public Guid ItemId { get; set; }
        public string ItemNumber { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public string? LotNumber { get; set; }
        public string? SerialNumber { get; set; }
        public string? LocationName { get; set; }
        public Guid? LocationId { get; set; }
        public string? ZoneName { get; set; }
        public Guid? ZoneId { get; set; }
        public string? FacilityName { get; set; }
        public Guid? FacilityId { get; set; }
        public string? ReasonCode { get; set; }
    }

    [HostTriggerPayload(HostTriggerType.InventoryPullComplete)]
    public class InventoryPullComplete
    {
        public Guid ItemId { get; set; }
        public string ItemNumber { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public string? LotNumber { get; set; }
        public string? SerialNumber { get; set; }
        public string? LocationName { get; set; }
        public Guid? LocationId { get; set; }
        public string? ZoneName { get; set; }
        public Guid? ZoneId { get; set; }
        public string? FacilityName { get; set; }
        public Guid? FacilityId { get; set; }
        public string? ReasonCode { get; set; }
    }

    /// <summary>
    /// Cycle count payloads drop ReasonCode and pair OldQuantity with Quantity, so a receiver can
    /// derive the change; for example, Quantity 7 with OldQuantity 10 gives -3.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.InventoryCycleCountComplete)]
    public class InventoryCycleCountComplete
    {
        public Guid ItemId { get; set; }
        public string ItemNumber { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public int OldQuantity { get; set; }
        public string? LotNumber { get; set; }
        public string? SerialNumber { get; set; }
        public string? LocationName { get; set; }
        public Guid? LocationId { get; set; }
        public string? ZoneName { get; set; }
        public Guid? ZoneId { get; set; }
        public string? FacilityName { get; set; }
        public Guid? FacilityId { get; set; }
    }

    /// <summary>
    /// Replenishment pick and put payloads match the put and pull field list minus ReasonCode.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.InventoryReplenishmentPickComplete)]
    public class InventoryReplenishmentPickComplete
    {
        public Guid ItemId { get; set; }
        public string ItemNumber { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public string? LotNumber { get; set; }
        public string? SerialNumber { get; set; }
        public string? LocationName { get; set; }
        public Guid? LocationId { get; set; }
        public string? ZoneName { get; set; }
        public Guid? ZoneId { get; set; }
        public string? FacilityName { get; set; }
        public Guid? FacilityId { get; set; }
    }

    [HostTriggerPayload(HostTriggerType.InventoryReplenishmentPutComplete)]
    public class InventoryReplenishmentPutComplete
    {
        public Guid ItemId { get; set; }
        public string ItemNumber { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public string? LotNumber { get; set; }
        public string? SerialNumber { get; set; }
        public string? LocationName { get; set; }
        public Guid? LocationId { get; set; }
        public string? ZoneName { get; set; }
        public Guid? ZoneId { get; set; }
        public string? FacilityName { get; set; }
        public Guid? FacilityId { get; set; }
    }

    #endregion

    #region Purchase Order Events

    /// <summary>
    /// The purchase order payload carries only the PO number as text, with no id.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.PurchaseOrderComplete)]
    public class PurchaseOrderComplete
    {
        public string PoNumber { get; set; } = string.Empty;
    }

    #endregion
}
