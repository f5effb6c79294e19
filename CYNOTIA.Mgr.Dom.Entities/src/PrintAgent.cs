using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///   Represents a specific instance of a printer station that connects to WMS.
/// </summary>
public class PrintAgent : UniqueKeyedBaseEntity
{
    public PrintAgent()
    {
        // Name, machine ID, machine name and OS start as empty strings so the non-nullable columns
        // never get a null.
        Name = string.Empty;
        MachineId = string.Empty;
        MachineName = string.Empty;
        OperatingSystem = string.Empty;
        Printers = new List<PrinterNew>();
        PrintStations = new List<PrintStationNew>();
    }

    // Not Nullable. A default label will be specified upon creation of a print agent.
    public string Name { get; set; }

    // Not Nullable. Must be provided by agent on first connection.
    public string MachineId { get; set; }

    // Not Nullable. We just need a readable name to display in the UI.
    public string MachineName { get; set; }

    // Not Nullable. Information that can be provided by the agent when it connects. Useful for understanding support issues when they arise.
    public string OperatingSystem { get; set; }

    // We can set these values when the agent connects to WMS. Allows us to notify the user of important pushes that may have breaking changes in them.
    public int VersionMajor { get; set; }
    /// <summary>
    /// Stored as three parts so versions can be compared one part at a time. For example 2.10.0 is
    /// later than 2.9.5, which a plain string comparison gets wrong.
    /// </summary>
    public int VersionMinor { get; set; }
    public int VersionPatch { get; set; }

    // Default Value: false. No required, but useful for us to know how many jobs have been printed by a printer station.
    // i.e. First use the tool to see how many labels are printed in a day by each sku, then turn the cache on if it is worth it,
    // as some skus may print enough in a day additional methods of printing them are not helpful.
    public bool EnablePrintJobCaching { get; set; }

    // Default Value: -1. Only relevant if someone chooses to turn on the print job cache. -1 means forever (though still wouldn't expire if the printed job does not persist)
    public int CacheEntryLifetimeInHours { get; set; }

    #region Additional Status/Metadata For Agent

    // Default Value: 0. 
    public int JobsPrinted { get; set; }

    // Nullable because it will be set at some point by the print agent for support purposes.
    public DateTime? LastSeenDateTime { get; set; }

    #endregion

    // Facility Id is nullable because whenever a print agent is created, we need to call the Printing Service anyways so we can set default printers, so we'd just be adding a null update the potential for adding a new queued message
    // when the print agent gets connection. That's no big deal... but isn't so nice-to-have that I've done this yet.
    public Guid? FacilityId { get; set; }
    /// <summary>
    /// Null until a facility is assigned to the agent.
    /// </summary>
    public Facility? Facility { get; set; }

    // Printers are not modeled in the DB hierarchy as a list. However, we can help ourselves by exposing them at runtime
    // so that people know what can be printed to based on the printers the print agent has registered.
    public List<PrinterNew> Printers { get; set; }

    // Print Stations are not modeled in the DB hierarchy as a list. However, we can help ourselves by exposing them at runtime
    // so that people know what can be printed to based on the design in the WMS database.
    public List<PrintStationNew> PrintStations { get; set; }
}
