using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;

/// <summary>
/// One packed line of a finished packing box, in the PackingBoxComplete trigger payload.
/// </summary>
public class PackingBoxItem
{
    public string? HostId { get; set; }
    public int LineNumber { get; set; }
    public string ItemNumber { get; set; }
    public string? LotNumber { get; set; }
    public string? SerialNumber { get; set; }
    public int Quantity { get; set; }
    public UOM UOM { get; set; }
    public string? BundleNumber { get; set; }
}
