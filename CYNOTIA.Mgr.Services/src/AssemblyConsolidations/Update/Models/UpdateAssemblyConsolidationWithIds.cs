/*
 * ID form of the update request; PickTicketIds defaults to an empty array.
 */
namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Update.Models;

public class UpdateAssemblyConsolidationWithIds : UpdateAssemblyConsolidationBase
{
    public Guid? FacilityId { get; set; }

    public IReadOnlyList<Guid> PickTicketIds { get; set; } = Array.Empty<Guid>();
}
