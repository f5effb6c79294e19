/*
 * Carries the fields for adding or updating one box configuration: name, code, type, outer
 * dimensions, empty weight, UPC, sequence and default flag.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyAddOrUpdateBoxConfig
{
    public string Name { get; set; }

    public string BoxCode { get; set; }

    public BoxType BoxType { get; set; }

    public decimal Length { get; set; }

    public decimal Width { get; set; }

    public decimal Height { get; set; }

    public decimal BoxWeight { get; set; }

    public string Upc { get; set; }

    public int Sequence { get; set; }

    public bool IsDefault { get; set; }

    /// <summary>
    /// Name and BoxCode start as empty strings, while Upc stays null until set.
    /// </summary>
    public LegacyAddOrUpdateBoxConfig()
    {
        Name = string.Empty;
        BoxCode = string.Empty;
    }
}
