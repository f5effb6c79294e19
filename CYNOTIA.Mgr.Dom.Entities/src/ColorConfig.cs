using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>Used by WMS Fusion only. Will be removed in a future version.</summary>
[Obsolete("Used by WMS Fusion only. Will be removed in a future version.")]
public class ColorConfig : LegacyEntity
{
    public string ColorCode { get; set; }
    public string TextColorCode { get; set; }
    /// <summary>
    /// The colour codes are free text stored next to the enum value.
    /// </summary>
    public PresentationColor Color { get; set; }
}
