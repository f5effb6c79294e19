/*
 * Flat read model for one order detail line, combining line fields (item, quantity, unit of
 * measure, status) with pick progress, verification, presentation and order-level custom fields in
 * a single row; it has no behaviour, so every value comes from whatever populates it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews
{
    /// <summary>
    /// Marked obsolete with no message, so every reference to the type raises a compiler warning
    /// that gives no guidance on a replacement.
    /// </summary>
    [Obsolete]
    public class LegacyOrderDetailViewItem
    {
        public int Id { get; set; }
        public int LineNumber { get; set; }
        public string? ItemNumber { get; set; }
        public string? ItemDescription { get; set; }
        public int Quantity { get; set; }
        public UOM UnitOfMeasure { get; set; }
        public int Sequence { get; set; }
        public OrderDetailStatus Status { get; set; }

        public bool PickActive { get; set; }

        public string? DEVICE { get; set; }
        public string? LotNumber { get; set; }
        public string? HOMELOCATION { get; set; }
        public string? PICKLOCATION { get; set; }
        public string? PICKZONE { get; set; }
        /// <summary>
        /// Nullable, unlike Quantity, so a line with no picked count recorded can be told apart
        /// from one whose picked count is zero.
        /// </summary>
        public int? Picked { get; set; }
        public string? CartLabel { get; set; }
        public string? PickedBy { get; set; }
        public OrderDetailVerifyStatus VerifyStatus { get; set; }
        public int PresentationPriority { get; set; }
        public PresentationColor Color { get; set; }
        public string? HostId { get; set; }

        public string? ItemCustomField1 { get; set; }
        public string? ItemCustomField2 { get; set; }
        public string? ItemCustomField3 { get; set; }
        public string? ItemCustomField4 { get; set; }
        public string? OrderCustomField1 { get; set; }
        public string? OrderCustomField2 { get; set; }
        public string? OrderCustomField3 { get; set; }
        public string? OrderCustomField4 { get; set; }
        public DateTime? OrderCustomField5 { get; set; }
        public string? OrderNumber { get; set; }
        public int OrderId { get; set; }
    }
}
