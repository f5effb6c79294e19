using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///   This describes a class of printers and printer stations that we have
///   agreed make sense to print to in the system. The important thing here is that
///   each printer purpose doesn't need to be clever or able to handle many different labels, but more that when
///   a printer job is specified they have some guidance on making a decision on what job is to go where. When our user looks at a printer job that they are trying to assign to a printer,
///   the user here can be assured that any of the printers associated will be able to handle the printing job at hand
/// </summary>
public class PrinterPurpose : UniqueKeyedBaseEntity
{
    public PrinterPurpose()
    {
        // Starts as "Unused", not empty, so a new purpose still shows a readable name.
        Name = "Unused";
        Printers = new List<PrinterNew>();
        AssociatedPrintJobs = new List<PrintJob>();
    }

    // This is the name that we expose to the UI when printing something
    // Default name: Unused
    public string Name { get; set; } // Not nullable

    // The set of all Printers that are assigned to this purpose
    // Viewing a printer purpose should allow you to view all the printers associated to a print
    // purpose. It should also allow you to add/remove printer associations to all printers that
    // are of the correct printer type
    public List<PrinterNew> Printers { get; set; }

    // The set of all PrintJobs that aim to print to a printer that is associated to this purpose
    public List<PrintJob> AssociatedPrintJobs { get; set; }
}
