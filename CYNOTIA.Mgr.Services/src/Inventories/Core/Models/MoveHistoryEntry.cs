/*
 * Holds the values of one history record as plain, nullable text fields that mirror HistoryLog
 * columns such as Location1, Qty1, Lot and ReasonCode. Type is the only field that is not text.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Inventories.Core.Models;

/// <summary>
/// A history row that a move writes with its stock changes.
/// </summary>
public class MoveHistoryEntry
{
    public HistoryLogRecordType Type { get; set; }
    public string? Location1 { get; set; }
    public string? Location2 { get; set; }
    public string? ItemNumber { get; set; }
    public string? ItemDescription { get; set; }
    /// <summary>
    /// Text rather than a number, like HistoryLog.Qty1, which the movement report parses with
    /// int.TryParse.
    /// </summary>
    public string? Qty1 { get; set; }
    public string? User { get; set; }
    public string? Device { get; set; }
    public string? Lot { get; set; }
    public string? Area1 { get; set; }
    public string? Area2 { get; set; }
    public string? Zone1 { get; set; }
    public string? Zone2 { get; set; }
    public string? ReasonCode { get; set; }
    public string? Notes { get; set; }
}
