/*
 * Carries one imported order line: quantity, item identity and its lot, serial and production-date
 * requirements, pick placement and presentation settings.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.NewerModels;

/// <summary>
/// Legacy order line import model. Quarantined to ZZZLegacy/NewerModels.
/// </summary>
[Obsolete]
public class LegacyImportOrderLine
{
    /// <summary>
    /// LineNumber is nullable, so a line can arrive without a number; PickSequence and
    /// PresentationPriority are plain ints that default to 0.
    /// </summary>
    public int? LineNumber { get; set; }

    public int Quantity { get; set; }

    public string LineNotes { get; set; }

    public decimal? LineValue { get; set; }

    public string ItemNumber { get; set; }

    public string ItemDescription { get; set; }

    public bool ItemRequiresLot { get; set; }

    public bool ItemRequiresSerial { get; set; }

    public bool ItemRequiresProductionDate { get; set; }

    public bool NonPickableItem { get; set; }

    public int? ItemCaseQuantity { get; set; }

    public string PickLocation { get; set; }

    public int PickSequence { get; set; }

    public string Zone { get; set; }

    public string Device { get; set; }

    public List<string> ItemAliases { get; set; }

    public int PresentationPriority { get; set; }

    public PresentationColor PresentationColor { get; set; }

    public string HostId { get; set; }

    /// <summary>
    /// Only ItemNumber and ItemAliases are initialised. The aliases start as an empty list, and
    /// other strings such as PickLocation and HostId stay null.
    /// </summary>
    public LegacyImportOrderLine()
    {
        ItemNumber = string.Empty;
        ItemAliases = new List<string>();
    }
}
