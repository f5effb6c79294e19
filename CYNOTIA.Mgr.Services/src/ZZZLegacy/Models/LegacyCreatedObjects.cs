/*
 * Mutable holder collecting domain entities of several kinds: an optional order header and batch,
 * plus lists of order details, zones, items, aliases, metadata, locations and areas that callers
 * fill in.
 */
using Zone = CYNOTIA.Mgr.Dom.Entities.Zone;
using ItemMaster = CYNOTIA.Mgr.Dom.Entities.ItemMaster;
using ItemAlias = CYNOTIA.Mgr.Dom.Entities.ItemAlias;
using ItemMetadata = CYNOTIA.Mgr.Dom.Entities.ItemMetadata;
using Location = CYNOTIA.Mgr.Dom.Entities.Location;
using OrderDetail = CYNOTIA.Mgr.Dom.Entities.OrderDetail;
using Batch = CYNOTIA.Mgr.Dom.Entities.Batch;
using Area = CYNOTIA.Mgr.Dom.Entities.Area;
using OrderHeader = CYNOTIA.Mgr.Dom.Entities.OrderHeader;
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyCreatedObjects
{
    /// <summary>
    /// Every list property starts empty, so callers can append without null checks, while
    /// OrderHeader and Batch stay null until assigned.
    /// </summary>
    public LegacyCreatedObjects()
    {
        Zones = [];
        OrderDetails = [];
        Zones = [];
        Items = [];
        Alises = [];
        Metadata = [];
        Locations = [];
        Areas = [];
    }

    public OrderHeader? OrderHeader { get; set; }

    public List<OrderDetail> OrderDetails { get; set; }

    public List<Zone> Zones { get; set; }

    public List<ItemMaster> Items { get; set; }

    public List<ItemAlias> Alises { get; set; }

    public List<ItemMetadata> Metadata { get; set; }

    public List<Location> Locations { get; set; }

    public Batch? Batch { get; set; }

    public List<Area> Areas { get; set; }
}
