/*
 * Carries one purchase-order line from a legacy import: item, expected quantity and unit, an
 * optional value, lot, serial and production-date flags, and custom fields. Instances sit in the
 * PoDetails list of LegacyImportPoHeader.
 */
using System.ComponentModel.DataAnnotations;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyImportPoDetail
{
     /// <summary>
     /// Validation accepts line numbers from 1 to 9999999, so the default 0 fails when attributes
     /// are checked.
     /// </summary>
     [Required, Range(1, 9999999)]
     public Int32 LineNumber { get; set; }
     public String ItemNumber { get; set; }
     [Required]
     public Int32 ExpectedQuantity { get; set; }
     public UOM ExpectedQuantityUOM { get; set; }
     /// <summary>
     /// Value is nullable, so a missing value stays null rather than becoming 0.
     /// </summary>
     public Decimal?  Value { get; set; }
     public String LineDescription { get; set; }
     public String ItemDescription { get; set; }
     public Boolean ItemRequireLotNumber { get; set; }
     public Boolean ItemRequireSerialNumber { get; set; }
     public Boolean ItemRequiresProductionDate { get; set; }
     public Int32? ItemCaseQuantity { get; set; }
     public String ExternalId { get; set; }
     public String CustomField1 { get; set; }
     public String CustomField2 { get; set; }
     public String CustomField3 { get; set; }
     public String CustomField4 { get; set; }
     public DateTime? CustomField5 { get; set; }
}
