namespace CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

/// <summary>
/// Header fields of a production run shared by create and update; every field is overwritten on
/// update, so a value left null clears it.
/// </summary>
public class AddOrUpdateProductionRun
{
    public int Sequence { get; set; }
    public string? Notes { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public DateTime? CustomField5 { get; set; }
}
