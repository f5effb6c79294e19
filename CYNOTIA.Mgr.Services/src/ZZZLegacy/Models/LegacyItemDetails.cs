/*
 * Holds an item's id, number, description and URL, one alias value and its description, and
 * whether the item requires lots.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models
{
   [Obsolete]
   public class LegacyItemDetails
    {
        /// <summary>
        /// Sets every string property to empty, so a fresh instance reads empty rather than null
        /// text.
        /// </summary>
        public LegacyItemDetails()
        {
            this.ItemNumber = String.Empty;   
            this.ItemDescription = String.Empty;
            this.ItemUrl = String.Empty;
            this.AliasValue = String.Empty;
            this.AliasDescription = String.Empty;
        }
        public Int32 ItemId { get; set; }
        public String ItemNumber { get; set; }
        public String ItemDescription { get; set; }
        public String ItemUrl { get; set; }
        public String AliasValue { get; set; }
        public String AliasDescription { get; set; }
        public Boolean ItemRequiresLot { get; set; }
    }
}
