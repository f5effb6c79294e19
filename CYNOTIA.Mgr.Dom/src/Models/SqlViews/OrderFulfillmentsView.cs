/*
 * Flat read model for one order fulfillment row: its order and fulfillment ids, line and quantity
 * totals, comma-delimited item lists, status as a number and a text, custom fields, audit times,
 * rollups from its lines, shipping and recipient address, document and package counts, and
 * consolidation data, with no behaviour.
 */
using System;
using System.Linq;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews
{
    public class OrderFulfillmentsView
    {
        // Order
        public string? OrderNumber { get; set; }
        public Guid OrderId { get; set; }

        // Metadata
        public string? OrderFulfillmentNumber { get; set; }
        public Guid OrderFulfillmentId { get; set; }

        // Summary Statistics
        public int Lines { get; set; }           // Count of order Lines
        public int Quantity { get; set; }        // Sum of quantity
        public string? ItemNumbers { get; set; }          // Comma-delimited unique item numbers
        public string? ItemDescriptions { get; set; }     // Comma-delimited unique item descriptions
        public string? ItemCategories { get; set; }       // Comma-delimited unique categories
        /// <summary>
        /// Status is a plain int rather than an enum, so no enum type limits its range; the text in
        /// OrderFulfillmentStatus sits beside it.
        /// </summary>
        public int Status { get; set; }
        public string? OrderFulfillmentStatus { get; set; }

        // User defined / etc.
        public int Sequence { get; set; }            // User defined.
        public string? Notes { get; set; }
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }

        // Audit
        public DateTime CreatedDateTime { get; set; }
        public string? UpdatedBy { get; set; }
        public DateTime UpdatedDateTime { get; set; }

        // Rollups from fulfillment lines
        public DateTime? InProgressUtc { get; set; }
        public DateTime? CompletedUtc { get; set; }
        public string? DeviceNames { get; set; }
        public string? PackedByNames { get; set; }
        public string? CartNames { get; set; }

        // Shipping
        public ShipmentType? ShipmentType { get; set; }
        public string? ShipMethod { get; set; }
        public string? ShippingService { get; set; }
        public string? ShippingCarrier { get; set; }
        public string? BOLNumber { get; set; }
        public string? ProNumber { get; set; }
        public decimal? TotalShippingCost { get; set; }
        public ShipmentStatus? ShipmentStatus { get; set; }
        public string? TrackingNumber { get; set; }
        public ShippingLabelStatus? LabelStatus { get; set; }

        public string? ToName { get; set; }
        public string? ToPhone { get; set; }
        public string? ToAddress { get; set; }
        public string? ToCity { get; set; }
        public string? ToState { get; set; }
        public string? ToZip { get; set; }
        public string? ToCountry { get; set; }
        public string? ToAddressValidationStatus { get; set; }
        public string? ToAddressValidationMessage { get; set; }

        public DateTime? ShippedUtc { get; set; }

        // Documents and packages
        public int DocumentCount { get; set; }
        public int PackageCount { get; set; }

        // Consolidation
        public Guid? PickTicketConsolidationId { get; set; }
        public string? PickTicketConsolidationNumber { get; set; }
        public int? ConsolidationNumber { get; set; }
        public int? PickTicketConsolidationStatusInt { get; set; }
        public string? PickTicketConsolidationStatus { get; set; }
        public string? BatchNames { get; set; }
        public string? Tags { get; set; }
    }
}
