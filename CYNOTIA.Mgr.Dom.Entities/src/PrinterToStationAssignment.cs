using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Assigns a printer to a print station. Each station can have several of these rows.
/// </summary>
public class PrinterToStationAssignment : UniqueKeyedBaseEntity
{
    public PrinterToStationAssignment()
    {
        // The station is required, but the printer may be left unset.
        PrintStation = null!;
    }

    public Guid PrintStationId { get; set; }
    // This allows us to easily see all the printers that are associated to a print station
    public PrintStationNew PrintStation { get; set; }

    // The printer that we assigned to a particular printer station.
    // Nullable! This means that the print station's printer for the printer purpose is unset.
    public Guid? PrinterId { get; set; }
    public PrinterNew? Printer { get; set; }
}
