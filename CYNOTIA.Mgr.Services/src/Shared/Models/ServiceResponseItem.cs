/*
 * Carries item data returned by a service with the same fields as FulfillmentItem, but with
 * nullable location, zone and timestamp strings and aliases exposed as IEnumerable rather than
 * IReadOnlyList. The constructor sets ItemNumber, ItemDescription and ImageUrl to empty strings;
 * Department and ItemAliases start null.
 */
namespace CYNOTIA.Mgr.Services.Shared.Models;

public class ServiceResponseItem
{
    public ServiceResponseItem()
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
    public int? HomeLocationId { get; set; }
    public string? HomeLocationName { get; set; }
    public int? PreferredPutawayLocationId { get; set; }
    public string? PreferredPutawayLocationName { get; set; }
    public int? PutawayZoneId { get; set; }
    public string? PutawayZoneName { get; set; }
    public string Department { get; set; }
    public int? ReplenishmentZoneId { get; set; }
    public string? ReplenishmentZoneName { get; set; }
    public string? CreatedDateTime { get; set; }
    public string? UpdatedDateTime { get; set; }
    public IEnumerable<FlatItemAlias> ItemAliases { get; set; }
}
