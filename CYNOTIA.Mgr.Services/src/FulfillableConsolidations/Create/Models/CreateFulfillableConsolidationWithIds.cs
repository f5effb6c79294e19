/*
 * Describes a create request that refers to the facility, packing process and pick tickets by
 * Guid.
 */
using System;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Create.Models;

public class CreateFulfillableConsolidationWithIds : CreateFulfillableConsolidationBase
{
    public CreateFulfillableConsolidationWithIds()
    {
        // Starts the list empty, so an object built with no tickets holds an empty list instead of
        // null.
        PickTicketIds = [];
    }

    public Guid? FacilityId { get; set; }
    public Guid? PackingProcessId { get; set; }
    public IReadOnlyList<Guid> PickTicketIds { get; set; }
}
