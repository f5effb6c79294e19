/*
 * Create request naming its facility and pick tickets by Guid; the facility is optional.
 */
namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Create.Models;

public class CreateAssemblyConsolidationWithIds : CreateAssemblyConsolidationBase
{
    public CreateAssemblyConsolidationWithIds()
    {
        // A new instance gets an empty, not null, ticket list.
        PickTicketIds = [];
    }

    public Guid? FacilityId { get; set; }
    public IReadOnlyList<Guid> PickTicketIds { get; set; }
}
