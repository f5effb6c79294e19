/*
 * Holds the input for adding or updating one shipping package: number, status, active flag,
 * optional dimensions and weight with its unit, device, user and source, tracking and shipment
 * state, plus its items and tags. The constructor starts Items and Tags as empty lists, so a new
 * instance has no null collections unless a caller assigns one.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Shared.Models;

public class AddOrUpdateShippingPackage
{
    public AddOrUpdateShippingPackage()
    {
        this.Items = new List<AddOrUpdateShippingPackageItem>();
        this.Tags = new List<string>();
    }

    public int? PackageNumber { get; set; }
    public ShippingPackageStatus Status { get; set; }
    public bool IsActive { get; set; }

    public string? Label { get; set; }
    public string? ShippingPackageTemplateName { get; set; }
    public decimal? Length { get; set; }
    public decimal? Width { get; set; }
    public decimal? Height { get; set; }
    public decimal? Weight { get; set; }
    public string? WeightUnit { get; set; }
    public string? Device { get; set; }
    public string? User { get; set; }
    public string? CreatedSource { get; set; }

    public string? TrackingNumber { get; set; }

    public string? ShipmentStatus { get; set; }
    public DateTime? ShippedUtc { get; set; }

    public List<AddOrUpdateShippingPackageItem> Items { get; set; }
    public List<string> Tags { get; set; }
}
