/*
 * Carries a user id, a scanned location name and whether to restrict by area.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models
{
   public class LegacyInitPickLocScanData
   {
      public Int32 UserId { get; set; }
      public String LocName { get; set; } = String.Empty;
      public Boolean RestrictByArea { get; set; }
   }
}
