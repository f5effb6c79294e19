/*
 * Holds the outcome of a scan-assign attempt, built through three static factories that each set
 * Outcome and fill only the fields that match that outcome.
 */
using CYNOTIA.Mgr.Services.Picking.Enums;

namespace CYNOTIA.Mgr.Services.Picking.Models;

public class ScanAssignResult {
  /// <summary>
  /// These defaults keep Candidates and Message non-null even for Assigned results.
  /// </summary>
  public ScanAssignResult() {
    Candidates = Array.Empty<PickTicketListItem>();
    Message = string.Empty;
  }

  public ScanAssignOutcome Outcome { get; set; }

  public PickTicketBatchResponse Assignment { get; set; }

  public IReadOnlyList<PickTicketListItem> Candidates { get; set; }

  public ScanAssignFailureReason? Reason { get; set; }

  public string Message { get; set; }

  /// <summary>
  /// Assignment is set only here, so it stays null on Ambiguous and Failed results.
  /// </summary>
  public static ScanAssignResult Assigned(PickTicketBatchResponse assignment) {
    return new ScanAssignResult {
      Outcome = ScanAssignOutcome.Assigned,
      Assignment = assignment
    };
  }

  /// <summary>
  /// Reason stays null here, since only Failed sets it.
  /// </summary>
  public static ScanAssignResult Ambiguous(IReadOnlyList<PickTicketListItem> candidates) {
    return new ScanAssignResult {
      Outcome = ScanAssignOutcome.Ambiguous,
      Candidates = candidates,
      Message = "More than one assignment matches that scan. Choose which one to pick."
    };
  }

  public static ScanAssignResult Failed(ScanAssignFailureReason reason, string message) {
    return new ScanAssignResult {
      Outcome = ScanAssignOutcome.Failed,
      Reason = reason,
      Message = message
    };
  }
}
