/*
 * Describes the finished packing of an order as a list of PackingBoxComplete boxes, plus a
 * PackedShort flag and custom fields.
 */
using System;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class PackingComplete
    {
        public string OrderNumber { get; set; }
        public string HostId { get; set; }
        public string? Host { get; set; }
        public string SystemDefinedField { get; set; }
        /// <summary>
        /// Nullable, so a record may arrive with no box list at all rather than an empty one.
        /// </summary>
        public List<PackingBoxComplete>? Boxes { get; set; }
        public bool PackedShort { get; set; }
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
        public string? ClientCode { get; set; }
    }
}
