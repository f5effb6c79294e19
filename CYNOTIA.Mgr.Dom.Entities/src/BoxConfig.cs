/*
 * Describes a box by name, code, type and UPC, with decimal length, width, height and box weight,
 * a Sequence number and an IsDefault flag.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>Deprecated in favor of ParcelTemplate. Will be removed in a future version.</summary>
[Obsolete("Deprecated in favor of ParcelTemplate. Will be removed in a future version.")]
public class BoxConfig : LegacyEntity
{
    public string Name { get; set; }
    public string BoxCode { get; set; }
    public BoxType BoxType { get; set; }
    /// <summary>
    /// No units are fixed here; the dimensions and the weight are plain decimals.
    /// </summary>
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public decimal BoxWeight { get; set; }
    public string Upc { get; set; }
    public int Sequence { get; set; }
    public bool IsDefault { get; set; }
}
