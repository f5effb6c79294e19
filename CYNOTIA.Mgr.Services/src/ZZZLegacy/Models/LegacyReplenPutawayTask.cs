/*
 * Serializes a replenishment putaway task to JSON, with camelCase names set on each property. It
 * covers the quantity and optional lot, the target location, the home location, the item with its
 * image, replenish zone, case quantity and aliases, and the needed and open order quantities.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models
{
    public class LegacyReplenPutawayTask
    {
        /// <summary>
        /// Only the string properties listed here start empty. Lot, ItemAliases and CreatedDate
        /// stay null until set, so by default they serialize as JSON null.
        /// </summary>
        public LegacyReplenPutawayTask()
        {
            LocationName = String.Empty;
            LocationZone = String.Empty;
            HomeLocation = String.Empty;
            ItemNumber = String.Empty;
            ItemDesc = String.Empty;
            ItemImageUrl = string.Empty;
            ItemReplenZone = String.Empty;
        }
           
        [JsonPropertyName("id")]
        public Int32 Id { get; set; }
        [JsonPropertyName("qty")]
        public Int32 Qty { get; set; }
        [JsonPropertyName("lot")]
        public LegacyReplenServiceLot Lot { get; set; }
        /// <summary>
        /// RequireLotNumber is a separate flag and is not derived from whether Lot is set.
        /// </summary>
        [JsonPropertyName("requireLotNumber")]
        public bool RequireLotNumber { get; set; }
       [JsonPropertyName("locationId")]
        public Int32 LocationId { get; set; }
        [JsonPropertyName("locationName")]
        public String LocationName { get; set; }
        [JsonPropertyName("locationPickSeq")]
        public Int32 LocationPickSeq { get; set; }
        [JsonPropertyName("locationZone")]
        public String LocationZone { get; set; }
        [JsonPropertyName("homeLocation")]
        public String HomeLocation { get; set; }
        [JsonPropertyName("itemId")]
        public Int32 ItemId { get; set; }
        [JsonPropertyName("itemNumber")]
        public String ItemNumber { get; set; }
        [JsonPropertyName("itemDesc")]
        public String ItemDesc { get; set; }
        [JsonPropertyName("itemImageUrl")]
        public string ItemImageUrl { get; set; }
        [JsonPropertyName("itemReplenZone")]
        public String ItemReplenZone { get; set; }
        /// <summary>
        /// ItemCaseQty is nullable and serializes as null when not set.
        /// </summary>
        [JsonPropertyName("itemCaseQty")]
        public Int32? ItemCaseQty { get; set; }
        [JsonPropertyName("itemAliases")]
        public IEnumerable<FlatItemAlias> ItemAliases { get; set; }
        /// <summary>
        /// NeededQty and OpenOrderQty are plain integers set by the caller; nothing here computes
        /// them.
        /// </summary>
        [JsonPropertyName("neededQty")]
        public Int32 NeededQty { get; set; }
        [JsonPropertyName("openOrderQty")]
        public Int32 OpenOrderQty { get; set; }
        // note: This should be a DateTime?, but this is the current design of the Numpad APK. Future iterations will use a proper DateTime structure to populate from the
        // backend, and will format the time on the APK as needed there. 
        [JsonPropertyName("createdDate")]
        public String CreatedDate { get; set; }
    }
}
