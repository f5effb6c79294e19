/*
 * Holds one work-queue entry from a legacy import: location, item, quantity, device, group, hold
 * flag, source and unit.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

/// <summary>
/// This is used for WMS Fusion only. 
/// </summary>
[Obsolete("This is used for WMS Fusion only.")]
public class LegacyImportWorkQueueRecord
{
    public virtual String Location { get; set; }
    public virtual String ItemNumber { get; set; }
    public virtual Int32 Qty { get; set; }
    public virtual String Device { get; set; }
    public virtual String Group { get; set; }
    public virtual Boolean Hold { get; set; }
    public virtual QueueItemSource Source { get; set; }
    public virtual UOM UOM { get; set; }
    /// <summary>
    /// A record that is not given a priority gets 5; all members are virtual, so subclasses may
    /// override them.
    /// </summary>
    public virtual Int32 Priority { get; set; } = 5;
}
