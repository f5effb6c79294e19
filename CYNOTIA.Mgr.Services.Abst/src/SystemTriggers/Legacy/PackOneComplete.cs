/*
 * Reports one packed item of an order, with requested and picked quantities, the user and device,
 * and the PickComplete records behind it in PickCompletes.
 */
using System;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class PackOneComplete
    {
        public string OrderNumber { get; set; }
        public string BatchName { get; set; }
        public string Item { get; set; }
        public string ItemDescription { get; set; }
        public int RequestedQty { get; set; }
        public int PickedQty { get; set; }
        public string UserId { get; set; }
        public string Device { get; set; }
        public string HostId { get; set; }
        public string Host { get; set; }
        public string SystemDefinedField { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// No constructor creates this list, so it is null until one is assigned.
        /// </summary>
        public List<PickComplete> PickCompletes { get; set; }
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        /// <summary>
        /// The fifth custom field is a nullable DateTime, unlike the four string fields before it.
        /// </summary>
        public DateTime? CustomField5 { get; set; }
        public string RecordedLPN { get; set; }
        public string ClientCode { get; set; }
    }
}
