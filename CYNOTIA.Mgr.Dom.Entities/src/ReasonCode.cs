/*
 * Defines a typed reason code with a description that Active can switch off.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ReasonCode : KeyedBaseEntity
{
    /// <summary>
    /// Each new instance gets a version 7 Guid, whose leading timestamp makes Uids sort by creation
    /// time.
    /// </summary>
    public ReasonCode() => Uid = Guid.CreateVersion7();
    
    public Guid Uid { get; set; }
    public string? Code { get; set; }
    public string? Description { get; set; }
    public ReasonCodeType CodeType { get; set; }
    public bool Active { get; set; }
}
