using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class Document : Cmn.Dom.Entities.UniqueKeyedBaseEntity
{
    public Document()
    {
        // DataUrl is not set here, so a new document keeps it unset until the caller assigns
        // content.
        Name = string.Empty;
        PrintJobs = [];
    }

    public DocumentKind Kind { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public string? RefNumber { get; set; }

    /// <summary>
    /// Describes how the content at DataUrl is encoded, so printing code can pick the right
    /// handling.
    /// </summary>
    public PrintJobDocumentFileFormat DataFormat { get; set; }

    /// <summary>
    /// Data or remote reference URI for the document content.
    /// </summary>
    public string DataUrl { get; set; }

    /// <summary>
    /// Indicates when the DataUrl content was last modified.
    /// </summary>
    public DateTime DataModifiedUtc { get; set; }

    /// <summary>
    /// Alternative to specifying Width/Height on the PrintJob itself. As few printer drivers support "AUTO" sizing,
    /// the values specified here will be used if the AUTO size is specified on the PrintJob.
    /// </summary>
    public decimal? Width { get; set; }

    /// <summary>
    /// Alternative to specifying Width/Height on the PrintJob itself. As few printer drivers support "AUTO" sizing,
    /// the values specified here will be used if the AUTO size is specified on the PrintJob.
    /// </summary>
    public decimal? Height { get; set; }

    /// <summary>
    /// Free-form fields with no meaning fixed by this model.
    /// </summary>
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public string? CustomField5 { get; set; }

    // Optional linkage to OrderFulfillment (if document/PrintJob is directly associated with it, in addition to a Document.DocumentKind of OrderLabel, etc)
    public Guid? OrderFulfillmentId { get; set; }
    public OrderFulfillment? OrderFulfillment { get; set; }

    // Optional linkage to ShippingPackage (if document is associated with it, perhaps to a Packing<List>ShippingLabel)
    public Guid? ShippingPackageId { get; set; }
    public ShippingPackage? ShippingPackage { get; set; }

    /// <summary>
    /// Print jobs created from this document; starts empty.
    /// </summary>
    public List<PrintJob> PrintJobs { get; set; }
}
