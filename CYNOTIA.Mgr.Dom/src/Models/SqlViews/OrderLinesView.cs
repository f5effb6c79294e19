/*
 * Flat read model for one order line row, joining the line's own kind, quantities, pick status,
 * lot, serial, bundle reference, pick ticket counts and custom fields with order-level number,
 * status, type and client, plus audit and picking times.
 */
using System;
using System.Linq;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews
{
    /// <summary>
    /// View model for order line grid display.
    /// Maps to the VOrderLines view.
    /// </summary>
    public class OrderLinesView
    {
        // Line identification
        public Guid OrderLineId { get; set; }
        public int LineNumber { get; set; }
        /// <summary>
        /// The kind appears twice, as the enum and as a required name string, so display code can
        /// show the name without converting the enum.
        /// </summary>
        public OrderLineKind OrderLineKind { get; set; }
        public string OrderLineKindName { get; set; } = null!;

        // Order (denormalized for display)
        public Guid OrderId { get; set; }
        public string OrderNumber { get; set; } = null!;
        /// <summary>
        /// Order status and type are plain integers here, each paired with a non-null name string,
        /// unlike the enum-typed line kind above.
        /// </summary>
        public int OrderStatusCode { get; set; }
        public string OrderStatus { get; set; } = null!;
        public int OrderType { get; set; }
        public string OrderTypeName { get; set; } = null!;
        public string? ClientName { get; set; }
        public string? ItemNumber { get; set; }
        public string? ItemDescription { get; set; }

        public int? HomeLocationId { get; set; }
        public string? HomeLocation { get; set; }

        /// <summary>
        /// Nullable enum, so a line without a fulfillment type snapshot carries null rather than
        /// the enum's default member.
        /// </summary>
        public FulfillmentType? FulfillmentTypeSnapshot { get; set; }
        public string? ItemSubTypeName { get; set; }

        public PickStatus PickStatus { get; set; }

        public int Quantity { get; set; }
        public int PickQuantity { get; set; }

        // Tracked attributes.
        public int? LotId { get; set; }
        public string? LotNumber { get; set; }
        public int? SerialId { get; set; }
        public string? SerialNumber { get; set; }

        // Bundle component reference.
        public Guid? SourceItemBom { get; set; }

        // PickTicket linkage.
        public int PickTicketLineCount { get; set; }
        public int ConsolidationCount { get; set; }

        // User-defined.
        public string? Notes { get; set; }

        // Audit fields.
        public DateTime CreatedDateTime { get; set; }
        public DateTime UpdatedDateTime { get; set; }
        public string? UpdatedBy { get; set; }

        // Span (denormalized from PickTicketLine rollup).
        public DateTime? PickingStartedDateTime { get; set; }
        public DateTime? PickingCompletedDateTime { get; set; }

        // Custom fields; 5 is a DateTime.
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
    }
}
