/*
 * Describes an item for fulfillment: identity, description, image, lot and serial number
 * requirements, department, and home, putaway and replenishment locations or zones as id and name
 * pairs, with timestamps held as strings and a read-only alias list. The constructor defaults only
 * ItemNumber, ItemDescription and ImageUrl to empty strings; other reference properties start
 * null.
 */
namespace CYNOTIA.Mgr.Services.Shared.Models;

public class FulfillmentItem
{
    public FulfillmentItem()
    {
        ItemNumber = string.Empty;
        ItemDescription = string.Empty;
        ImageUrl = string.Empty;
    }

    public int Id { get; set; }
    public string ItemNumber { get; set; }
    public string ItemDescription { get; set; }
    public string ImageUrl { get; set; }
    public bool RequireLotNumber { get; set; }
    public bool? RequireSerialNumber { get; set; }

    public string Department { get; set; }

    public int? HomeLocationId { get; set; }
    public string HomeLocationName { get; set; }
    public int? PreferredPutawayLocationId { get; set; }
    public string PreferredPutawayLocationName { get; set; }
    public int? PutawayZoneId { get; set; }
    public string PutawayZoneName { get; set; }
    public int? ReplenishmentZoneId { get; set; }
    public string ReplenishmentZoneName { get; set; }
    public string CreatedDateTime { get; set; }
    public string UpdatedDateTime { get; set; }
    public IReadOnlyList<FlatItemAlias> ItemAliases { get; set; }
}
