/*
 * Describes one print job: document name, data, type and paper size, the queue and printer,
 * status, order and tracking references, and custom fields.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyPrintJob
{
   /// <summary>
   /// Stamps CreateDateTime with DateTime.Now, the local time of the machine running the code, when
   /// the object is built. A deserializer that sets the property afterward overwrites it.
   /// </summary>
   public LegacyPrintJob()
   {
      this.CreateDateTime = DateTime.Now;
   }
   public Int32 Id { get; set; }
   public PrintMessageStatus PrintStatus { get; set; }
   public String DocumentName { get; set; }
   public String DocumentData { get; set; }
   public String PrintQueue { get; set; }
   public DocumentType DocumentType { get; set; }
   public DefaultPrinter DefaultPrinter { get; set; }
   public String ReferenceNumber { get; set; }
   public String Printer { get; set; }
   public PaperSizes PaperSize { get; set; }
   public String eCommerceStore { get; set; }
   public DateTime CreateDateTime { get; set; }
   public DateTime? PrintedDateTime { get; set; }
   public String CustomField1 { get; set; }
   public String CustomField2 { get; set; }
   public String CustomField3 { get; set; }
   public String CustomField4 { get; set; }
   public DateTime? CustomField5 { get; set; }
   public String OrderNumber { get; set; }
   public String TrackingNumber { get; set; }
      
}
