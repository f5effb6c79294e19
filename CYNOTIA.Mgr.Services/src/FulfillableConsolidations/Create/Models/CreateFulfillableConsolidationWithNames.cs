/*
 * Describes the same create request as the Guid form, but refers to the facility, packing process
 * and pick tickets by name or number.
 */
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Create.Models;

public class CreateFulfillableConsolidationWithNames : CreateFulfillableConsolidationBase
{
    public CreateFulfillableConsolidationWithNames()
    {
        // Starts the list empty, so a request with no ticket numbers holds an empty list instead
        // of null.
        PickTicketNumbers = [];
    }

    public string? Facility { get; set; }
    public string? PackingProcess { get; set; }
    public IReadOnlyList<string> PickTicketNumbers { get; set; }
}
