/*
 * Groups print jobs under a named batch with its own status; each PrintJob joins through its
 * optional PrintBatchId.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PrintJobBatch : UniqueKeyedBaseEntity
{
    public PrintJobBatch()
    {
        Name = string.Empty;
        PrintJobs = new List<PrintJob>();
    }

    public PrintJobBatchStatus Status { get; set; }
    public string Name { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    /// <summary>
    /// Unlike the DateTime CustomField5 on purchase orders and production runs, this one is a
    /// string.
    /// </summary>
    public string? CustomField5 { get; set; }

    public List<PrintJob> PrintJobs { get; set; }
}
