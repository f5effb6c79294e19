/*
 * A flat record of one logged warehouse event. It holds the order, batch and item; up to two
 * locations, areas and zones; quantities kept as strings; user and device names; lot, serial, box,
 * PO, BOL and cart references; and custom fields and notes. Users, devices and lots are stored as
 * plain strings rather than foreign keys, so each row stands on its own.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("Deprecated in favor of new historical data approach. Will be removed in the future.")]
public class HistoryLog : LegacyEntity
{
    public string? OrderNumber { get; set; }
    public string? Batch { get; set; }
    public string? ItemNumber { get; set; }
    public string? ItemDescription { get; set; }
    public string? Location1 { get; set; }
    public string? Location2 { get; set; }
    public DateTime? DateTime1 { get; set; }
    /// <summary>
    /// Quantities are strings, so sorting or summing them needs parsing first. A non-numeric value
    /// is not rejected in this type.
    /// </summary>
    public string? Qty1 { get; set; }
    public string? Qty2 { get; set; }
    public string? UOM { get; set; }
    public string? User { get; set; }
    public string? Device { get; set; }
    public string? Lot { get; set; }
    public string? Serial { get; set; }
    public string? BoxLabel { get; set; }
    public string? PoNumber { get; set; }
    public string? BolNumber { get; set; }
    public string? CartLabel { get; set; }
    public string? Attributes { get; set; }
    public DateTime RecordDateTime { get; set; }
    public HistoryLogRecordType Type { get; set; }
    /// <summary>
    /// Unlike Type, this is nullable, so a record may have no parent type.
    /// </summary>
    public HistoryLogRecordType? ParentType { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public string? CustomField5 { get; set; }
    public string? Notes { get; set; }
    public string? Status { get; set; }
    public string? Area1 { get; set; }
    public string? Area2 { get; set; }
    public string? Zone1 { get; set; }
    public string? Zone2 { get; set; }
    public string? ReasonCode { get; set; }
}
