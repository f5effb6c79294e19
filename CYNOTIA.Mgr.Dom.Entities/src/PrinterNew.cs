using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Printer that an agent registered. It is identified by Name together with MachineName.
/// </summary>
public class PrinterNew : UniqueKeyedBaseEntity
{
    public PrinterNew()
    {
        Name = string.Empty;
        MachineName = string.Empty;
        PrinterPurpose = null!;
        PrintAgent = null!;
    }

    // Used to distinguish printers with the same name but on different machines and with different machine names
    // Example: Printer1 on PC-1, Printer1 on PC-2
    public string Name { get; set; } // Not nullable

    // Note: Intentionally avoiding this key term for future conflicts
    public string MachineName { get; set; } // Not Nullable - we should use both the machine name and its name to uniquely identify named printers

    /// <summary>
    /// In labels per minute. Zero means no estimate, so guard against it before dividing.
    /// </summary>
    public int AveragePrintSpeed { get; set; } // 0 if we don't have a value (estimate in labels per minute)

    // I considered making these printers to one purpose. The question we would face in the future is if we wanted to setup a printer
    // so it could print multiple functions, how would we handle the setup at that point (e.g. two different purpose entities with the same name as two different printers?).
    // Instead, in the near future we will add a list of printer purposes to fully address non-default printer assignment from print jobs, and so the difference between purpose isn't lost.
    public Guid PrinterPurposeId { get; set; }
    public PrinterPurpose PrinterPurpose { get; set; }

    /// <summary>
    /// Every printer belongs to exactly one agent.
    /// </summary>
    public Guid PrintAgentId { get; set; }
    public PrintAgent PrintAgent { get; set; }
}
