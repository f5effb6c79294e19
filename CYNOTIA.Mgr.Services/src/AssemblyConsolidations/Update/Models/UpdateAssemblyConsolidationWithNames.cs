/*
 * Name form of the update request; the service resolves Facility and PickTicketNumbers to IDs.
 */
namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Update.Models;

public class UpdateAssemblyConsolidationWithNames : UpdateAssemblyConsolidationBase
{
    public string? Facility { get; set; }

    public IReadOnlyList<string> PickTicketNumbers { get; set; } = Array.Empty<string>();
}
