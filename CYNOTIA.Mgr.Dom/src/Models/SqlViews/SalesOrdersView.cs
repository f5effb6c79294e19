/*
 * Flat read model for one sales order list row: identity, status as number and text, dates, notes,
 * barcode, client reference, custom fields, process, ship-to address and its validation, shipping
 * details, client, line totals and rollup strings, tags and sales attribution.
 */
using System;
using System.Linq;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews
{
    /// <summary>
    /// SQL model for order list display.
    /// Maps to the VSalesOrders SQL view for optimized queries.
    /// </summary>
    public class SalesOrdersView
    {
        // Order identification
        public Guid OrderId { get; set; }
        public string? OrderNumber { get; set; }
        public int Sequence { get; set; }

        // Status
        public int Status { get; set; }
        public string? OrderStatus { get; set; }

        // Dates
        public DateTime? ShipByUtc { get; set; }
        public DateTime? PlacedUtc { get; set; }
        public DateTime? CompletedUtc { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public string? UpdatedBy { get; set; }
        public DateTime UpdatedDateTime { get; set; }

        // Notes
        public string? Notes { get; set; }

        // Barcode
        public string? Barcode { get; set; }

        // External reference
        public string? ClientOrderNumber { get; set; }

        // Custom fields
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }

        // Process
        public string? OrderProcessName { get; set; }
        /// <summary>
        /// The process id is a nullable Guid, so an order can carry no process id.
        /// </summary>
        public Guid? OrderProcessId { get; set; }

        // Shipping To
        public string? ToName { get; set; }
        public string? ToPhone { get; set; }
        public string? ToAddress { get; set; }
        public string? ToCity { get; set; }
        public string? ToState { get; set; }
        public string? ToZip { get; set; }
        public string? ToCountry { get; set; }

        // Validation
        public ShippingAddressValidationStatus? ValidationStatus { get; set; }
        public string? ValidationMessage { get; set; }

        public ShipmentType? ShipmentType { get; set; }
        public string? ShipMethod { get; set; }
        public string? ShippingService { get; set; }
        public string? ShippingCarrier { get; set; }
        public string? BOLNumber { get; set; }
        public string? ProNumber { get; set; }

        // Client
        public string? Client { get; set; }

        // Summary Statistics from Lines
        public int TotalLines { get; set; }
        public int ItemCount { get; set; }
        public int TotalQuantity { get; set; }
        public decimal TotalCube { get; set; }
        public decimal TotalWeight { get; set; }

        // Aggregate strings from lines
        public string? ItemNumbers { get; set; }
        public string? ItemDescriptions { get; set; }
        public string? ItemCategories { get; set; }

        // Aggregate strings from fulfillments
        public string? AssignedFacilities { get; set; }

        // Tags
        public string? Tags { get; set; }

        // Sales attribution
        public string? SalesChannel { get; set; }
        public string? ExternalSystem { get; set; }
        public string? Brand { get; set; }
    }
}
