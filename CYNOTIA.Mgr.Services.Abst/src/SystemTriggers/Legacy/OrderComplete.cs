/*
 * Legacy per-order completion record, used as the element type of BatchComplete.Orders. It carries
 * cart placement, host and custom fields, and the order's PickCompletes.
 */
namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class OrderComplete
    {
        /// <summary>
        /// Only PickCompletes is preset, to an empty list; every string starts as null and
        /// CompletedShort starts as false.
        /// </summary>
        public OrderComplete()
        {
            PickCompletes = new List<PickComplete>();
        }

        public string OrderNumber { get; set; }

        public string Cart { get; set; }

        public string BatchName { get; set; }

        public string CartCompartment { get; set; }

        public string CartType { get; set; }

        public string HostId { get; set; }

        public string Host { get; set; }

        public string SystemDefinedField { get; set; }

        public string CustomField1 { get; set; }

        public string CustomField2 { get; set; }

        public string CustomField3 { get; set; }

        public string CustomField4 { get; set; }

        public DateTime? CustomField5 { get; set; }

        public List<PickComplete> PickCompletes { get; set; }

        public bool CompletedShort { get; set; }

        public string Area { get; set; }

        public string ClientCode { get; set; }
    }
}
