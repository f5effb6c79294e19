/*
 * Holds one device's identity, network details, reported app and OS versions, last-seen time, and
 * its links to a print station, a location and order details. The constructor gives each instance
 * a new version-7 Guid, which embeds its creation timestamp. It also sets an empty name and
 * collection, so those are never null on a fresh object, and every other value starts at its type
 * default.
 */
namespace CYNOTIA.Mgr.Dom.Entities;

public class Device : Cmn.Dom.Entities.KeyedBaseEntity
{
    public Device()
    {
        Uid = Guid.CreateVersion7();
        Name = string.Empty;
        OrderDetails = new HashSet<OrderDetail>();
    }

    public Guid Uid { get; set; }
    public string Name { get; set; }
    public string? DeviceKey { get; set; }
    public string? IpAddress { get; set; }
    public string? LastUserName { get; set; }
    public string? MacAddress { get; set; }
    public string? DeviceId { get; set; }
    public string? TempCode { get; set; }
    public DateTime? TempExpiration { get; set; }
    public int AppVersionMajor { get; set; }
    public int AppVersionMinor { get; set; }
    public int AppVersionBuild { get; set; }
    public int FulfillmentVersionMajor { get; set; }
    public int FulfillmentVersionMinor { get; set; }
    public int FulfillmentVersionPatch { get; set; }
    public int FulfillmentVersionBuild { get; set; }
    public string? iOSVersion { get; set; }
    public string? iOSDeviceModel { get; set; }
    public string? FulfillmentiOSVersion { get; set; }
    public string? FulfillmentiOSDeviceModel { get; set; }
    public DateTime? LastSeenDateTime { get; set; }
    public int? PrintStationId { get; set; }
    public PrintStation? PrintStation { get; set; }

    /// <summary>
    /// This link is separate from PrintStationId and uses a Guid key instead of an int. The two
    /// links are set independently, and either, both or neither may be present.
    /// </summary>
    public Guid? NewPrintStationId { get; set; }
    public PrintStationNew? NewPrintStation { get; set; }
    public int? LocationId { get; set; }
    public Location? Location { get; set; }

    public ICollection<OrderDetail> OrderDetails { get; set; }
}
