/*
 * Models one line of a production run: a quantity of one ItemMaster built for one order line,
 * optionally at a work station and from a bill of materials version. AssemblyStatus, AssembledBy
 * and the start and completion times record the assembly itself. Productions and Consumptions
 * collect what the assembly produced and used.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ProductionRunLine : UniqueKeyedBaseEntity
{
    public ProductionRunLine()
    {
        ItemMaster = null!;
        OrderLine = null!;
        ProductionRun = null!;
        // Both lists start empty, so a new line can record productions and consumptions without
        // null checks.
        Productions = new List<AssemblyProduction>();
        Consumptions = new List<AssemblyConsumption>();
    }

    public int LineNumber { get; set; }

    public int Quantity { get; set; }

    public string? Notes { get; set; }

    public string? BgColor { get; set; }

    public string? FgColor { get; set; }

    public int ItemMasterId { get; set; }
    public ItemMaster? ItemMaster { get; set; }

    public Guid OrderLineId { get; set; }
    public ItemOrderLine OrderLine { get; set; }

    public Guid ProductionRunId { get; set; }
    public ProductionRun ProductionRun { get; set; }

    public Guid? WorkStationId { get; set; }
    public WorkStation? WorkStation { get; set; }

    /// <summary>
    /// Optional; null when the line is not tied to a specific bill of materials version.
    /// </summary>
    public Guid? SourceItemBomVersionId { get; set; }
    public ItemBomVersion? SourceItemBomVersion { get; set; }

    public AssemblyStatus AssemblyStatus { get; set; }

    public string? AssembledBy { get; set; }

    public DateTime? AssemblyStartedUtc { get; set; }

    public DateTime? AssemblyCompletedUtc { get; set; }

    public List<AssemblyProduction> Productions { get; set; }
    public List<AssemblyConsumption> Consumptions { get; set; }
}
