/*
 * Holds one work item for the WMS Fusion app. It records an operation with its status, record
 * state, source, quantity, unit of measure, priority and hold or on-device flags. Optional ids
 * link it to an order detail, location, item, zone and device. Each use draws an Obsolete compiler
 * warning.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("This is used for WMS Fusion only and will be going away after the app transition.")]
public class Queue : LegacyEntity
{
    public QueueStatus Status { get; set; }

    public QueueOperation Operation { get; set; }

    public QueueRecordState State { get; set; }

    public QueueItemSource Source { get; set; }

    public int RequestCount { get; set; }

    public int Qty { get; set; }

    public int Priority { get; set; }

    public bool OnDevice { get; set; }

    public bool Hold { get; set; }

    public UOM UOM { get; set; }

    /// <summary>
    /// RecordDateTime and ModifiedDateTime are non-nullable with no constructor default, so an
    /// unset value is DateTime.MinValue.
    /// </summary>
    public DateTime RecordDateTime { get; set; }

    public DateTime ModifiedDateTime { get; set; }

    public int? OrderDetailId { get; set; }

    public OrderDetail OrderDetail { get; set; }

    public int? LocationId { get; set; }

    public Location Location { get; set; }

    public int? ItemMasterId { get; set; }

    public ItemMaster ItemMaster { get; set; }

    public int? ZoneId { get; set; }

    public Zone Zone { get; set; }

    public int? DeviceId { get; set; }

    public Device Device { get; set; }
}
