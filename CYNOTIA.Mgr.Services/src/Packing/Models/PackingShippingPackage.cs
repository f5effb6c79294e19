/*
 * One shipping box in a packing session, with its dimensions, status, totals and the items packed
 * into it.
 */
namespace CYNOTIA.Mgr.Services.Packing.Models;

public class PackingShippingPackage
{
    /// <summary>
    /// Label and the item collection start empty, not null, so an unfilled package still serializes
    /// cleanly.
    /// </summary>
    public PackingShippingPackage()
    {
        Label = string.Empty;
        ShippingPackageItems = [];
    }

    public Guid Id { get; set; }

    public int PackageNumber { get; set; }

    public string? Label { get; set; }

    public decimal Length { get; set; }

    public decimal Width { get; set; }

    public decimal Height { get; set; }

    public int Status { get; set; }

    public bool IsActive { get; set; }

    /// <summary>
    /// Aggregate cube and weight are held as decimals, matching the per-item totals.
    /// </summary>
    public decimal TotalCube { get; set; }

    public decimal TotalWeight { get; set; }

    public IEnumerable<PackingShippingPackageItem> ShippingPackageItems { get; set; }
}
