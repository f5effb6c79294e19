using System.ComponentModel.DataAnnotations;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

/// <summary>
/// Order line as received from an import. Only ItemNumber and Quantity carry Required; Required on
/// a non-nullable Int32 never fails, so a missing quantity arrives as 0.
/// </summary>
[Obsolete]
public class LegacyImportOrderDetail 
{
   public Int32 Id { get; set; }
   /// <summary>
   /// Nullable, so a caller may leave line numbering to the importer; no range is enforced here,
   /// unlike the PO detail.
   /// </summary>
   public Int32? LineNumber {get;set;}
   [Required]
   public String ItemNumber {get;set;}
   [Required]
   public Int32 Quantity { get; set; }
   public UOM UOM { get; set; }
   public String ItemDescription {get;set;}
   /// <summary>
   /// location name not key, and only used for pick location, this is typically so the client could override the pick location used by algorithm. Mostly used to reprint labels 
   /// using same pick location. 
   /// </summary>
   public String PickLocation {  get; set; }
   /// <summary>
   /// location name not key, and only used for display field so courier doesn't need to calculate/design pick location string to show on numKeyPad, pickZone and pickLane. 
   /// </summary>
   public String PickLocationDisplay { get; set; }
   /// <summary>
   /// Used by Numpad to label order by pick location. 
   /// </summary>
   public Int32 PickSequence { get; set; }
   /// <summary>
   /// Used by Numpad to label order by Zone. 
   /// </summary>
   public String Zone { get; set; }
   public String LineNotes { get; set; }
   /// <summary>
   /// Not used/respected.  This was intended to assign a device at the line level.
   /// </summary>
   public String Device {get;set;}
   /// <summary>
   /// Not used/respected
   /// </summary>
   public Boolean ItemRequiresLot { get; set; }
   /// <summary>
   /// Not used/respected
   /// </summary>
   public Boolean ItemRequiresSerial { get; set; }
   /// <summary>
   /// Not used/respected
   /// </summary>
   public Boolean ItemRequiresProductionDate { get; set; }
   /// <summary>
   /// Not used/respected
   /// </summary>
   public Boolean ItemRequiresAttributes { get; set; }
   /// <summary>
   /// Not used/respected... In Numpad, this is used to label line items that shouldn't be picked. 
   /// </summary>
   public Boolean NonPickableItem { get; set; }
   public Int32? ItemCaseQuantity { get; set; }
   /// <summary>
   /// Starts as an empty list, so code reading it need not check for null unless a payload sets it
   /// to null.
   /// </summary>
   public List<String> ItemAliases { get; set; } = [];
   public Int32 PresentationPriority { get; set; }
   public PresentationColor PresentationColor { get; set; }
   /// <summary>
   /// Free text; nothing here requires it to be unique across lines.
   /// </summary>
   public String HostId { get; set; }
   /// <summary>
   /// Decimal so money values keep exact cents, for example 19.99 stays 19.99.
   /// </summary>
   public Decimal LineValue { get; set; }
}
