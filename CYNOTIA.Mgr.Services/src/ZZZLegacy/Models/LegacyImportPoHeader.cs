/*
 * Represents the header of a purchase order in a legacy import: identifying numbers, vendor,
 * dates, client, area, type and custom fields, plus the PoDetails list holding its
 * LegacyImportPoDetail lines.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyImportPoHeader 
{
   /// <summary>
   /// Starts PoDetails as an empty list, so lines can be added to a new header without a null
   /// check.
   /// </summary>
   public LegacyImportPoHeader()
   {
      PoDetails = new List<LegacyImportPoDetail>();
   }
   [Required] 
   public String PoNumber { get; set; }
   public String BolNumber { get; set; }
   public String VendorName { get; set; }
   /// <summary>
   /// With XmlSerializer, a null CreateDateTime is written as an element marked xsi:nil rather than
   /// being left out.
   /// </summary>
   [XmlElement(IsNullable = true)]
   public DateTime? CreateDateTime { get; set; }
   public String ExternalId { get; set; }
   public String CustomField1 { get; set; }
   public String CustomField2 { get; set; }
   public String CustomField3 { get; set; }
   public String CustomField4 { get; set; }
   public DateTime? CustomField5 { get; set; }
   public DateTime? ExpectedDateTime { get; set; }
   public String Client { get; set; }
   public String Area { get; set; }
   public PoHeaderType PoType { get; set; }    
   [Required]
   public List<LegacyImportPoDetail> PoDetails { get; set; }
}
