using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers
{
    /// <summary>
    /// A print job put back in the queue, with the fields of its document that PrintJobService.ReprintAsync fills in.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.PrintJobReprint)]
    public class PrintJobReprint
    {
        public Guid PrintJobId { get; set; }
        public Guid DocumentId { get; set; }
        public string DocumentName { get; set; } = string.Empty;
        public DocumentKind DocumentKind { get; set; }
        public PrintJobDocumentFileFormat DataFormat { get; set; }
        public string? ReferenceNumber { get; set; }
    }
}
