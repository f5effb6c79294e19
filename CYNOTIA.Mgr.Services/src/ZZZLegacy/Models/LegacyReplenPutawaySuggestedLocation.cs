using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models
{
   /// <summary>
   /// Location offered for a replenishment putaway, named in camelCase for the handheld app.
   /// </summary>
   public class LegacyReplenPutawaySuggestedLocation
   {
      [JsonPropertyName("id")]
      public Int32 Id { get; set; }
      [JsonPropertyName("name")]
      public String Name { get; set; } = String.Empty;
      [JsonPropertyName("type")]
      public Int32 Type { get; set; }
      [JsonPropertyName("locType")]
      public Int32 LocType { get; set; }
      [JsonPropertyName("pickSeq")]
      public Int32 PickSeq { get; set; }
      [JsonPropertyName("zone")]
      public String Zone { get; set; } = String.Empty;
      [JsonPropertyName("qty")]
      public Int32 Qty { get; set; }
      // note: This should be a DateTime?, but this is the current design of the Numpad APK. Future iterations will use a proper DateTime structure to populate from the
      // backend, and will format the time on the APK as needed there. 
      [JsonPropertyName("createdDateTimeString")]
      public String CreatedDateTimeString { get; set; } = String.Empty;
      /// <summary>
      /// Not initialized, so it is null unless the sender sets it.
      /// </summary>
      [JsonPropertyName("lots")]
      public IEnumerable<LegacyReplenServiceLot> Lots { get; set; }
   }
}
