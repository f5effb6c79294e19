/*
 * Request models for the consolidation update service, one carrying a facility name and pick
 * ticket numbers, the other a facility id and pick ticket ids. The service accepts only these two
 * subclasses. Constructors default the lists to empty, so an omitted list means "link nothing" and
 * detaches every current ticket.
 */
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Update.Models;

public class UpdateFulfillableConsolidationBase : AddOrUpdateFulfillableConsolidationBase {
  public UpdateFulfillableConsolidationBase() { }
}

public class UpdateFulfillableConsolidationWithNames : UpdateFulfillableConsolidationBase {

  public UpdateFulfillableConsolidationWithNames() {
    PickTicketNumbers = [];
  }

  public string? Facility { get; set; }
  public string? PackingProcess { get; set; }
  public IReadOnlyList<string> PickTicketNumbers { get; set; }
}

public class UpdateFulfillableConsolidationWithIds : UpdateFulfillableConsolidationBase {

  public UpdateFulfillableConsolidationWithIds() {
    PickTicketIds = [];
  }

  public Guid? FacilityId { get; set; }
  public Guid? PackingProcessId { get; set; }
  public IReadOnlyList<Guid> PickTicketIds { get; set; }
}

/// <summary>
/// Has no members; the update service receives it but reads nothing from it.
/// </summary>
public class UpdateFulfillableConsolidationConfig {
  public UpdateFulfillableConsolidationConfig() { }
}
