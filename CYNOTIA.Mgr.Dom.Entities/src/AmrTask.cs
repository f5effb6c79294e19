/*
 * A task with a status, an external id, an optional current Amr and its list of blocks. ExternalId
 * starts empty and Blocks starts as an empty list.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AmrTask : KeyedBaseEntity
{
    public AmrTask() => ExternalId = string.Empty;

    public AmrTaskStatus Status { get; set; }
    public string ExternalId { get; set; }
    public int? CurrentAmrId { get; set; }
    public Amr? CurrentAmr { get; set; }
    public List<AmrTaskBlock> Blocks { get; set; } = new();
}
