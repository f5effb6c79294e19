/*
 * Describes one site: its name, type, address, coordinates and contact details, plus flags for the
 * hub, transfer-source and fulfillment roles. It is the parent for the site's users, locations,
 * zones, LPNs, print and automation devices, assigned pick tickets, routing priorities and routing
 * plan entries. The constructor sets every collection to an empty list, so callers can add to them
 * without null checks. It also starts a new facility as active in the UTC time zone.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class Facility : Cmn.Dom.Entities.UniqueKeyedBaseEntity
{
    public Facility()
    {
        Name = string.Empty;
        // The value is in IANA tz-database form, not a Windows zone name, so any code that
        // converts times for this site must read it that way.
        TimeZoneId = "Etc/UTC";
        IsActive = true;
        ActiveUsers = [];
        UserFacilities = [];
        Locations = [];
        Zones = [];
        Lpns = [];
        PrintAgents = [];
        PrintStations = [];
        AutomationDevices = [];
        AssignedPickTickets = [];
        FulfillmentRoutingPriorities = [];
        AssignedPlanEntries = [];
    }

    public string Name { get; set; }
    public string? Description { get; set; }
    public FacilityType Type { get; set; }
    public string TimeZoneId { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public string? AddressLine3 { get; set; }
    public string? City { get; set; }
    public string? StateOrRegion { get; set; }
    public string? PostalCode { get; set; }
    public string? CountryCode { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public bool CanBeHub { get; set; }
    public bool CanBeTransferSource { get; set; }
    public bool FulfillmentCapable { get; set; }
    public bool IsActive { get; set; }

    /// <summary>
    /// The site holds two separate user links: ActiveUsers is a direct list, while UserFacilities
    /// holds join entities, and nothing in this type keeps the two in step.
    /// </summary>
    public List<User> ActiveUsers { get; set; }
    public List<UserFacility> UserFacilities { get; set; }

    public List<Location> Locations { get; set; }
    public List<Zone> Zones { get; set; }
    public List<Lpn> Lpns { get; set; }
    public List<PrintAgent> PrintAgents { get; set; }
    public List<PrintStationNew> PrintStations { get; set; }
    public List<AutomationDevice> AutomationDevices { get; set; }

    /// <summary>
    /// This is the PickTicket's AssignedFacility (direct relationship, not "AssignedFulfillmentFacility")
    /// </summary>
    public List<PickTicket> AssignedPickTickets { get; set; }

    public List<FulfillmentRoutingFacilityPriority> FulfillmentRoutingPriorities { get; set; }

    /// <summary>
    /// Plan entries explicitly assigned to this facility.
    /// </summary>
    public List<FulfillmentRoutingPlanEntry> AssignedPlanEntries { get; set; }
}
