using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Printer
/// </summary>
[Obsolete("This is used for the old version of the print agent only and will be going soon.")]
public class Printer : LegacyEntity
{
    public Printer()
    {
        Name = string.Empty;
    }

    /// <summary>
    /// Integer key. PrinterNew uses a Guid key instead.
    /// </summary>
    public int Id { get; set; }

    // Used to distinguish printers with the same name but on different machines and with different hostnames
    // Example: Printer1 on PC-1, Printer1 on PC-2
    public string Name { get; set; }

    // Note: Intentionally avoiding this key term for future conflicts
    public string? HostName { get; set; }

    /// <summary>
    /// Station as free text. The newer model links stations through rows.
    /// </summary>
    public string? Station { get; set; }

    public PrinterType PrinterType { get; set; }

    public DateTime? CreatedDateTime { get; set; } 
}
