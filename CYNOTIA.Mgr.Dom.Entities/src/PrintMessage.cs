/*
 * Holds one print request for the older print agent. It carries the document name, data and type,
 * the target queue and printer, paper size and orientation, and shipping details such as tracking
 * number and carrier. PrintStatus and PrintedDateTime mark completion. Each use draws an Obsolete
 * compiler warning.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Print Message
/// </summary>
[Obsolete("This is used for the old version of the print agent only and will be going soon.")]
public class PrintMessage : LegacyEntity
{
    public PrintMessage()
    {
        CreateDateTime = DateTime.UtcNow;
    }

    public PrintMessageStatus PrintStatus { get; set; }

    public string? DocumentName { get; set; }

    public string? DocumentData { get; set; }

    public DocumentType DocumentType { get; set; }

    public string? ReferenceNumber { get; set; }

    public DefaultPrinter DefaultPrinter { get; set; }

    public string Queue { get; set; }

    public string? eCommerceStore { get; set; }

    public DateTime CreateDateTime { get; set; }

    public DateTime? PrintedDateTime { get; set; }

    public string? CustomField1 { get; set; }

    public string? CustomField2 { get; set; }

    public string? CustomField3 { get; set; }

    public string? CustomField4 { get; set; }

    public DateTime? CustomField5 { get; set; }

    public PaperSizes PaperSize { get; set; }

    public bool Landscape { get; set; }

    public string? TrackingNumber { get; set; }

    public string? ShippingCarrier { get; set; }

    public int? ShippingInfoId { get; set; }

    public int? PrinterId { get; set; }

    public Printer? Printer { get; set; }
    
    /// <summary>
    /// Optional link to a PrintJob in the newer printing model; when it is null, the message stands
    /// on its own.
    /// </summary>
    public Guid? SourcePrintJobId { get; set; }
    
    public PrintJob? SourcePrintJob { get; set; }
}
