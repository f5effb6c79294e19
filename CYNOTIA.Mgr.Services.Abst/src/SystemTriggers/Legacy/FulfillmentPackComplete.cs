/*
 * Legacy pack completion record for one order. It holds a pack status, host and custom fields, the
 * packed boxes, and the items left unpacked.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;

public class FulfillmentPackComplete
{
    /// <summary>
    /// Presets OrderNumber to empty and both lists to empty collections, so Boxes and
    /// NotPackedItems can be iterated without null checks. The other strings start as null.
    /// </summary>
    public FulfillmentPackComplete()
    {
        OrderNumber = string.Empty;
        Boxes = [];
        NotPackedItems = [];
    }

    public PackStatus PackStatus { get; set; }

    public string OrderNumber { get; set; }

    public string HostId { get; set; }
    public string Host { get; set; }
    public string SystemDefinedField { get; set; }
    public string ClientCode { get; set; }
    public string CustomField1 { get; set; }
    public string CustomField2 { get; set; }
    public string CustomField3 { get; set; }
    public string CustomField4 { get; set; }
    public DateTime? CustomField5 { get; set; }

    public List<PackingBoxComplete> Boxes { get; set; }
    public List<FulfillmentNotPackedItem> NotPackedItems { get; set; }
}
