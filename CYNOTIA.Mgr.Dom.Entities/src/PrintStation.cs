/*
 * Legacy print station for the old print agent only. It names a print queue and up to two printers
 * through the optional Printer1Id and Printer2Id.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Print Station
/// </summary>
[Obsolete("This is used for the old version of the print agent only and will be going soon.")]
public class PrintStation : LegacyEntity
{
    public string Name { get; set; } 

    public string? PrintQueue { get; set; }

    public int? Printer1Id { get; set; }

    public Printer Printer1 { get; set; }

    public int? Printer2Id { get; set; }

    public Printer Printer2 { get; set; }
}
