/*
 * Describes a created order as a header plus a list of SKU lines: OrderCreate holds the
 * order-level fields, and OrderDetails holds one OrderCreateDetail per line.
 */
using System;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class OrderCreate
    {
        /// <summary>
        /// Starts OrderNumber as an empty string and OrderDetails as an empty list, so lines can be
        /// added at once; HostId and the nullable fields stay null until set.
        /// </summary>
        public OrderCreate() {
            OrderNumber = string.Empty;
            OrderDetails = new List<OrderCreateDetail>();
        }
        public string OrderNumber { get; set; }
        public string HostId { get; set; }
        public string? Host { get; set; }
        public string? SalesChannel { get; set; }
        public string? ClientCode { get; set; }
        public string? Area { get; set; }
        public string? BatchName { get; set; }
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
        public DateTime? CreatedUtc { get; set; }
        /// <summary>
        /// Nullable, so a caller may still replace the constructor's empty list with null.
        /// </summary>
        public List<OrderCreateDetail>? OrderDetails { get; set; }
    }

    public class OrderCreateDetail
    {
        public string Sku { get; set; }
        public int Quantity { get; set; }
        public int LineNumber { get; set; }
    }
}
