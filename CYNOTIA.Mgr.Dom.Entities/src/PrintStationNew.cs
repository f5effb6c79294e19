/*
 * Represents a print station in the newer model. Each station belongs to exactly one PrintAgent
 * through the required PrintAgentId and may sit in a facility. It gathers its devices, its
 * PrinterToStationAssignment rows and the PrintJob rows whose AssignedPrintStationId points here.
 * JobsPrinted holds a count of printed jobs.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PrintStationNew : UniqueKeyedBaseEntity
{
    public PrintStationNew()
    {
        Name = string.Empty;
        PrintAgent = null!;
        Devices = new List<Device>();
        AssignedPrinters = new List<PrinterToStationAssignment>();
        AssignedPrintJobs = new List<PrintJob>();
    }

    public string Name { get; set; }
    public int JobsPrinted { get; set; }

    public Guid PrintAgentId { get; set; }
    public PrintAgent PrintAgent { get; set; }

    public Guid? FacilityId { get; set; }
    public Facility? Facility { get; set; }

    public List<Device> Devices { get; set; }
    public List<PrinterToStationAssignment> AssignedPrinters { get; set; }
    public List<PrintJob> AssignedPrintJobs { get; set; }
}
