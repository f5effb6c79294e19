/*
 * Reports a verified order for a batch and cart compartment, with its PickComplete records, a
 * CompletedShort flag, a calculated weight, optional BoxInfo and custom fields.
 */
using System;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class VerifyComplete
    {
        public string OrderNumber { get; set; }
        public string BatchName { get; set; }
        public string CartCompartment { get; set; }
        public string CartType { get; set; }
        public string UserId { get; set; }
        public string UserExternalId { get; set; }
        public string Device { get; set; }
        public string HostId { get; set; }
        public string Host { get; set; }
        public string SystemDefinedField { get; set; }
        public bool CompletedShort { get; set; }
        /// <summary>
        /// No constructor creates this list, so it is null until assigned; each entry has the same
        /// PickComplete shape used by PackOneComplete.
        /// </summary>
        public List<PickComplete> PickCompletes { get; set; }
        /// <summary>
        /// A decimal that defaults to 0 when not set.
        /// </summary>
        public decimal CalculatedWeight { get; set; }
        public BoxInfo? BoxInfo { get; set; }
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
        public string RecordedLPN { get; set; }
        public string ClientCode { get; set; }
    }
}
