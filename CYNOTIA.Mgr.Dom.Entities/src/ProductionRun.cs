/*
 * Models a production run that groups ProductionRunLine rows, each pointing back through its
 * required ProductionRunId. The run has a run number, status, sequence and optional facility, with
 * notes and custom fields carrying free data.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ProductionRun : UniqueKeyedBaseEntity
{
    public ProductionRun()
    {
        ProductionRunNumber = string.Empty;
        Lines = new List<ProductionRunLine>();
    }

    public string ProductionRunNumber { get; set; } // Not nullable

    public int RunNumber { get; set; }

    public ProductionRunStatus Status { get; set; }

    public int Sequence { get; set; }

    public string? Notes { get; set; }

    public string? CustomField1 { get; set; }

    public string? CustomField2 { get; set; }

    public string? CustomField3 { get; set; }

    public string? CustomField4 { get; set; }

    public DateTime? CustomField5 { get; set; }

    /// <summary>
    /// Nullable UTC timestamps for the in-progress, completed and cancelled stages; null means no
    /// time has been recorded for that stage.
    /// </summary>
    public DateTime? InProgressUtc { get; set; }

    public DateTime? CompletedUtc { get; set; }

    public DateTime? CancelledUtc { get; set; }

    public Guid? FacilityId { get; set; }
    public Facility? Facility { get; set; }

    public List<ProductionRunLine> Lines { get; set; }
}
